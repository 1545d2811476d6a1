/*
 * Checks how file list items open, save and reload plain text files through FileListFixture. The
 * tests cover which file is loaded and becomes the save path, and whether saving overwrites the
 * file or asks for a path. They also cover how a saved playlist restores an item, and how each
 * reload answer treats an item that has an edited copy. Reloads finish after the call that starts
 * them, so those tests poll with Until.
 */
using System.Text.Json.Nodes;
using Cydevex.Documents.DataModel;
using Cydevex.Documents.DataModel.Loading;
using Cydevex.Documents.DataModel.Text;
using Cydevex.Extensions.IO;
using Cydevex.JukeDoX.FileList;
using static Cydevex.Tests.FileListFixture;

namespace Cydevex.Tests;

public class FileListItemTests
{
    // F1
    [Fact]
    public async Task OpenedPlainFileIsLoadedAndSavesOverItself()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "one\n\ntwo");

        // A plain file opened directly is its own save path: its name has no extension,
        // OverWriting is on and nothing needs saving yet.
        var item = await f.Open(path);

        Assert.Equal("a", item.Name.Value);
        Assert.Equal("one\n\ntwo", TextOf(item));
        Assert.Equal(path, item.SavePath.Value?.ToString());
        Assert.True(item.OverWriting.Value);
        Assert.False(item.NeedSave.Value);
    }

    [Fact]
    public async Task ReadableEditedCopyIsPreferredOverTheOriginal()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "original");
        var copy = f.Write("copy.txt", "edited");

        // Restoring with a saved state whose EditedFile names a readable file loads that copy
        // instead of the original and saves to it.
        var item = await f.Factory.OpenSavedAsync(new DocumentOrigin(path), new JsonObject { ["EditedFile"] = copy }, CancellationToken.None);

        Assert.Equal("edited", TextOf(item!));
        Assert.Equal(copy, item!.SavePath.Value?.ToString());
        Assert.False(item.OverWriting.Value);
    }

    [Fact]
    public async Task HighestPriorityLoaderLoadsAndEarliestWinsATie()
    {
        // The priorities are 1, 5 and 5: the highest wins, and between the two fives the one
        // passed first wins.
        using var f = new FileListFixture(new FixedLoader(1, "low"), new FixedLoader(5, "high"), new FixedLoader(5, "later"));

        var item = await f.Factory.OpenSavedAsync(new DocumentOrigin(f.Write("a.txt", "file")), [], CancellationToken.None);

        Assert.Equal("high", TextOf(item!));
        // Not overwrite-compatible: the file does not become its own save path.
        Assert.False(item!.OverWriting.Value);
    }

    // F2
    [Fact]
    public async Task EditsAreSavedInPlace()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "one");
        var item = await f.Open(path);

        ((TextDocumentData)item.Data.Value!).Text = "changed";
        // Changing the text alone makes the item need saving; the save then writes back to the
        // same path without asking the dialog.
        Assert.True(item.NeedSave.Value);
        await item.SaveAsync(CancellationToken.None);

        Assert.Equal("changed", File.ReadAllText(path));
        Assert.False(item.NeedSave.Value);
        Assert.Null(f.SaveFile.AskedDirectory);
    }

    [Fact]
    public async Task WithTheFileGoneTheDialogPathIsUsedKeptAndRestored()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "one");
        var item = await f.Open(path);
        // With the file gone, saving cannot overwrite it, so it asks the dialog, which opens in
        // the file's own folder.
        File.Delete(path);
        ((TextDocumentData)item.Data.Value!).Text = "changed";
        var copy = Path.Combine(f.Folder, "copy.txt");
        f.SaveFile.Answer = (FilePath)copy;

        await item.SaveAsync(CancellationToken.None);

        Assert.Equal(f.Folder, f.SaveFile.AskedDirectory);
        Assert.Equal("changed", File.ReadAllText(copy));
        Assert.Equal(copy, item.SavePath.Value?.ToString());
        Assert.False(item.NeedSave.Value);

        // Io.Save records the item in the playlist. Rewriting the original and removing the item
        // then shows that loading restores the edited copy rather than the original.
        f.Io.Save();
        File.WriteAllText(path, "one");
        f.Items.TryRemove(item);
        await f.Io.LoadAsync(CancellationToken.None);

        var restored = Assert.Single(f.Items);
        Assert.Equal(copy, restored.SavePath.Value?.ToString());
        Assert.Equal("changed", TextOf(restored));
    }

    [Fact]
    public async Task CancelledSaveDialogChangesNothing()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "one");
        var item = await f.Open(path);
        File.Delete(path);
        ((TextDocumentData)item.Data.Value!).Text = "changed";

        // SaveFile.Answer is left null, so the dialog returns no path.
        await item.SaveAsync(CancellationToken.None);

        Assert.NotNull(f.SaveFile.AskedDirectory);
        Assert.Equal(path, item.SavePath.Value?.ToString());
        Assert.True(item.NeedSave.Value);
        Assert.False(File.Exists(path));
    }

    // F3
    [Fact]
    public async Task ReloadCancelKeepsTheEditedCopy()
    {
        using var f = new FileListFixture();
        var (item, _, copy) = await OpenWithCopy(f, ReloadOption.Cancel);

        // The item saves to a copy, so the reload asks the dialog; Cancel leaves the copy, the
        // save path and the text as they were.
        item.Reload();

        Assert.Equal(1, f.Reload.Asked);
        Assert.Equal(copy, item.SavePath.Value?.ToString());
        Assert.Equal("edited", TextOf(item));
    }

    [Fact]
    public async Task ReloadLoadsTheOriginalAgain()
    {
        using var f = new FileListFixture();
        var (item, path, _) = await OpenWithCopy(f, ReloadOption.Reload);

        item.Reload();

        // Reload only starts the work, so the result is polled; the original becomes the save path
        // again and no new item is added.
        await Until(() => item.SavePath.Value?.ToString() == path && TextOf(item) == "original");
        Assert.True(item.OverWriting.Value);
        Assert.Single(f.Items);
    }

    [Fact]
    public async Task SaveAndReloadAlsoOpensTheCopyAsItsOwnItem()
    {
        using var f = new FileListFixture();
        var (item, path, copy) = await OpenWithCopy(f, ReloadOption.SaveAndReload);

        item.Reload();

        // Besides reloading the original, the edited copy is added to the list as a second item,
        // with the copy as its origin.
        await Until(() => f.Items.Count == 2 && item.SavePath.Value?.ToString() == path && TextOf(item) == "original");
        Assert.Equal(copy, f.Items[1].DocumentOrigin.FilePath);
        Assert.Equal("edited", TextOf(f.Items[1]));
    }

    [Fact]
    public async Task ReloadOfAnOverwritingItemAsksNothing()
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "one");
        var item = await f.Open(path);
        // An item that overwrites its own file reloads the new content without asking.
        File.WriteAllText(path, "two");

        item.Reload();

        await Until(() => TextOf(item) == "two");
        Assert.Equal(0, f.Reload.Asked);
    }

    /// <summary>
    /// Sets the reload answer before opening the original with an edited copy, so the dialog's
    /// answer is ready when a reload asks.
    /// </summary>
    private static async Task<(FileListItem item, string path, string copy)> OpenWithCopy(FileListFixture f, ReloadOption answer)
    {
        var path = f.Write("a.txt", "original");
        var copy = f.Write("copy.txt", "edited");
        f.Reload.Answer = answer;
        var item = await f.Factory.OpenSavedAsync(new DocumentOrigin(path), new JsonObject { ["EditedFile"] = copy }, CancellationToken.None);
        return (item!, path, copy);
    }

    /// <summary>
    /// Accepts every origin and returns its fixed text whatever the file holds, so the text shows
    /// which loader won.
    /// </summary>
    private sealed class FixedLoader(int priority, string text) : IFileDataLoader
    {
        public int Priority => priority;
        public LoaderCompatibility Compatibility { get; } = new(false);
        public bool CanLoad(DocumentOrigin origin) => true;
        public ValueTask<IDocumentData?> Load(DocumentOrigin origin, CancellationToken cancellationToken) =>
            ValueTask.FromResult<IDocumentData?>(new TextDocumentData(text));
    }
}
