/*
 * Cursor shapes a window can show, including four resize arrow directions.
 */
namespace RosterViewerLib.SimpleFramework.Input
{
    public enum SCursorType
    {
        Hand,
        IBeam,
        SizeNS,
        SizeWE,
        SizeNESW,
        SizeNWSE,
        Default,
    }
}
