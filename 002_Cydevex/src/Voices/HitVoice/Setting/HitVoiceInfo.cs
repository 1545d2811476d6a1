namespace Cydevex.Voices.HitVoice.Setting;

/// <summary>
/// A voice the engine offers: Kind selects it, StandardKind is shared with its compact variants.
/// </summary>
public sealed record HitVoiceInfo(int Kind, string Name, string Path, int StandardKind, bool IsCompact);
