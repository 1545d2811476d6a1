/*
 * Keeps every settings record in one JSON object file. Set reads the whole file, replaces the
 * entry named after the record type and writes it all back. A lock shared with Get keeps each read
 * or write whole.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Cydevex.Extensions.Location;

namespace Cydevex.Extensions.Options;

/// <summary>
/// One JSON file holding a record per settings type, keyed by the type's name.
/// </summary>
public sealed class JsonSettingRegistry(SpecialPath file)
{
    private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
    private readonly object _lock = new();

    public T Get<T>() where T : OptionsRecordBase, new()
    {
        lock (_lock)
        {
            // A missing file, a missing entry or a null entry each yield a default record.
            return Read()[typeof(T).Name]?.Deserialize<T>(Options) ?? new T();
        }
    }

    public void Set<T>(T value) where T : OptionsRecordBase
    {
        lock (_lock)
        {
            var root = Read();
            root[typeof(T).Name] = JsonSerializer.SerializeToNode(value, Options);
            var path = file.Path;
            // Creates the settings folder if needed, so the first Set works on a fresh machine.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, root.ToJsonString(Options));
        }
    }

    private JsonObject Read()
    {
        var path = file.Path;
        // A root that is not a JSON object is treated as empty, so the next Set replaces the file.
        return File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject root ? root : new JsonObject();
    }
}
