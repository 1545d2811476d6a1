/*
 * Represents one document in the file list, holding its origin, its loaded data and the path where
 * edits are saved, all exposed as reactive properties. Initialize first fetches loader candidates,
 * then prefers an existing edited file at SavePath and falls back to loading the origin only if
 * that fails. Both load routines take the shared async lock, mark Loading busy, and assign the new
 * Data before disposing the previous one. Save writes through the modified-file serializer and
 * asks for a path by dialog when none exists. ToJsonObject writes the same setting keys the
 * constructor reads back.
 */
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Notifiers;
using Cydevex.Documents.DataModel;
using Cydevex.Documents.DataModel.Loading;
using Cydevex.Extensions;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Languages;
using Cydevex.Extensions.Logging;
using Cydevex.Extensions.Threading;
using Cydevex.JukeDoX.FileList.Factory;
using Cydevex.SourceGenerators.Disposable;
using Cydevex.SourceGenerators.Logging;
using ZLogger;
using IDisposable = System.IDisposable;

namespace Cydevex.JukeDoX.FileList;

[Disposable("_d")]
[Logging("StaticLogger", "_logger")]
public sealed class FileListItem : IDisposable {
    /// <summary>
    /// These keys are used both when ToJsonObject writes settings and when the constructor reads
    /// options, so changing either value stops stored lists from restoring language or edited-file
    /// path.
    /// </summary>
    private const string LanguageSettingKey = "Language";
    private const string EditedFileSettingKey = "EditedFile";
    /// <summary>
    /// Held by TryLoad and TryLoadModifying so that two loads never replace Data at the same time.
    /// </summary>
    private readonly    AsyncLocker _locker = new AsyncLocker();
    private readonly    FileDataLoaderProvider          _loaderProvider;
    private readonly    IModifiedFileSerializer         _modifiedFileSerializer;
    private readonly    IOptionsMonitor<DocumentLoadOption> _loadOption;
    private readonly    IDocumentSaveFileDialog            _documentSaveFileDialog;
    private readonly    IDocumentReloadDialog              _documentReloadDialog;
    private readonly    FileListItemFactory                _factory;

    public FileListItem(
        DocumentOrigin                     documentOrigin,
        FileDataLoaderProvider             loaderProvider,
        IModifiedFileSerializer            modifiedFileSerializer,
        IOptionsMonitor<DocumentLoadOption> loadOption,
        IDocumentSaveFileDialog            documentSaveFileDialog,
        IDocumentReloadDialog              documentReloadDialog,
        FileListItemFactory                factory,
        FileListItemServiceFactoryOptions? options
    ) {
        _loaderProvider         = loaderProvider;
        _modifiedFileSerializer = modifiedFileSerializer;
        _loadOption             = loadOption;
        _documentSaveFileDialog = documentSaveFileDialog;
        _documentReloadDialog   = documentReloadDialog;
        _factory                = factory;
        DocumentOrigin          = documentOrigin;
        Selected                = new ReactivePropertySlim<bool>(false).AddTo(_d);
        Name                    = new ReactivePropertySlim<string>(documentOrigin.FileNameWithoutExtension).AddTo(_d);
        Loading                 = new BusyNotifier();
        Data                    = new ReactivePropertySlim<IDocumentData?>().AddTo(_d);
        // Overwrite in the options makes the origin file itself the save target. Otherwise a
        // stored edited-file path is kept only if that file still exists, and in every other case
        // there is no save path yet.
        var savePath = options switch {
            { Overwrite: true }                     => new FilePath?(DocumentOrigin.FilePath.AsFilePath()),
            { } when options.GetValue<string>(EditedFileSettingKey) is { } editedFilePath && File.Exists(editedFilePath) => (FilePath)editedFilePath,
            _                                       => null
        };

        SavePath = new ReactivePropertySlim<FilePath?>(savePath).AddTo(_d);

        // Recomputed on every SavePath change. The initial value is computed directly so
        // OverWriting is correct before the first change.
        OverWriting =
            SavePath
                .Select(IsOverwriting)
                .ToReadOnlyReactivePropertySlim(IsOverwriting(SavePath.Value))
                .AddTo(_d);

        // Polls every five seconds on the thread pool, because an edited file can appear or vanish
        // on disk without any property change.
        var timer = Observable.Timer(
            TimeSpan.FromMilliseconds(5000),
            TimeSpan.FromMilliseconds(5000),
            ThreadPoolScheduler.Instance
        );

        // Re-checks whether the save path exists on each timer tick or path change. Before the
        // first tick, five seconds in, it holds the default false.
        ModifyingFileAvailable =
            SavePath
                .CombineLatest(timer, static (s, _) => s is { } x && x.Exists())
                .ToReadOnlyReactivePropertySlim()
                .AddTo(_d);

        // Falls back to Japanese when there are no options or no stored language.
        Language = new ReactivePropertySlim<LanguageTag>(options?.GetValue<LanguageTag>(LanguageSettingKey) ?? KnownLanguageTags.Japanese).AddTo(_d);

        // Switch keeps only the current document's Modified stream, so replacing Data drops the
        // old document's notifications. A null Data reads as not needing save.
        NeedSave = Data
            .Select(x => x?.Modified ?? Observable.Return(false))
            .Switch()
            .ToReadOnlyReactivePropertySlim()
            .AddTo(_d);

        // True only for a top-level file whose save path equals the origin path. For example,
        // origin a.txt with save path a.txt gives true, but the same pair with an InnerPath set
        // gives false.
        bool IsOverwriting(FilePath? x) => DocumentOrigin.InnerPath == null && DocumentOrigin.FilePath.Equals(x is { } path ? (string)path : null);
    }

    [IgnoreDataMember]
    private readonly        CompositeDisposable _d = new CompositeDisposable();
    [IgnoreDataMember]
    private                 bool                disposedValue;
    [IgnoreDataMember]
    private static readonly ILogger             StaticLogger = LogManager.CreateLogger("FileListItem");
    [IgnoreDataMember]
    private readonly ILogger<FileListItem> _logger = LogManager.CreateLogger<FileListItem>();

    public DocumentOrigin                          DocumentOrigin { get; }
    public ReactivePropertySlim<bool>              Selected       { get; }
    public ReactivePropertySlim<string>            Name           { get; }
    public ReactivePropertySlim<LanguageTag>       Language       { get; }
    public BusyNotifier                            Loading        { get; }
    /// <summary>
    /// Cached by GetLoader so the provider is queried once. Reload clears it to force a fresh
    /// lookup.
    /// </summary>
    private LoaderCandidates?                      LoaderCandidates { get; set; }
    public ReactivePropertySlim<IDocumentData?>    Data                   { get; }
    public ReactivePropertySlim<FilePath?>         SavePath               { get; }
    public IReadOnlyReactiveProperty<bool>         ModifyingFileAvailable { get; }
    public IReadOnlyReactiveProperty<bool>         OverWriting            { get; }
    public IReadOnlyReactiveProperty<bool>         NeedSave               { get; }

    /// <summary>
    /// Candidates are resolved before either load is tried. An existing edited file wins, so the
    /// origin is parsed only when there is no usable edited copy.
    /// </summary>
    public async ValueTask Initialize(CancellationToken cancellationToken) {
        await GetLoader(cancellationToken);

        if (await TryLoadModifying(cancellationToken)) {
            return;
        }

        await TryLoad(cancellationToken);
    }

    /// <summary>
    /// Returns at once. The reload runs in the background with no cancellation.
    /// </summary>
    public void Reload() {
        ReloadAsync().FireAndForget();

        async ValueTask ReloadAsync() {
            // A prompt is only needed when edits live in a separate file. When overwriting, the
            // save path is the origin itself and reloading loses nothing extra.
            if (OverWriting.Value == false) {
                if (SavePath.Value is { } path && path.Exists()) {
                    var result = _documentReloadDialog.Confirm(DocumentOrigin, path);

                    switch (result) {
                        case ReloadOption.Cancel:
                            return;
                        case ReloadOption.SaveAndReload:
                            // Not awaited. The existing edited file is handed to the factory while
                            // this item goes on to reload its origin.
                            _factory.OpenOnReloadAsync(path, CancellationToken.None).FireAndForget<FileListItem>();

                            break;
                    }
                }
            }

            // Clearing both values makes TryLoad re-query loaders and load from the origin. A
            // loader with OverWrite compatibility sets SavePath again.
            LoaderCandidates = null;

            SavePath.Value = null;

            await TryLoad();
        }
    }

    public void Save() {
        SaveAsync(CancellationToken.None).FireAndForget();
    }

    /// <summary>
    /// An existing save file is written in place. Otherwise the user picks a path, and Saved is
    /// called only after serialization completes.
    /// </summary>
    public async ValueTask SaveAsync(CancellationToken cancellationToken) {
        if (Data.Value is not { } data) {
            return;
        }

        if (SavePath.Value is { } path && path.Exists()) {
            await _modifiedFileSerializer.Serialize(path, data, cancellationToken);

            data.Saved();

            return;
        }

        // For a save path whose file has been deleted, the dialog opens in that file's folder.
        // With no save path, it opens in the configured modifying directory.
        var directory = (SavePath.Value?.Directory().FullPath) ?? _loadOption.CurrentValue.ModifyingDirectory.Path;

        var fileName = DocumentOrigin.FileNameWithoutExtension + _modifiedFileSerializer.GetSerializeExtension(Data.Value);

        // A null result from the dialog saves nothing and leaves SavePath unchanged.
        if (_documentSaveFileDialog.GetSaveFile(directory, fileName) is { } savePath) {
            // Assigned before writing, so OverWriting and ModifyingFileAvailable react to the
            // chosen path even if serialization then throws.
            SavePath.Value = savePath;

            await _modifiedFileSerializer.Serialize(savePath, data, cancellationToken);

            data.Saved();
        }
    }

    public bool Equals(FileListItem? other) {
        if (other == null) {
            return false;
        }

        if (this == other) {
            return true;
        }

        return DocumentOrigin.Equals(other.DocumentOrigin);
    }

    public override int GetHashCode() => DocumentOrigin.GetHashCode();

    /// <summary>
    /// The selection flag comes from the caller instead of Selected.Value. Language and EditedFile
    /// are written only when they have values.
    /// </summary>
    public JsonNode ToJsonObject(JsonSerializerOptions options, bool selected) {
        var obj = new JsonObject {
            { "Path", JsonSerializer.SerializeToNode(DocumentOrigin, options) },
            { "Selected", JsonSerializer.SerializeToNode(selected) }
        };

        if (Language.Value is { } language) {
            obj.Add(LanguageSettingKey, JsonSerializer.SerializeToNode(language, options));
        }

        if (SavePath.Value is { } savePath) {
            obj.Add(EditedFileSettingKey, JsonValue.Create(savePath.ToString()));
        }

        return obj;
    }

    private async ValueTask<LoaderCandidate?> GetLoader(CancellationToken cancellationToken) {
        // Runs the provider only while the cache is empty. A null result leaves the cache empty,
        // so the next call asks again.
        LoaderCandidates ??= await _loaderProvider.GetCandidates(DocumentOrigin, cancellationToken);

        return LoaderCandidates?.GetCandidate();
    }

    private async Task<bool> TryLoadModifying(CancellationToken cancellationToken) {
        using var _ = await _locker.LockAsync();
        using var __ = Loading.ProcessStart();

        // Without an existing edited file this returns false, which sends Initialize on to
        // TryLoad.
        if (SavePath.Value is { } path && path.Exists()) {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            try {
                var data = await _modifiedFileSerializer.Deserialize(DocumentOrigin, path, cts.Token);

                // A cancelled load returns false and leaves the current Data in place.
                if (cts.IsCancellationRequested) {
                    return false;
                }

                if (data != null) {
                    var old = Data.Value;

                    // The new value is published before the old one is disposed, so subscribers
                    // never see a disposed document as current.
                    Data.Value = data;

                    if (old != null) {
                        old.Dispose();
                    }
                }

                return data != null;
            } catch (Exception e) {
                _logger.OnError()?.ZLogError(e, $"{e.Message}");

                return false;
            }
        }

        return false;
    }

    private async ValueTask<bool> TryLoad(CancellationToken cancellationToken = default) {
        using var _ = await _locker.LockAsync();
        using var __ = Loading.ProcessStart();

        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var loader = await GetLoader(cts.Token);

        if (loader == null) {
            return false;
        }

        // Loaders that can write the original format make the origin file the save target. Entries
        // inside a container are excluded because they have no file of their own.
        if (loader.Compatibility.OverWrite && loader.DocumentOrigin.InnerPath == null) {
            SavePath.Value = (FilePath)loader.DocumentOrigin.FilePath;
        }

        try {
            var data = await loader.Loader.Load(DocumentOrigin, cts.Token);

            // Cancellation after loading returns false and does not replace Data.
            if (cts.IsCancellationRequested) {
                return false;
            }

            if (data != null) {
                var old = Data.Value;

                Data.Value = data;

                if (old != null) {
                    old.Dispose();
                }
            }

            return data != null;
        } catch (Exception e) {
            _logger?.ZLogError(e, $"{e.Message}");

            return false;
        }
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Guarded by disposedValue, so repeated calls do nothing. Data is disposed before _d, while
    /// the reactive properties still exist.
    /// </summary>
    private void Dispose(bool disposing) {
        if (disposedValue) {
            return;
        }

        if (disposing) {
            Data.Value?.Dispose();
            _d.Dispose();
        }

        disposedValue = true;
    }

    /// <summary>
    /// Reaches Dispose with disposing false, which only sets the flag and touches no managed
    /// objects.
    /// </summary>
    ~FileListItem() {
        Dispose(false);
    }
}
