/*
 * How table cells can be selected: not at all, by cell, or by content.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    internal enum TableSelectionMode
    {
        NotSelectable,
        ByCell,
        ByContent,
    }
}
