/*
 * Contract for table-cell content that draws itself into a cell box, or only measures when
 * measureOnly is set, using alignment, padding and style, and returns the layout result.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
    internal interface IDynamicTableImage
    {
        CellLayoutResult DrawContent(IDrawingContext drawingContext, double x, double y, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, bool measureOnly, double topPadding, double bottomPadding, CellStyle cellStyle);
    }
}
