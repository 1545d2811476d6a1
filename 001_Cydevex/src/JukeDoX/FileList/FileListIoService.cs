/*
 * Saves the file list as a JSON array to the DefaultPlayList path and restores it from there.
 * LoadAsync reads the array and rebuilds each entry whose "Path" holds an existing DocumentOrigin,
 * using the factory's OpenSavedAsync. After the whole array is read, it selects the last rebuilt
 * entry marked "Selected". Save writes every factory item through ToJsonObject and marks the one
 * matching the selector's current item. Both methods log any exception through _logger instead of
 * throwing it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Logging;
using Cydevex.JukeDoX.FileList.Factory;
using Cydevex.JukeDoX.FileList.Setting;
using Cydevex.SourceGenerators.Logging;
using ZLogger;

namespace Cydevex.JukeDoX.FileList
{
    [Logging]
    public sealed partial class FileListIoService : IFileListSaveService, IFileListLoadService
    {
        private readonly IOptionsMonitor<FileListOption> _optionsMonitor;
        private readonly FileListItemFactory _factory;
        private readonly FileListSelector _fileListSelector;

        private readonly JsonSerializerOptions _options = new()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            WriteIndented = true,
        };

        public FileListIoService(
            IOptionsMonitor<FileListOption> optionsMonitor,
            FileListItemCollection collection,
            FileListItemFactory factory,
            FileListSelector fileListSelector
        )
        {
            _optionsMonitor = optionsMonitor;
            _factory = factory;
            _fileListSelector = fileListSelector;
        }

        public async ValueTask LoadAsync(CancellationToken cancellationToken)
        {
            try
            {
                // Read from the monitor on each call, so a changed path takes effect on the next
                // load.
                var path = _optionsMonitor.CurrentValue.DefaultPlayList.Path;
                if (File.Exists(path))
                {
                    var stream = File.OpenRead(path);
                    await using (stream)
                    {
                        // An empty file returns with nothing loaded, because parsing zero bytes
                        // would throw.
                        if (stream.Length > 0)
                        {
                            FileListItem? selectedItem = null;
                            // A top-level value that is not an array loads nothing and selects
                            // nothing.
                            if (await JsonNode.ParseAsync(stream, cancellationToken: cancellationToken) is JsonArray array)
                            {
                                foreach(var item in array)
                                {
                                    // Entries that are not objects or have no "Path" property are
                                    // skipped without logging.
                                    if(item is JsonObject jsonObject
                                        && jsonObject.TryGetPropertyValue("Path", out var pathNode)
                                    )
                                    {
                                        // Origins whose Exists is false are skipped, so documents
                                        // that have since gone missing are not reopened.
                                        if(JsonSerializer.Deserialize<DocumentOrigin>(pathNode) is { Exists: true } origin)
                                        {
                                            // When the factory returns null, the entry's
                                            // "Selected" flag is ignored.
                                            if (await _factory.OpenSavedAsync(origin, jsonObject, cancellationToken) is { } openedItem)
                                            {
                                                if (jsonObject.TryGetPropertyValue("Selected", out var selectedNode))
                                                {
                                                    // If several entries are marked true, the last one
                                                    // rebuilt wins, because selectedItem is overwritten
                                                    // each time.
                                                    if (JsonSerializer.Deserialize<bool>(selectedNode))
                                                    {
                                                        selectedItem = openedItem;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Select runs once, after every entry has been processed.
                            if (selectedItem is not null)
                            {
                                _fileListSelector.Select(selectedItem);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Bad JSON, failed deserialization and cancellation all end here; selectedItem is
                // then never applied, so nothing is selected.
                _logger.OnError()?.ZLogError(e, $"");
            }
        }

        public void Save()
        {
            try
            {
                // Every item is serialized before File.Create runs, so if ToJsonObject throws, the
                // existing file is left unchanged; the flag is true for the item that compares
                // equal to the selector's current value.
                var array = new JsonArray(_factory.Items.Select(x =>
                    x.ToJsonObject( _options, _fileListSelector.Selected.Value == x )
                ).ToArray());

                // File.Create truncates any existing file at this path.
                using var stream = File.Create(_optionsMonitor.CurrentValue.DefaultPlayList.Path);
                using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
                {
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                    Indented = true,
                });
                // The using declarations dispose the writer before the stream, which flushes the
                // buffered JSON into the file before it closes.
                array.WriteTo(writer, _options);
            }
            catch (Exception e)
            {
                _logger.OnError()?.ZLogError(e, $"");
            }
        }
    }
}
