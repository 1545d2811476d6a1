using Cydevex.Extensions.IO;
using Cydevex.Extensions.Options;
using Cydevex.Extensions.Location;
using Cydevex.JukeDoX.FileList.Factory;

namespace Cydevex.Documents.DataModel.Loading;

/// <summary>
/// Loads one kind of document. OverWrite tells that its edits can be written over the file itself.
/// </summary>
public interface IFileDataLoader
{
    int Priority { get; }

    LoaderCompatibility Compatibility { get; }

    bool CanLoad(DocumentOrigin origin);

    ValueTask<IDocumentData?> Load(DocumentOrigin origin, CancellationToken cancellationToken);
}

public sealed record LoaderCompatibility(bool OverWrite);

/// <summary>
/// Holds the loaders the program registers and offers those that can load a given origin.
/// </summary>
public sealed class FileDataLoaderProvider(params IFileDataLoader[] loaders)
{
    public ValueTask<LoaderCandidates> GetCandidates(DocumentOrigin origin, CancellationToken cancellationToken)
    {
        var candidates = new LoaderCandidates();
        foreach (var loader in loaders.Where(x => x.CanLoad(origin)))
        {
            candidates.Add(new LoaderCandidate(loader.Priority, loader.Compatibility, origin, loader));
        }
        return ValueTask.FromResult(candidates);
    }
}

/// <summary>
/// Writes an edited document to a file of its own and reads it back.
/// </summary>
public interface IModifiedFileSerializer
{
    ValueTask Serialize(FilePath path, IDocumentData data, CancellationToken cancellationToken);

    ValueTask<IDocumentData?> Deserialize(DocumentOrigin origin, FilePath path, CancellationToken cancellationToken);

    string GetSerializeExtension(IDocumentData? data);
}

public sealed record DocumentLoadOption : OptionsRecordBase
{
    /// <summary>
    /// Where the save dialog starts for an item that has no save path.
    /// </summary>
    public SpecialPath ModifyingDirectory { get; set; } = new(SpecialPath.LocalUserDocuments);
}

public sealed class DocumentLoadOptionOwner(JsonSettingRegistry settingRegistry) : OptionsOwner<DocumentLoadOption>(settingRegistry);
