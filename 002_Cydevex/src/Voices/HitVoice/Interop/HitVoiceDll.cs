/*
 * Loads the native speech library and binds its exports to unmanaged function pointers once, in
 * the constructor. Each wrapper converts strings to null-terminated UTF-8 and return codes to
 * HitVoiceResult. Init stores the engine handle that SetParam, GetParam, Start and GetWave pass,
 * so it must run first; the dictionary calls take the handle DicOpen returns instead.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Cydevex.Voices.HitVoice.Interop;

/// <summary>
/// The engine library loaded from the configured path, with its functions bound, and the engine
/// it starts. HitVoice.dll is a Windows library; elsewhere the library of the same name with the
/// platform's suffix in the same folder is loaded.
/// </summary>
public sealed unsafe class HitVoiceDll : IDisposable
{
    public enum Parameter
    {
        /// <summary>
        /// Each member's position is the int passed as the parameter id, so reordering shifts every
        /// id.
        /// </summary>
        Kind, Speed, Pitch, Volume, Intonation, Effect, Emotion, EndPause, Filter, Nasal, Unvoice,
        ReadSign, ReadTime, ReadDate, ReadTel, ReadMDate, ReadDay, ReadAlpha, ReadNum, Delimiter, Format,
    }

    private readonly IntPtr _library;
    /// <summary>
    /// These signatures must match the exports exactly; a mismatch corrupts arguments without any
    /// managed error.
    /// </summary>
    private readonly delegate* unmanaged<byte*, int, int, IntPtr*, int> _init;
    private readonly delegate* unmanaged<IntPtr, int> _end;
    private readonly delegate* unmanaged<IntPtr, int, int, int, int> _setParam;
    private readonly delegate* unmanaged<IntPtr, int, int, int*, int> _getParam;
    private readonly delegate* unmanaged<IntPtr, int, byte*, int, int> _start;
    private readonly delegate* unmanaged<IntPtr, int, byte*, int, int*, int> _getWave;
    private readonly delegate* unmanaged<byte*, IntPtr*, int> _dicOpen;
    private readonly delegate* unmanaged<IntPtr, byte*, byte*, int, int> _dicAdd;
    private readonly delegate* unmanaged<IntPtr, byte*, int> _dicDelete;
    private readonly delegate* unmanaged<IntPtr, int, byte*, int, int> _dicGetWord;
    private readonly delegate* unmanaged<IntPtr, int> _dicSave;
    private readonly delegate* unmanaged<IntPtr, int> _dicClose;
    /// <summary>
    /// Written by Init through a pointer; zero means there is no engine to end.
    /// </summary>
    private IntPtr _engine;

    public HitVoiceDll(string path)
    {
        // Elsewhere "dir/HitVoice.dll" becomes "dir/HitVoice.so", or ".dylib" on macOS; a failed
        // load throws.
        _library = NativeLibrary.Load(OperatingSystem.IsWindows() ? path : Path.ChangeExtension(path, OperatingSystem.IsMacOS() ? ".dylib" : ".so"));
        // GetExport throws for a missing name, so construction succeeds only if all twelve exports
        // exist.
        _init = (delegate* unmanaged<byte*, int, int, IntPtr*, int>)Export("HVInit");
        _end = (delegate* unmanaged<IntPtr, int>)Export("HVEnd");
        _setParam = (delegate* unmanaged<IntPtr, int, int, int, int>)Export("HVSetParam");
        _getParam = (delegate* unmanaged<IntPtr, int, int, int*, int>)Export("HVGetParam");
        _start = (delegate* unmanaged<IntPtr, int, byte*, int, int>)Export("HVStart");
        _getWave = (delegate* unmanaged<IntPtr, int, byte*, int, int*, int>)Export("HVGetWave");
        _dicOpen = (delegate* unmanaged<byte*, IntPtr*, int>)Export("HVDicOpen");
        _dicAdd = (delegate* unmanaged<IntPtr, byte*, byte*, int, int>)Export("HVDicAdd");
        _dicDelete = (delegate* unmanaged<IntPtr, byte*, int>)Export("HVDicDelete");
        _dicGetWord = (delegate* unmanaged<IntPtr, int, byte*, int, int>)Export("HVDicGetWord");
        _dicSave = (delegate* unmanaged<IntPtr, int>)Export("HVDicSave");
        _dicClose = (delegate* unmanaged<IntPtr, int>)Export("HVDicClose");
    }

    /// <summary>
    /// Starts the engine on the data folder with this many synthesis threads.
    /// </summary>
    public HitVoiceResult Init(string dataFolder, int threadCount, int maxLength)
    {
        // Pins the temporary bytes and the _engine field for the call, so the library writes the
        // handle straight into _engine.
        fixed (byte* folder = Utf8(dataFolder))
        fixed (IntPtr* engine = &_engine)
        {
            return new(_init(folder, threadCount, maxLength, engine));
        }
    }

    /// <summary>
    /// Thread -1 sets the parameter on every thread.
    /// </summary>
    public HitVoiceResult SetParam(int thread, Parameter parameter, int value) => new(_setParam(_engine, thread, (int)parameter, value));

    public HitVoiceResult GetParam(int thread, Parameter parameter, out int value)
    {
        // Zeroed first, so value is 0 if the library does not write it.
        fixed (int* v = &value)
        {
            *v = 0;
            return new(_getParam(_engine, thread, (int)parameter, v));
        }
    }

    public HitVoiceResult Start(int thread, string text, bool symbol)
    {
        fixed (byte* t = Utf8(text))
        {
            return new(_start(_engine, thread, t, symbol ? 1 : 0));
        }
    }

    public HitVoiceResult GetWave(int thread, Span<byte> buffer, out int written)
    {
        fixed (byte* b = buffer)
        fixed (int* w = &written)
        {
            // The span length is passed as capacity, and written receives the byte count the
            // library reports.
            return new(_getWave(_engine, thread, b, buffer.Length, w));
        }
    }

    /// <summary>
    /// The handle is zeroed first, so it stays IntPtr.Zero if the library does not set it.
    /// </summary>
    public HitVoiceResult DicOpen(string dataFolder, out IntPtr dictionary)
    {
        fixed (byte* folder = Utf8(dataFolder))
        fixed (IntPtr* d = &dictionary)
        {
            *d = IntPtr.Zero;
            return new(_dicOpen(folder, d));
        }
    }

    /// <summary>
    /// The pinned word and reading bytes are valid only during this call.
    /// </summary>
    public HitVoiceResult DicAdd(IntPtr dictionary, string word, string reading, int accent)
    {
        fixed (byte* w = Utf8(word))
        fixed (byte* r = Utf8(reading))
        {
            return new(_dicAdd(dictionary, w, r, accent));
        }
    }

    public HitVoiceResult DicDelete(IntPtr dictionary, string word)
    {
        fixed (byte* w = Utf8(word))
        {
            return new(_dicDelete(dictionary, w));
        }
    }

    public HitVoiceResult DicGetWord(IntPtr dictionary, int index, out string word)
    {
        // A fixed 4096-byte buffer; the word ends at the first zero byte.
        var buffer = new byte[4096];
        fixed (byte* b = buffer)
        {
            var result = new HitVoiceResult(_dicGetWord(dictionary, index, b, buffer.Length));
            // Decoded whatever the result: bytes 0x41 0x42 0x00 give "AB", and with no zero byte
            // IndexOf returns -1, which Math.Max turns into an empty word.
            word = Encoding.UTF8.GetString(buffer, 0, Math.Max(0, Array.IndexOf(buffer, (byte)0)));
            return result;
        }
    }

    public HitVoiceResult DicSave(IntPtr dictionary) => new(_dicSave(dictionary));

    public HitVoiceResult DicClose(IntPtr dictionary) => new(_dicClose(dictionary));

    /// <summary>
    /// Ends the engine, if started, and frees the library.
    /// </summary>
    public void Dispose()
    {
        // End runs only on a started engine; zeroing the handle keeps a later Dispose from ending
        // it again.
        if (_engine != IntPtr.Zero) _end(_engine);
        _engine = IntPtr.Zero;
        // Freed last, because _end lives in this library.
        NativeLibrary.Free(_library);
    }

    private IntPtr Export(string name) => NativeLibrary.GetExport(_library, name);

    /// <summary>
    /// Appends a terminating zero so the library reads a C string; an embedded "\0" cuts the text
    /// short there.
    /// </summary>
    private static byte[] Utf8(string value) => Encoding.UTF8.GetBytes(value + "\0");
}
