/*
 * Holds a plain text and rebuilds its chapters each time Text is set: the whole text becomes
 * AllChapter, and each block between blank lines becomes a chapter. Every set, including the one
 * in the constructor, raises Modified, so a freshly loaded document reads as modified until Saved
 * is called.
 */
using System.Text.RegularExpressions;
using Cydevex.Documents.DataModel.Chapter;
using Reactive.Bindings;

namespace Cydevex.Documents.DataModel.Text;

public sealed record TextChapter(string Text) : IChapterLike;

/// <summary>
/// A UTF-8 plain text: a chapter per block of lines between blank lines, and AllChapter for the
/// whole text.
/// </summary>
public sealed partial class TextDocumentData : IDocumentData
{
    private readonly ReactivePropertySlim<bool> _modified = new(false);

    public TextDocumentData(string text)
    {
        Text = text;
    }

    public string Text
    {
        get;
        set
        {
            field = value;
            AllChapter = new TextChapter(value);
            // Example: "a\n\nb\n" splits into "a" and "b\n", and the trim gives "a" and "b"; empty
            // pieces are dropped.
            Chapters = BlankLines().Split(value).Select(x => x.Trim('\r', '\n')).Where(x => x.Length > 0).Select(x => new TextChapter(x)).ToArray();
            _modified.Value = true;
        }
    }

    public IReadOnlyList<IChapterLike> Chapters { get; private set; } = [];

    /// <summary>
    /// True only with two or more chapters.
    /// </summary>
    public bool HasAllChapter => Chapters.Count > 1;

    public IChapterLike? AllChapter { get; private set; }

    public IObservable<bool> Modified => _modified;

    public void Saved() => _modified.Value = false;

    public void Dispose() => _modified.Dispose();

    [GeneratedRegex(@"\r?\n[ \t]*\r?\n")]
    private static partial Regex BlankLines();
}
