/*
 * Binds the shared dictionary operation base to the v3 error handler; Save adds nothing and only
 * delegates to the base implementation.
 */
using Cydevex.Voices.HitVoice.Interop;
using Cydevex.Voices.HitVoice.Synthesize;

namespace Cydevex.Voices.HitVoice3.Internal;

public sealed class HitVoiceV3DictionaryOperation : HitVoiceDictionaryOperationBase<HitVoiceGlobalV3SynthesizerErrorHandler>
{
    public HitVoiceV3DictionaryOperation(HitVoiceDll dll, string dataFolderPath)
        : base(dll, dataFolderPath)
    {
    }

    public override void Save()
    {
        base.Save();
    }
}
