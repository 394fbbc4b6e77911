/*
 * Declares two element contracts. One receives clicks. The other covers text editing: undo and
 * redo, clipboard cut, copy and paste, caret moves by character, word, line, paragraph, page,
 * window edge, column and document, select-all, and typed input such as backspace, delete, spaces,
 * tabs, insert toggling and line or paragraph breaks.
 */
namespace RosterViewerLib.SimpleFramework
{
    public interface IClickable
    {
        void OnClick(Input.SimpleRoutedEventArgs args);
    }

    public interface IEditableElement
    {
        void Undo();
        void Redo();
        /// <summary>
        /// Let callers check whether Cut, Copy or Paste is available before calling them.
        /// </summary>
        bool CanCut { get; }
        bool CanCopy { get; }
        bool CanPaste { get; }
        void Copy();
        void Cut();
        void Paste();
        void MoveUpByParagraph(bool select);
        void MoveUpByLine(bool select);
        void MoveDownByParagraph(bool select);
        void MoveDownByLine(bool select);
        void MoveLeftByWord(bool select);
        void MoveLeftByCharacter(bool select);
        void MoveRightByWord(bool select);
        void MoveRightByCharacter(bool select);
        void MoveToWindowTop(bool select);
        void MoveToColumnStart(bool select);
        void MoveUpByPage(bool select);
        void MoveToWindowBottom(bool select);
        void MoveToColumnEnd(bool select);
        void MoveDownByPage(bool select);
        void MoveToDocumentEnd(bool select);
        void MoveToLineEnd(bool select);
        void MoveToDocumentStart(bool select);
        void MoveToLineStart(bool select);
        void SelectAll();
        void InputShiftBackspace();
        void InputDeletePreviousWord();
        void InputBackspace();
        void InputDeleteNextWord();
        void InputDelete();
        void InputEnterLineBreak();
        void InputEnterParagraphBreak();
        void InputShiftSpace();
        void InputSpace();
        void InputTabBackward();
        void InputTabForward();
        void InputToggleInsert();
    }
}
