/*
 * Left, center or right placement of content within a table column.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    public enum ColumnHorizontalAlignment
    {
        Left,
        Center,
        Right,
    }
}
