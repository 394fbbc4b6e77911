/*
 * Renders the shift solver's roster grid as virtual canvas tiles. CreateTile paints a tile's
 * background, row borders and column borders, then walks the day spans that overlap the tile
 * horizontally and passes each of its rows to AddCellVisuals. CreateCellVisuals draws one visual
 * per day and row. That visual holds the text of every slot that has assignment conditions, in the
 * violation colour when the setting asks for it, plus a separator strip after flagged days. Text
 * layouts are cached per string for as long as the canvas lives.
 */
using System;
using System.Collections.Generic;
using ConstraintsBrowser;
using CoverGrid;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs
{
    internal class RosterCanvas : ActionSet
    {
        /// <summary>
        /// Cache of laid-out text keyed only by the string. Entries are added on first draw and
        /// never removed, so repeated slot labels reuse one layout.
        /// </summary>
        private readonly Dictionary<string, SimpleFormattedText> formattedTexts;
        private readonly double firstRowOffset;

        internal RosterCanvas(ShiftSolverPanel panel, SegmentReader reader) : base(panel, reader)
        {
            formattedTexts = new Dictionary<string, SimpleFormattedText>();
            // Requires at least one day, since Days[0] is read unconditionally. The row top of
            // that day's first slot is stored once, at construction.
            int firstSlotIndex = Layout.GetSource().GetDays().Days[0].FirstColumn;
            double offset = Layout.GetRowTop(firstSlotIndex);
            firstRowOffset = offset;
        }

        private ShiftTimelineLayout Layout => (ShiftTimelineLayout)builder.TableLayout;

        internal double GetFirstRowOffset() => firstRowOffset;

        protected override int RowCount => reader.Length;

        #region Virtual Canvas Tile Management

        internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(double y)
        {
            // Row top is the row index times the fixed row height, with no offset added. For
            // example, with a row height of 18, row 3 starts at 54.
            int rowIndex = ToRowIndex(y);
            double rowTop = rowIndex * Layout.RowHeight;
            return (rowIndex, rowTop);
        }

        protected override Tile CreateTile(double left, double top)
        {
            const int vtileBufferCount = 0;
            var tileVisual = new TileVisual(vtileBufferCount);

            var drawingContext = tileVisual.RenderOpen();

            DrawTileBackground(drawingContext, left, top, Theme.Current.BackgroundBrush);
            var (tileFirstRow, tileLastRow) = DrawRowBorderLines(drawingContext, left, top, Theme.Current.TblRowPen, Theme.Current.TblRowPen);
            double tableWidth = TableWidth;
            double tileRight = left + tileWidth;
            // Clamped to the table height so the last tile's borders stop at the table bottom
            // rather than running the full tile height.
            double tileBottom = Math.Min(top + tileHeight, TableHeight);
            double startX = left;
            double endX = tileRight;

            var days = Layout.GetSource().GetDays();
            int numCoverDays = days.DayCount;

            #region Column Borders

            // A tile starting at or below the table bottom gets no column borders at all.
            if (tileBottom > top)
            {
                double clientX = Layout.LeftOffset;
                // nextDayX tracks the right edge of the current slot, starting one column width
                // past the left offset.
                double nextDayX = clientX + Layout.ColumnWidth;
                for (int i = 0; i < numCoverDays; i++)
                {
                    var dayDescriptor = days.Days[i];
                    int hoursInDay = dayDescriptor.GetColumnCount();

                    int j;
                    for (j = 0; j < hoursInDay; j++)
                    {
                        // Edges between slots inside a day use the cover pen, and the edge after a
                        // day's last slot uses the day pen. No edge is drawn after the final day.
                        // For example, with column width 20, left offset 0 and a three-slot day,
                        // lines go at 20 and 40 with the cover pen and at 60 with the day pen.
                        if (nextDayX >= startX)
                        {
                            if (j < hoursInDay - 1)
                            {
                                DrawColumnLeftBorder(drawingContext, Theme.Current.CoverColumnPen, new SPoint(nextDayX, top), new SPoint(nextDayX, tileBottom));
                            }
                            else if (i < numCoverDays - 1)
                            {
                                DrawColumnLeftBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(nextDayX, top), new SPoint(nextDayX, tileBottom));
                            }
                        }

                        nextDayX += Layout.ColumnWidth;
                        // Stops as soon as the next edge lies past the tile's right side, leaving
                        // j at the slot this day reached.
                        if (nextDayX > endX)
                        {
                            break;
                        }

                    }

                    // j is at least hoursInDay - 1 only when the day's last slot was reached, so a
                    // separator is placed only after a day walked to its end. Its line sits
                    // SeparatorWidth past the day's last slot edge, and every later edge shifts
                    // right by the same width.
                    if (Layout.SeparatorAfter[i] && j >= hoursInDay - 1)
                    {
                        double x = nextDayX - Layout.ColumnWidth + Layout.SeparatorWidth;
                        if (x >= startX && x <= endX)
                        {
                            DrawColumnLeftBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(x, top), new SPoint(x, tileBottom));
                        }
                        nextDayX += Layout.SeparatorWidth;
                    }

                    if (nextDayX > endX)
                    {
                        break;
                    }

                }

                #endregion

                #region Left/Right Border

                // Only a tile touching the table's left edge draws the outer left border.
                if (DoubleTolerance.AreEqual(left, 0))
                {
                    DrawColumnLeftBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(clientX, top), new SPoint(clientX, tileBottom));
                }

                if (tableWidth >= startX && tableWidth <= endX)
                {
                    DrawColumnRightBorder(drawingContext, Theme.Current.DayColumnPen, new SPoint(tableWidth, top), new SPoint(tableWidth, tileBottom));
                }

                #endregion
            }

            // The context is closed before the visual is added to the canvas and before any cell
            // visuals are built for the tile.
            drawingContext.Close();

            AddVisual(tileVisual);

            var tile = new Tile(top, tileFirstRow, tileLastRow);
            tile.Add(tileVisual);

            #region Cell Visuals

            for (int j = 0; j < numCoverDays; j++)
            {
                var (clientDayStart, clientDayEnd) = GetColumnBounds(j);

                // Day spans are scanned left to right. The first day starting at or past the
                // tile's right edge ends the scan, and days ending at or before its left edge are
                // skipped.
                if (clientDayStart >= tileRight)
                {
                    break;
                }
                if (clientDayEnd <= left)
                {
                    continue;
                }

                for (int rowIndex = tile.FirstRow; rowIndex <= tile.LastRow; rowIndex++)
                {
                    AddCellVisuals(tile, rowIndex, j);
                }
            }

            #endregion

            return tile;
        }

        protected override string GetCellValue(int bodyRowIndex, int colIndex)
        {
            // Slots with no assignment conditions read as the empty string without touching the
            // reader.
            if (!HasOverlappingShift(bodyRowIndex, colIndex))
            {
                return "";
            }

            var (value, _) = reader.TryReadText(bodyRowIndex, colIndex);

            return value;
        }

        protected override (double left, double right) GetColumnBounds(int colIndex)
        {
            return Layout.GetSlotSpan(colIndex);
        }

        protected override List<CellVisual> CreateCellVisuals(int bodyRowIndex, int colIndex)
        {
            // colIndex selects a day here, and this one visual covers every slot of that day for a
            // single row.
            var visual = new CellVisual(bodyRowIndex, colIndex, 2);

            var context = visual.RenderOpen();

            var dayDescriptor = Layout.GetSource().GetDays().Days[colIndex];
            int maxHourIndex = dayDescriptor.FirstColumn + dayDescriptor.GetColumnCount();

            double top = GetRowTop(bodyRowIndex);
            double fontSize = emSize;

            double cellHeightLessSpace = 11.5;
            // Centres text vertically in an 11.5-unit band. With a row height of 20 the indent is
            // 4.25, and rows shorter than 11.5 get 0.
            double vertCellIndent = Math.Max(0, (Layout.RowHeight - cellHeightLessSpace) / 2);

            bool highlightRosterViolations = RosterViewerWindow.Settings.HighlightRosterViolations;

            for (int columnIndex = dayDescriptor.FirstColumn; columnIndex < maxHourIndex; columnIndex++)
            {
                if (!HasOverlappingShift(bodyRowIndex, columnIndex))
                {
                    continue;
                }

                var (description, hasOverlap) = reader.TryReadText(bodyRowIndex, columnIndex);

                var left = Layout.GetRowTop(columnIndex);

                SBrush textColor;
                // The violation brush is used only when the setting is on and the reader reports
                // an overlap for that slot.
                if (!highlightRosterViolations || !hasOverlap)
                {
                    textColor = Theme.Current.ForegroundBrush;
                }
                else
                {
                    textColor = Theme.Current.CoverTblVioForeground;
                }

                DrawGridText(context, textColor, left, top, description, Theme.Current.DefaultGlyphTypeface, fontSize, vertCellIndent);
            }

            // Days flagged in SeparatorAfter get a filled strip, SeparatorWidth wide, at the right
            // end of their span.
            if (Layout.SeparatorAfter[colIndex])
            {
                double x = GetColumnBounds(colIndex).right;
                var xSplitRect = new SRect(x - Layout.SeparatorWidth, top, Layout.SeparatorWidth, Layout.RowHeight);
                DrawingHelper.DrawRectangle(context, Theme.Current.BetweenDaysBrush, null, xSplitRect);
            }

            context.Close();

            return new List<CellVisual>(1) { visual };
        }

        private bool HasOverlappingShift(int bodyRowIndex, int colIndex)
        {
            // Body rows are mapped to source rows through the reader's offset before the
            // assignments are looked up.
            int employeeIndex = reader.GetOffset(bodyRowIndex);

            var employeeAssignment = Layout.GetSource().rows[employeeIndex];
            // Returns true at the first cell whose condition array for this slot is non-null and
            // non-empty. Returns false when all are null or empty, or when the row has no cells.
            for (int traineeIndex = 0; traineeIndex < employeeAssignment.cells.Length; traineeIndex++)
            {
                var assignments = employeeAssignment.cells[traineeIndex].Conditions[colIndex];
                if (assignments != null && assignments.Length > 0)
                {
                    return true;
                }
            }

            return false;
        }
        private void DrawGridText(IDrawingContext drawingContext, SBrush foreground, double left, double top, string text, SGlyphTypeface glyphTypeface, double fontRenderingEmSize, double vertCellIndent)
        {
            SimpleFormattedText formattedText;

            // A layout is built once per distinct string, trimmed to the column width with a
            // character ellipsis, and reused afterwards.
            formattedTexts.TryGetValue(text, out formattedText);

            if (formattedText == null)
            {
                formattedText = new SimpleFormattedText(text, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, fontRenderingEmSize, Layout.ColumnWidth, SimpleTextTrimming.CharacterEllipsis, 1, false);
                formattedTexts.Add(text, formattedText);
            }

            double textWidth = formattedText.Width;
            // Centres the text horizontally. For example, width 24 in a 40-wide column gives an
            // indent of 8, and text at least as wide as the column gets 0.
            double horzCellIndent = Math.Max(0,( Layout.ColumnWidth - textWidth) / 2);

            DrawingHelper.DrawText(drawingContext, formattedText, foreground, new SPoint(left + horzCellIndent, top + vertCellIndent));
        }

        #endregion
    }
}
