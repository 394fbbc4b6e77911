/*
 * Displays a scrollable, read-only table built from a header and a body that share one column set;
 * the header is built from the data source's first row set and the body from its second. Mouse
 * handlers give a press at a column edge a width drag, a press on a sortable header a sort, and a
 * press on a clickable cell its OnClick; mouse moves also set the cursor and highlight rows.
 * Column x positions are found by walking from one cached (column, left x) pair, which must be
 * reset or shifted whenever widths change. Viewport changes spread the width difference over the
 * columns in whole pixels. Redraw then rebuilds both parts' tiles and raises TableBodySizeChanged
 * when the body's size changed.
 */
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using ConstraintsBrowser;
using CoverGrid;
using App.Solver.Dialogs;
using Optimization;
using System;
using System.Collections.Generic;
using System.Globalization;
namespace RosterViewerLib.SimpleFramework.Controls
{
    /// <summary>
    /// Header and Body both read widths from the same ColumnSet, so a width change made here moves
    /// both. Every x-to-column conversion in this class goes through the one shared position cache.
    /// </summary>
    internal class ReadOnlyTable : ScrollableFrameworkElement
    {
        internal readonly TableHeader Header;
        internal readonly TableBodyBase Body;
        internal ColumnSet ColumnSet;
        /// <summary>
        /// Press point relative to the element that got the press; the drag threshold and the
        /// resizing line's offset are measured from it.
        /// </summary>
        private SPoint lastClickPt;
        /// <summary>
        /// Column whose right edge was grabbed on the last left press, or null when the press was
        /// not near an edge; cleared again in EndDrag.
        /// </summary>
        private TableColumn currentResizeColumn;
        /// <summary>
        /// Reference point for the next DoDrag step. It only ever advances by whole pixels, so
        /// sub-pixel movement carries over to later steps.
        /// </summary>
        private SPoint lastDragPt;
        /// <summary>
        /// Element that captured the mouse on press; its capture is released on the next mouse up.
        /// </summary>
        private SimpleFrameworkElement mouseCaptureElement;
        /// <summary>
        /// Set when a press already acted (sort or cell click), so that the matching mouse up is
        /// swallowed exactly once.
        /// </summary>
        private bool mouseUpHandled;
        /// <summary>
        /// Static, so the oversized-text warning is printed at most once for all tables together.
        /// </summary>
        private static bool LoggedCellSizeWarning;
        /// <summary>
        /// When true, each drag step redraws the table and raises ColumnResized. When false, widths
        /// still change on each step, but only a resizing line follows the pointer, and the redraw
        /// and single notification wait for EndDrag.
        /// </summary>
        private bool RedrawAsResizingColumns = true;
        internal readonly TableDataSource tableDataSource;
        /// <summary>
        /// When true, column widths are fitted to the viewport width on resize, and a column grown
        /// by dragging takes its extra width from the visible columns to its right.
        /// </summary>
        internal bool ResizeColumnsToFillContainer = true;
        internal bool HighlightRowsOnMouseOver;
        internal bool ColumnsResizable = true;
        /// <summary>
        /// True from the moment a press on a resize edge moves past the system drag distance until
        /// the mouse is released.
        /// </summary>
        internal bool dragging
        {
            get;
            private set;
        }
        internal event EventHandler<ColumnUpdatedEventArgs> ColumnSorted;
        internal event EventHandler<ColumnUpdatedEventArgs> ColumnResized;
        internal event EventHandler<SizeChangedEventArgs> TableBodySizeChanged;
        internal event EventHandler<HighlightedRowChangedEventArgs> HighlightedRowChanged;
        /// <summary>
        /// The data source must supply at least two row sets: index 0 feeds the header and index 1
        /// the body. The position cache starts at column 0 with left edge 0, which holds for any
        /// widths.
        /// </summary>
        internal ReadOnlyTable(TableDataSource tableDataSource)
        {
            this.ContainerVisual.SnapOriginToPixels = true;
            this.tableDataSource = tableDataSource;
            this.ColumnSet = tableDataSource.ColumnSet;
            this.Header = new TableHeader(this, tableDataSource.RowSets[0]);
            this.Header.BackgroundInternalBrush = new SSolidColorBrush(global::RosterViewerLib.SimpleFramework.Media.SKnownColor.LightGray);
            this.Header.ColumnPen = new Pen(new SSolidColorBrush(global::RosterViewerLib.SimpleFramework.Media.SKnownColor.Silver), SimpleGraphicsInterface.PixelWidth);
            this.Header.CellXPadding = 2.0;
            this.Body = new TableBodyBase(this, tableDataSource.RowSets[1]);
            base.AddChild(this.Header);
            base.AddChild(this.Body);
            this.colXCoordCache = new ReadOnlyTable.ColumnCoordCache(0, 0.0);
        }
        /// <summary>
        /// The width is stored on the shared ColumnSet, not on this control, so header and body see
        /// the same value.
        /// </summary>
        internal double TableWidth
        {
            get
            {
                return this.ColumnSet.TableWidth;
            }
            set
            {
                this.ColumnSet.TableWidth = value;
            }
        }
        internal double TableHeight
        {
            get
            {
                return this.Header.TableHeight + this.Body.TableHeight;
            }
        }
        /// <summary>
        /// Clamps to what is actually shown: the width is the smaller of the body's box and the
        /// table width, and the height is the smaller of the two boxes' sum and the table height.
        /// </summary>
        public override SRect BoundingBox
        {
            get
            {
                return new SRect(0.0, 0.0, Math.Min(this.Body.BoundingBox.Width, this.TableWidth), Math.Min(this.Header.BoundingBox.Height + this.Body.BoundingBox.Height, this.TableHeight));
            }
        }
        /// <summary>
        /// The header always gets its full height at the top, and the body starts right below it
        /// with whatever height is left. For example, a container 300 high with a 20-high header
        /// gives the body 280, and a container 10 high gives the body 0, never a negative size.
        /// </summary>
        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            double val = Math.Max(0.0, newContainerSize.Height - this.Header.TableHeight);
            this.Header.Redraw(newOrigin, new SSize(newContainerSize.Width, this.Header.TableHeight));
            this.Body.Redraw(new SPoint(newOrigin.X, newOrigin.Y + this.Header.TableHeight), new SSize(newContainerSize.Width, val));
            DoubleTolerance.AreNotEqual(oldContainerSize.Width, newContainerSize.Width);
            DoubleTolerance.AreNotEqual(oldContainerSize.Height, newContainerSize.Height);
            // Both flags are passed as true, so each draw refits the columns to the width (when
            // fill mode is on) and ends in a full Redraw.
            this.ViewportSizeChanged(true, newContainerSize.Width, true, val);
            this.Clip = new SRect(this.Container.Size);
        }


        /// <summary>
        /// Returns the column's left and right x in table coordinates. An index out of range yields
        /// (0, 0), and a hidden column yields a zero-width span at the place it would occupy.
        /// </summary>
        internal (double, double) GetColumnContentBounds(int col)
        {
            if (col < 0 || col >= ColumnSet.Columns.Length)
            {
                return (0, 0);
            }
            TableColumn column = ColumnSet.Columns[col];
            double colWidth = column.Visible ? column.Width : 0;
            double left = GetXCoord(col);
            return (left, left + colWidth);
        }

        /// <summary>
        /// Walks from the cached column rather than from column 0, so looking up neighbouring
        /// columns costs only the distance between them. Going left subtracts, and going right
        /// adds, the widths of visible columns between the two indexes. For widths 50, 30 (hidden),
        /// 40 and cache (0, 0), index 2 adds 50 and skips the hidden column, returning 50 and
        /// caching (2, 50). colIndex may equal Columns.Length, which gives the right edge of the
        /// last column, but it must not be negative.
        /// </summary>
        internal double GetXCoord(int colIndex)
        {
            int col = colXCoordCache.col;
            double colX = colXCoordCache.colX;
            if (colIndex < col)
            {
                do
                {
                    --col;
                    TableColumn column = ColumnSet.Columns[col];
                    if (column.Visible)
                    {
                        colX -= column.Width;
                    }
                } while (colIndex != col);
                // A left edge pushed below zero by subtracting widths is clamped to 0 before it is
                // cached.
                if (colX < 0)
                {
                    colX = 0;
                }
                colXCoordCache.Update(colIndex, colX);
                return colX;
            }
            for (; ; )
            {
                if (colIndex == col)
                {
                    colXCoordCache.Update(colIndex, colX);
                    return colX;
                }
                TableColumn column = ColumnSet.Columns[col];
                if (column.Visible)
                {
                    colX += column.Width;
                }
                ++col;
            }
        }
        /// <summary>
        /// Returns the visible column containing x and that column's left edge, starting from the
        /// cached position but never updating the cache. With widths 50, 40 and cache (0, 0), x =
        /// 60 passes column 0's end at 50 and stops in column 1, giving (1, 50). Because of the
        /// tolerant comparisons, x exactly on an edge belongs to the column on its right.
        /// </summary>
        internal (int, double) ConvertXCoordToColumnIndex(double x)
        {
            int col = colXCoordCache.col;
            double colX = colXCoordCache.colX;
            if (DoubleTolerance.IsLess(x, colX))
            {
                // Steps leftwards until a visible column's left edge is at or below x. This needs
                // x ≥ 0, which all callers in this class check first.
                for (; ; )
                {
                    --col;
                    TableColumn column = ColumnSet.Columns[col];
                    if (column.Visible)
                    {
                        colX -= column.Width;
                        if (DoubleTolerance.IsGreaterOrEqual(x, colX))
                        {
                            break;
                        }
                    }
                }
                return (col, colX);
            }
            for (; ; ++col)
            {
                // Past the last column the result is (Columns.Length, total visible width), for
                // example (2, 90) for x = 95 with the widths above.
                if (col >= ColumnSet.Columns.Length)
                {
                    return (col, colX);
                }
                TableColumn column = ColumnSet.Columns[col];
                if (column.Visible)
                {
                    double colEnd = colX + column.Width;
                    if (DoubleTolerance.IsLess(x, colEnd))
                    {
                        return (col, colX);
                    }
                    colX = colEnd;
                }
            }
        }
        /// <summary>
        /// With a width change, the columns are refitted (in fill mode), both viewports are resized
        /// and the whole table is redrawn with notification. With only a height change, just the
        /// body viewport and its tiles are updated, since the header height does not depend on the
        /// container.
        /// </summary>
        internal void ViewportSizeChanged(bool widthChanged, double newWidth, bool heightChanged, double newBodyHeight)
        {
            if (widthChanged)
            {
                if (ResizeColumnsToFillContainer)
                {
                    // colWidth holds the size of one device pixel, the unit in which width
                    // differences are handed out.
                    var colWidth = SimpleGraphicsInterface.PixelWidth;
                    double floorToPixelWidth = SimpleGraphicsInterface.FloorToExactPixelsX(newWidth);
                    double visibleColWidths = 0;
                    int numVisibleCols = 0;
                    int numResizables = 0;
                    foreach (TableColumn c in ColumnSet.Columns)
                    {
                        if (c.Visible)
                        {
                            visibleColWidths += c.Width;
                            if (c.Width > c.MinWidth)
                            {
                                ++numResizables;
                            }
                            ++numVisibleCols;
                        }
                    }
                    // The difference is counted in whole pixels, rounded away from zero. For
                    // example, with a pixel of 1, a viewport of 205 and visible widths summing to
                    // 200, W is 5.
                    double deltaWidth = floorToPixelWidth - visibleColWidths;
                    var W = (int)Math.Round(deltaWidth / colWidth, MidpointRounding.AwayFromZero);
                    // Growth goes to every visible column; the first rem columns get one extra
                    // pixel. With W = 5 and three visible columns, q = 1 and rem = 2, so the
                    // columns gain 2, 2 and 1.
                    if (deltaWidth > 0 && numVisibleCols > 0)
                    {
                        var (q, rem) = Math.DivRem(W, numVisibleCols);
                        int j = 0;
                        foreach (TableColumn c in ColumnSet.Columns)
                        {
                            if (c.Visible)
                            {
                                double p = j++ < rem ? q + 1 : q;
                                double incr = p * colWidth;
                                c.Width += incr;
                            }
                        }
                    }
                    else if (deltaWidth < 0 && numResizables > 0)
                    {
                        var (q, rem) = Math.DivRem(-W, numResizables);
                        int j = 0;
                        foreach (TableColumn c in ColumnSet.Columns)
                        {
                            if (c.Visible)
                            {
                                if (c.Width <= c.MinWidth)
                                {
                                    continue;
                                }
                                double p = j < rem ? q + 1 : q;
                                double decr = p * colWidth;
                                double maxDecr = c.Width - c.MinWidth;
                                if (maxDecr < decr)
                                {
                                    c.Width = c.MinWidth;
                                }
                                else
                                {
                                    ++j;
                                    c.Width -= decr;
                                }
                            }
                        }
                    }
                    // Column widths may have changed, so the cached column position is no longer
                    // valid.
                    ResetColumnPositionCache();
                    // The table width is set to the pixel-floored viewport width, not to the new
                    // sum of column widths.
                    TableWidth = floorToPixelWidth;
                }
                // The header's viewport keeps the header's own height; only the body gets the
                // height left over below it.
                this.Body.ViewportSize = new SSize(newWidth, newBodyHeight);
                this.Header.ViewportSize = new SSize(newWidth, this.Header.TableHeight);
                this.Redraw(true);
            }
            else
            {
                if (!heightChanged)
                {
                    return;
                }
                // The body keeps its current viewport width. UpdateBody adds or removes tiles
                // instead of rebuilding everything.
                this.Body.ViewportSize = new SSize(this.Body.ViewportWidth, newBodyHeight);
                this.UpdateBody();
            }
        }
        /// <summary>
        /// Column 0 at x 0 is correct for any set of widths, so this reset is the safe choice after
        /// widths change anywhere left of the cached column.
        /// </summary>
        internal void ResetColumnPositionCache()
        {
            colXCoordCache.Reset();
        }
        /// <summary>
        /// In live-redraw mode, every drag step has already redrawn and notified, so only the drag
        /// state is cleared here. In deferred mode, the resizing lines are removed and the single
        /// redraw and ColumnResized happen now.
        /// </summary>
        private void EndDrag()
        {
            if (!this.RedrawAsResizingColumns)
            {
                this.Header.RemoveResizingLine();
                this.Body.RemoveResizingLine();
                this.Redraw(true);
                this.OnColumnResized(new ColumnUpdatedEventArgs
                {
                    Column = this.currentResizeColumn
                });
            }
            this.currentResizeColumn = null;
            this.dragging = false;
        }
        /// <summary>
        /// The next order comes from this column's current state. Every column is then cleared, so
        /// afterwards at most one column carries a sort marker. The data source sorts before the
        /// marker is set, and ColumnSorted is raised only after header and body have been redrawn.
        /// </summary>
        private void SortColumn(TableColumn column)
        {
            if (column == null || !column.Sortable)
            {
                return;
            }
            TableColumn.SortOrder nextSort = ReadOnlyTable.GetNextSort(column.Sorted);
            int num = 0;
            while (num < this.ColumnSet.Columns.Length)
            {
                TableColumn column2 = this.ColumnSet.Columns[num];
                if (column2.Sorted != TableColumn.SortOrder.None)
                {
                    column2.Sorted = TableColumn.SortOrder.None;
                }
                num++;
            }
            this.tableDataSource.SortColumn(column.Index, nextSort);
            column.Sorted = nextSort;
            if (SelectionBoxManager.Current.IsVisible)
            {
                SelectionBoxManager.Current.RemoveSelectionBox();
            }
            this.Header.DeHighlightColumn();
            this.Header.RedrawCanvas();
            this.Body.RedrawCanvas();
            this.OnColumnSorted(new ColumnUpdatedEventArgs
            {
                Column = column
            });
        }
        /// <summary>
        /// Each raiser copies the delegate to a local before the null check, so a handler removed
        /// between the check and the call cannot cause a null invocation.
        /// </summary>
        internal virtual void OnHighlightedRowChanged(HighlightedRowChangedEventArgs e)
        {
            EventHandler<HighlightedRowChangedEventArgs> highlightedRowChanged = this.HighlightedRowChanged;
            if (highlightedRowChanged != null)
            {
                highlightedRowChanged(this, e);
            }
        }
        internal virtual void OnTableBodySizeChanged(SizeChangedEventArgs e)
        {
            EventHandler<SizeChangedEventArgs> tableBodySizeChanged = this.TableBodySizeChanged;
            if (tableBodySizeChanged != null)
            {
                tableBodySizeChanged(this, e);
            }
        }
        protected virtual void OnColumnSorted(ColumnUpdatedEventArgs e)
        {
            EventHandler<ColumnUpdatedEventArgs> columnSorted = this.ColumnSorted;
            if (columnSorted != null)
            {
                columnSorted(this, e);
            }
        }
        protected virtual void OnColumnResized(ColumnUpdatedEventArgs e)
        {
            EventHandler<ColumnUpdatedEventArgs> columnResized = this.ColumnResized;
            if (columnResized != null)
            {
                columnResized(this, e);
            }
        }
        /// <summary>
        /// Cycles None to Ascending, Ascending to Decscending, and Decscending back to Ascending.
        /// After the first click, a column never returns to None this way.
        /// </summary>
        internal static TableColumn.SortOrder GetNextSort(TableColumn.SortOrder sorted)
        {
            if (sorted == TableColumn.SortOrder.None)
            {
                return TableColumn.SortOrder.Ascending;
            }
            if (sorted != TableColumn.SortOrder.Decscending)
            {
                return TableColumn.SortOrder.Decscending;
            }
            return TableColumn.SortOrder.Ascending;
        }
        /// <summary>
        /// Capture is released whatever happened on press. If the press already sorted or clicked,
        /// only the flag is reset. Otherwise an active drag is finished, and a plain release is
        /// left unhandled.
        /// </summary>
        internal void TableMouseUp(object sender, SimpleMouseButtonEventArgs e)
        {
            if (this.mouseCaptureElement != null)
            {
                this.mouseCaptureElement.ReleaseMouseCapture();
            }
            if (this.mouseUpHandled)
            {
                this.mouseUpHandled = false;
                e.Handled = true;
                return;
            }
            if (this.dragging)
            {
                this.EndDrag();
                e.Handled = true;
                return;
            }
        }
        /// <summary>
        /// Keyboard focus is taken for any button, but only the left button continues. Priority
        /// order: a resize edge, then a sortable header, then a clickable cell. The mouse is
        /// captured on the sender so that moves and the release keep arriving outside it, and
        /// positions are relative to the sender.
        /// </summary>
        internal void TableMouseDown(object sender, SimpleMouseButtonEventArgs e)
        {
            base.SetKeyboardFocus();
            if (e.ChangedButton != SMouseButton.Left)
            {
                return;
            }
            SimpleFrameworkElement simpleFrameworkElement = (SimpleFrameworkElement)sender;
            this.lastClickPt = e.GetPosition(simpleFrameworkElement);
            this.mouseCaptureElement = simpleFrameworkElement;
            this.mouseCaptureElement.CaptureMouse();
            if (this.ColumnsResizable)
            {
                // A press at an edge only records the column. The drag itself starts in
                // TableMouseMove, once the pointer has moved far enough.
                this.currentResizeColumn = this.GetResizeColumn(this.lastClickPt);
                if (this.currentResizeColumn != null)
                {
                    e.Handled = true;
                    return;
                }
            }
            TableColumn highlightColumnHeader = this.GetHighlightColumnHeader(sender, this.lastClickPt);
            if (highlightColumnHeader != null && highlightColumnHeader.Sortable)
            {
                // The sort happens on press, not on release; mouseUpHandled makes the release a
                // no-op.
                this.SortColumn(highlightColumnHeader);
                this.mouseUpHandled = true;
                e.Handled = true;
                return;
            }
            // Only a ClickableCell whose bounds contain the press point and whose Content
            // implements IClickable reacts, and the first match in the cell's cached visuals wins.
            List<CellVisual> cellContent = this.GetCellContent(sender, this.lastClickPt);
            if (cellContent != null)
            {
                for (int i = 0; i < cellContent.Count; i++)
                {
                    ClickableCell clickableCell = cellContent[i] as ClickableCell;
                    if (clickableCell != null && clickableCell.Bounds.Contains(this.lastClickPt))
                    {
                        IClickable clickable = clickableCell.Content as IClickable;
                        if (clickable != null)
                        {
                            clickable.OnClick(new SimpleRoutedEventArgs());
                            this.mouseUpHandled = true;
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the hover highlight when the pointer leaves, raising HighlightedRowChanged with
        /// NewRow -1 only if a row was highlighted.
        /// </summary>
        internal void TableMouseLeave(object sender, SimpleMouseEventArgs e)
        {
            if (this.Body.lastMouseOverRow != -1)
            {
                int lastMouseOverRow = this.Body.lastMouseOverRow;
                this.Body.DeHighlightRow();
                this.OnHighlightedRowChanged(new HighlightedRowChangedEventArgs
                {
                    OldRow = lastMouseOverRow,
                    NewRow = -1
                });
            }
        }
        /// <summary>
        /// An active drag takes precedence over everything else. Otherwise the hover highlight is
        /// updated, then either a drag is started (button held) or the cursor and header highlight
        /// are set for what lies under the pointer.
        /// </summary>
        internal void TableMouseMove(object sender, SimpleMouseEventArgs e)
        {
            SimpleFrameworkElement simpleFrameworkElement = (SimpleFrameworkElement)sender;
            SPoint position = e.GetPosition(simpleFrameworkElement);
            if (this.dragging)
            {
                this.DoDrag(position);
                e.Handled = true;
                return;
            }
            if (this.HighlightRowsOnMouseOver)
            {
                // The row is found from the position relative to the body, even when the sender is
                // the header. Any index outside the row set is treated as no row by
                // UpdateRowHighlight.
                double y = e.GetPosition(this.Body).Y;
                var (mouseOverRow, _) = this.Body.ConvertYCoordToRowIndexAndTopEdge(y);
                this.UpdateRowHighlight(mouseOverRow);
            }
            if (e.LeftButton == SimpleMouseButtonState.Pressed)
            {
                if (!this.ColumnsResizable)
                {
                    return;
                }
                // The drag starts only once movement from the press point exceeds the system drag
                // distance on either axis, so a plain click on an edge resizes nothing.
                if (this.currentResizeColumn != null && (Math.Abs(position.X - this.lastClickPt.X) > WindowInterface.Current.MinimumHorizontalDragDistance || Math.Abs(position.Y - this.lastClickPt.Y) > WindowInterface.Current.MinimumVerticalDragDistance))
                {
                    // Starting from the press point lets the first DoDrag apply all movement made
                    // before the threshold was crossed.
                    this.lastDragPt = this.lastClickPt;
                    if (!this.RedrawAsResizingColumns)
                    {
                        // The resizing line goes at the column's right edge, which is the sum of
                        // visible widths up to and including it; with widths 50 and 40 and column
                        // 1 being resized, that is 90.
                        double num = 0.0;
                        for (int i = 0; i <= this.currentResizeColumn.Index; i++)
                        {
                            if (this.ColumnSet.Columns[i].Visible)
                            {
                                num += this.ColumnSet.Columns[i].Width;
                            }
                        }
                        this.Header.AddResizingLine(num);
                        this.Body.AddResizingLine(num);
                    }
                    this.dragging = true;
                    this.DoDrag(position);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // When columns are not resizable, a pointer on an edge only removes the header
                // highlight and leaves the cursor as it was.
                if (this.GetResizeColumn(position) != null)
                {
                    this.Header.DeHighlightColumn();
                    if (this.ColumnsResizable)
                    {
                        this.Cursor = SCursorType.SizeWE;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    TableColumn highlightColumnHeader = this.GetHighlightColumnHeader(sender, position);
                    if (highlightColumnHeader != null && highlightColumnHeader.Sortable)
                    {
                        this.Header.HighlightColumn(highlightColumnHeader);
                        this.Cursor = SCursorType.Hand;
                        e.Handled = true;
                        return;
                    }
                    this.Header.DeHighlightColumn();
                    List<CellVisual> cellContent = this.GetCellContent(sender, position);
                    if (cellContent != null)
                    {
                        for (int i = 0; i < cellContent.Count; i++)
                        {
                            ClickableCell clickableCell = cellContent[i] as ClickableCell;
                            if (clickableCell != null && clickableCell.Bounds.Contains(position))
                            {
                                this.Cursor = SCursorType.Hand;
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                    this.Cursor = SCursorType.Default;
                }
            }
        }
        /// <summary>
        /// Out-of-range indexes are normalised to -1, meaning no row. The event is raised only on
        /// an actual change and carries both the old and new rows.
        /// </summary>
        private void UpdateRowHighlight(int mouseOverRow)
        {
            if (mouseOverRow >= this.Body.rowSet.RowCount || mouseOverRow < 0)
            {
                mouseOverRow = -1;
            }
            if (this.Body.lastMouseOverRow != mouseOverRow)
            {
                int lastMouseOverRow = this.Body.lastMouseOverRow;
                this.Body.DeHighlightRow();
                if (mouseOverRow != -1)
                {
                    this.Body.HighlightRow(mouseOverRow);
                }
                this.OnHighlightedRowChanged(new HighlightedRowChangedEventArgs
                {
                    OldRow = lastMouseOverRow,
                    NewRow = mouseOverRow
                });
            }
        }
        /// <summary>
        /// Only presses or moves on the body count, and only inside its table area. The column
        /// comes from the shared x conversion and the row from the body's own y conversion.
        /// </summary>
        private List<CellVisual> GetCellContent(object sender, SPoint pt)
        {
            TableBodyBase tableBodyBase = sender as TableBodyBase;
            if (tableBodyBase != null)
            {
                if (pt.Y < 0.0 || pt.Y > this.Body.TableHeight)
                {
                    return null;
                }
                if (pt.X < 0.0 || pt.X > this.Body.TableWidth)
                {
                    return null;
                }
                int item = this.ConvertXCoordToColumnIndex(pt.X).Item1;
                int item2 = tableBodyBase.ConvertYCoordToRowIndexAndTopEdge(pt.Y).Item1;
                return tableBodyBase.GetCachedVisuals(item2, item);
            }
            return null;
        }
        /// <summary>
        /// Used for horizontal scrolling, where header and body move together. The flags are
        /// cleared so that AddRemoveTiles can report size changes it finds. A body column-width
        /// change calls for a full Redraw, since the header columns must match; otherwise only the
        /// affected canvases are redrawn.
        /// </summary>
        internal void UpdateBodyAndHeader()
        {
            this.Header.columnWidthChanged = false;
            this.Header.rowHeightChanged = false;
            this.Body.columnWidthChanged = false;
            this.Body.rowHeightChanged = false;
            double tableWidth = this.Body.TableWidth;
            double tableHeight = this.Body.TableHeight;
            this.Header.AddRemoveTiles();
            this.Body.AddRemoveTiles();
            if (this.Body.columnWidthChanged)
            {
                this.Redraw(false);
            }
            else
            {
                if (this.Header.columnWidthChanged || this.Header.rowHeightChanged)
                {
                    this.Header.RedrawCanvas();
                }
                if (this.Body.rowHeightChanged)
                {
                    this.Body.RedrawCanvas();
                }
            }
            // Redraw(false) does not notify, so this check is the one place the size change is
            // reported for this path.
            if (DoubleTolerance.AreNotEqual(tableWidth, this.Body.TableWidth) || DoubleTolerance.AreNotEqual(tableHeight, this.Body.TableHeight))
            {
                this.OnTableBodySizeChanged(new SizeChangedEventArgs
                {
                    PreviousWidth = tableWidth,
                    NewWidth = this.Body.TableWidth,
                    PreviousHeight = tableHeight,
                    NewHeight = this.Body.TableHeight
                });
            }
        }
        /// <summary>
        /// Used for vertical scrolling and body height changes. The header does not scroll
        /// vertically, so it is left alone, and any size flag leads to a full Redraw without
        /// notification.
        /// </summary>
        internal void UpdateBody()
        {
            this.Body.columnWidthChanged = false;
            this.Body.rowHeightChanged = false;
            double tableWidth = this.Body.TableWidth;
            double tableHeight = this.Body.TableHeight;
            this.Body.AddRemoveTiles();
            if (this.Body.columnWidthChanged || this.Body.rowHeightChanged)
            {
                this.Redraw(false);
            }
            if (DoubleTolerance.AreNotEqual(tableWidth, this.Body.TableWidth) || DoubleTolerance.AreNotEqual(tableHeight, this.Body.TableHeight))
            {
                this.OnTableBodySizeChanged(new SizeChangedEventArgs
                {
                    PreviousWidth = tableWidth,
                    NewWidth = this.Body.TableWidth,
                    PreviousHeight = tableHeight,
                    NewHeight = this.Body.TableHeight
                });
            }
        }
        /// <summary>
        /// Keeps the cache valid without a walk when a column left of the cached one changes width:
        /// its left edge shifts by the same delta. For example, cache (3, 120) and column 1 growing
        /// by 10 gives (3, 130). Changes at or right of the cached column do not move its left
        /// edge.
        /// </summary>
        internal void UpdateColumnPositionCache(int col, double delta)
        {
            if (col < colXCoordCache.col)
            {
                colXCoordCache.colX += delta;
            }
        }
        /// <summary>
        /// Works only for the header. x is checked against the body's table width, since both parts
        /// share one set of columns. The column is returned whether or not it is sortable, so
        /// callers check Sortable.
        /// </summary>
        private TableColumn GetHighlightColumnHeader(object sender, SPoint pt)
        {
            if (!(sender is TableHeader))
            {
                return null;
            }
            if (pt.X < 0.0 || pt.X > this.Body.TableWidth)
            {
                return null;
            }
            int item = this.ConvertXCoordToColumnIndex(pt.X).Item1;
            if (item < 0 || item >= this.ColumnSet.Columns.Length)
            {
                return null;
            }
            return this.ColumnSet.Columns[item];
        }
        /// <summary>
        /// Movement since lastDragPt is floored to whole pixels. A move smaller than one pixel
        /// returns early without touching lastDragPt, so small moves add up over steps.
        /// </summary>
        private void DoDrag(SPoint pt)
        {
            double d = pt.X - this.lastDragPt.X;
            double num = SimpleGraphicsInterface.FloorToExactPixelsX(d);
            double pixelWidth = SimpleGraphicsInterface.PixelWidth;
            if (Math.Abs(num) < pixelWidth)
            {
                return;
            }
            // Sub-pixel remainder of the move. lastDragPt is later set to pt.X minus it, which is
            // lastDragPt plus the whole-pixel part: with a pixel of 1, lastDragPt 100 and pt
            // 103.6, num is 3 and lastDragPt becomes 103.
            double num2 = d - num;
            bool flag = false;
            if (this.ResizeColumnsToFillContainer)
            {
                double num3 = this.currentResizeColumn.Width + num;
                // A step that would take the column below its MinWidth is rejected whole.
                // lastDragPt stays put, so the movement still counts toward a later step.
                if (num3 < this.currentResizeColumn.MinWidth)
                {
                    return;
                }
                // Growing takes width only from visible columns to the right that are above their
                // MinWidth. If there are none, or their total slack is less than the move, the
                // step is rejected.
                if (num > 0.0)
                {
                    int num4 = 0;
                    int num5 = 0;
                    double num6 = 0.0;
                    for (int i = this.currentResizeColumn.Index + 1; i < this.ColumnSet.Columns.Length; i++)
                    {
                        TableColumn tableColumn = this.ColumnSet.Columns[i];
                        if (tableColumn.Visible)
                        {
                            num4++;
                            if (tableColumn.Width > tableColumn.MinWidth)
                            {
                                num5++;
                                num6 += tableColumn.Width - tableColumn.MinWidth;
                            }
                        }
                    }
                    if (num5 == 0 || num6 < num)
                    {
                        return;
                    }
                    double num7 = 0.0;
                    // Pixels are split as in ViewportSizeChanged. A donor that cannot give its
                    // share drops to MinWidth and gives only its slack, and the dragged column
                    // grows by what was actually taken. For example, move 5 with slacks 10 and 1:
                    // shares are 3 and 2, the donors give 3 and 1, and the column grows by 4.
                    var (num8, rem) = Math.DivRem((int)Math.Round(num / pixelWidth, MidpointRounding.AwayFromZero), num5);

                    int num9 = 0;
                    for (int j = this.currentResizeColumn.Index + 1; j < this.ColumnSet.Columns.Length; j++)
                    {
                        TableColumn tableColumn = this.ColumnSet.Columns[j];
                        if (tableColumn.Visible && tableColumn.Width > tableColumn.MinWidth)
                        {
                            double num10 = (num9 < rem ? num8 + 1 : num8) * pixelWidth;
                            double num11 = tableColumn.Width - tableColumn.MinWidth;
                            if (num11 < num10)
                            {
                                if (tableColumn.Width != tableColumn.MinWidth)
                                {
                                    flag = true;
                                }
                                tableColumn.Width = tableColumn.MinWidth;
                                num7 += num11;
                            }
                            else
                            {
                                num9++;
                                if (num10 != 0.0)
                                {
                                    flag = true;
                                    tableColumn.Width -= num10;
                                    num7 += num10;
                                }
                            }
                        }
                    }
                    if (num7 != 0.0)
                    {
                        flag = true;
                        this.currentResizeColumn.Width += num7;
                    }
                }
                else if (num < 0.0)
                {
                    int num12 = 0;
                    for (int k = this.currentResizeColumn.Index + 1; k < this.ColumnSet.Columns.Length; k++)
                    {
                        if (this.ColumnSet.Columns[k].Visible)
                        {
                            num12++;
                        }
                    }
                    if (num12 == 0)
                    {
                        return;
                    }
                    var (quot, rem) = Math.DivRem((int)Math.Round(-num / pixelWidth, MidpointRounding.AwayFromZero), num12);
                    int num15 = 0;
                    for (int m = this.currentResizeColumn.Index + 1; m < this.ColumnSet.Columns.Length; m++)
                    {
                        TableColumn tableColumn = this.ColumnSet.Columns[m];
                        if (tableColumn.Visible)
                        {
                            double num16 = (num15++ < rem ? quot + 1 : quot) * pixelWidth;
                            if (num16 != 0.0)
                            {
                                flag = true;
                                tableColumn.Width += num16;
                            }
                        }
                    }
                    if (this.currentResizeColumn.Width != num3)
                    {
                        flag = true;
                        this.currentResizeColumn.Width = num3;
                    }
                }
                // Widths changed on either side of the dragged column, so the cached position is
                // reset.
                this.ResetColumnPositionCache();
            }
            else
            {
                // Without fill mode, growth simply widens the column and the table. Shrinking
                // takes width from the dragged column and then from visible columns to its left,
                // each down to its MinWidth, shrinking the table by the same amount. For example,
                // a move of -10 with the column 5 above its minimum takes 5 from it and 5 from its
                // left neighbour.
                if (num > 0.0)
                {
                    this.currentResizeColumn.Width += num;
                    this.TableWidth += num;
                    flag = true;
                }
                else
                {
                    double num17 = -num;
                    for (int n = this.currentResizeColumn.Index; n >= 0; n--)
                    {
                        TableColumn tableColumn = this.ColumnSet.Columns[n];
                        if (tableColumn.Visible)
                        {
                            double num18 = tableColumn.Width - tableColumn.MinWidth;
                            double num19 = ((num17 < num18) ? num17 : num18);
                            tableColumn.Width -= num19;
                            num17 -= num19;
                            this.TableWidth -= num19;
                            if (num19 != 0.0)
                            {
                                flag = true;
                            }
                            if (DoubleTolerance.IsLessOrEqual(num17, 0.0))
                            {
                                break;
                            }
                        }
                    }
                }
                this.ResetColumnPositionCache();
            }
            Log.LogMessage("currentResizeColumn.Width = " + this.currentResizeColumn.Width.ToString() + "(px=" + (SimpleGraphicsInterface.RoundToExactPixelsX(this.currentResizeColumn.Width) / pixelWidth).ToString() + ")");
            // In live mode, the redraw and event happen only if some width actually changed. In
            // deferred mode, the resizing lines are shifted by the total offset from the press
            // point instead.
            if (this.RedrawAsResizingColumns)
            {
                if (flag)
                {
                    this.Redraw(true);
                    this.OnColumnResized(new ColumnUpdatedEventArgs
                    {
                        Column = this.currentResizeColumn
                    });
                }
            }
            else
            {
                double num20 = pt.X - this.lastClickPt.X;
                this.Header.MoveResizingLine(num20);
                this.Body.MoveResizingLine(num20);
            }
            this.lastDragPt = new SPoint(pt.X - num2, pt.Y);
        }
        /// <summary>
        /// Hit zone is 5 units on each side of a column boundary. Near a column's left edge, the
        /// previous visible column is returned, since the boundary is that column's right edge;
        /// near its right edge, the column itself. With widths 50 and 40, x = 47 gives column 0, x
        /// = 53 also gives column 0, and x = 70 gives null.
        /// </summary>
        private TableColumn GetResizeColumn(SPoint pt)
        {
            if (pt.X < 0.0 || pt.X > this.Body.TableWidth)
            {
                return null;
            }
            // In fill mode, the last 5 units of the table are excluded, so the table's right edge
            // cannot be grabbed.
            if (this.ResizeColumnsToFillContainer && pt.X > this.Body.TableWidth - 5.0)
            {
                return null;
            }
            var (item, colLeft) = this.ConvertXCoordToColumnIndex(pt.X);
            if (item < 0 || item >= this.ColumnSet.Columns.Length)
            {
                return null;
            }
            if (pt.X <= colLeft + 5.0)
            {
                while (--item >= 0)
                {
                    TableColumn tableColumn = this.ColumnSet.Columns[item];
                    if (tableColumn.Visible)
                    {
                        return tableColumn;
                    }
                }
                // A press near the left edge of the first visible column has no boundary to
                // resize.
                return null;
            }
            colLeft += this.ColumnSet.Columns[item].Width;
            if (pt.X >= colLeft - 5.0)
            {
                return this.ColumnSet.Columns[item];
            }
            return null;
        }
        /// <summary>
        /// Rebuilds every tile of header and body. If the body reports changed column widths while
        /// building, everything is rebuilt once more with the new widths; otherwise only the part
        /// whose flags were set is rebuilt. A warning is printed if flags are still set after that
        /// second pass, and no further pass is made.
        /// </summary>
        internal void Redraw(bool notifyListenersIfResize)
        {
            this.Header.columnWidthChanged = false;
            this.Header.rowHeightChanged = false;
            this.Body.columnWidthChanged = false;
            this.Body.rowHeightChanged = false;
            double tableWidth = this.Body.TableWidth;
            double tableHeight = this.Body.TableHeight;
            // A selection box attached to the header or body is removed, since the tiles it was
            // drawn over are about to be replaced.
            if (SelectionBoxManager.Current.IsVisible && SelectionBoxManager.Current.Box != null)
            {
                TableSelectionBox tableSelectionBox = SelectionBoxManager.Current.Box as TableSelectionBox;
                if (tableSelectionBox != null && (tableSelectionBox.parent == this.Header || tableSelectionBox.parent == this.Body))
                {
                    SelectionBoxManager.Current.RemoveSelectionBox();
                }
            }
            this.Header.RemoveAllTiles();
            this.Header.AddRemoveTiles();
            this.Body.RemoveAllTiles();
            this.Body.AddRemoveTiles();
            if (this.Body.columnWidthChanged)
            {
                this.Header.columnWidthChanged = false;
                this.Header.rowHeightChanged = false;
                this.Body.columnWidthChanged = false;
                this.Body.rowHeightChanged = false;
                this.Header.RemoveAllTiles();
                this.Header.AddRemoveTiles();
                this.Body.RemoveAllTiles();
                this.Body.AddRemoveTiles();
            }
            else
            {
                if (this.Header.columnWidthChanged || this.Header.rowHeightChanged)
                {
                    this.Header.columnWidthChanged = false;
                    this.Header.rowHeightChanged = false;
                    this.Header.RemoveAllTiles();
                    this.Header.AddRemoveTiles();
                }
                if (this.Body.rowHeightChanged)
                {
                    this.Body.rowHeightChanged = false;
                    this.Body.RemoveAllTiles();
                    this.Body.AddRemoveTiles();
                }
            }
            // Discarding the tiles also discards the hover overlay, so it is recreated for the row
            // still under the pointer.
            if (this.Body.lastMouseOverRow >= 0)
            {
                this.Body.CreateRowHighlightOverlay(this.Body.lastMouseOverRow, 0.0);
            }
            if (notifyListenersIfResize && (DoubleTolerance.AreNotEqual(tableWidth, this.Body.TableWidth) || DoubleTolerance.AreNotEqual(tableHeight, this.Body.TableHeight)))
            {
                this.OnTableBodySizeChanged(new SizeChangedEventArgs
                {
                    PreviousWidth = tableWidth,
                    NewWidth = this.Body.TableWidth,
                    PreviousHeight = tableHeight,
                    NewHeight = this.Body.TableHeight
                });
            }
            if (this.Header.columnWidthChanged || this.Header.rowHeightChanged || this.Body.columnWidthChanged || this.Body.rowHeightChanged)
            {
                Console.WriteLine("Warning: RedrawNeeded");
            }
        }
        /// <summary>
        /// Lays out a string in a cell and draws it unless measureOnly is set. The result reports
        /// whether it fits, its position, and the text and content sizes. A null string yields a
        /// not-drawn result with zero sizes.
        /// </summary>
        internal static CellLayoutResult CreateCellTextVisual(IDrawingContext drawingContext, string str, double xPos, double yPos, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, SGlyphTypeface typeface, CultureInfo culture, int fontSize, SBrush foreground, bool trim, bool measureOnly, double topPadding, double bottomPadding)
        {
            if (str == null)
            {
                return new CellLayoutResult(false, default, 0, 0, 0, 0);
            }
            int maxTextLines;
            double maxTextWidth;
            // Trimmed text is one line, limited to the cell width minus padding and ended with a
            // character ellipsis. The padding on the side opposite the alignment is dropped so the
            // text can use that space; right alignment, for example, drops the left padding.
            if (trim)
            {
                if (horizontalAlignment == ColumnHorizontalAlignment.Right)
                {
                    leftPadding = 0.0;
                }
                else if (horizontalAlignment == ColumnHorizontalAlignment.Left)
                {
                    rightPadding = 0.0;
                }
                maxTextWidth = cellWidth - (leftPadding + rightPadding);
                if (maxTextWidth < 0.0)
                {
                    maxTextWidth = 0.0;
                }
                maxTextLines = 1;
            }
            else
            {
                // Untrimmed text gets unlimited lines and a width limit of 0.
                maxTextLines = int.MaxValue;
                maxTextWidth = 0.0;
            }
            SimpleFormattedText simpleFormattedText = new SimpleFormattedText(str, culture, typeface, fontSize, maxTextWidth, SimpleTextTrimming.CharacterEllipsis, maxTextLines, maxTextWidth != 0.0 && maxTextLines > 1);

            double visualWidth = simpleFormattedText.Width;
            double contentWidth = visualWidth + leftPadding + rightPadding;
            double visualHeight = simpleFormattedText.Height;
            double contentHeight = visualHeight + topPadding + bottomPadding;
            // If text plus padding exceeds the cell in either direction, nothing is drawn, but the
            // measured sizes are still returned so callers can size the cell. The warning covers
            // height only.
            if (contentWidth > cellWidth || contentHeight > cellHeight)
            {
                if (!ReadOnlyTable.LoggedCellSizeWarning && (contentHeight > cellHeight))
                {
                    Console.Write("Warning: May not be displaying cell text because font is too large (warning will not be repeated) : ");
                    Console.WriteLine(" contentHeight=" + contentHeight.ToString() + " cellHeight=" + cellHeight.ToString());
                    ReadOnlyTable.LoggedCellSizeWarning = true;
                }
                return new CellLayoutResult(false, new SPoint(), visualWidth, contentWidth, visualHeight, contentHeight);
            }
            // Center alignment ignores padding; right alignment keeps the right padding, so a
            // 40-wide text in a 100-wide cell with right padding 4 starts at 56; left alignment
            // starts at the left padding. Vertical placement is centred, and top and bottom
            // padding count only in the fit check.
            double hOffset;
            if (horizontalAlignment == ColumnHorizontalAlignment.Center)
            {
                hOffset = (cellWidth - visualWidth) / 2.0;
            }
            else if (horizontalAlignment == ColumnHorizontalAlignment.Right)
            {
                hOffset = cellWidth - (visualWidth + rightPadding);
            }
            else
            {
                hOffset = leftPadding;
            }
            double vOffset = (cellHeight - visualHeight) / 2.0;
            SPoint visualPos = new SPoint(xPos + hOffset, yPos + vOffset);
            if (!measureOnly)
            {
                DrawingHelper.DrawText(drawingContext, simpleFormattedText, foreground, visualPos);
            }
            return new CellLayoutResult(true, visualPos, visualWidth, contentWidth, visualHeight, contentHeight);
        }
        /// <summary>
        /// Same fit and placement rules as text, for an image. FillHorizontal stretches the image
        /// to the cell width minus padding while keeping the image's own height. A null image
        /// yields a not-drawn result with zero sizes.
        /// </summary>
        internal static CellLayoutResult CreateImageVisual(IDrawingContext drawingContext, TableImage imageSource, double xPos, double yPos, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, bool measureOnly, double topPadding, double bottomPadding, CellStyle cellStyle)
        {
            if (imageSource == null)
            {
                return new CellLayoutResult(false, default, 0, 0, 0, 0);
            }
            double visualHeight = (double)imageSource.size.Height;
            double visualWidth;
            if (cellStyle != null && cellStyle.FillHorizontal)
            {
                visualWidth = cellWidth - (leftPadding + rightPadding);
            }
            else
            {
                visualWidth = (double)imageSource.size.Width;
            }
            double contentWidth = visualWidth + leftPadding + rightPadding;
            double contentHeight = visualHeight + topPadding + bottomPadding;
            if (contentWidth > cellWidth || contentHeight > cellHeight)
            {
                return new CellLayoutResult(false, default, visualWidth, contentWidth, visualHeight, contentHeight);
            }
            double hOffset;
            if (horizontalAlignment == ColumnHorizontalAlignment.Center)
            {
                hOffset = (cellWidth - visualWidth) / 2.0;
            }
            else if (horizontalAlignment == ColumnHorizontalAlignment.Right)
            {
                hOffset = cellWidth - (visualWidth + rightPadding);
            }
            else
            {
                hOffset = leftPadding;
            }
            double vOffset = (cellHeight - visualHeight) / 2.0;
            SPoint visualPos = new SPoint(xPos + hOffset, yPos + vOffset);
            if (!measureOnly)
            {
                imageSource.DrawScaled(drawingContext, visualPos, true, visualWidth, visualHeight);
            }
            return new CellLayoutResult(true, visualPos, visualWidth, contentWidth, visualHeight, contentHeight);
        }
        /// <summary>
        /// The scrollable viewport starts below the header.
        /// </summary>
        public override SPoint ViewportPosition
        {
            get
            {
                return new SPoint(0.0, Header.TableHeight);
            }
        }
        public override double ViewportLeft
        {
            get
            {
                return this.Body.ViewportLeft;
            }
            // The header follows the body horizontally so its columns stay aligned.
            set
            {
                this.Body.ViewportLeft = value;
                this.Header.ViewportLeft = value;
            }
        }
        public override double ViewportTop
        {
            get
            {
                return this.Body.ViewportTop;
            }
            // Only the body scrolls vertically; the header stays fixed at the top.
            set
            {
                this.Body.ViewportTop = value;
            }
        }
        public override double ContentHeight
        {
            get
            {
                return this.Body.TableHeight;
            }
        }
        public override double ContentWidth
        {
            get
            {
                return this.Body.TableWidth;
            }
        }
        public override double ViewportHeight
        {
            get
            {
                return this.ViewportSize.Height;
            }
        }
        public override double ViewportWidth
        {
            get
            {
                return this.ViewportSize.Width;
            }
        }
        public override SSize ViewportSize
        {
            get
            {
                return this.Body.ViewportSize;
            }
            // Only the body's size is set here; the header's viewport is sized separately in
            // ViewportSizeChanged.
            set
            {
                this.Body.ViewportSize = value;
            }
        }
        /// <summary>
        /// Vertical scrolling updates only the body; horizontal scrolling updates header and body
        /// together.
        /// </summary>
        protected override void OnScroll(object sender, ScrollableElementEventArgs e)
        {
            if (e.ScrollEventType == ScrollableElementEventType.Vertical)
            {
                this.UpdateBody();
            }
            else
            {
                this.UpdateBodyAndHeader();
            }
            e.Handled = true;
        }
        /// <summary>
        /// Single cursor shared by all column-position lookups: GetXCoord moves it,
        /// ConvertXCoordToColumnIndex only reads it, and the reset and update methods keep it valid
        /// after width changes.
        /// </summary>
        private ReadOnlyTable.ColumnCoordCache colXCoordCache;
        /// <summary>
        /// Holds one fact: the left edge of column col lies at colX in table coordinates, counting
        /// only visible columns to its left.
        /// </summary>
        private class ColumnCoordCache
        {
            internal ColumnCoordCache(int col, double colX)
            {
                this.col = col;
                this.colX = colX;
            }
            internal void Reset()
            {
                Update(0, 0);
            }
            internal void Update(int col, double colX)
            {
                this.col = col;
                this.colX = colX;
            }
            internal int col;
            internal double colX;
        }
    }
}
