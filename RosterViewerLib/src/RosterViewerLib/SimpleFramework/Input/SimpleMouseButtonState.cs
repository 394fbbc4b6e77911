/*
 * Whether a mouse button is currently released or pressed.
 */
namespace RosterViewerLib.SimpleFramework.Input
{
    public enum SimpleMouseButtonState
    {
        Released,
        Pressed,
    }
}
