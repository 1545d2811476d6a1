/*
 * Answers result-code checks for the shared synthesizer, thread synthesizer and dictionary code:
 * each Is… method tests one specific HitVoiceV3ErrorCode, and HandleError turns an error result
 * into an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Microsoft.Extensions.Logging;
using Cydevex.Extensions.Logging;
using Cydevex.SourceGenerators.Logging;
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Synthesize;
using ZLogger;

namespace Cydevex.Voices.HitVoice3.Internal;

[Logging("StaticLogger", "_logger")]
public sealed class HitVoiceGlobalV3SynthesizerErrorHandler :
    IHitVoiceGlobalSynthesizerErrorHandler,
    IHitVoiceThreadSynthesizerErrorHandler,
    IHitVoiceDictionaryOperationErrorHandler
{
    /// <summary>
    /// Both loggers are marked IgnoreDataMember, which excludes them from data-contract
    /// serialization.
    /// </summary>
    [IgnoreDataMember] private readonly ILogger<HitVoiceGlobalV3SynthesizerErrorHandler> _logger = LogManager.CreateLogger<HitVoiceGlobalV3SynthesizerErrorHandler>();
    [IgnoreDataMember] private static readonly ILogger StaticLogger = LogManager.CreateLogger(nameof(HitVoiceGlobalV3SynthesizerErrorHandler));


    public bool IsExistWord(HitVoiceResult result)
    {
        return HitVoiceV3Result.Match(result, HitVoiceV3ErrorCode.HVERR_EXISTWORD);
    }

    public bool IsNotFound(HitVoiceResult result)
    {
        return HitVoiceV3Result.Match(result, HitVoiceV3ErrorCode.HVERR_NOTFOUND);
    }

    /// <summary>
    /// Logs the exception with the result and the calling member name, then rethrows with a bare
    /// throw so the original stack trace is kept.
    /// </summary>
    public void HandleError(HitVoiceResult result, [CallerMemberName] string? memberName = null)
    {
        try
        {
            HitVoiceV3Result.ThrowIfError(result);
        }
        catch (Exception ex)
        {
            _logger.OnError()?.ZLogError(ex, $"{result}@{memberName}");
            throw;
        }
    }

    public bool IsGetOptionError(HitVoiceResult result)
    {
        return HitVoiceV3Result.Match(result, HitVoiceV3ErrorCode.HVERR_GETOPT);
    }

    public bool IsWaveEnd(HitVoiceResult result)
    {
        return HitVoiceV3Result.Match(result, HitVoiceV3ErrorCode.HVERR_WAVEND);
    }
}
