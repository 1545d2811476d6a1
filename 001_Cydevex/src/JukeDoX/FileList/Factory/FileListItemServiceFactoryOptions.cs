/*
 * Holds a JSON object with an overwrite flag and reads typed values from it by key, deserializing
 * each property only when it is asked for.
 */
#region

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

#endregion

namespace Cydevex.JukeDoX.FileList.Factory;

public sealed class FileListItemServiceFactoryOptions
{
    public FileListItemServiceFactoryOptions(JsonObject jsonObject)
    {
        JsonObject = jsonObject;
    }

    public JsonObject JsonObject { get; }
    public bool Overwrite { get; init; }

    /// <summary>
    /// A missing key returns default(T) rather than throwing.
    /// </summary>
    public T? GetValue<T>(string key) =>
        JsonObject is null ? default : JsonObject.TryGetPropertyValue(key, out var value) ? JsonSerializer.Deserialize<T>(value, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true }) : default;
}
