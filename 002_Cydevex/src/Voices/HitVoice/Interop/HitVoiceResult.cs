namespace Cydevex.Voices.HitVoice.Interop;

/// <summary>
/// The code an engine function returns; 0 is success.
/// </summary>
public readonly struct HitVoiceResult(int result)
{
    public readonly int result = result;

    public override string ToString() => result.ToString();
}
