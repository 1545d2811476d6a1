/*
 * Wires the file list's parts together the way the program does, inside a fresh temporary folder.
 * That folder holds the settings file, the playlist and every file a test writes, and Dispose
 * deletes it. The save and reload dialogs return whatever Answer the test has set and record that
 * they were asked, so a test can check both the outcome and whether a prompt appeared.
 */
using Cydevex.Documents.DataModel.Loading;
using Cydevex.Documents.DataModel.Text;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Location;
using Cydevex.Extensions.Options;
using Cydevex.JukeDoX.FileList;
using Cydevex.JukeDoX.FileList.Setting;

namespace Cydevex.Tests;

/// <summary>
/// The file list joined as the program joins it, in a folder of its own, with dialogs that answer
/// what the test sets.
/// </summary>
public sealed class FileListFixture : IDisposable
{
    /// <summary>
    /// Each fixture gets its own new temporary folder, and Dispose deletes it together with
    /// everything written inside it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("cydevex").FullName;
    public JsonSettingRegistry Registry { get; }
    public FileListOptionOwner Option { get; }
    public FileListItemCollection Items { get; } = new();
    public FileListSelector Selector { get; } = new();
    public SaveDialog SaveFile { get; } = new();
    public ReloadDialog Reload { get; } = new();
    public FileListItemFactory Factory { get; }
    public FileListIoService Io { get; }

    public FileListFixture(params IFileDataLoader[] loaders)
    {
        // The settings file lives in that folder, so option changes made by a test stay within it.
        Registry = new JsonSettingRegistry(SpecialPath.FromPath(Path.Combine(Folder, "Setting.json")));
        Option = new FileListOptionOwner(Registry);
        // The default playlist is moved into the folder as well; PlayList reads this path back.
        Option.CurrentValue = Option.CurrentValue with { DefaultPlayList = SpecialPath.FromPath(Path.Combine(Folder, "playlist.json")) };
        // When no loaders are given, a plain TextFileLoader is the only loader.
        Factory = new FileListItemFactory(Items, Selector, Option,
            new FileDataLoaderProvider(loaders.Length > 0 ? loaders : [new TextFileLoader()]), new TextModifiedFileSerializer(),
            new DocumentLoadOptionOwner(Registry), SaveFile, Reload);
        Io = new FileListIoService(Option, Items, Factory, Selector);
    }

    public string PlayList => Option.CurrentValue.DefaultPlayList.Path;

    public string Write(string name, string text)
    {
        var path = Path.Combine(Folder, name);
        File.WriteAllText(path, text);
        return path;
    }

    public async Task<FileListItem> Open(string path) => await Factory.OpenOnReloadAsync(path.AsFilePath(), CancellationToken.None);

    public static string TextOf(FileListItem item) => ((TextDocumentData)item.Data.Value!).Text;

    /// <summary>
    /// Polls up to 200 times at 25 ms apart, about 5 seconds in all, then asserts once more so that
    /// a condition still false fails the test.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) await Task.Delay(25);
        Assert.True(condition());
    }

    public void Dispose()
    {
        foreach (var item in Items.ToArray()) item.Dispose();
        Items.Dispose();
        Directory.Delete(Folder, true);
    }

    public sealed class SaveDialog : IDocumentSaveFileDialog
    {
        public FilePath? Answer { get; set; }
        public string? AskedDirectory { get; private set; }

        public FilePath? GetSaveFile(string directory, string fileName)
        {
            // AskedDirectory stays null until the dialog is asked, which lets a test tell whether
            // saving prompted at all; an Answer of null stands for a cancelled dialog.
            AskedDirectory = directory;
            return Answer;
        }
    }

    public sealed class ReloadDialog : IDocumentReloadDialog
    {
        public ReloadOption Answer { get; set; }
        public int Asked { get; private set; }

        public ReloadOption Confirm(DocumentOrigin origin, FilePath path)
        {
            // Counts each prompt, so a test can check that a reload asked once or not at all.
            Asked++;
            return Answer;
        }
    }
}
