/*
 * Builds the file list and its services by hand against one settings file in the working
 * directory. It restores the saved playlist before opening command-line files, so those join it,
 * and prints each item with its language, selection mark and save path, followed by the selected
 * chapter. It then reports the voice engine's status, saves the playlist and disposes everything.
 */
using Cydevex.Documents.DataModel.Loading;
using Cydevex.Documents.DataModel.Text;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Location;
using Cydevex.Extensions.Options;
using Cydevex.JukeDoX.FileList;
using Cydevex.JukeDoX.FileList.Setting;
using Cydevex.Stubs.Licence;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice3;

namespace Cydevex.JukeDoX;

/// <summary>
/// Joins the file list as the reader's window would: restores the playlist, opens the files named
/// on the command line, prints the list and the selected chapter, starts the voice engine and prints
/// its status, and saves the playlist.
/// </summary>
public static class Program
{
    public static async Task Main(string[] args)
    {
        // Resolves against the working directory, so Parameters/Setting.json depends on where the
        // program is started.
        var registry = new JsonSettingRegistry(new SpecialPath(SpecialPath.Current, Path.Combine("Parameters", "Setting.json")));
        var fileListOption = new FileListOptionOwner(registry);
        var collection = new FileListItemCollection();
        var selector = new FileListSelector();
        var factory = new FileListItemFactory(collection, selector, fileListOption,
            new FileDataLoaderProvider(new TextFileLoader()), new TextModifiedFileSerializer(), new DocumentLoadOptionOwner(registry),
            new ConsoleDocumentSaveFileDialog(), new ConsoleDocumentReloadDialog());
        var ioService = new FileListIoService(fileListOption, collection, factory, selector);
        var documentSelector = new DocumentSelector(selector);

        // Loads the saved list first; for a file already in it, OpenOnReloadAsync returns the
        // existing item instead of adding a duplicate.
        await ioService.LoadAsync(CancellationToken.None);
        foreach (var file in args)
        {
            // Relative arguments are made absolute, so "./a.txt" and "a.txt" give the same origin.
            await factory.OpenOnReloadAsync(Path.GetFullPath(file).AsFilePath(), CancellationToken.None);
        }

        foreach (var item in collection)
        {
            var selected = selector.Selected.Value == item ? "selected" : "-";
            Console.WriteLine($"{item.Name.Value}\t{item.Language.Value}\t{selected}\t{item.SavePath.Value}");
        }
        if (documentSelector.SelectedChapter.Value is { } chapter)
        {
            Console.WriteLine(chapter.Text);
        }

        // Shares the same settings registry and keeps its dictionary in its own JSON file next to
        // Setting.json.
        var voices = new HitVoiceV3SynthesizeSystem(new StandInHitVoiceV3FunctionLock(), new HitVoiceV3EngineConfigOwner(registry),
            new HitVoiceSettingOwner(registry), new HitVoiceDataStoreProvider(new SpecialPath(SpecialPath.Current, Path.Combine("Parameters", "HitVoiceDictionary.json"))));
        Console.WriteLine($"{voices.EngineName}: {voices.Status.Value}");

        // Saves while the items still hold their state, before anything is disposed.
        ioService.Save();
        voices.Dispose();
        documentSelector.Dispose();
        // ToArray copies the collection first, so the loop does not enumerate it while items are
        // disposed; the collection goes last.
        foreach (var item in collection.ToArray()) item.Dispose();
        collection.Dispose();
    }
}
