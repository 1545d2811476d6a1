using System.Text.Json.Nodes;
using Microsoft.Extensions.Options;
using Cydevex.Documents.DataModel.Loading;
using Cydevex.Extensions.IO;
using Cydevex.JukeDoX.FileList.Factory;
using Cydevex.JukeDoX.FileList.Setting;

namespace Cydevex.JukeDoX.FileList;

/// <summary>
/// Makes the file list's items, initializes them and adds them to Items.
/// </summary>
public sealed class FileListItemFactory(
    FileListItemCollection items,
    FileListSelector fileListSelector,
    IOptionsMonitor<FileListOption> fileListOption,
    FileDataLoaderProvider loaderProvider,
    IModifiedFileSerializer modifiedFileSerializer,
    IOptionsMonitor<DocumentLoadOption> loadOption,
    IDocumentSaveFileDialog documentSaveFileDialog,
    IDocumentReloadDialog documentReloadDialog)
{
    public FileListItemCollection Items { get; } = items;

    /// <summary>
    /// Opens a playlist entry with its stored options; null when the list already holds it.
    /// </summary>
    public async ValueTask<FileListItem?> OpenSavedAsync(DocumentOrigin origin, JsonObject jsonObject, CancellationToken cancellationToken)
    {
        var item = Create(origin, new FileListItemServiceFactoryOptions(jsonObject));
        await item.Initialize(cancellationToken);
        if (Items.TryAdd(item)) return item;
        item.Dispose();
        return null;
    }

    /// <summary>
    /// Opens a file as an item that saves over it. When the list already holds the file, that
    /// item is the one returned (and selected).
    /// </summary>
    public async ValueTask<FileListItem> OpenOnReloadAsync(FilePath path, CancellationToken cancellationToken)
    {
        var item = Create(new DocumentOrigin(path), new FileListItemServiceFactoryOptions(new JsonObject()) { Overwrite = true });
        await item.Initialize(cancellationToken);
        if (!Items.TryAdd(item))
        {
            item.Dispose();
            item = Items.First(x => x.DocumentOrigin.Equals(item.DocumentOrigin));
        }
        if (fileListOption.CurrentValue.SelectNewOpenedFile) fileListSelector.Select(item);
        return item;
    }

    private FileListItem Create(DocumentOrigin origin, FileListItemServiceFactoryOptions options) =>
        new(origin, loaderProvider, modifiedFileSerializer, loadOption, documentSaveFileDialog, documentReloadDialog, this, options);
}
