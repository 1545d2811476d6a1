using System.Text.Json.Serialization;

namespace Cydevex.Extensions.IO;

/// <summary>
/// Where a document comes from: a file, or an entry (InnerPath) inside a container file.
/// </summary>
public sealed record DocumentOrigin(string FilePath, string? InnerPath = null)
{
    [JsonIgnore]
    public string FileNameWithoutExtension => Path.GetFileNameWithoutExtension(InnerPath ?? FilePath);

    [JsonIgnore]
    public bool Exists => File.Exists(FilePath);
}
