/*
 * Selects which voice set GetTemplates yields: nothing, two voices, or ten.
 */
namespace Cydevex.Voices.HitVoice3.Internal;

public enum HitVoiceV3UseMode
{
    None = 0,
    
    Use2 = 1,

    Use10 = 2
}
