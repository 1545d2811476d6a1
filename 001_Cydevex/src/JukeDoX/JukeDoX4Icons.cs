/*
 * Holds string keys whose values are their own property names, produced with nameof, so renaming a
 * property also changes its key text.
 */
using Cydevex.Extensions.Reactive;
using Cydevex.Extensions.Reactive.Linq;
using Cydevex.JukeDoX.FileList;
using Cydevex.Documents.Editor;
using Cydevex.Documents.DataModel.Chapter;
using Cydevex.Documents.DataModel;
using Cydevex.Voices;
using Cydevex.JukeDoX.FileList.Factory;


namespace Cydevex.JukeDoX
{
    /// <summary>
    /// Get-only properties set once by initializers, so unlike the FontSize fields, these keys
    /// cannot be reassigned at run time.
    /// </summary>
    public static class JukeDoX4Icons
    {
        /// <summary>
        /// Seven keys for the voice and translation dictionary kinds.
        /// </summary>
        public static string SapiVoiceDictionary { get; } = nameof(SapiVoiceDictionary);
        public static string MuteVoiceDictionary { get; } = nameof(MuteVoiceDictionary);
        public static string WinRtVoiceDictionary { get; } = nameof(WinRtVoiceDictionary);
        public static string PersonalVoiceDictionary { get; } = nameof(PersonalVoiceDictionary);
        public static string BusinessVoiceDictionary { get; } = nameof(BusinessVoiceDictionary);
        public static string BusinessSymbolVoiceDictionary { get; } = nameof(BusinessSymbolVoiceDictionary);
        public static string AzureTranslationDictionary { get; } = nameof(AzureTranslationDictionary);
        
        /// <summary>
        /// Keys for editing commands: saving, undo and redo, the clipboard, finding, and adding
        /// table columns and rows.
        /// </summary>
        public static string Save { get; } = nameof(Save);

        public static string Redo { get; } = nameof(Redo);

        public static string Undo { get; } = nameof(Undo);

        public static string Cut { get; } = nameof(Cut);

        public static string Copy { get; } = nameof(Copy);

        public static string Paste { get; } = nameof(Paste);

        public static string Find { get; } = nameof(Find);

        public static string AddColumn { get; } = nameof(AddColumn);

        public static string AddRow { get; } = nameof(AddRow);

        /// <summary>
        /// Three keys for the checked states NoChecked, AnyChecked and AllChecked.
        /// </summary>
        public static string NoChecked { get; } = nameof(NoChecked);

        public static string AnyChecked { get; } = nameof(AnyChecked);

        public static string AllChecked { get; } = nameof(AllChecked);

        /// <summary>
        /// Keys for opening or creating files and for acting on checked items: select all, move up,
        /// move down and remove.
        /// </summary>
        public static string OpenFile { get; } = nameof(OpenFile);

        public static string OpenFolder { get; } = nameof(OpenFolder);

        public static string CreateEmptyFile { get; } = nameof(CreateEmptyFile);

        public static string CreateClipboardFile { get; } = nameof(CreateClipboardFile);
        
        public static string SelectAll { get; } = nameof(SelectAll);
        
        public static string MoveUpChecked { get; } = nameof(MoveUpChecked);
        
        public static string MoveDownChecked { get; } = nameof(MoveDownChecked);
        
        public static string RemoveChecked { get; } = nameof(RemoveChecked);

        /// <summary>
        /// Keys for play modes, which cover files, chapters, the editing text, the caret or
        /// selection, and table cells.
        /// </summary>
        public static string PlayAuto { get; } = nameof(PlayAuto);
        /// <summary>
        /// The key text keeps the capital L in "PLay", exactly as the property is named, so
        /// anything that looks it up must use that spelling.
        /// </summary>
        public static string PLayLatestHistory { get; } = nameof(PLayLatestHistory);
        public static string PlayFile { get; } = nameof(PlayFile);
        public static string PlayFilesFrom { get; } = nameof(PlayFilesFrom);
        public static string PlayCheckedFiles { get; } = nameof(PlayCheckedFiles);
        public static string PlayChapters { get; } = nameof(PlayChapters);
        public static string PlayCheckedChapters { get; } = nameof(PlayCheckedChapters);
        public static string PlayEditing { get; } = nameof(PlayEditing);
        public static string PlayFromCaret { get; } = nameof(PlayFromCaret);
        public static string PlaySelected { get; } = nameof(PlaySelected);
        public static string PlaySelectedLoop { get; } = nameof(PlaySelectedLoop);
        public static string PlayTables { get; } = nameof(PlayTables);
        public static string PlayCheckedTables { get; } = nameof(PlayCheckedTables);
        public static string PlayCell { get; } = nameof(PlayCell);
        public static string PlayFromFirstCell { get; } = nameof(PlayFromFirstCell);
        public static string PlayFromCell { get; } = nameof(PlayFromCell);
        public static string PlaySelectedCell { get; } = nameof(PlaySelectedCell);
        
        /// <summary>
        /// Transport and navigation keys: play, pause, stop, next and previous, four directions,
        /// and moving between chapters or files.
        /// </summary>
        public static string Play { get; } = nameof(Play);
        public static string Pause { get; } = nameof(Pause);
        public static string Stop { get; } = nameof(Stop);
        public static string Next { get; } = nameof(Next);
        public static string Previous { get; } = nameof(Previous);
        public static string Right { get; } = nameof(Right);
        public static string Down { get; } = nameof(Down);
        public static string Left { get; } = nameof(Left);
        public static string Up { get; } = nameof(Up);
        public static string NextChapter { get; } = nameof(NextChapter);
        public static string PreviousChapter { get; } = nameof(PreviousChapter);
        public static string NextFile { get; } = nameof(NextFile);
        public static string PreviousFile { get; } = nameof(PreviousFile);
        public static string PlayPerChapter { get; } = nameof(PlayPerChapter);
        
        
        /// <summary>
        /// Keys for automatic selection, scrolling and highlight trimming.
        /// </summary>
        public static string AutoFileSelect { get; } = nameof(AutoFileSelect);
        public static string AutoChapterSelect { get; } = nameof(AutoChapterSelect);
        public static string AutoSelect { get; } = nameof(AutoSelect);
        public static string AutoScroll { get; } = nameof(AutoScroll);
        public static string TrimHighlight { get; } = nameof(TrimHighlight);
        
        /// <summary>
        /// Keys for reading direction and line-change choices, followed by the loop options for
        /// files, chapters and the editing text.
        /// </summary>
        public static string HorizontalFirst { get; } = nameof(HorizontalFirst);
        public static string VerticalFirst { get; } = nameof(VerticalFirst);
        public static string LeftToRight { get; } = nameof(LeftToRight);
        public static string RightToLeft { get; } = nameof(RightToLeft);
        public static string TopToBottom { get; } = nameof(TopToBottom);
        public static string BottomToTop { get; } = nameof(BottomToTop);
        public static string ChangeLine { get; } = nameof(ChangeLine);
        public static string ChangeLineLoop { get; } = nameof(ChangeLineLoop);
        public static string KeepLine { get; } = nameof(KeepLine);
        public static string ContextualLoop { get; } = nameof(ContextualLoop);
        public static string UseExpertLoopOption { get; } = nameof(UseExpertLoopOption);
        public static string LoopFiles { get; } = nameof(LoopFiles);
        public static string LoopChapters { get; } = nameof(LoopChapters);
        public static string LoopEditing { get; } = nameof(LoopEditing);

        /// <summary>
        /// Keys for recording, which cover the selected file, text chapters, the caret or
        /// selection, tables and cells.
        /// </summary>
        public static string Record { get; } = nameof(Record);
        public static string RecordSelectedFile { get; } = nameof(RecordSelectedFile);
        public static string RecordTextChapter { get; } = nameof(RecordTextChapter);
        public static string RecordCheckedTextChapters { get; } = nameof(RecordCheckedTextChapters);
        public static string RecordText { get; } = nameof(RecordText);
        public static string RecordFromCaret { get; } = nameof(RecordFromCaret);
        public static string RecordSelected { get; } = nameof(RecordSelected);
        public static string RecordSelectedTableChapter { get; } = nameof(RecordSelectedTableChapter);
        public static string RecordCheckedTableChapter { get; } = nameof(RecordCheckedTableChapter);
        public static string RecordTable { get; } = nameof(RecordTable);
        public static string RecordCell { get; } = nameof(RecordCell);
        public static string RecordFromCell { get; } = nameof(RecordFromCell);
        public static string RecordSelectedCell { get; } = nameof(RecordSelectedCell);
        
    }
}
