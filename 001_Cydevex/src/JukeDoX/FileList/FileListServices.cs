using Cydevex.Extensions.IO;

namespace Cydevex.JukeDoX.FileList;

public interface IFileListSaveService
{
    void Save();
}

public interface IFileListLoadService
{
    ValueTask LoadAsync(CancellationToken cancellationToken);
}

public enum ReloadOption
{
    Cancel,
    Reload,
    SaveAndReload,
}

/// <summary>
/// Asks where to save an edited copy; null when the user cancels.
/// </summary>
public interface IDocumentSaveFileDialog
{
    FilePath? GetSaveFile(string directory, string fileName);
}

/// <summary>
/// Asks what to do with the edited copy at path before the origin is loaded again.
/// </summary>
public interface IDocumentReloadDialog
{
    ReloadOption Confirm(DocumentOrigin origin, FilePath path);
}

/// <summary>
/// The console form of the save dialog: Enter takes the offered path, end of input cancels.
/// </summary>
public sealed class ConsoleDocumentSaveFileDialog : IDocumentSaveFileDialog
{
    public FilePath? GetSaveFile(string directory, string fileName)
    {
        var path = Path.Combine(directory, fileName);
        Console.Write($"Save as [{path}]: ");
        return Console.ReadLine() switch
        {
            null => null,
            "" => (FilePath)path,
            var line => (FilePath)Path.GetFullPath(line),
        };
    }
}

/// <summary>
/// The console form of the reload dialog: c, r or s; Enter takes Reload, end of input cancels.
/// </summary>
public sealed class ConsoleDocumentReloadDialog : IDocumentReloadDialog
{
    public ReloadOption Confirm(DocumentOrigin origin, FilePath path)
    {
        Console.Write($"Reload {origin.FilePath} over the edited copy {path}? [C]ancel, [R]eload, [S]ave and reload (R): ");
        return Console.ReadLine()?.Trim().ToLowerInvariant() switch
        {
            null or "c" => ReloadOption.Cancel,
            "s" => ReloadOption.SaveAndReload,
            _ => ReloadOption.Reload,
        };
    }
}
