/*
 * Input source contract that raises mouse, keyboard, text-composition and drop events. It also
 * exposes the current mouse position and left-button state, so callers can poll them alongside the
 * events.
 */
using System;

namespace RosterViewerLib.SimpleFramework.Input
{
    public interface IInputInterface
    {
        event EventHandler<SimpleDragEventArgs> Drop;
        event EventHandler<SimpleMouseButtonEventArgs> MouseDown;
        event EventHandler<SimpleMouseButtonEventArgs> MouseUp;
        event EventHandler<SimpleMouseEventArgs> MouseMove;
        event EventHandler<SimpleMouseWheelEventArgs> MouseWheel;
        event EventHandler<SimpleMouseEventArgs> MouseLeave;
        event EventHandler<SimpleKeyEventArgs> KeyDown;
        event EventHandler<SimpleKeyEventArgs> KeyUp;
        event EventHandler<SimpleTextCompositionEventArgs> TextInput;

        SPoint GetMousePosition();
        SimpleMouseButtonState MouseLeftButtonState { get; }
    }
}
