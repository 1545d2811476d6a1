using Cydevex.Documents.DataModel.Loading;
using Cydevex.Extensions.IO;

namespace Cydevex.Documents.DataModel.Text;

/// <summary>
/// Loads a plain ".txt" file; its edits can be written over the file itself.
/// </summary>
public sealed class TextFileLoader : IFileDataLoader
{
    public int Priority => 0;

    public LoaderCompatibility Compatibility { get; } = new(true);

    public bool CanLoad(DocumentOrigin origin) =>
        origin.InnerPath is null && Path.GetExtension(origin.FilePath).Equals(".txt", StringComparison.OrdinalIgnoreCase);

    public async ValueTask<IDocumentData?> Load(DocumentOrigin origin, CancellationToken cancellationToken) =>
        Loaded(await File.ReadAllTextAsync(origin.FilePath, cancellationToken));

    internal static TextDocumentData Loaded(string text)
    {
        var data = new TextDocumentData(text);
        data.Saved();
        return data;
    }
}

/// <summary>
/// Writes an edited plain text as a ".txt" file and reads it back.
/// </summary>
public sealed class TextModifiedFileSerializer : IModifiedFileSerializer
{
    public async ValueTask Serialize(FilePath path, IDocumentData data, CancellationToken cancellationToken) =>
        await File.WriteAllTextAsync(path, ((TextDocumentData)data).Text, cancellationToken);

    public async ValueTask<IDocumentData?> Deserialize(DocumentOrigin origin, FilePath path, CancellationToken cancellationToken) =>
        TextFileLoader.Loaded(await File.ReadAllTextAsync(path, cancellationToken));

    public string GetSerializeExtension(IDocumentData? data) => ".txt";
}
