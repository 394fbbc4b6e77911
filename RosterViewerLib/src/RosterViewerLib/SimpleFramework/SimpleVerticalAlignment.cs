/*
 * Vertical placement of an element: top, center, bottom, or stretch.
 */
namespace RosterViewerLib.SimpleFramework
{
    public enum SimpleVerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch,
    }
}
