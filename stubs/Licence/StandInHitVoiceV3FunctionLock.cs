// Stand-in for the speech engine's licence: not a licence check of its own. It always answers
// HitVoiceV3UseMode.None, the mode that offers no voice; only a test's own call sets another mode.
using Reactive.Bindings;
using Cydevex.Voices.HitVoice3;
using Cydevex.Voices.HitVoice3.Internal;

namespace Cydevex.Stubs.Licence;

public sealed class StandInHitVoiceV3FunctionLock : IHitVoiceV3FunctionLock
{
    private readonly ReactivePropertySlim<HitVoiceV3UseMode> _voiceMode = new(HitVoiceV3UseMode.None);

    public IReadOnlyReactiveProperty<HitVoiceV3UseMode> VoiceMode => _voiceMode;

    internal void SetModeForTest(HitVoiceV3UseMode mode) => _voiceMode.Value = mode;
}
