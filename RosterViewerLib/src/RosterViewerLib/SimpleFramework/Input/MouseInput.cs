/*
 * Four mouse event kinds: button down, button up, move, scroll.
 */
namespace RosterViewerLib.SimpleFramework.Input
{
    internal enum MouseInput
    {
        MouseDown,
        MouseUp,
        MouseMove,
        MouseScroll,
    }
}
