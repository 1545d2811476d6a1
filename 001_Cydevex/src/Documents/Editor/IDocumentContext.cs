using Cydevex.Documents.DataModel;
using Cydevex.Documents.DataModel.Chapter;
using Reactive.Bindings;

namespace Cydevex.Documents.Editor;

/// <summary>
/// The document being read and the chapter chosen in it.
/// </summary>
public interface IDocumentContext
{
    IReadOnlyReactiveProperty<IDocumentData?> SelectedDocument { get; }

    IReactiveProperty<IChapterLike?> SelectedChapter { get; }

    void SelectChapter(IChapterLike? chapter);
}
