/*
 * Scroll bar display policies: always shown, auto-hide, or auto-collapse.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    public enum ScrollBarVisibility
    {
        Always,
        AutoHide,
        AutoCollapse,
    }
}
