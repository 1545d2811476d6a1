/*
 * Runs text or phonetic-symbol synthesis for the v3 engine by taking a per-thread synthesizer
 * context from the base class, applying the request's setting to it, and streaming wave bytes
 * through a chain of pipes into the caller's buffer writer. The raw output, an optional
 * FastModeAsync stage, an optional TrimTailAsync stage and a final copy each run as separate tasks
 * joined by Task.WhenAll, so each stage reads what the previous one writes while it is still being
 * produced.
 */
using System;
using System.Buffers;
using System.IO.Pipelines;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Logging;
using Cydevex.Extensions.Text;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice.Symbol;
using Cydevex.Voices.HitVoice.Synthesize;
using ZLogger;

namespace Cydevex.Voices.HitVoice3.Internal;

/// <summary>
/// HitVoice v3.x の音声合成処理
/// </summary>
public sealed class HitVoiceGlobalV3Synthesizer : HitVoiceGlobalSynthesizerBase<HitVoiceGlobalV3SynthesizerErrorHandler>
{
    /// <summary>
    /// Delegates with a thread count of 1 and a maximum string length of 512.
    /// </summary>
    public HitVoiceGlobalV3Synthesizer(string dllPath, string dataFolderPath)
        : this(dllPath, dataFolderPath, 1, 512)
    {
    }

    public HitVoiceGlobalV3Synthesizer(string dllPath, string dataFolderPath, int threadCount, int maxStrLength)
        : base(dllPath, dataFolderPath, threadCount, maxStrLength)
    {
    }

    protected override IHitVoiceThreadSynthesizer CreateThreadSynthesizer(HitVoiceDll dll, int threadNumber)
    {
        return new HitVoiceV3ThreadSynthesizer(dll, threadNumber, 2097152);
    }

    /// <summary>
    /// Copies the setting into this instance's properties; Kind is taken from V3Kind and Speed from
    /// FixedSpeed, not from same-named fields. Synthesis separately applies the setting to the
    /// borrowed thread context on each call.
    /// </summary>
    public override void ApplySetting(HitVoiceSetting setting)
    {
        Kind = setting.V3Kind;
        Speed = setting.FixedSpeed;
        Pitch = setting.Pitch;
        Volume = setting.Volume;
        Format = setting.Format;
        Emotion = setting.Emotion;
        Effect = setting.Effect;
        Intonation = setting.Intonation;
        Unvoice = setting.Unvoice;
        Nasal = setting.Nasal;
        EndPause = setting.EndPause;

        ReadSign = setting.ReadSign;
        ReadAlpha = setting.ReadAlpha;
        ReadDate = setting.ReadDate;
        ReadTel = setting.ReadTel;
        ReadTime = setting.ReadTime;
        ReadMDate = setting.ReadMDate;
        ReadNum = setting.ReadNum;
        ReadDay = setting.ReadDay;

        Delimiter = setting.Delimiter;
    }

    public override async Task Synthesis(StringSegment stringSegment, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken)
    {
        // Null or empty input returns before any thread context is taken, so nothing is written.
        if (stringSegment.Value.IsNullOrEmpty())
        {
            Logger.OnTrace()?.ZLogTrace($"音声合成スキップ。{new { stringSegment, setting }}");
            return;
        }

        Logger.OnTrace()?.ZLogTrace($"音声合成開始 - 文字列{new { stringSegment, setting }}");

        var thread = await GetThreadContextAsync(cancellationToken).ConfigureAwait(false);
        thread.ApplySetting(setting);

        var sinkPipe = new Pipe();

        // The fast stage is added only when Fast differs from 1.0 by more than 0.01, so 1.005
        // skips it and 1.5 adds it.
        var fastPipe = Math.Abs(setting.Fast - 1.0f) > 0.01 ? new Pipe() : null;

        // Without a fast pipe the thread writes straight into the sink pipe, whose reader the copy
        // task forwards to the caller's writer.
        var taskThread = Task.Run(() => thread.WaveOut(stringSegment.Value, fastPipe?.Writer ?? sinkPipe.Writer, cancellationToken), cancellationToken);
        var taskFast = Task.Run(() => FastModeAsync(setting.Fast, fastPipe?.Reader, sinkPipe.Writer, cancellationToken), cancellationToken);
        var taskCopy = Task.Run(() => sinkPipe.Reader.CopyToAsync(writer, cancellationToken), cancellationToken);

        await Task.WhenAll(taskThread, taskFast, taskCopy).ConfigureAwait(false);
    }

    public override async Task SynthesisSymbol(StringSegment symbol, bool trimPause, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken)
    {
        if (symbol.Value.IsNullOrEmpty())
        {
            Logger.OnTrace()?.ZLogTrace($"音声合成スキップ。{new { symbol, setting }}");
            return;
        }

        Logger.OnTrace()?.ZLogTrace($"音声合成開始 - 発音記号列{new { symbol, setting }}");

        // Whitespace-only symbols pass the empty check and log the start message, then return here
        // before a thread is taken.
        if (symbol.Value.IsNullOrWhiteSpace()) return;

        var thread = await GetThreadContextAsync(cancellationToken).ConfigureAwait(false);
        thread.ApplySetting(setting);

        var sinkPipe = new Pipe();

        var fastPipe = Math.Abs(setting.Fast - 1.0f) > 0.01 ? new Pipe() : null;

        // A trim stage is added only when the setting enables it and either EndWithEol reports
        // false or trimPause is set; enabled with an EOL ending and trimPause false gives no trim
        // stage.
        var trimPipe = setting.TrimTailIfNonEolSymbol && (HitVoiceSymbolHelper.EndWithEol(symbol.Value) == false || trimPause)
            ? new Pipe()
            : null;

        // Each writer falls back to the next stage that exists, giving thread, fast, trim, sink,
        // with absent stages skipped.
        var taskThread = Task.Run(() => thread.WaveOutSym(symbol.Value, (fastPipe?.Writer) ?? (trimPipe?.Writer) ?? sinkPipe.Writer, cancellationToken), cancellationToken);
        var taskFast = Task.Run(() => FastModeAsync(setting.Fast, fastPipe?.Reader, (trimPipe?.Writer) ?? sinkPipe.Writer, cancellationToken), cancellationToken);
        var taskTrim = Task.Run(() => TrimTailAsync(trimPipe?.Reader, sinkPipe.Writer, setting.EndPause, cancellationToken), cancellationToken);
        var taskCopy = Task.Run(() => sinkPipe.Reader.CopyToAsync(writer, cancellationToken), cancellationToken);

        await Task.WhenAll(taskThread, taskFast, taskTrim, taskCopy).ConfigureAwait(false);
    }

    public override IHitVoiceDictionaryOperation OpenDictionary()
    {
        // The user dictionary file is created first if missing, before the operation object is
        // built over the data folder.
        HitVoiceUserDicFile.CreateIfNotExists(DataFolderPath);
        return new HitVoiceV3DictionaryOperation(Dll, DataFolderPath);
    }
}
