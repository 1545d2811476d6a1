using System.Buffers;
using System.IO.Pipelines;
using Microsoft.Extensions.Primitives;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Setting;

namespace Cydevex.Voices.HitVoice.Synthesize;

/// <summary>
/// A started engine: speaks text or phonetic symbols as 16-bit mono PCM at 22050 Hz into a writer.
/// </summary>
public interface IHitVoiceGlobalSynthesizer : IDisposable
{
    Task Synthesis(StringSegment stringSegment, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken);

    Task SynthesisSymbol(StringSegment symbol, bool trimPause, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken);

    IHitVoiceDictionaryOperation OpenDictionary();

    void UpdateDictionary(IReadOnlyList<HitVoiceEntry> entries);
}

/// <summary>
/// One of the engine's synthesis threads.
/// </summary>
public interface IHitVoiceThreadSynthesizer
{
    void ApplySetting(HitVoiceSetting setting);

    Task WaveOut(string text, PipeWriter writer, CancellationToken cancellationToken);

    Task WaveOutSym(string symbol, PipeWriter writer, CancellationToken cancellationToken);
}

/// <summary>
/// The engine's user dictionary, open until disposed; Save writes it to its file.
/// </summary>
public interface IHitVoiceDictionaryOperation : IDisposable
{
    IReadOnlyList<string> GetWords();

    void RegWordEx2(HitVoiceEntry entry);

    void DeleteWord(string word);

    void Save();
}
