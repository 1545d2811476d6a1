/*
 * Runs one loaded speech engine shared by a fixed set of engine threads. The constructor loads the
 * library, starts the engine, and creates one thread synthesizer and one single-slot semaphore per
 * thread. A synthesis gets its thread from GetThreadContextAsync, which picks threads in rotation
 * and wraps the chosen one in a lease: one setting step, then one run, then the semaphore is
 * freed. The write-only properties send each value to the engine with thread number -1.
 * FastModeAsync and TrimTailAsync read the whole PCM from one pipe, change it and write it to
 * another.
 */
using System.Buffers;
using System.IO.Pipelines;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Cydevex.Extensions.IO;
using Cydevex.Extensions.Logging;
using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Setting;
using Parameter = Cydevex.Voices.HitVoice.Interop.HitVoiceDll.Parameter;

namespace Cydevex.Voices.HitVoice.Synthesize;

/// <summary>
/// A started engine: loads the library, starts it on the data folder with the given thread count
/// and maximum text length, and hands its thread synthesizers out in turn. Disposing ends it.
/// </summary>
public abstract class HitVoiceGlobalSynthesizerBase<TErrorHandler> : IHitVoiceGlobalSynthesizer
    where TErrorHandler : IHitVoiceGlobalSynthesizerErrorHandler, new()
{
    /// <summary>
    /// The engine's wave format: 16-bit mono PCM at this rate.
    /// </summary>
    protected const int SampleRate = 22050;

    /// <summary>
    /// Both arrays are indexed by engine thread number; _free[i] has its slot free while
    /// _threads[i] is not leased.
    /// </summary>
    private readonly IHitVoiceThreadSynthesizer[] _threads;
    private readonly SemaphoreSlim[] _free;
    /// <summary>
    /// Starts at -1 so that the first Increment yields 0 and the first synthesis gets thread 0.
    /// </summary>
    private int _nextThread = -1;

    protected HitVoiceGlobalSynthesizerBase(string dllPath, string dataFolderPath, int threadCount, int maxStrLength)
    {
        DataFolderPath = dataFolderPath;
        Dll = new HitVoiceDll(dllPath);
        try
        {
            ErrorHandler.HandleError(Dll.Init(dataFolderPath, threadCount, maxStrLength));
        }
        catch
        {
            // The library is already loaded at this point, so it is released before the failure
            // propagates; the caller never gets an object it could dispose.
            Dll.Dispose();
            throw;
        }
        // Thread numbers run from 0 to threadCount - 1, the same count the engine was started
        // with.
        _threads = Enumerable.Range(0, threadCount).Select(i => CreateThreadSynthesizer(Dll, i)).ToArray();
        // One semaphore of count 1 per thread, so at most one lease holds a given thread at a
        // time.
        _free = _threads.Select(_ => new SemaphoreSlim(1, 1)).ToArray();
    }

    protected HitVoiceDll Dll { get; }

    protected string DataFolderPath { get; }

    protected TErrorHandler ErrorHandler { get; } = new();

    protected ILogger Logger { get; } = LogManager.CreateLogger("HitVoiceGlobalSynthesizer");

    public int Kind { set => Set(Parameter.Kind, value); }
    public int Speed { set => Set(Parameter.Speed, value); }
    public int Pitch { set => Set(Parameter.Pitch, value); }
    public int Volume { set => Set(Parameter.Volume, value); }
    public int Format { set => Set(Parameter.Format, value); }
    public int Emotion { set => Set(Parameter.Emotion, value); }
    public int Effect { set => Set(Parameter.Effect, value); }
    public int Intonation { set => Set(Parameter.Intonation, value); }
    public int Unvoice { set => Set(Parameter.Unvoice, value); }
    public int Nasal { set => Set(Parameter.Nasal, value); }
    public int EndPause { set => Set(Parameter.EndPause, value); }
    public int ReadSign { set => Set(Parameter.ReadSign, value); }
    public int ReadAlpha { set => Set(Parameter.ReadAlpha, value); }
    public int ReadDate { set => Set(Parameter.ReadDate, value); }
    public int ReadTel { set => Set(Parameter.ReadTel, value); }
    public int ReadTime { set => Set(Parameter.ReadTime, value); }
    public int ReadMDate { set => Set(Parameter.ReadMDate, value); }
    public int ReadNum { set => Set(Parameter.ReadNum, value); }
    public int ReadDay { set => Set(Parameter.ReadDay, value); }
    public int Delimiter { set => Set(Parameter.Delimiter, value); }

    /// <summary>
    /// Sets the setting on every engine thread.
    /// </summary>
    public abstract void ApplySetting(HitVoiceSetting setting);

    public abstract Task Synthesis(StringSegment stringSegment, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken);

    public abstract Task SynthesisSymbol(StringSegment symbol, bool trimPause, HitVoiceSetting setting, IBufferWriter<byte> writer, CancellationToken cancellationToken);

    public abstract IHitVoiceDictionaryOperation OpenDictionary();

    /// <summary>
    /// Brings the user dictionary to exactly these entries and saves it; the next synthesis reads it.
    /// </summary>
    public void UpdateDictionary(IReadOnlyList<HitVoiceEntry> entries)
    {
        using var ops = OpenDictionary();
        // With the base dictionary class, GetWords returns a finished list before the first
        // deletion; it fetches by index, so deleting while still fetching would shift the indexes.
        // If any step throws, using still closes the dictionary but Save is skipped.
        foreach (var word in ops.GetWords())
        {
            ops.DeleteWord(word);
        }
        foreach (var entry in entries)
        {
            // RegWordEx2 replaces a word that is already present, so a word listed twice in
            // entries ends with its last reading and accent.
            ops.RegWordEx2(entry);
        }
        ops.Save();
    }

    public void Dispose()
    {
        Dll.Dispose();
        GC.SuppressFinalize(this);
    }

    protected abstract IHitVoiceThreadSynthesizer CreateThreadSynthesizer(HitVoiceDll dll, int threadNumber);

    /// <summary>
    /// Waits for the next thread in turn and holds it for one synthesis: its setting and its run.
    /// </summary>
    protected async ValueTask<IHitVoiceThreadSynthesizer> GetThreadContextAsync(CancellationToken cancellationToken)
    {
        // The uint casts keep the index non-negative after the counter wraps past int.MaxValue.
        // With 3 threads the counter values 0, 1, 2, 3 give threads 0, 1, 2, 0. A caller waits for
        // its assigned thread even when another thread is free.
        var index = (int)((uint)Interlocked.Increment(ref _nextThread) % (uint)_threads.Length);
        // If the token is cancelled here, the wait throws before any lease exists and the
        // semaphore slot is not taken.
        await _free[index].WaitAsync(cancellationToken).ConfigureAwait(false);
        return new ThreadLease(_threads[index], _free[index], cancellationToken);
    }

    /// <summary>
    /// Time-compresses the PCM from reader by fast (2.0 gives half the length) with overlapping
    /// windowed frames, so the pitch stays. Does nothing without a reader.
    /// </summary>
    protected static async Task FastModeAsync(float fast, PipeReader? reader, PipeWriter writer, CancellationToken cancellationToken)
    {
        if (reader is null) return;
        await Transform(reader, writer, input =>
        {
            // Hann-windowed frames of 1024 samples are laid down every 512 output samples but read
            // fast times further apart in the input, which shortens the sound without resampling
            // it.
            const int frame = 1024, hop = frame / 2;
            // Example: 44100 input samples at fast 2.0 give 22050 output samples, and the frame at
            // output position 512 is read from input position 1024; the casts truncate toward
            // zero.
            var length = (int)(input.Length / fast);
            // Padded by one frame because the last frame starts below length and can run past it;
            // only the first length samples are returned.
            var sum = new float[length + frame];
            var weight = new float[length + frame];
            for (var position = 0; position < length; position += hop)
            {
                var from = (int)(position * fast);
                for (var i = 0; i < frame && from + i < input.Length; i++)
                {
                    // The half-sample offset keeps each weight above zero, even at i = 0, so every
                    // sample that a frame reaches counts in the division.
                    var w = 0.5f - 0.5f * MathF.Cos(2 * MathF.PI * (i + 0.5f) / frame);
                    sum[position + i] += input[from + i] * w;
                    weight[position + i] += w;
                }
            }
            // Dividing by the summed window weights undoes the overlap and gives a weighted
            // average of input samples, which stays inside the short range; positions no frame
            // reached come out as 0.
            return Enumerable.Range(0, length).Select(i => weight[i] > 0 ? (short)(sum[i] / weight[i]) : (short)0).ToArray();
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Drops the trailing silence of the phrase, at most endPause milliseconds of it. Does nothing
    /// without a reader.
    /// </summary>
    protected static async Task TrimTailAsync(PipeReader? reader, PipeWriter writer, int endPause, CancellationToken cancellationToken)
    {
        if (reader is null) return;
        await Transform(reader, writer, input =>
        {
            // Only samples that are exactly zero count as silence; the first nonzero sample from
            // the end stops the trim.
            var end = input.Length;
            // Example: endPause 300 lets up to 6615 samples go, so 10000 samples ending in 8000
            // zeros keep 3385. The long product avoids int overflow for a large endPause.
            var limit = Math.Max(0, input.Length - (long)SampleRate * endPause / 1000);
            while (end > limit && input[end - 1] == 0) end--;
            return input[..end];
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the reader to its end into memory and reinterprets the bytes as 16-bit samples in
    /// machine byte order, dropping an odd last byte. It then transforms the samples and writes the
    /// result as one block.
    /// </summary>
    private static async Task Transform(PipeReader reader, PipeWriter writer, Func<short[], short[]> transform, CancellationToken cancellationToken)
    {
        try
        {
            var buffer = new ArrayBufferWriter<byte>();
            await reader.CopyToAsync(buffer, cancellationToken).ConfigureAwait(false);
            var output = transform(MemoryMarshal.Cast<byte, short>(buffer.WrittenSpan).ToArray());
            writer.Write(MemoryMarshal.AsBytes(output.AsSpan()));
            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
            // Completing the writer tells the reading side that the PCM has ended; without it,
            // that reader would keep waiting for more data.
            await writer.CompleteAsync().ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // On failure the writer is completed with the exception so that the reading side fails
            // too, and the exception still reaches this method's caller.
            await writer.CompleteAsync(e).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Passes thread number -1 to the engine, where HitVoiceThreadSynthesizerBase passes its own
    /// thread number.
    /// </summary>
    private void Set(Parameter parameter, int value) => ErrorHandler.HandleError(Dll.SetParam(-1, parameter, value));

    /// <summary>
    /// A thread held for one synthesis. It lets the thread go when its run ends, when the setting
    /// fails, or when the call is cancelled while no setting or run is under way.
    /// </summary>
    private sealed class ThreadLease : IHitVoiceThreadSynthesizer
    {
        /// <summary>
        /// Held means taken but idle, Busy means a setting or run is under way, and Released means
        /// the semaphore has been given back. Nothing leaves Released, so each lease releases the
        /// semaphore at most once.
        /// </summary>
        private const int Held = 0, Busy = 1, Released = 2;

        private readonly IHitVoiceThreadSynthesizer _thread;
        private readonly SemaphoreSlim _free;
        private readonly CancellationToken _cancellationToken;
        private readonly CancellationTokenRegistration _cancellation;
        private int _state = Held;

        public ThreadLease(IHitVoiceThreadSynthesizer thread, SemaphoreSlim free, CancellationToken cancellationToken)
        {
            _thread = thread;
            _free = free;
            _cancellationToken = cancellationToken;
            // If the token is already cancelled, the callback runs at once inside Register and the
            // lease is released before it is returned, so its first Take throws.
            _cancellation = cancellationToken.Register(() => Release(Held));
        }

        public void ApplySetting(HitVoiceSetting setting)
        {
            Take();
            try
            {
                _thread.ApplySetting(setting);
            }
            catch
            {
                Release(Busy);
                throw;
            }
            // Returns to Held so that the run can take the lease. A cancellation during the
            // setting found the state Busy and did nothing, so the token is checked again here.
            Interlocked.Exchange(ref _state, Held);
            if (_cancellationToken.IsCancellationRequested) Release(Held);
        }

        public Task WaveOut(string text, PipeWriter writer, CancellationToken cancellationToken) => Run(() => _thread.WaveOut(text, writer, cancellationToken));

        public Task WaveOutSym(string symbol, PipeWriter writer, CancellationToken cancellationToken) => Run(() => _thread.WaveOutSym(symbol, writer, cancellationToken));

        private async Task Run(Func<Task> run)
        {
            // A run takes the lease and gives it up for good in finally, so a second run, or a
            // setting after a run, throws OperationCanceledException even without cancellation.
            Take();
            try
            {
                await run().ConfigureAwait(false);
            }
            finally
            {
                Release(Busy);
            }
        }

        private void Take()
        {
            // Any state other than Held means the lease is released or already in use; the
            // exception carries the lease's token.
            if (Interlocked.CompareExchange(ref _state, Busy, Held) != Held) throw new OperationCanceledException(_cancellationToken);
        }

        private void Release(int from)
        {
            // Only the caller that moves the state from the expected value releases, so a
            // cancellation racing a finishing run frees the semaphore once.
            if (Interlocked.CompareExchange(ref _state, Released, from) != from) return;
            _cancellation.Unregister();
            _free.Release();
        }
    }
}
