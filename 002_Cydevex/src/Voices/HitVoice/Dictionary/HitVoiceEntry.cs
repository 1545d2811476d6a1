namespace Cydevex.Voices.HitVoice.Dictionary;

/// <summary>
/// A user dictionary word: how it is written, its katakana reading and its accent position.
/// </summary>
public sealed record HitVoiceEntry(string Word, string Reading, int Accent);
