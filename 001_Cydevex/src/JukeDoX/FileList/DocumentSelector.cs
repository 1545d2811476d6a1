/*
 * Tracks the document behind the file list's current item and a chapter within it.
 * SelectedDocument follows both changes of selection and new values from the selected item's Data
 * stream. Each document that arrives resets SelectedChapter to that document's default chapter,
 * and SelectChapter lets callers pick another chapter or, with null, go back to that default. Both
 * properties are added to _d, the field named by the [Disposable] attribute.
 */
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Cydevex.Documents.DataModel;
using Cydevex.Documents.DataModel.Chapter;
using Cydevex.Documents.Editor;
using Cydevex.Extensions.Reactive;
using Cydevex.Extensions.Reactive.Linq;
using Cydevex.SourceGenerators.Disposable;

namespace Cydevex.JukeDoX.FileList
{
    [Disposable]
    public sealed partial class DocumentSelector : IDocumentContext
    {
        public DocumentSelector(FileListSelector fileListSelector)
        {
            // Switch drops the previous item's Data subscription whenever the selection changes,
            // so only the current item's values arrive; with no selection, the property becomes
            // null.
            SelectedDocument = fileListSelector.Selected
                .Select(x => x?.Data ?? Observable.Return<IDocumentData?>(null))
                .Switch()
                .ToReadOnlyReactivePropertySlim()
                .AddTo(_d);

            // The seed is the default chapter for the document already selected, so
            // SelectedChapter has a value before any later document arrives; every new document
            // then overwrites whatever chapter was chosen.
            SelectedChapter = SelectedDocument
                .Select(SelectDefaultChapter)
                .ToReactivePropertySlim(SelectDefaultChapter(SelectedDocument.Value))
                .AddTo(_d);
            return;

            // A document with HasAllChapter true yields AllChapter, otherwise the first of
            // Chapters, which is null when Chapters is empty; a null document yields null.
            static IChapterLike? SelectDefaultChapter(IDocumentData? document)
            {
                if(document is null) return null;
                return document.HasAllChapter
                    ? document.AllChapter
                    : document.Chapters.FirstOrDefault();
            }

        }

        public IReadOnlyReactiveProperty<IDocumentData?> SelectedDocument {get;}
        
        /// <summary>
        /// Writable so callers can set a chapter directly, but the next document pushed by
        /// SelectedDocument replaces it.
        /// </summary>
        public IReactiveProperty<IChapterLike?> SelectedChapter {get;}

        public void SelectChapter(IChapterLike? chapter)
        {
            // Null resets as a new document does: to AllChapter when HasAllChapter, otherwise to the
            // first chapter.
            if (chapter is null)
            {
                SelectedChapter.Value = SelectedDocument.Value is { HasAllChapter: true } document ? document.AllChapter : SelectedDocument.Value?.Chapters.FirstOrDefault();
            }
            else
            {
                SelectedChapter.Value = chapter;
            }
        }
    }
}
