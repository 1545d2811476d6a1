namespace Cydevex.Voices.HitVoice.Symbol;

public static class HitVoiceSymbolHelper
{
    /// <summary>
    /// Whether the phonetic symbols end a sentence: their last non-blank character is one of
    /// . ? ! 。 ？ ！
    /// </summary>
    public static bool EndWithEol(string symbols) => symbols.TrimEnd() is { Length: > 0 } s && ".?!。？！".Contains(s[^1]);
}
