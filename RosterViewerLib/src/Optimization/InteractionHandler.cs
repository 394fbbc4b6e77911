/*
 * Draws and handles a single-row calendar header strip inside a virtual table: one column per day,
 * with day boundaries, a week label band, zero-padded day numbers and three-letter weekday names.
 * The layout's row helpers (row count, row top and row index) provide the day count, each day's x
 * position and the hit test, so days run left to right. Tiles are filled one week at a time, with
 * each week drawn as one cell visual. Hovering a day tells the owning queue which index is
 * focused, and a separate highlight visual is slid over a day by a shared translate transform.
 * Bind must run before any drawing or input, because every member reads the bound layout and
 * owner.
 */
using System;
using ConstraintsBrowser;
using CoverGrid;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework;
using System.Collections.Generic;

namespace App.Solver.Dialogs
{
    internal partial class InteractionHandler : VirtualTable
    {
        protected override int RowCount => 1;
        /// <summary>
        /// Height and width come from the bound layout, so reading them before Bind fails.
        /// </summary>
        internal override double TableHeight => calendar.GetTotalHeight();

        public override double ContentHeight => calendar.GetTotalHeight();

        /// <summary>
        /// Every day is RowHeight wide after a LeftOffset margin, e.g. 28 days at 20 with an offset
        /// of 40 gives 600.
        /// </summary>
        internal override double TableWidth => calendar.GetRowCount() * calendar.RowHeight + calendar.LeftOffset;

        protected override int ColumnCount => calendar.GetRowCount();

        /// <summary>
        /// The order matters: the translate transform must exist before RebuildHighlight attaches
        /// it to the new highlight visual.
        /// </summary>
        internal void Bind(ActionQueue owner, ITableLayout layout)
        {
            host = owner;
            calendar = layout;
            BackgroundExternalBrush = Theme.Current.BackgroundBrush;
            translateTransform = GraphicsInterface.Current.CreateTranslateTransform();
            RebuildHighlight();
        }

        /// <summary>
        /// Writes the selected day columns to the clipboard as three tab-separated lines: week
        /// labels, day numbers and weekday names.
        /// </summary>
        public override void Copy()
        {
            if (!SelectionBoxManager.Current.IsVisible)
            {
                return;
            }
            if (SelectionBoxManager.Current.Box is not TableSelectionBox selectionBox)
            {
                return;
            }
            var stringBuilder = new System.Text.StringBuilder();
            var stringBuilder2 = new System.Text.StringBuilder();
            var stringBuilder3 = new System.Text.StringBuilder();
            // Only columns that start a week get a label, so selecting days 6 to 8 gives a first
            // line of "\tWeek 2\t", while the other lines get a value for every day.
            for (int i = selectionBox.FirstColumn; i <= selectionBox.LastColumn; i++)
            {
                if (i > selectionBox.FirstColumn)
                {
                    stringBuilder.Append("\t");
                    stringBuilder2.Append("\t");
                    stringBuilder3.Append("\t");
                }
                if (i % 7 == 0)
                {
                    int num = i / 7 + 1;
                    stringBuilder.Append("Week " + num.ToString());
                }
                // Dates are counted as offsets from the layout's start date, so column 0 is that
                // date.
                DateTime dateTime = calendar.GetStartDate().AddDays(i);
                string str = dateTime.Day.ToString();
                if (dateTime.Day < 10)
                {
                    str = "0" + dateTime.Day.ToString();
                }
                string str2 = dateTime.DayOfWeek.ToString().Substring(0, 3);
                stringBuilder2.Append(str);
                stringBuilder3.Append(str2);
            }
            // The weekday line gets no line break, so the copied text ends without a trailing
            // newline.
            stringBuilder.AppendLine();
            stringBuilder2.AppendLine();
            WindowInterface.Current.ClipboardSetDataObject(stringBuilder.ToString() + stringBuilder2.ToString() + stringBuilder3.ToString(), true);
        }

        protected override string GetCellValue(int row, int column)
        {
            return "";
        }

        protected override void OnScroll(object sender, ScrollableElementEventArgs args)
        {
            if (args.ScrollEventType == ScrollableElementEventType.Horizontal)
            {
                host.TableContext.GetRowTracks.ScrollHorizontalBy(args.Delta);
            }
            // The event is always marked handled, even when it is not forwarded, so it never
            // reaches other handlers. Only horizontal deltas reach the host.
            args.Handled = true;
        }

        /// <summary>
        /// Builds one tile starting at x. It holds a background visual with the strip's horizontal
        /// lines and outer borders, plus cell visuals for every week that overlaps the tile.
        /// </summary>
        protected override Tile CreateTile(double x, double y)
        {
            var tileVisual = new TileVisual(0);
            IDrawingContext drawingContext = tileVisual.RenderOpen();
            DrawTileBackground(drawingContext, x, y, Theme.Current.BackgroundBrush);
            double tableWidth = TableWidth;
            double num;
            // The drawn line length is clipped to the table's right edge, so a tile reaching past
            // the last day draws a shorter line, and one starting past it draws none.
            if (x + tileWidth > TableWidth)
            {
                num = TableWidth - x;
            }
            else
            {
                num = tileWidth;
            }
            if (num > 0.0)
            {
                // Three horizontal rules: at the top margin, below the header band and below the
                // footer band.
                var sPoint = new SPoint(x, calendar.TopMargin);
                var sPoint2 = new SPoint(x + num, calendar.TopMargin);
                DrawingHelper.DrawLine(drawingContext, Theme.Current.ThinDarkPen, sPoint, sPoint2);
                sPoint.Y += calendar.HeaderHeight;
                sPoint2.Y += calendar.HeaderHeight;
                DrawingHelper.DrawLine(drawingContext, Theme.Current.ThinDarkPen, sPoint, sPoint2);
                sPoint.Y += calendar.FooterHeight;
                sPoint2.Y += calendar.FooterHeight;
                DrawingHelper.DrawLine(drawingContext, Theme.Current.ThinDarkPen, sPoint, sPoint2);
            }
            // The left border at LeftOffset is drawn only by the tile that starts at zero.
            if (DoubleTolerance.AreEqual(x, 0.0))
            {
                double maxY = calendar.TopMargin + calendar.HeaderHeight + calendar.FooterHeight;
                DrawColumnLeftBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(calendar.LeftOffset, 0.0), new SPoint(calendar.LeftOffset, maxY));
            }
            double num2 = x + tileWidth;
            double minX = x;
            double maxX = num2;
            // The right border is drawn by whichever tile has the table's right edge within its
            // span, ends included.
            if (tableWidth >= minX && tableWidth <= maxX)
            {
                double maxY2 = calendar.TopMargin + calendar.HeaderHeight + calendar.FooterHeight;
                DrawColumnRightBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(tableWidth, 0.0), new SPoint(tableWidth, maxY2));
            }
            drawingContext.Close();
            AddVisual(tileVisual);
            var tile = new Tile(y, 0, 0);
            tile.Add(tileVisual);
            int i = 0;
            int j = 0;
            // Steps i by seven days and j by one week, adding each week whose span overlaps the
            // tile and stopping at the first week that starts at or after the tile's end.
            while (i < calendar.GetRowCount())
            {
                var (startX, endX) = GetColumnBounds(j);
                if (startX >= num2)
                {
                    break;
                }
                if (endX > x)
                {
                    AddCellVisuals(tile, 0, j);
                }
                i += 7;
                j++;
            }
            return tile;
        }

        /// <summary>
        /// Draws one week: the centered week label in the top band, separators between days, and
        /// each day's number and weekday name centered in its RowHeight-wide slot.
        /// </summary>
        protected override List<CellVisual> CreateCellVisuals(int row, int week)
        {
            var cellVisual = new CellVisual(row, week, 2);
            IDrawingContext drawingContext = cellVisual.RenderOpen();
            int colCount = calendar.GetRowCount();
            double num = calendar.LeftOffset;
            double top = calendar.TopMargin;
            double num2 = calendar.TopMargin + calendar.HeaderHeight;
            double num3 = calendar.TopMargin + calendar.HeaderHeight + calendar.FooterHeight;
            // The day-number baseline is offset by LeftMargin from the top margin, and the weekday
            // line by rightMargin below the header band.
            SPoint sPoint = new SPoint(num, top + calendar.LeftMargin);
            SPoint sPoint2 = new SPoint(num, num2 + calendar.rightMargin);
            int i = week * 7;
            double num4 = calendar.GetRowTop(i);
            int weekNumber = week + 1;
            bool moreWeeks = true;
            // The end index is clipped to the day count, so a last partial week of a ten-day range
            // covers days 7 to 9 only.
            int num5 = Math.Min(colCount, (week + 1) * 7);
            // The first step moves i to the next week's start, which is never less than the
            // clipped end, so the loop draws exactly one label for this week.
            while (moreWeeks)
            {
                i += 7;
                if (i >= num5)
                {
                    i = num5;
                    moreWeeks = false;
                }
                double num6 = calendar.GetRowTop(i);
                var simpleFormattedText = new SimpleFormattedText("Week " + weekNumber.ToString(), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 10.0);
                double width = simpleFormattedText.Width;
                double num7 = num6 - num4;
                // The label is drawn only when its text fits the week's pixel span; otherwise it
                // is skipped rather than clipped.
                if (width < num7)
                {
                    double xOffset = (num7 - width) / 2.0;
                    double num8 = num4 + xOffset;
                    DrawingHelper.DrawText(drawingContext, simpleFormattedText, Theme.Current.ForegroundBrush, new SPoint(num8, calendar.Gap));
                }
                weekNumber++;
                num4 = num6;
                // The week's right edge in the label band runs from y 0 down to the top margin.
                DrawColumnRightBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(num6, 0.0), new SPoint(num6, top));
            }
            i = week * 7;
            // num4 tracks the right edge of the current day, so text x is that edge minus
            // RowHeight plus the centering offset; with RowHeight 20 and text 12 wide, the offset
            // is 4.
            num4 = calendar.GetRowTop(i) + calendar.RowHeight;
            DateTime dateTime = calendar.GetStartDate().AddDays(i);
            for (i = week * 7; i < num5; i++)
            {
                string str = dateTime.Day.ToString();
                if (dateTime.Day < 10)
                {
                    str = "0" + dateTime.Day.ToString();
                }
                string str2 = dateTime.DayOfWeek.ToString().Substring(0, 3);
                // No separator is drawn after the very last day. Separators at week ends use the
                // day-column pen, and the others use the plain column pen.
                if (i + 1 < colCount)
                {
                    if ((i + 1) % 7 == 0)
                    {
                        DrawColumnRightBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(num4, top), new SPoint(num4, num3));
                    }
                    else
                    {
                        DrawColumnRightBorder(drawingContext, Theme.Current.ColumnPen, new SPoint(num4, top), new SPoint(num4, num3));
                    }
                }
                var simpleFormattedText2 = new SimpleFormattedText(str.ToString(), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 10.0, calendar.RowHeight, SimpleTextTrimming.CharacterEllipsis, 1, false);
                double xOffset = (calendar.RowHeight - simpleFormattedText2.Width) / 2.0;
                sPoint.X = num4 - calendar.RowHeight + xOffset;
                DrawingHelper.DrawText(drawingContext, simpleFormattedText2, Theme.Current.ForegroundBrush, sPoint);
                var simpleFormattedText3 = new SimpleFormattedText(str2.ToString(), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 10.0, calendar.RowHeight, SimpleTextTrimming.CharacterEllipsis, 1, false);
                xOffset = (calendar.RowHeight - simpleFormattedText3.Width) / 2.0;
                sPoint2.X = num4 - calendar.RowHeight + xOffset;
                DrawingHelper.DrawText(drawingContext, simpleFormattedText3, Theme.Current.ForegroundBrush, sPoint2);
                num4 += calendar.RowHeight;
                dateTime = dateTime.AddDays(1.0);
            }
            drawingContext.Close();
            return new List<CellVisual> { cellVisual };
        }

        internal override double GetYCoord(int row)
        {
            return calendar.OriginX;
        }

        protected override double GetXCoord(int column)
        {
            return calendar.GetRowTop(column);
        }

        protected override (double, double) GetCellHorizontalContentBounds(int row, int column)
        {
            return GetColumnBounds(column);
        }

        /// <summary>
        /// A week's span always starts at its first day's x position and is seven RowHeights wide,
        /// including for a final partial week.
        /// </summary>
        protected virtual (double, double) GetColumnBounds(int week)
        {
            int num = week * 7;
            var num2 = calendar.GetRowTop(num);
            double item = num2 + calendar.RowHeight * 7.0;
            return (num2, item);
        }

        protected override (double, double) GetCellVerticalContentBounds(int row, int column)
        {
            return (0.0, TableHeight);
        }

        protected override double GetRowHeight(int row)
        {
            return TableHeight;
        }

        protected override (double, double) GetCellSize(int row, int column)
        {
            return (calendar.RowHeight, TableHeight);
        }

        protected override double GetColumnWidth(int column)
        {
            return calendar.RowHeight;
        }

        /// <summary>
        /// With a single row, any y inside the table height maps to row 0 and anything else to -1.
        /// </summary>
        protected override int ConvertYCoordToRowIndex(double y)
        {
            if (y >= 0.0 && y <= TableHeight)
            {
                return 0;
            }
            return -1;
        }

        internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(double y)
        {
            return (ConvertYCoordToRowIndex(y), 0.0);
        }

        /// <summary>
        /// The hit test asks the layout for the day index at this x position.
        /// </summary>
        protected override int ConvertXCoordToColumnIndex(double x)
        {
            return calendar.GetRowIndexFromY(x);
        }

        /// <summary>
        /// Lets the base table handle the move first and stops if it marked the event handled.
        /// </summary>
        protected override async void OnMouseMove(object sender, SimpleMouseEventArgs args)
        {
            await VirtualTableMouseMove(sender, args);
            if (args.Handled)
            {
                return;
            }
            SPoint position = args.GetPosition((SimpleFrameworkElement)sender);
            int num = calendar.GetRowIndexFromY(position.X);
            // The owner is notified only when the hovered day changes. The old highlight is hidden
            // first, and a new focus is raised only for a valid index of zero or more.
            if (hoverIndex != num)
            {
                if (num < 0)
                {
                    host.HideRowHighlight();
                }
                else
                {
                    host.HideRowHighlight();
                    host.OnRowFocused(num);
                }
            }
            hoverIndex = num;
        }

        /// <summary>
        /// Resets hoverIndex to -1 so that the next move over any day counts as a change.
        /// </summary>
        protected override void OnMouseLeave(object sender, SimpleMouseEventArgs args)
        {
            host.HideRowHighlight();
            hoverIndex = -1;
            Cursor = SCursorType.Default;
        }

        /// <summary>
        /// Recreates the highlight visual for the current layout sizes while keeping its
        /// visibility: the old opacity is carried over, and the old visual is detached from the
        /// transform and removed.
        /// </summary>
        protected virtual void RebuildHighlight()
        {
            double opacity = 0.0;
            if (highlightVisual != null)
            {
                opacity = highlightVisual.Opacity;
                highlightVisual.Transform = null;
                RemoveVisual(highlightVisual);
            }
            highlightVisual = new TileVisual(3);
            IDrawingContext drawingContext = highlightVisual.RenderOpen();
            double num = calendar.HeaderHeight + calendar.FooterHeight;
            double top = calendar.TopMargin;
            double num2 = calendar.TopMargin + calendar.HeaderHeight + calendar.FooterHeight;
            // The highlight is one day wide and spans the header and footer bands, filled, with a
            // border line on each side.
            DrawingHelper.DrawRectangle(drawingContext, Theme.Current.HighlightBrush, null, new SRect(0.0, top, calendar.RowHeight, num - 1.0));
            DrawingHelper.DrawLine(drawingContext, Theme.Current.HighlightBorderPen, new SPoint(0.0, top), new SPoint(0.0, num2 - 1.0));
            DrawingHelper.DrawLine(drawingContext, Theme.Current.HighlightBorderPen, new SPoint(calendar.RowHeight, top), new SPoint(calendar.RowHeight, num2 - 1.0));
            highlightVisual.Opacity = opacity;
            drawingContext.Close();
            // Attaching the shared transform means MoveHighlight only has to change its X offset.
            highlightVisual.Transform = translateTransform;
            AddVisual(highlightVisual);
        }

        /// <summary>
        /// Positions the highlight at the given day's x and makes it fully visible.
        /// </summary>
        internal void MoveHighlight(int column)
        {
            double dx = calendar.GetRowTop(column);
            translateTransform.X = dx;
            if (highlightVisual != null)
            {
                highlightVisual.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Hides the highlight by setting its opacity to zero instead of removing it, so
        /// RebuildHighlight and MoveHighlight can reuse it.
        /// </summary>
        internal void HideHighlight()
        {
            if (highlightVisual != null && highlightVisual.Opacity > 0.0)
            {
                highlightVisual.Opacity = 0.0;
            }
        }

        /// <summary>
        /// Owner that receives horizontal scroll deltas and hover focus changes; it is set by Bind.
        /// </summary>
        private ActionQueue host;

        /// <summary>
        /// Source of the day count, start date, sizes and margins for every drawing and hit test;
        /// it is set by Bind.
        /// </summary>
        private ITableLayout calendar;

        /// <summary>
        /// Shared by every highlight visual that RebuildHighlight creates, so moving it moves the
        /// current highlight.
        /// </summary>
        protected STranslateTransform translateTransform;

        protected TileVisual highlightVisual;

        /// <summary>
        /// Last day index under the pointer, or -1 when the pointer is over no day.
        /// </summary>
        private int hoverIndex;

        public InteractionHandler()
        {
            hoverIndex = -1;
        }
    }
}
