/*
 * Tests the file list through FileListFixture, which writes files into a temporary folder, opens
 * them as items and exposes the selector, playlist IO, options and registry. Playlist tests save
 * with one fixture and load into a second, so only the written JSON carries over. The last test
 * runs the built program through Start and expects a run with no arguments to print what the
 * previous run in the same folder left.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using Cydevex.Documents.DataModel.Text;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Languages;
using Cydevex.Extensions.Location;
using Cydevex.JukeDoX.FileList;
using Cydevex.JukeDoX.FileList.Setting;

namespace Cydevex.Tests;

public class FileListTests
{
    // F4
    [Fact]
    public async Task CollectionAddsInsertsRemovesAndMovesByItsRules()
    {
        using var f = new FileListFixture();
        var a = await f.Open(f.Write("a.txt", "a"));
        var b = await f.Open(f.Write("b.txt", "b"));
        var c = await f.Open(f.Write("c.txt", "c"));
        var d = await f.Open(f.Write("d.txt", "d"));
        using var list = new FileListItemCollection();

        // Duplicates inside one call are skipped rather than failing it: a, a, d yields [a, d] and
        // true.
        Assert.True(list.TryAdd(a, a, d));
        // An item already in the list is refused, so the call returns false and nothing changes.
        Assert.False(list.TryAdd(a));
        // Inserting at index 1 of [a, d] places b and c before d; the second b is dropped.
        Assert.True(list.TryInsert(1, b, c, b));
        Assert.Equal([a, b, c, d], list);

        // Move shifts by an offset and fails when the target leaves the list: a at index 0 by -1
        // and d at index 3 by +1 are refused, while d by -3 lands at index 0.
        Assert.False(list.Move(a, -1));
        Assert.False(list.Move(d, 1));
        Assert.True(list.Move(d, -3));
        Assert.Equal([d, a, b, c], list);

        // Removal is by instance: another item of the same file is not in the list.
        using var g = new FileListFixture();
        Assert.False(list.TryRemove(await g.Open(a.DocumentOrigin.FilePath)));
        Assert.True(list.TryRemove(a, b));
        Assert.Equal([d, c], list);
    }

    [Fact]
    public async Task SelectionFlagsFollowTheItems()
    {
        using var f = new FileListFixture();
        using var list = new FileListItemCollection();
        // With no items nothing is selected, yet AllSelected reads true because no item is
        // unselected.
        Assert.False(list.AnySelected.Value);
        Assert.True(list.AllSelected.Value);
        var a = await f.Open(f.Write("a.txt", "a"));
        var b = await f.Open(f.Write("b.txt", "b"));
        list.TryAdd(a, b);

        // The flags follow each item's own Selected value, with no call on the list.
        b.Selected.Value = true;
        Assert.True(list.AnySelected.Value);
        Assert.False(list.AllSelected.Value);
        Assert.Equal([b], list.SelectedItems());

        a.Selected.Value = true;
        Assert.True(list.AllSelected.Value);

        // A removal alone updates both flags.
        a.Selected.Value = false;
        // Removing the only unselected item leaves b alone and selected, so AllSelected turns
        // true; removing b then empties the list.
        Assert.True(list.TryRemove(a));
        Assert.True(list.AllSelected.Value);
        Assert.True(list.TryRemove(b));
        Assert.False(list.AnySelected.Value);
    }

    // F5, F6
    [Fact]
    public async Task PlaylistKeepsEveryItemAndTheSelection()
    {
        using var f = new FileListFixture();
        var a = await f.Open(f.Write("a.txt", "a"));
        var b = await f.Open(f.Write("b.txt", "b"));
        a.Language.Value = new LanguageTag("en-US");
        f.Selector.Select(b);

        // Save writes one JSON object per item in list order, with the Selected flag and the
        // edited-file path read below.
        f.Io.Save();

        var saved = JsonNode.Parse(File.ReadAllText(f.PlayList))!.AsArray();
        Assert.Equal([false, true], saved.Select(x => (bool)x!["Selected"]!));
        Assert.Equal(b.SavePath.Value?.ToString(), (string?)saved[1]!["EditedFile"]);

        using var g = new FileListFixture();
        // Pointing the second fixture at the first one's playlist makes LoadAsync read exactly
        // what was saved.
        g.Option.CurrentValue = g.Option.CurrentValue with { DefaultPlayList = SpecialPath.FromPath(f.PlayList) };
        await g.Io.LoadAsync(CancellationToken.None);

        Assert.Equal(["a", "b"], g.Items.Select(x => x.Name.Value));
        Assert.Equal("en-US", g.Items[0].Language.Value.Name);
        Assert.Same(g.Items[1], g.Selector.Selected.Value);
        Assert.True(g.Items[0].OverWriting.Value);
    }

    /// <summary>
    /// Null writes no playlist file; the others are empty text, an object instead of an array, and
    /// an array of a number, an entry without a path, a missing file and a placeholder A replaced
    /// by the real file's path.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("{\"Path\": 1}")]
    [InlineData("[1, {\"Selected\": true}, {\"Path\": {\"FilePath\": \"/nowhere/x.txt\"}}, {\"Path\": {\"FilePath\": \"A\"}}]")]
    public async Task PlaylistSkipsWhatItCannotOpen(string? content)
    {
        using var f = new FileListFixture();
        var path = f.Write("a.txt", "a");
        if (content is not null) File.WriteAllText(f.PlayList, content.Replace("\"A\"", $"\"{path}\""));

        await f.Io.LoadAsync(CancellationToken.None);

        // Only the placeholder entry opens, giving one item; the Selected flag sits on an entry
        // that opens nothing, so nothing is selected.
        Assert.Equal(content?.Contains("\"A\"") == true ? 1 : 0, f.Items.Count);
        Assert.Null(f.Selector.Selected.Value);
    }

    // F7
    [Fact]
    public async Task DocumentSelectorFollowsTheSelectedItem()
    {
        using var f = new FileListFixture();
        // The blank line splits this text into chapters, with Chapters[1] holding two.
        var a = await f.Open(f.Write("a.txt", "one\n\ntwo"));
        var b = await f.Open(f.Write("b.txt", "only"));
        using var selector = new DocumentSelector(f.Selector);
        Assert.Null(selector.SelectedDocument.Value);

        f.Selector.Select(a);
        var data = (TextDocumentData)a.Data.Value!;
        Assert.Same(data, selector.SelectedDocument.Value);
        Assert.Same(data.AllChapter, selector.SelectedChapter.Value);

        selector.SelectChapter(data.Chapters[1]);
        Assert.Equal("two", selector.SelectedChapter.Value!.Text);
        // Clearing the chapter falls back to the document's AllChapter rather than null.
        selector.SelectChapter(null);
        Assert.Same(data.AllChapter, selector.SelectedChapter.Value);

        // Switching items replaces the chapter with the new document's text, and deselecting
        // clears it.
        f.Selector.Select(b);
        Assert.Equal("only", selector.SelectedChapter.Value!.Text);
        f.Selector.Select(null);
        Assert.Null(selector.SelectedChapter.Value);
    }

    // F8
    [Fact]
    public void SettingsStartAtDefaultsAndAChangeIsSavedAndPublished()
    {
        using var f = new FileListFixture();
        // An owner over a separate registry file shows the defaults and is not reached by changes
        // through the fixture's registry.
        var owner = new FileListOptionOwner(new Cydevex.Extensions.Options.JsonSettingRegistry(SpecialPath.FromPath(Path.Combine(f.Folder, "other.json"))));
        Assert.False(owner.CurrentValue.SelectNewOpenedFile);
        Assert.Equal(10, owner.CurrentValue.MostRecentlyUsedCollectionCapacity);
        var published = new List<bool>();
        using var _ = owner.Subscribe(x => published.Add(x.SelectNewOpenedFile));

        f.Option.CurrentValue = f.Option.CurrentValue with { SelectNewOpenedFile = true };
        owner.CurrentValue = owner.CurrentValue with { SelectNewOpenedFile = true };

        // Subscribing publishes the current false at once, then true after this owner's own
        // change; the change through f.Option adds nothing.
        Assert.Equal([false, true], published);
        // A fresh owner over the fixture's registry reads the change back, so setting CurrentValue
        // stores it.
        Assert.True(new FileListOptionOwner(f.Registry).CurrentValue.SelectNewOpenedFile);
        Assert.Equal(f.PlayList, new FileListOptionOwner(f.Registry).CurrentValue.DefaultPlayList.Path);
    }

    /// <summary>
    /// The last line the program is expected to print; it ends with the status the voice tests
    /// expect under HitVoiceV3UseMode.None.
    /// </summary>
    private const string Voice = "法人向け高品質日本語音声: この製品グレードではサポートされていません。";

    // F10
    [Fact]
    public void ProgramOpensRestoresAndSelectsFiles()
    {
        using var f = new FileListFixture();
        f.Write("a.txt", "first\n\nsecond");
        f.Write("b.txt", "b");

        // Each item prints as name, language, selected or -, and full path, separated by tabs.
        Assert.Equal(["a\tja-JP\t-\t" + Path.Combine(f.Folder, "a.txt"), "b\tja-JP\t-\t" + Path.Combine(f.Folder, "b.txt"), Voice], Start(f, "a.txt", "b.txt"));
        Assert.Equal(Start(f, "a.txt", "b.txt"), Start(f));

        Directory.CreateDirectory(Path.Combine(f.Folder, "Parameters"));
        // With SelectNewOpenedFile on, the opened a.txt is selected and its lines first, an empty
        // line and second are printed; b stays listed from earlier runs.
        File.WriteAllText(Path.Combine(f.Folder, "Parameters", "Setting.json"), "{\"FileListOption\": {\"SelectNewOpenedFile\": true}}");
        var selected = Start(f, "a.txt");
        Assert.Equal(["a\tja-JP\tselected\t" + Path.Combine(f.Folder, "a.txt"), "b\tja-JP\t-\t" + Path.Combine(f.Folder, "b.txt"), "first", "", "second", Voice], selected);
        Assert.Equal(selected, Start(f));
    }

    private static string[] Start(FileListFixture f, params string[] args)
    {
        // The fixture folder is the working directory, so relative file arguments resolve there.
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = f.Folder, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(typeof(Cydevex.JukeDoX.Program).Assembly.Location);
        foreach (var arg in args) info.ArgumentList.Add(arg);
        // Any per-user data path taken from HOME falls inside the fixture's folder rather than the
        // real home.
        info.Environment["HOME"] = Path.Combine(f.Folder, "home");
        info.Environment.Remove("XDG_DATA_HOME");
        using var process = Process.Start(info)!;
        // Output is read to its end before waiting, so the child cannot block on a full pipe while
        // the test waits for its exit.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output.TrimEnd('\n').Split('\n');
    }
}
