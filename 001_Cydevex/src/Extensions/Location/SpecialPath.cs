using System.Text.Json.Serialization;
using Cydevex.Extensions.BaseLibrary;

namespace Cydevex.Extensions.Location;

/// <summary>
/// A path relative to a well-known root; an empty Root takes Relative as it is.
/// </summary>
public sealed record SpecialPath(string Root, string Relative = "")
{
    public const string LocalUserDocuments = nameof(LocalUserDocuments);
    public const string LocalAppDataSetting = nameof(LocalAppDataSetting);
    public const string Current = nameof(Current);

    public static SpecialPath FromPath(string fullPath) => new("", fullPath);

    /// <summary>
    /// The full path; under LocalAppDataSetting the folder that holds it is created.
    /// </summary>
    [JsonIgnore]
    public string Path
    {
        get
        {
            var path = System.IO.Path.GetFullPath(Root switch
            {
                LocalUserDocuments => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), Relative),
                LocalAppDataSetting => System.IO.Path.Combine(Directories.UserAppLocal, Relative),
                Current => System.IO.Path.Combine(Environment.CurrentDirectory, Relative),
                _ => Relative,
            });
            if (Root == LocalAppDataSetting && System.IO.Path.GetDirectoryName(path) is { } folder)
            {
                Directory.CreateDirectory(folder);
            }
            return path;
        }
    }
}
