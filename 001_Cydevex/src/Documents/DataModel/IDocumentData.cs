using Cydevex.Documents.DataModel.Chapter;

namespace Cydevex.Documents.DataModel;

/// <summary>
/// A loaded document: its chapters, and whether it holds edits not yet saved.
/// </summary>
public interface IDocumentData : IDisposable
{
    IReadOnlyList<IChapterLike> Chapters { get; }

    bool HasAllChapter { get; }

    IChapterLike? AllChapter { get; }

    IObservable<bool> Modified { get; }

    void Saved();
}
