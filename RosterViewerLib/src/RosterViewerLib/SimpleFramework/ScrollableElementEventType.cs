/*
 * Scroll event direction for a scrollable element: horizontal or vertical.
 */
namespace RosterViewerLib.SimpleFramework
{
    public enum ScrollableElementEventType
    {
        Horizontal,
        Vertical,
    }
}
