/*
 * Declares the one thing every chapter exposes: its text.
 */
namespace Cydevex.Documents.DataModel.Chapter;

public interface IChapterLike
{
    string Text { get; }
}
