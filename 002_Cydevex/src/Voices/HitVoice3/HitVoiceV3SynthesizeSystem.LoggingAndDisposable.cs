using Microsoft.Extensions.Logging;
using Cydevex.Extensions.Logging;

namespace Cydevex.Voices.HitVoice3;

// Written by hand for [Disposable] and [Logging]: no generator exists.
public sealed partial class HitVoiceV3SynthesizeSystem
{
    private static readonly ILogger StaticLogger = LogManager.CreateLogger(nameof(HitVoiceV3SynthesizeSystem));
    private readonly ILogger<HitVoiceV3SynthesizeSystem> _logger = LogManager.CreateLogger<HitVoiceV3SynthesizeSystem>();

    public void Dispose() => _d.Dispose();
}
