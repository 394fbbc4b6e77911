/*
 * A menu entry that renders as a thin horizontal rule instead of text, by acting as its own icon
 * renderer. DrawContent sizes the rule to the cell minus side padding and centres it. It chooses
 * its brushes from the CellStyle when one is given, and falls back to the theme when it is not. It
 * attaches no click handler.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
    internal class SimpleMenuSeparator : SimpleMenuItem, IDynamicTableImage
    {
        public SimpleMenuSeparator()
        {
        }

        internal override IDynamicTableImage IconImageRenderer
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// The rule is 0.5 thick and spans the cell width minus both paddings; the reported content
        /// width is always the full cell width.
        /// </summary>
        public CellLayoutResult DrawContent(IDrawingContext drawingContext, double x, double y, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, bool measureOnly, double topPadding, double bottomPadding, CellStyle cellStyle)
        {
            double height = 0.5;
            double width = cellWidth - (leftPadding + rightPadding);
            double contentWidth = cellWidth;
            double contentHeight = height + topPadding + bottomPadding;

            // Only height can make the layout fail; the width is derived from cellWidth, so it is
            // not checked against it.
            if (contentHeight > cellHeight)
            {
                return new CellLayoutResult(false, default(SPoint), width, contentWidth, height, contentHeight);
            }
            // x2 works out to the average of the two paddings: a cell 100 wide with 6 and 6
            // padding gives width 88 and x2 6. With unequal padding the rule sits centred, not at
            // leftPadding.
            double x2 = (cellWidth - width) / 2.0;
            double y2 = (cellHeight - height) / 2.0;
            SPoint location = new SPoint(x + x2, y + y2);

            // The background stays null when a style sets a transparent background, so nothing is
            // painted behind the line in that case.
            SBrush backgroundBrush = null;
            SBrush foregroundBrush;

            if (cellStyle == null)
            {
                backgroundBrush = Theme.Current.BackgroundBrush;
                foregroundBrush = Theme.Current.ForegroundBrush;
            }
            else
            {
                if (cellStyle.BackgroundColor != SColors.Transparent)
                {
                    backgroundBrush = new SSolidColorBrush(cellStyle.BackgroundColor);
                }

                if (cellStyle.ForegroundPen != null)
                {
                    foregroundBrush = cellStyle.ForegroundPen.Brush;
                }
                else
                {
                    foregroundBrush = Theme.Current.ForegroundBrush;
                }
            }

            if (!measureOnly)
            {
                if (backgroundBrush != null)
                {
                    DrawingHelper.DrawRectangle(drawingContext, backgroundBrush, null, new SRect(x, y, cellWidth, cellHeight));
                }
                // The pen thickness reuses height, so the rule's drawn thickness and its measured
                // height stay equal.
                DrawingHelper.DrawLine(drawingContext, new Pen(foregroundBrush, height), location, new SPoint(location.X + width, location.Y));
            }
            return new CellLayoutResult(true, location, width, contentWidth, height, contentHeight);
        }
    }
}
