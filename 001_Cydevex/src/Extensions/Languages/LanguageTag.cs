namespace Cydevex.Extensions.Languages;

/// <summary>
/// A BCP 47 language tag such as "ja-JP".
/// </summary>
public sealed record LanguageTag(string Name)
{
    public override string ToString() => Name;
}

public static class KnownLanguageTags
{
    public static LanguageTag Japanese { get; } = new("ja-JP");
}
