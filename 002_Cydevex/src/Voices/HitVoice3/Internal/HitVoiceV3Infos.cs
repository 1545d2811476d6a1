/*
 * Maps each voice use mode to a fixed list of voice templates, then turns those templates into
 * voice infos for the data files that exist in a given directory. GetTemplates picks the list,
 * AllVoiceNames reads names from the ten-voice list, and GetVoices pairs each template with a file
 * path and drops templates whose file is absent. The templates are static, immutable records
 * shared by every call.
 */
using Cydevex.Voices.HitVoice.Setting;

namespace Cydevex.Voices.HitVoice3.Internal;

public static class HitVoiceV3Infos
{
    /// <summary>
    /// Each template holds a number, standard number, short name, full name, compact flag and data
    /// file name; each compact entry reuses its full entry's standard number, e.g. numbers 2 and 8
    /// both carry 0.
    /// </summary>
    private static readonly HitVoiceInfoTemplate ツバキ = new HitVoiceInfoTemplate(0, 0, "ツバキ", "ツバキ", false, "hvf22k.dat");

    private static readonly HitVoiceInfoTemplate ツバキ_コンパクト = new HitVoiceInfoTemplate(2, 0, "ツバキ", "ツバキコンパクト版",true, "hv2swd.dat");

    private static readonly HitVoiceInfoTemplate ツバキ_コンパクト5MB = new HitVoiceInfoTemplate(8, 0, "ツバキ", "ツバキコンパクト版5MB", true, "hv8swd.dat");

    private static readonly HitVoiceInfoTemplate ダイスケ = new HitVoiceInfoTemplate(1, 1, "ダイスケ", "ダイスケ", false, "hvm22k.dat");

    private static readonly HitVoiceInfoTemplate ダイスケ_コンパクト = new HitVoiceInfoTemplate(3, 1, "ダイスケ", "ダイスケコンパクト版", true, "hv3swd.dat");

    private static readonly HitVoiceInfoTemplate ダイスケ_コンパクト5MB = new HitVoiceInfoTemplate(36, 1, "ダイスケ", "ダイスケコンパクト版5MB", true, "hv36swd.dat");

    private static readonly HitVoiceInfoTemplate アキラ = new HitVoiceInfoTemplate(15, 15, "アキラ", "アキラ", false, "hv15swd.dat");

    private static readonly HitVoiceInfoTemplate アキラ_コンパクト = new HitVoiceInfoTemplate(16, 15, "アキラ", "アキラコンパクト版", true, "hv16swd.dat");

    private static readonly HitVoiceInfoTemplate キョウコ = new HitVoiceInfoTemplate(25, 25, "キョウコ", "キョウコ", false, "hv25swd.dat");

    private static readonly HitVoiceInfoTemplate キョウコ_コンパクト = new HitVoiceInfoTemplate(26, 25, "キョウコ", "キョウココンパクト版", true, "hv26swd.dat");

    private static readonly HitVoiceInfoTemplate ケンタ = new HitVoiceInfoTemplate(45, 45, "ケンタ", "ケンタ", false, "hv45swd.dat");

    private static readonly HitVoiceInfoTemplate ケンタ_コンパクト = new HitVoiceInfoTemplate(46, 45, "ケンタ", "ケンタコンパクト版", true, "hv46swd.dat");

    private static readonly HitVoiceInfoTemplate ショウゾウ = new HitVoiceInfoTemplate(35, 35, "ショウゾウ", "ショウゾウ", false, "hv35swd.dat");

    private static readonly HitVoiceInfoTemplate ショウゾウ_コンパクト = new HitVoiceInfoTemplate(9, 35, "ショウゾウ", "ショウゾウコンパクト版", true, "hv9swd.dat");

    private static readonly HitVoiceInfoTemplate シンジ = new HitVoiceInfoTemplate(40, 40, "シンジ", "シンジ", false, "hv40swd.dat");

    private static readonly HitVoiceInfoTemplate シンジ_コンパクト = new HitVoiceInfoTemplate(41, 40, "シンジ", "シンジコンパクト版", true, "hv41swd.dat");

    private static readonly HitVoiceInfoTemplate ノゾミ = new HitVoiceInfoTemplate(30, 30, "ノゾミ", "ノゾミ", false, "hv30swd.dat");

    private static readonly HitVoiceInfoTemplate ノゾミ_コンパクト = new HitVoiceInfoTemplate(31, 30, "ノゾミ", "ノゾミコンパクト版", true, "hv31swd.dat");

    private static readonly HitVoiceInfoTemplate ユウ = new HitVoiceInfoTemplate(10, 10, "ユウ", "ユウ", false, "hv10swd.dat");

    private static readonly HitVoiceInfoTemplate ユウ_コンパクト = new HitVoiceInfoTemplate(11, 10, "ユウ", "ユウコンパクト版", true, "hv11swd.dat");

    private static readonly HitVoiceInfoTemplate リエ = new HitVoiceInfoTemplate(20, 20, "リエ", "リエ", false, "hv20swd.dat");

    private static readonly HitVoiceInfoTemplate リエ_コンパクト = new HitVoiceInfoTemplate(21, 20, "リエ", "リエコンパクト版", true, "hv21swd.dat");
    
    /// <summary>
    /// Reads names from the ten-voice list whatever the current mode or files present, so it always
    /// yields ten distinct names.
    /// </summary>
    public static IEnumerable<string> AllVoiceNames() => GetTemplates(HitVoiceV3UseMode.Use10).Select(x => x.Name);

    /// <summary>
    /// Lazy iterator: the disk is not touched until enumeration, and each new enumeration checks
    /// the files again.
    /// </summary>
    public static IEnumerable<HitVoiceInfo> GetVoices(string directory, HitVoiceV3UseMode mode)
    {
        foreach (var template in GetTemplates(mode))
        {
            var path = Path.Combine(directory, template.FileName);

            // A missing file only skips that voice, so a directory with none of the files yields
            // an empty sequence, not an error.
            if (!File.Exists(path))
                continue;

            // Only the template's short Name is dropped; FullName, the path and the remaining
            // fields pass through.
            yield return new HitVoiceInfo(template.Number, template.FullName, path, template.StandardNumber, template.IsCompact);
        }
    }

    /// <summary>
    /// Modes other than Use10 and Use2, including None, fall through both branches and yield
    /// nothing.
    /// </summary>
    internal static IEnumerable<HitVoiceInfoTemplate> GetTemplates(HitVoiceV3UseMode mode)
    {
        if (mode is HitVoiceV3UseMode.Use10)
        {
            // This order is the order callers see from AllVoiceNames and GetVoices.
            yield return ツバキ;
            yield return ダイスケ;
            yield return ユウ;
            yield return アキラ;
            yield return リエ;
            yield return キョウコ;
            yield return ノゾミ;
            yield return ショウゾウ;
            yield return シンジ;
            yield return ケンタ;
        }
        else if (mode is HitVoiceV3UseMode.Use2)
        {
            // Use2 offers the same first two voices as Use10, in the same order.
            yield return ツバキ;
            yield return ダイスケ;
        }
    }

    internal sealed record HitVoiceInfoTemplate(int Number, int StandardNumber, string Name, string FullName, bool IsCompact, string FileName);
}
