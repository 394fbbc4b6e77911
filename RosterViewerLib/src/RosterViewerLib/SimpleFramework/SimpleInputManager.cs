/*
 * Keeps one shared record of which element has keyboard focus, which is under the mouse and which
 * holds the mouse capture, and updates it from the input interface's events before raising element
 * events. AttachInterfaceEvents must run before anything is routed. The Shift and Ctrl flags come
 * from KeyDown and KeyUp, and ProcessEditableElementKeyDown reads them instead of the event. The
 * static Cut, Copy and Paste helpers act on the focused element when it implements
 * IEditableElement; otherwise they do nothing.
 */
using System;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Routes the input interface's events to the elements of the main window. Mouse events go to
    /// the element holding the mouse capture, else to the element under the mouse; key and text
    /// events go to the element with keyboard focus, else to the main window. Unhandled mouse
    /// buttons, wheel, key and text events bubble up to the parents. Moving onto another element
    /// raises MouseLeave and MouseEnter and shows that element's cursor; pressing a button on
    /// another element takes the keyboard focus away from the focused one, except on a tool bar
    /// item or in a context menu, which act on the focused element.
    /// </summary>
    public class SimpleInputManager
    {
        /// <summary>
        /// The single shared instance, which the static clipboard and editing helpers read their
        /// focus and modifier state from.
        /// </summary>
        public static SimpleInputManager Current { get; } = new SimpleInputManager();

        /// <summary>
        /// Kept so that its handlers can be removed when another interface, or null, is attached.
        /// </summary>
        private IInputInterface attachedInterface;

        public SimpleFrameworkElement KeyboardFocusElement { get; private set; }
        public SimpleFrameworkElement MouseOverElement { get; private set; }
        public SimpleFrameworkElement MouseCaptureElement { get; private set; }

        public bool IsShiftDown { get; private set; }
        public bool IsControlDown { get; private set; }

        /// <summary>
        /// Attaching the same interface again does nothing, so handlers are never added twice and
        /// no event is delivered twice. Passing null only detaches the current interface.
        /// </summary>
        public void AttachInterfaceEvents(IInputInterface inputInterface)
        {
            if (attachedInterface == inputInterface)
                return;
            if (attachedInterface != null)
            {
                attachedInterface.MouseDown -= InputMouseDown;
                attachedInterface.MouseUp -= InputMouseUp;
                attachedInterface.MouseMove -= InputMouseMove;
                attachedInterface.MouseWheel -= InputMouseWheel;
                attachedInterface.MouseLeave -= InputMouseLeave;
                attachedInterface.KeyDown -= InputKeyDown;
                attachedInterface.KeyUp -= InputKeyUp;
                attachedInterface.TextInput -= InputTextInput;
            }
            attachedInterface = inputInterface;
            if (inputInterface != null)
            {
                inputInterface.MouseDown += InputMouseDown;
                inputInterface.MouseUp += InputMouseUp;
                inputInterface.MouseMove += InputMouseMove;
                inputInterface.MouseWheel += InputMouseWheel;
                inputInterface.MouseLeave += InputMouseLeave;
                inputInterface.KeyDown += InputKeyDown;
                inputInterface.KeyUp += InputKeyUp;
                inputInterface.TextInput += InputTextInput;
            }
        }

        /// <summary>
        /// The captured element wins even when the pointer is outside it, so a drag keeps reaching
        /// the element that started it. The result is null when there is no main window or the hit
        /// test finds nothing.
        /// </summary>
        private SimpleFrameworkElement MouseTarget()
        {
            if (MouseCaptureElement != null)
                return MouseCaptureElement;
            return MainSimpleWindow.Current?.HitTest(InputInterface.Current.GetMousePosition());
        }

        /// <summary>
        /// Raises the event on the element, then on each parent in turn, until an element marks it
        /// handled or the root is passed. A null element raises nothing. Example: a button inside a
        /// panel inside the window that handles MouseDown keeps the panel and the window from
        /// seeing it.
        /// </summary>
        private static void Bubble<T>(SimpleFrameworkElement element, T e, Action<SimpleFrameworkElement, T> raise) where T : SimpleRoutedEventArgs
        {
            for (; element != null && !e.Handled; element = element.Parent)
                raise(element, e);
        }

        private void InputMouseMove(object sender, SimpleMouseEventArgs e)
        {
            SimpleFrameworkElement target = MouseTarget();
            // Mouse-over is updated first, so an element gets MouseEnter before its first
            // MouseMove. While the mouse is captured the target stays the captured element, so
            // dragging across other elements raises no enter or leave. MouseMove is raised on the
            // target alone and does not bubble.
            UpdateMouseOver(target, e);
            target?.RaiseMouseMove(e);
        }

        private void UpdateMouseOver(SimpleFrameworkElement target, SimpleMouseEventArgs e)
        {
            // Moving within the same element changes nothing, not even the cursor.
            if (target == MouseOverElement)
                return;
            SimpleFrameworkElement old = MouseOverElement;
            // The new value is stored before the events are raised, so a MouseLeave or MouseEnter
            // handler that reads MouseOverElement already sees the new element.
            MouseOverElement = target;
            old?.RaiseMouseLeave(e);
            target?.RaiseMouseEnter(e);
            // With no element under the mouse the cursor goes back to the default.
            WindowInterface.Current.Cursor = target != null ? target.Cursor : SCursorType.Default;
        }

        private void InputMouseDown(object sender, SimpleMouseButtonEventArgs e)
        {
            SimpleFrameworkElement target = MouseTarget();
            // Focus is cleared before the button event bubbles, so an element that takes focus in
            // its own MouseDown keeps it. A click on nothing (null target) also clears focus.
            if (KeyboardFocusElement != null && target != KeyboardFocusElement && !(target is ToolBarItem || target is SimpleContextMenu))
                SetKeyboardFocus(null);
            Bubble(target, e, (element, args) => element.RaiseMouseDown(args));
        }

        private void InputMouseUp(object sender, SimpleMouseButtonEventArgs e)
        {
            Bubble(MouseTarget(), e, (element, args) => element.RaiseMouseUp(args));
        }

        private void InputMouseWheel(object sender, SimpleMouseWheelEventArgs e)
        {
            Bubble(MouseTarget(), e, (element, args) => element.RaiseMouseWheel(args));
        }

        /// <summary>
        /// While the mouse is captured, leaving the window keeps the captured element as the
        /// mouse-over element.
        /// </summary>
        private void InputMouseLeave(object sender, SimpleMouseEventArgs e)
        {
            if (MouseCaptureElement == null)
                UpdateMouseOver(null, e);
        }

        private void InputKeyDown(object sender, SimpleKeyEventArgs e)
        {
            // The modifier state is updated before bubbling, so handlers of this same key already
            // see it.
            TrackModifier(e.Key, true);
            // With nothing focused, key events go to the main window and then up from there.
            Bubble(KeyboardFocusElement ?? MainSimpleWindow.Current, e, (element, args) => element.RaiseKeyDown(args));
        }

        private void InputKeyUp(object sender, SimpleKeyEventArgs e)
        {
            TrackModifier(e.Key, false);
            Bubble(KeyboardFocusElement ?? MainSimpleWindow.Current, e, (element, args) => element.RaiseKeyUp(args));
        }

        private void InputTextInput(object sender, SimpleTextCompositionEventArgs e)
        {
            Bubble(KeyboardFocusElement ?? MainSimpleWindow.Current, e, (element, args) => element.RaiseTextInput(args));
        }

        /// <summary>
        /// The left and right keys share one flag.
        /// </summary>
        private void TrackModifier(SKey key, bool down)
        {
            if (key == SKey.LeftShift || key == SKey.RightShift)
                IsShiftDown = down;
            else if (key == SKey.LeftCtrl || key == SKey.RightCtrl)
                IsControlDown = down;
        }

        /// <summary>
        /// Moves the keyboard focus (null clears it): the old element gets LostKeyboardFocus.
        /// </summary>
        public void SetKeyboardFocus(SimpleFrameworkElement element)
        {
            // Giving focus to the element that already has it raises nothing.
            SimpleFrameworkElement old = KeyboardFocusElement;
            if (old == element)
                return;
            KeyboardFocusElement = element;
            var args = new SimpleKeyboardFocusChangedEventArgs { OldFocus = old, NewFocus = element };
            // The focus is changed before the old element is told, so its handler already sees the
            // new KeyboardFocusElement.
            old?.RaiseLostKeyboardFocus(args);
        }

        internal void CaptureMouse(SimpleFrameworkElement element)
        {
            // Replaces any earlier capture without telling the element that held it.
            MouseCaptureElement = element;
            GraphicsInterface.Current.CaptureMouse();
        }

        internal void ReleaseMouseCapture(SimpleFrameworkElement element)
        {
            // A release from an element that does not hold the capture is ignored, so it cannot
            // end another element's drag.
            if (MouseCaptureElement != element)
                return;
            MouseCaptureElement = null;
            GraphicsInterface.Current.ReleaseMouseCapture();
        }

        /// <summary>
        /// Null when nothing is focused or the focused element is not editable, which makes the Can
        /// properties false and the commands do nothing.
        /// </summary>
        private static IEditableElement FocusedEditable => Current.KeyboardFocusElement as IEditableElement;

        public static bool CanCut => FocusedEditable?.CanCut ?? false;
        public static bool CanCopy => FocusedEditable?.CanCopy ?? false;
        public static bool CanPaste => FocusedEditable?.CanPaste ?? false;

        public static void Cut()
        {
            if (CanCut)
                FocusedEditable.Cut();
        }

        public static void Copy()
        {
            if (CanCopy)
                FocusedEditable.Copy();
        }

        public static void Paste()
        {
            if (CanPaste)
                FocusedEditable.Paste();
        }

        /// <summary>
        /// The editing keys of an editable element: arrows, Home/End and Page Up/Down move the
        /// caret (Shift selects, Ctrl goes by word, paragraph or document), Backspace/Delete delete
        /// (Ctrl by word), Enter breaks the paragraph (Shift the line), Tab tabs (Shift backwards),
        /// Insert toggles insert mode, and Ctrl+A/C/X/V/Z/Y select all, copy, cut, paste, undo
        /// and redo. Handled keys are marked handled.
        /// </summary>
        public static void ProcessEditableElementKeyDown(IEditableElement element, SimpleKeyEventArgs e)
        {
            // The modifiers come from the manager's tracked state, so they are right only while an
            // input interface is attached.
            bool shift = Current.IsShiftDown;
            bool ctrl = Current.IsControlDown;
            bool handled = true;
            switch (e.Key)
            {
                case SKey.Left:
                    if (ctrl) element.MoveLeftByWord(shift); else element.MoveLeftByCharacter(shift);
                    break;
                case SKey.Right:
                    if (ctrl) element.MoveRightByWord(shift); else element.MoveRightByCharacter(shift);
                    break;
                case SKey.Up:
                    if (ctrl) element.MoveUpByParagraph(shift); else element.MoveUpByLine(shift);
                    break;
                case SKey.Down:
                    if (ctrl) element.MoveDownByParagraph(shift); else element.MoveDownByLine(shift);
                    break;
                case SKey.Home:
                    if (ctrl) element.MoveToDocumentStart(shift); else element.MoveToLineStart(shift);
                    break;
                case SKey.End:
                    if (ctrl) element.MoveToDocumentEnd(shift); else element.MoveToLineEnd(shift);
                    break;
                case SKey.PageUp:
                    if (ctrl) element.MoveToWindowTop(shift); else element.MoveUpByPage(shift);
                    break;
                case SKey.PageDown:
                    if (ctrl) element.MoveToWindowBottom(shift); else element.MoveDownByPage(shift);
                    break;
                case SKey.Back:
                    // Ctrl takes precedence over Shift for Backspace.
                    if (ctrl) element.InputDeletePreviousWord(); else if (shift) element.InputShiftBackspace(); else element.InputBackspace();
                    break;
                case SKey.Delete:
                    if (ctrl) element.InputDeleteNextWord(); else element.InputDelete();
                    break;
                case SKey.Enter:
                    if (shift) element.InputEnterLineBreak(); else element.InputEnterParagraphBreak();
                    break;
                case SKey.Tab:
                    if (shift) element.InputTabBackward(); else element.InputTabForward();
                    break;
                case SKey.Insert:
                    element.InputToggleInsert();
                    break;
                // The letter cases match only with Ctrl held, so a plain letter falls to default
                // and stays unhandled for parents and text input.
                case SKey.A when ctrl:
                    element.SelectAll();
                    break;
                case SKey.C when ctrl:
                    // Ctrl+C, X and V count as handled even when the element cannot carry them
                    // out.
                    if (element.CanCopy) element.Copy();
                    break;
                case SKey.X when ctrl:
                    if (element.CanCut) element.Cut();
                    break;
                case SKey.V when ctrl:
                    if (element.CanPaste) element.Paste();
                    break;
                case SKey.Z when ctrl:
                    element.Undo();
                    break;
                case SKey.Y when ctrl:
                    element.Redo();
                    break;
                default:
                    handled = false;
                    break;
            }
            // Handled is only ever set here, never cleared, so a value already true is kept.
            if (handled)
                e.Handled = true;
        }
    }
}
