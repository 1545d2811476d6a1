using System.Runtime.CompilerServices;
using Cydevex.Voices.HitVoice.Interop;

namespace Cydevex.Voices.HitVoice.Synthesize;

/// <summary>
/// Throws for a result that is a failure; the name of the calling member goes into the log.
/// </summary>
public interface IHitVoiceGlobalSynthesizerErrorHandler
{
    void HandleError(HitVoiceResult result, [CallerMemberName] string? memberName = null);
}

public interface IHitVoiceThreadSynthesizerErrorHandler
{
    void HandleError(HitVoiceResult result, [CallerMemberName] string? memberName = null);

    /// <summary>
    /// The engine has no more wave data for the current text.
    /// </summary>
    bool IsWaveEnd(HitVoiceResult result);

    /// <summary>
    /// The engine could not read the option; it reads as 0.
    /// </summary>
    bool IsGetOptionError(HitVoiceResult result);
}

public interface IHitVoiceDictionaryOperationErrorHandler
{
    void HandleError(HitVoiceResult result, [CallerMemberName] string? memberName = null);

    bool IsExistWord(HitVoiceResult result);

    bool IsNotFound(HitVoiceResult result);
}
