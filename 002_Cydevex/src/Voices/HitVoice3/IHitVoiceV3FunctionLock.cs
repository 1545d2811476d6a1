/*
 * Exposes, alongside availability, a read-only reactive property reporting the current voice use
 * mode.
 */
using Reactive.Bindings;

using Cydevex.Extensions.Modularity;
using Cydevex.Voices.HitVoice3.Internal;

namespace Cydevex.Voices.HitVoice3;

public interface IHitVoiceV3FunctionLock : IAvailability
{
    public IReadOnlyReactiveProperty<HitVoiceV3UseMode> VoiceMode { get; }
}
