/*
 * Specializes the shared thread synthesizer for the V3 library, passing the DLL, thread number and
 * a default buffer of 1024 × 1024 × 2 = 2,097,152 bytes to the base class, with the V3 error
 * handler as its type argument. Its single override copies a HitVoiceSetting onto the base's Ex
 * properties.
 */
using System.Diagnostics.CodeAnalysis;

using ZLogger;

using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Setting;
using Cydevex.Voices.HitVoice.Synthesize;

namespace Cydevex.Voices.HitVoice3.Internal;

[SuppressMessage("Interoperability", "CA1416:プラットフォームの互換性を検証", Justification = "<保留中>")]
public sealed class HitVoiceV3ThreadSynthesizer(HitVoiceDll dll, int threadNumber, int bufferSize = 1024 * 1024 * 2) : HitVoiceThreadSynthesizerBase<HitVoiceGlobalV3SynthesizerErrorHandler>(dll, threadNumber, bufferSize)
{
    /// <summary>
    /// KindEx takes V3Kind and SpeedEx takes FixedSpeed; the other nineteen values each go to the
    /// Ex property of matching name.
    /// </summary>
    public override void ApplySetting(HitVoiceSetting setting)
    {
        KindEx = setting.V3Kind;
        SpeedEx = setting.FixedSpeed;
        PitchEx = setting.Pitch;
        VolumeEx = setting.Volume;
        IntonationEx = setting.Intonation;
        EffectEx = setting.Effect;
        EmotionEx = setting.Emotion;
        EndPauseEx = setting.EndPause;
        FilterEx = setting.Filter;
        NasalEx = setting.Nasal;
        UnvoiceEx = setting.Unvoice;
        ReadSignEx = setting.ReadSign;
        ReadTimeEx = setting.ReadTime;
        ReadDateEx = setting.ReadDate;
        ReadTelEx = setting.ReadTel;
        ReadMDateEx = setting.ReadMDate;
        ReadDayEx = setting.ReadDay;
        ReadAlphaEx = setting.ReadAlpha;
        ReadNumEx = setting.ReadNum;
        DelimiterEx = setting.Delimiter;
        FormatEx = setting.Format;
    }
}
