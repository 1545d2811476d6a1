/*
 * Persists user dictionary entries as an indented JSON array and notifies subscribers after each
 * write. A subscriber sees only later changes, not the current list, so it reads that through
 * GetEntries.
 */
using System.Reactive.Subjects;
using System.Text.Encodings.Web;
using System.Text.Json;
using Cydevex.Extensions.Location;

namespace Cydevex.Voices.HitVoice.Dictionary;

/// <summary>
/// The stored user dictionary entries, kept in a JSON file. SetEntries replaces them, saves them
/// and publishes the new list.
/// </summary>
public sealed class HitVoiceDataStoreProvider(SpecialPath file) : IObservable<IReadOnlyList<HitVoiceEntry>>
{
    private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true };
    private readonly Subject<IReadOnlyList<HitVoiceEntry>> _changed = new();

    /// <summary>
    /// A missing file or a JSON null gives an empty list.
    /// </summary>
    public IReadOnlyList<HitVoiceEntry> GetEntries() =>
        File.Exists(file.Path) ? JsonSerializer.Deserialize<HitVoiceEntry[]>(File.ReadAllText(file.Path), Options) ?? [] : [];

    public void SetEntries(IReadOnlyList<HitVoiceEntry> entries)
    {
        var path = file.Path;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(entries, Options));
        // Publishes only after the write; a failing write throws before any subscriber is told.
        _changed.OnNext(entries);
    }

    public IDisposable Subscribe(IObserver<IReadOnlyList<HitVoiceEntry>> observer) => _changed.Subscribe(observer);
}
