/*
 * Drives one engine thread by its number. Each parameter is read from and written to the engine
 * for that thread alone. A synthesis starts the engine on the text or the phonetic symbols, drains
 * the wave data into a buffer made once and reused, and writes each chunk into the PipeWriter. The
 * writer is completed when the wave ends, or completed with the exception on failure so that the
 * reading side learns of it.
 */
using System.IO.Pipelines;
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Setting;
using Parameter = Cydevex.Voices.HitVoice.Interop.HitVoiceDll.Parameter;

namespace Cydevex.Voices.HitVoice.Synthesize;

/// <summary>
/// One engine thread: its settings go to the engine as they are set, and it runs a synthesis,
/// writing the wave buffers it drains into the writer.
/// </summary>
public abstract class HitVoiceThreadSynthesizerBase<TErrorHandler>(HitVoiceDll dll, int threadNumber, int bufferSize) : IHitVoiceThreadSynthesizer
    where TErrorHandler : IHitVoiceThreadSynthesizerErrorHandler, new()
{
    // The global synthesizer gives the thread to one synthesis at a time, so the wave buffer is
    // made once and reused.
    private readonly byte[] _buffer = new byte[bufferSize];

    protected TErrorHandler ErrorHandler { get; } = new();

    /// <summary>
    /// Get answers 0 when the engine reports it cannot read the option; any other failure throws
    /// through HandleError.
    /// </summary>
    public int KindEx { get => Get(Parameter.Kind); set => Set(Parameter.Kind, value); }
    public int SpeedEx { get => Get(Parameter.Speed); set => Set(Parameter.Speed, value); }
    public int PitchEx { get => Get(Parameter.Pitch); set => Set(Parameter.Pitch, value); }
    public int VolumeEx { get => Get(Parameter.Volume); set => Set(Parameter.Volume, value); }
    public int IntonationEx { get => Get(Parameter.Intonation); set => Set(Parameter.Intonation, value); }
    public int EffectEx { get => Get(Parameter.Effect); set => Set(Parameter.Effect, value); }
    public int EmotionEx { get => Get(Parameter.Emotion); set => Set(Parameter.Emotion, value); }
    public int EndPauseEx { get => Get(Parameter.EndPause); set => Set(Parameter.EndPause, value); }
    public int FilterEx { get => Get(Parameter.Filter); set => Set(Parameter.Filter, value); }
    public int NasalEx { get => Get(Parameter.Nasal); set => Set(Parameter.Nasal, value); }
    public int UnvoiceEx { get => Get(Parameter.Unvoice); set => Set(Parameter.Unvoice, value); }
    public int ReadSignEx { get => Get(Parameter.ReadSign); set => Set(Parameter.ReadSign, value); }
    public int ReadTimeEx { get => Get(Parameter.ReadTime); set => Set(Parameter.ReadTime, value); }
    public int ReadDateEx { get => Get(Parameter.ReadDate); set => Set(Parameter.ReadDate, value); }
    public int ReadTelEx { get => Get(Parameter.ReadTel); set => Set(Parameter.ReadTel, value); }
    public int ReadMDateEx { get => Get(Parameter.ReadMDate); set => Set(Parameter.ReadMDate, value); }
    public int ReadDayEx { get => Get(Parameter.ReadDay); set => Set(Parameter.ReadDay, value); }
    public int ReadAlphaEx { get => Get(Parameter.ReadAlpha); set => Set(Parameter.ReadAlpha, value); }
    public int ReadNumEx { get => Get(Parameter.ReadNum); set => Set(Parameter.ReadNum, value); }
    public int DelimiterEx { get => Get(Parameter.Delimiter); set => Set(Parameter.Delimiter, value); }
    public int FormatEx { get => Get(Parameter.Format); set => Set(Parameter.Format, value); }

    public abstract void ApplySetting(HitVoiceSetting setting);

    public Task WaveOut(string text, PipeWriter writer, CancellationToken cancellationToken) => Run(text, false, writer, cancellationToken);

    public Task WaveOutSym(string symbol, PipeWriter writer, CancellationToken cancellationToken) => Run(symbol, true, writer, cancellationToken);

    private async Task Run(string text, bool symbol, PipeWriter writer, CancellationToken cancellationToken)
    {
        try
        {
            // The symbol flag is the only difference between WaveOut, which passes false, and
            // WaveOutSym, which passes true.
            ErrorHandler.HandleError(dll.Start(threadNumber, text, symbol));
            while (true)
            {
                // Each call fills the buffer from its start and reports how many bytes it wrote;
                // the end-of-wave result ends the loop before HandleError could treat it as a
                // failure.
                var result = dll.GetWave(threadNumber, _buffer, out var written);
                if (ErrorHandler.IsWaveEnd(result)) break;
                ErrorHandler.HandleError(result);
                // WriteAsync copies the bytes into the pipe before the next GetWave overwrites the
                // buffer, and it waits when the reader lags, which pauses the drain. A cancelled
                // token throws here.
                await writer.WriteAsync(_buffer.AsMemory(0, written), cancellationToken).ConfigureAwait(false);
            }
            // Completing the writer marks the end of the PCM for the reader; without it, the
            // reader would keep waiting for more data.
            await writer.CompleteAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Any failure, including cancellation, completes the writer with the exception so that
            // the reader fails as well, and is then rethrown to the caller.
            await writer.CompleteAsync(e).ConfigureAwait(false);
            throw;
        }
    }

    private int Get(Parameter parameter)
    {
        var result = dll.GetParam(threadNumber, parameter, out var value);
        if (ErrorHandler.IsGetOptionError(result)) return 0;
        ErrorHandler.HandleError(result);
        return value;
    }

    private void Set(Parameter parameter, int value) => ErrorHandler.HandleError(dll.SetParam(threadNumber, parameter, value));
}
