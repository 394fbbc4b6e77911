/*
 * Horizontal placement of an element: left, center, right, or stretch.
 */
namespace RosterViewerLib.SimpleFramework
{
    public enum SimpleHorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch,
    }
}
