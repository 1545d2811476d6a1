using Cydevex.Voices.HitVoice.Dictionary;
using Cydevex.Voices.HitVoice.Interop;

namespace Cydevex.Voices.HitVoice.Synthesize;

/// <summary>
/// The user dictionary file of the data folder, opened through the engine until disposed.
/// </summary>
public abstract class HitVoiceDictionaryOperationBase<TErrorHandler> : IHitVoiceDictionaryOperation
    where TErrorHandler : IHitVoiceDictionaryOperationErrorHandler, new()
{
    private readonly HitVoiceDll _dll;
    private readonly IntPtr _dictionary;

    protected HitVoiceDictionaryOperationBase(HitVoiceDll dll, string dataFolderPath)
    {
        _dll = dll;
        ErrorHandler.HandleError(dll.DicOpen(dataFolderPath, out _dictionary));
    }

    protected TErrorHandler ErrorHandler { get; } = new();

    public IReadOnlyList<string> GetWords()
    {
        var words = new List<string>();
        while (true)
        {
            var result = _dll.DicGetWord(_dictionary, words.Count, out var word);
            if (ErrorHandler.IsNotFound(result)) return words;
            ErrorHandler.HandleError(result);
            words.Add(word);
        }
    }

    /// <summary>
    /// Registers the word; a word already registered takes the new reading and accent.
    /// </summary>
    public void RegWordEx2(HitVoiceEntry entry)
    {
        var result = _dll.DicAdd(_dictionary, entry.Word, entry.Reading, entry.Accent);
        if (ErrorHandler.IsExistWord(result))
        {
            ErrorHandler.HandleError(_dll.DicDelete(_dictionary, entry.Word));
            result = _dll.DicAdd(_dictionary, entry.Word, entry.Reading, entry.Accent);
        }
        ErrorHandler.HandleError(result);
    }

    /// <summary>
    /// Removes the word; an unknown word is left as it is.
    /// </summary>
    public void DeleteWord(string word)
    {
        var result = _dll.DicDelete(_dictionary, word);
        if (ErrorHandler.IsNotFound(result)) return;
        ErrorHandler.HandleError(result);
    }

    public virtual void Save()
    {
        ErrorHandler.HandleError(_dll.DicSave(_dictionary));
    }

    public void Dispose()
    {
        _dll.DicClose(_dictionary);
        GC.SuppressFinalize(this);
    }
}
