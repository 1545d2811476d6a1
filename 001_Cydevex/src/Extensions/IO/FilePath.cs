/*
 * Wraps file and folder paths as value types. They convert implicitly to string, so they pass
 * straight to File and Directory calls, and explicitly from string.
 */
namespace Cydevex.Extensions.IO;

/// <summary>
/// A file path as a value; converts implicitly to its string and explicitly from one.
/// </summary>
public readonly record struct FilePath(string FullPath)
{
    public bool Exists() => File.Exists(FullPath);

    /// <summary>
    /// The path is made absolute first, so "a.txt" yields the current directory; a root path has no
    /// parent and falls back to the unchanged FullPath.
    /// </summary>
    public DirectoryPath Directory() => new(Path.GetDirectoryName(Path.GetFullPath(FullPath)) ?? FullPath);

    public override string ToString() => FullPath;

    public static implicit operator string(FilePath path) => path.FullPath;

    public static explicit operator FilePath(string path) => new(path);
}

public readonly record struct DirectoryPath(string FullPath)
{
    public bool Exists() => System.IO.Directory.Exists(FullPath);

    public override string ToString() => FullPath;

    public static implicit operator string(DirectoryPath path) => path.FullPath;

    public static explicit operator DirectoryPath(string path) => new(path);
}

public static class PathExtensions
{
    public static FilePath AsFilePath(this string path) => new(path);

    public static DirectoryPath AsDirectoryPath(this string path) => new(path);
}
