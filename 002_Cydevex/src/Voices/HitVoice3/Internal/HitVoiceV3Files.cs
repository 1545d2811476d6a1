/*
 * Locates and validates v3 engine files on disk: the DLL is recognized by its file name plus a
 * product minor version of 3, and a voice folder by the .dat file names that HitVoiceV3Infos lists
 * as templates for a use mode. The Find methods search at most three subdirectory levels below the
 * base and return the first hit in enumeration order, or null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Cydevex.Voices.HitVoice3.Internal;

public static class HitVoiceV3Files
{
    private const string DllFileName = "HitVoice.dll";

    /// <summary>
    /// 指定したファイルが v3 の DLL かを調べます。
    /// </summary>
    /// <param name="path">調べるファイルのパス</param>
    /// <returns>v3 の DLL かどうか</returns>
    public static bool IsV3Dll(string path)
    {
        if (!File.Exists(path)) return false;
        // The name comparison ignores case, so HITVOICE.DLL also passes; only then is the version
        // resource read.
        if (!Path.GetFileName(path).Equals(DllFileName, StringComparison.OrdinalIgnoreCase)) return false;

        var info = FileVersionInfo.GetVersionInfo(path);
        return info.ProductMinorPart == 3;
    }

    /// <summary>
    /// 指定したフォルダ配下の v3 の DLL を検索します。
    /// </summary>
    public static string? FindV3Dll(string searchBase)
    {
        if (!Directory.Exists(searchBase)) return null;

        var option = new EnumerationOptions
        {
            MatchType = MatchType.Simple,
            ReturnSpecialDirectories = false,
            RecurseSubdirectories = true,
            MaxRecursionDepth = 3
        };

        return Directory.EnumerateFiles(searchBase, "*.dll", option).FirstOrDefault(IsV3Dll);
    }

    public static string? FindV3VoiceDir(string searchBase, HitVoiceV3UseMode mode)
    {
        if (!Directory.Exists(searchBase)) return null;
        if (mode == HitVoiceV3UseMode.None) return null;

        var templates = HitVoiceV3Infos.GetTemplates(mode).ToList();

        var option = new EnumerationOptions
        {
            MatchType = MatchType.Simple,
            ReturnSpecialDirectories = false,
            RecurseSubdirectories = true,
            MaxRecursionDepth = 3
        };

        var list = Directory.EnumerateFiles(searchBase, "*.dat", option)
            .Where(x => templates.Any(y => string.Equals(y.FileName, Path.GetFileName(x), StringComparison.InvariantCultureIgnoreCase)))
            .ToList();

        if (list.IsEmpty()) return null;

        // Returns the folder of the first matching .dat file; folders of later matches are
        // ignored.
        return list.Select(Path.GetDirectoryName).FirstOrDefault(x => x != null);
    }

    public static bool IsValidDirectory(string? directory, HitVoiceV3UseMode mode)
    {
        // Unlike FindV3VoiceDir, which needs any one template file, this requires every template
        // file to exist in the directory; a null directory fails Directory.Exists first.
        return Directory.Exists(directory) && HitVoiceV3Infos.GetTemplates(mode).All(x => File.Exists(Path.Combine(directory, x.FileName)));
    }

    public static bool IsValidDll(string? file)
    {
        return File.Exists(file) && IsV3Dll(file);
    }
}
