/*
 * Draws a scrollable virtual grid whose rows come from the SegmentReader and whose columns follow
 * the rows of the builder's table layout. Each cell is therefore the layout's RowHeight wide and
 * ColumnLabelHeight tall. Tiles are built on demand with border lines and centred cell text, which
 * gets a violation colour when the setting and the reader's flag allow it. Mouse movement drives
 * the cover table's row highlight, the roster body's focused row and a hover popup, and leaving
 * the grid clears them. Scroll deltas are passed on to the builder's track objects, and a separate
 * column-highlight visual is moved through a shared translate transform.
 */
using System;
using System.Collections.Generic;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Controls;
using Optimization;
using ConstraintsBrowser;
using CoverGrid;

namespace App.Solver.Dialogs {
    internal partial class ActionSet : VirtualTable {
        private ITableLayout GetLayout() {
            return builder.TableLayout;
        }

        /// <summary>
        /// Total height is one ColumnLabelHeight per reader entry; for example, 5 entries at 20
        /// give 100.
        /// </summary>
        internal override double TableHeight { get {
            return reader.Length * this.GetLayout().ColumnLabelHeight;
        } }

        internal override double TableWidth { get {
            // Width is one RowHeight per layout row, plus the layout's LeftOffset. For example, 8
            // layout rows at 30 with an offset of 40 give 280.
            return this.GetLayout().GetRowCount() * this.GetLayout().RowHeight + this.GetLayout().LeftOffset;
        } }

        protected override int RowCount { get {
            return reader.Length;
        } }

        /// <summary>
        /// Columns of this grid map one-to-one onto the layout's rows, which is why layout row
        /// methods are used for horizontal positions throughout.
        /// </summary>
        protected override int ColumnCount { get {
            return this.GetLayout().GetRowCount();
        } }

        internal ActionSet(GridBuilder applicationSideProvider, SegmentReader table) {
            this.hoveredRow = -1;
            this.hoveredColumn = -1;
            this.emSize = 10.0;
            this.builder = applicationSideProvider;
            this.BackgroundExternalBrush =
                Theme.Current.BackgroundBrush;
            this.reader = table;
            this.highlightTransform = GraphicsInterface.Current.CreateTranslateTransform();
            // This must run after reader and highlightTransform are set, because it reads the row count and attaches
            // highlightTransform as the highlight's transform.
            this.BuildHighlightVisual();
        }

        protected override string GetCellValue(
            int rowIndex,
            int columnIndex) {
            // Only the text is used here; the flag in the tuple matters only for colouring in
            // CreateCellVisuals.
            return this.reader.TryReadText(rowIndex, columnIndex).Item1;
        }

        protected override void OnScroll(
            object sender,
            ScrollableElementEventArgs e) {
            // The grid does not scroll itself. A vertical delta goes to the column tracks and any
            // other delta to the row tracks, and marking the event handled keeps it from being
            // processed further.
            if (e.ScrollEventType == ScrollableElementEventType.Vertical) {
                this.builder.GetColumnTracks.ScrollVerticalBy(e.Delta);
            } else {
                this.builder.GetRowTracks.ScrollHorizontalBy(e.Delta);
            }

            e.Handled = true;
        }

        protected override void OnMouseLeave(
            object sender,
            SimpleMouseEventArgs e) {
            // Undoes everything OnMouseMove may have shown. Resetting both hovered indices to -1
            // makes the next move treat any cell as a change, so the popup and highlights are
            // rebuilt.
            this.RemovePopup();
            this.builder.RosterBody.HideRowHighlight();
            this.builder.CoverTable.Body.DeHighlightRow();
            this.hoveredRow = -1;
            this.hoveredColumn = -1;
            this.Cursor = SCursorType.Default;
        }

        protected override async void OnMouseMove(
            object sender,
            SimpleMouseEventArgs e) {
            // The base handler runs first; if it handles the event, no hover tracking or popup
            // work is done.
            await this.VirtualTableMouseMove(sender, e);
            if (!e.Handled) {
                SPoint point = e.GetPosition((SimpleFrameworkElement)sender);
                int num = this.GetHoveredRowIndex(point.Y);
                // The column comes from the X coordinate through the layout's row lookup, because
                // the layout's rows are this grid's columns.
                int num2 = this.GetLayout().GetRowIndexFromY(point.X);
                // Each linked highlight is touched only when its own index changed, and it is
                // cleared before the new index is highlighted.
                if (this.hoveredRow != num) {
                    if (num < 0) {
                        this.builder.CoverTable.Body.DeHighlightRow();
                    } else {
                        this.builder.CoverTable.Body.DeHighlightRow();
                        this.builder.CoverTable.Body.HighlightRow(num);
                    }
                }

                if (this.hoveredColumn != num2) {
                    if (num2 < 0) {
                        this.builder.RosterBody.HideRowHighlight();
                    } else {
                        this.builder.RosterBody.HideRowHighlight();
                        this.builder.RosterBody.OnRowFocused(num2);
                    }
                }

                // The popup is rebuilt only when the hovered cell changes, so moving within one
                // cell leaves the existing popup in place.
                if (this.hoveredRow != num || this.hoveredColumn != num2) {
                    this.hoveredRow = num;
                    this.hoveredColumn = num2;
                    if (num >= 0 && num2 >= 0) {
                        string popUpText = this.reader.ReadText(num, num2);
                        // The popup is limited to the cover body's current viewport rather than to
                        // this grid's full extent.
                        SRect visibleRect = new SRect(
                                this.builder.CoverBody.ViewportLeft,
                                this.builder.CoverBody.ViewportTop,
                                this.builder.CoverBody.ViewportWidth,
                                this.builder.CoverBody.ViewportHeight);
                        ThreeTileSet viewpointPopupVisuals =
                            ActionSet.CreatePopup(
                                popUpText,
                                visibleRect,
                                this.GetLayout().ColumnLabelHeight,
                                this.GetLayout().RowHeight,
                                this.GetLayout().GetRowTop(num2),
                                this.GetRowTop(num));
                        // The old popup's visuals are removed before the new ones are added, so at
                        // most one popup set is attached.
                        this.RemovePopup();
                        // Added in the order background, outline, text, so the text visual is
                        // added after the background it sits on.
                        this.AddVisual(viewpointPopupVisuals.secondTile);
                        this.AddVisual(viewpointPopupVisuals.thirdTile);
                        this.AddVisual(viewpointPopupVisuals.firstTile);
                        this.popupTiles = viewpointPopupVisuals;
                    } else {
                        this.RemovePopup();
                    }
                }
            }
        }

        private void RemovePopup() {
            // Safe to call repeatedly; popupTiles is null whenever no popup is attached.
            if (this.popupTiles != null) {
                this.RemoveVisual(this.popupTiles.secondTile);
                this.RemoveVisual(this.popupTiles.thirdTile);
                this.RemoveVisual(this.popupTiles.firstTile);
                this.popupTiles = null;
            }
        }

        internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(
            double yCoordinate) {
            // Returns the row under the coordinate and that row's top edge. For example, y = 45
            // with ColumnLabelHeight 20 gives row 2 with its top at 40. No range check is done
            // here, unlike in ConvertYCoordToRowIndex.
            int num = this.ToRowIndex(yCoordinate);
            double num2 = num * this.GetLayout().ColumnLabelHeight;
            return (num, num2);
        }

        protected override Tile CreateTile(
            double tileLeft,
            double tileTop) {
            // Grid lines and backgrounds use visual layer 0, below the layer 3 used for the
            // highlight and popup.
            TileVisual tileVisual = new TileVisual(0);
            IDrawingContext drawingContext = tileVisual.RenderOpen();
            this.DrawTileBackground(
                drawingContext,
                tileLeft,
                tileTop,
                Theme.Current.BackgroundBrush);
            (int, int) tuple = this.DrawRowBorderLines(
                drawingContext,
                tileLeft,
                tileTop,
                Theme.Current.TblRowPen,
                Theme.Current.TblRowPen);
            // The row range from DrawRowBorderLines becomes the tile's FirstRow..LastRow, and the
            // cell loop below walks that range.
            int item = tuple.Item1;
            int item2 = tuple.Item2;
            double num = tileLeft + this.tileWidth;
            double left = this.GetLayout().LeftOffset;
            // Column lines are drawn across the full content width, starting at the layout's
            // LeftOffset.
            double contentWidth = this.TableWidth;
            (int, int) tuple2 = this.DrawColumnBorderLines(
                drawingContext,
                left,
                contentWidth,
                tileLeft,
                tileTop,
                Theme.Current.DayColumnPen,
                Theme.Current.CoverColumnPen);
            int item3 = tuple2.Item1;
            int item4 = tuple2.Item2;
            drawingContext.Close();
            this.AddVisual(tileVisual);
            Tile tile = new Tile(tileTop, item, item2);
            tile.Add(tileVisual);
            // The scan starts one column before the first returned column, clamped at 0. This
            // catches a column that starts left of the tile but extends into it.
            int num2 = Math.Max(0, item3 - 1);
            for (int i = tile.FirstRow; i <= tile.LastRow; i++) {
                for (int j = num2; j <= item4; j++) {
                    (double left2, double right) cellHorizontalContentBounds = this.GetCellHorizontalContentBounds(i, j);
                    double item5 = cellHorizontalContentBounds.left2;
                    double item6 = cellHorizontalContentBounds.right;
                    // Cells are added only when their horizontal span overlaps the tile. For
                    // example, with tileLeft 100 and tileWidth 200, a column at (90,120) is
                    // included, while one at (80,100) is not, because its right edge only touches
                    // the tile.
                    if (item6 > tileLeft && item5 < num) {
                        this.AddCellVisuals(tile, i, j);
                    }
                }
            }

            return tile;
        }

        protected override (double, double) GetCellHorizontalContentBounds(
            int rowIndex,
            int columnIndex) {
            // Horizontal bounds depend only on the column, so every row shares the same left and
            // right edges.
            return this.GetColumnBounds(columnIndex);
        }

        protected virtual (double left, double right) GetColumnBounds(int columnIndex) {
            // Column left edges come from the layout's row tops, so a column spans exactly
            // RowHeight.
            double num = this.GetLayout().GetRowTop(columnIndex);
            double num2 = num + this.GetLayout().RowHeight;
            return (num, num2);
        }

        protected override double GetColumnWidth(int columnIndex) {
            return this.GetLayout().RowHeight;
        }

        protected override (double, double) GetCellVerticalContentBounds(
            int rowIndex,
            int columnIndex) {
            double num = this.GetRowTop(rowIndex);
            return (num, num + this.GetLayout().ColumnLabelHeight);
        }

        protected override double GetRowHeight(int rowIndex) {
            return this.GetLayout().ColumnLabelHeight;
        }

        protected override (double, double) GetCellSize(
            int rowIndex,
            int columnIndex) {
            return (this.GetLayout().RowHeight, this.GetLayout().ColumnLabelHeight);
        }

        protected override List<CellVisual> CreateCellVisuals(
            int rowIndex,
            int columnIndex) {
            (string Item1, bool Item2) valueOfCell = this.reader.TryReadText(rowIndex, columnIndex);
            string item = valueOfCell.Item1;
            bool item2 = valueOfCell.Item2;
            // Each cell becomes a single cache entry that holds its row, column and text.
            CacheEntry fa = new CacheEntry(rowIndex, columnIndex, item, 2);
            IDrawingContext drawingContext = fa.RenderOpen();
            double num = this.GetLayout().GetRowTop(columnIndex);
            double y = this.GetRowTop(rowIndex);
            // The violation foreground is used only when the HighlightRosterViolations setting is
            // on and the reader flags the cell; otherwise the normal foreground is used.
            SBrush foregroundBrush = (!RosterViewerWindow.Settings.HighlightRosterViolations || !item2) ? Theme.Current.ForegroundBrush : Theme.Current.CoverTblVioForeground;
            this.DrawCellText(
                drawingContext,
                foregroundBrush,
                num,
                y,
                item,
                Theme.Current.DefaultGlyphTypeface);
            drawingContext.Close();
            return new List<CellVisual>(1) {
                fa
            };
        }

        private (double, double) DrawCellText(
            IDrawingContext drawingContext,
            SBrush brush,
            double left,
            double top,
            string text,
            SGlyphTypeface typeface) {
            double renderingEmSize = emSize;
            // Builds parallel arrays of glyph indices and advance widths scaled by emSize. Their
            // sum gives the run's total width, which is used for centring.
            ushort[] array = new ushort[text.Length];
            double[] array2 = new double[text.Length];
            double num = 0.0;
            for (int i = 0; i < text.Length; i++) {
                AdvanceWidth advanceWidth = typeface.GetAdvanceWidth(text[i]);
                array[i] = advanceWidth.GlyphIndex;
                double num2 = advanceWidth.Width * renderingEmSize;
                array2[i] = num2;
                num += num2;
            }

            double num3 = 11.5;
            // Centres the text horizontally in the column, clamped to 0 when the text is wider.
            // For example, RowHeight 30 and text width 18 give x = 6.
            double x = (this.GetLayout().RowHeight - num) / 2.0;
            if (x <= 0) {
                x = 0.0;
            }

            // Vertical offset centres a fixed 11.5 height in the row, clamped to 0. For example,
            // ColumnLabelHeight 20 gives 4.25.
            double num4 = (this.GetLayout().ColumnLabelHeight - num3) / 2.0;
            if (num4 <= 0) {
                num4 = 0.0;
            }

            // The glyph run origin is a baseline, so emSize is added below the offset. With top
            // 40, offset 4.25 and emSize 10, the baseline lands at 54.25.
            SPoint location = new SPoint(left + x, top + num4 + renderingEmSize);
            DrawingHelper.DrawGlyphRun(
                drawingContext,
                brush,
                typeface,
                0,
                vertical: false,
                renderingEmSize,
                array,
                location,
                array2);
            // Returns the text's left edge and its width capped at the column width.
            return (left + x, Math.Min(this.GetLayout().RowHeight, num));
        }

        internal void Refresh() {
            // Discards every existing tile so AddRemoveTiles recreates them from the reader's
            // current content.
            this.RemoveAllTiles();
            this.AddRemoveTiles();
        }

        internal void HighlightColumn(int columnIndex) {
            double num = this.GetLayout().GetRowTop(columnIndex);
            // Only moves the transform, because the highlight visual itself is always drawn at x =
            // 0.
            if (this.highlightTransform.X != num) {
                this.highlightTransform.X = num;
            }

            if (this.columnHighlight != null) {
                // The highlight stays attached when hidden; showing and hiding only switch its
                // opacity between 0 and 1.
                this.columnHighlight.Opacity = 1.0;
            }
        }

        internal void HideHighlight() {
            if (this.columnHighlight != null && this.columnHighlight.Opacity > 0) {
                this.columnHighlight.Opacity = 0.0;
            }
        }

        protected double GetRowTop(int rowIndex) {
            // Row tops are a plain multiple of ColumnLabelHeight; for example, row 3 at height 20
            // starts at 60.
            return rowIndex * this.GetLayout().ColumnLabelHeight + 0.0;
        }

        protected override int ConvertXCoordToColumnIndex(double xCoordinate) {
            return this.GetLayout().GetRowIndexFromY(xCoordinate);
        }

        internal int ToRowIndex(double yCoordinate) {
            return (int)(yCoordinate / this.GetLayout().ColumnLabelHeight);
        }

        protected override int ConvertYCoordToRowIndex(double yCoordinate) {
            // Written with negated comparisons so that NaN also yields -1, as does any coordinate
            // below 0 or above TableHeight.
            return !(yCoordinate >= 0.0) || !(yCoordinate <= this.TableHeight)
                ? -1
                : this.ToRowIndex(yCoordinate);
        }

        protected override double GetXCoord(int columnIndex) {
            // X positions come from the layout's row tops, matching GetColumnBounds.
            return this.GetLayout().GetRowTop(columnIndex);
        }

        internal override double GetYCoord(int rowIndex) {
            return this.GetRowTop(rowIndex);
        }

        private int GetHoveredRowIndex(double yVal) {
            double num = this.GetRowTop(0);
            // Valid hover rows lie in [top, top + Length * ColumnLabelHeight). For example, with 5
            // entries at height 20, y = 55 gives 2 and y = 100 gives -1. An empty reader always
            // yields -1.
            if (yVal < num) {
                return -1;
            }

            int num2 = reader.Length;
            double num3 = num + num2 * this.GetLayout().ColumnLabelHeight;
            if (yVal >= num3) {
                return -1;
            }

            int num4 = (int)((yVal - num) / this.GetLayout().ColumnLabelHeight);
            if (num4 >= 0 && num4 < num2) {
                return num4;
            }

            return -1;
        }

        private void BuildHighlightVisual() {
            double opacity = 0.0;
            // When the highlight is rebuilt, the old visual's opacity is kept and its transform
            // detached before it is removed. A visible highlight therefore stays visible on the
            // new visual.
            if (this.columnHighlight != null) {
                opacity = this.columnHighlight.Opacity;
                this.columnHighlight.Transform = null;
                this.RemoveVisual(this.columnHighlight);
            }

            // Layer 3 is the same layer as the popup visuals.
            this.columnHighlight = new TileVisual(3);
            IDrawingContext drawingContext = this.columnHighlight.RenderOpen();
            double num = this.reader.Length * this.GetLayout().ColumnLabelHeight;
            // Nothing is drawn when the content is under one unit tall, for example with an empty
            // reader. The empty visual is still attached so HighlightColumn and HideHighlight keep
            // working.
            if (num >= 1.0) {
                DrawingHelper.DrawRectangle(
                    drawingContext,
                    Theme.Current.HighlightBrush,
                    null,
                    new SRect(0.0, 0.0, this.GetLayout().RowHeight, num - 1.0));
                // Border lines run along the highlight's left and right edges, spanning one column
                // width.
                DrawingHelper.DrawLine(
                    drawingContext,
                    Theme.Current.HighlightBorderPen,
                    new SPoint(0.0, 0.0),
                    new SPoint(0.0, num - 1.0));
                DrawingHelper.DrawLine(
                    drawingContext,
                    Theme.Current.HighlightBorderPen,
                    new SPoint(this.GetLayout().RowHeight - 0.0, 0.0),
                    new SPoint(this.GetLayout().RowHeight - 0.0, num - 1.0));
            }

            // On the first build the opacity is 0, so the highlight stays hidden until
            // HighlightColumn is called.
            this.columnHighlight.Opacity = opacity;
            drawingContext.Close();
            // The highlight is drawn at x = 0 and positioned only through highlightTransform. HighlightColumn
            // moves it by setting highlightTransform.X.
            this.columnHighlight.Transform = this.highlightTransform;
            this.AddVisual(this.columnHighlight);
        }

        internal static ThreeTileSet CreatePopup(
            string text,
            SRect visibleRect,
            double cellHeight,
            double cellWidth,
            double cellLeft,
            double cellTop) {
            int visualLayer = 3;
            // num starts as the cell's right edge, and num3 sits 2 units below the cell's vertical
            // middle. Together they form one candidate position for the popup.
            double num = cellLeft + cellWidth;
            double num2 = cellHeight / 2.0;
            double num3 = cellTop + num2 + 2.0;
            TileVisual tileVisual = new TileVisual(visualLayer);
            IDrawingContext drawingContext = tileVisual.RenderOpen();
            SimpleFormattedText simpleFormattedText = new SimpleFormattedText(
                text,
                Theme.Current.Culture,
                Theme.Current.DefaultGlyphTypeface,
                Theme.Current.PopupFontSize);
            double width = simpleFormattedText.Width;
            double height = simpleFormattedText.Height;
            // Both popup dimensions add 3 units of padding on each side of the measured text.
            double popupHeight = height + 3.0 + 3.0;
            double popupWidth = width + 3.0 + 3.0;
            // The second candidate places the popup's right edge at the cell's left edge and its
            // bottom 2 units above the cell's middle, clamped at 0. For example, with cellLeft 60,
            // cellWidth 30, cellTop 40, cellHeight 20 and a 50x14 text, popupWidth is 56, x = 4,
            // and y = max(0, 40 - 20 + 10 - 2) = 28.
            double x = num - (popupWidth + cellWidth);
            double y = Math.Max(0.0, cellTop - popupHeight + num2 - 2.0);
            // Both horizontal and both vertical candidates go to ClampPopupPosition together with
            // the visible rectangle. The point it returns becomes the top-left of both the text
            // and the background.
            SPoint sPoint = ActionQueue.ClampPopupPosition(num, x, num3, y, popupWidth, popupHeight, visibleRect);
            num = sPoint.X;
            num3 = sPoint.Y;
            DrawingHelper.DrawText(
                drawingContext,
                simpleFormattedText,
                Theme.Current.PopUpForeground,
                new SPoint(num + 3.0, num3 + 3.0));
            drawingContext.Close();
            TileVisual tileVisual2 = new TileVisual(visualLayer);
            IDrawingContext drawingContext2 = tileVisual2.RenderOpen();
            double backgroundHeight = height + 3.0 + 3.0;
            double backgroundWidth = width + 3.0 + 3.0;
            // The background uses the same clamped origin and padded size as the text block, with
            // radius 5 corners and a drop shadow.
            SRect backgroundRect = new SRect(num, num3, backgroundWidth, backgroundHeight);
            DrawingHelper.AddDropShadow(
                tileVisual2,
                SColors.Black,
                3,
                0.5);
            DrawingHelper.FillRoundedRectangle(
                drawingContext2,
                Theme.Current.PopupBackgroundBrush,
                null,
                backgroundRect,
                5.0,
                5.0);
            drawingContext2.Close();
            // The third visual outlines the hovered cell itself with the violation border pen,
            // shifted 1 unit left and made 1 unit shorter.
            TileVisual item3 = ActionSet.CreateRectangleVisual(
                cellLeft - 1.0,
                cellTop,
                cellWidth,
                cellHeight - 1.0,
                Theme.Current.CoverTblVioBorderPen,
                visualLayer);
            // Passed in the order text, background, outline; OnMouseMove and RemovePopup refer to
            // them as firstTile, secondTile and thirdTile.
            return new ThreeTileSet(tileVisual, tileVisual2, item3);
        }

        internal static TileVisual CreateRectangleVisual(
            double left,
            double top,
            double width,
            double height,
            Pen pen,
            int visualLayer) {
            TileVisual tileVisual = new TileVisual(visualLayer);
            IDrawingContext drawingContext = tileVisual.RenderOpen();
            // The four corners are joined clockwise from the top-left, and the last line closes
            // back at the start.
            SPoint from = new SPoint(left, top);
            SPoint to = new SPoint(left + width, top);
            SPoint to2 = new SPoint(left + width, top + height);
            SPoint to3 = new SPoint(left, top + height);
            DrawingHelper.DrawLine(drawingContext, pen, from, to);
            DrawingHelper.DrawLine(drawingContext, pen, to, to2);
            DrawingHelper.DrawLine(drawingContext, pen, to2, to3);
            DrawingHelper.DrawLine(drawingContext, pen, to3, from);
            drawingContext.Close();
            return tileVisual;
        }

        protected override void OnDraw(
            SPoint adornerLocation,
            SSize adornerSize,
            SPoint modelLocation,
            SSize modelSize) {
            base.OnDraw(
                adornerLocation,
                adornerSize,
                modelLocation,
                modelSize);
            // When the adorner and model sizes differ beyond DoubleTolerance in either dimension,
            // the builder's column tracks are reset after the base draw.
            if (DoubleTolerance.AreNotEqual(adornerSize.Width, modelSize.Width)
              || DoubleTolerance.AreNotEqual(adornerSize.Height, modelSize.Height)) {
                this.builder.ResetColumnTracks();
            }
        }

        /// <summary>
        /// Supplies the table layout, the linked bodies and the scroll tracks that this grid reads
        /// and drives.
        /// </summary>
        protected GridBuilder builder;

        /// <summary>
        /// The source of row count, cell text and the violation flag for every cell.
        /// </summary>
        protected SegmentReader reader;

        // Hovered row and column; -1 for none.
        private int hoveredRow;

        private int hoveredColumn;

        // Em size of the cell text.
        protected double emSize;

        // Moves the column highlight columnHighlight.
        private STranslateTransform highlightTransform;

        /// <summary>
        /// Attached for the lifetime of the grid once the constructor has run. It is replaced only
        /// by BuildHighlightVisual.
        /// </summary>
        private TileVisual columnHighlight;

        /// <summary>
        /// Null whenever no popup is shown.
        /// </summary>
        private ThreeTileSet popupTiles;
    }
}
