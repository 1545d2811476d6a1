/*
 * Declares a speech engine's surface: reactive values for its library file and voice folder, along
 * with their validity flags, status and voices. It also declares operations that search for,
 * validate and refresh those paths and hand out a synthesizer. A synthesizer result may be null.
 */
using Reactive.Bindings;
using Cydevex.Extensions.IO;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice.Synthesize;

namespace Cydevex.Voices.HitVoice;

/// <summary>
/// A speech engine as the program sees it: its files, its status and voices, and its synthesizer.
/// </summary>
public interface IHitVoiceSynthesizeSystem : IDisposable
{
    string EngineName { get; }
    IReadOnlyReactiveProperty<string> Status { get; }
    IReadOnlyReactiveProperty<IReadOnlyList<HitVoiceInfo>> Voices { get; }
    IReadOnlyReactiveProperty<bool> Available { get; }
    IReadOnlyReactiveProperty<FilePath> DllFile { get; }
    IReadOnlyReactiveProperty<DirectoryPath> VoiceDirectory { get; }
    IReadOnlyReactiveProperty<bool> IsValidDll { get; }
    IReadOnlyReactiveProperty<bool> IsValidVoiceDir { get; }

    void Refresh();
    IHitVoiceGlobalSynthesizer? GetSynthesizer();
    /// <summary>
    /// An overload that takes an int kind; it too may return null.
    /// </summary>
    IHitVoiceGlobalSynthesizer? GetSynthesizer(int kind);
    void SearchFiles(string baseFolder);
    void SearchFiles();
    string? FindDll(string? baseDirectory = null);
    string? FindVoice(string? baseDirectory = null);
    bool ValidateDllPath(string dll);
    bool ValidateVoicePath(string voice);
}
