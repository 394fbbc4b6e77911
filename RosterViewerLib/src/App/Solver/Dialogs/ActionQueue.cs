/*
 * Implements an abstract virtual table for a roster grid that builds tiles of cell visuals, draws
 * a snapped selection box, and turns mouse input into hover feedback, item moves and item resizes.
 * Geometry comes from the Layout of the GridBuilder passed to Initialize: each row is
 * Layout.ColumnWidth tall and each column is Layout.RowHeight wide. A press on an item in
 * HandleMouseDown chooses Resizing or Moving. A later move past the system drag distance adds a
 * drag visual, captures the mouse and runs AutoScrollAsync while the left button stays down, until
 * OnMouseUp calls EndMouseCapture. Hover updates row and column highlights, the status bar and a
 * violations popup, and subclasses supply cell content, drag visuals, menus and handle tests
 * through the abstract and virtual hooks.
 */
namespace App.Solver.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ConstraintsBrowser;
    using CoverGrid;
    using Optimization;
    using RosterViewerLib.SimpleFramework;
    using RosterViewerLib.SimpleFramework.Controls;
    using RosterViewerLib.SimpleFramework.Input;
    using RosterViewerLib.SimpleFramework.Media;

    abstract class ActionQueue : RosterViewerLib.SimpleFramework.Controls.VirtualTable
    {
        /// <summary>
        /// Current mouse gesture. HandleMouseDown sets it to Moving or Resizing, and
        /// EndMouseCapture, ShowMouseDownContextMenu and presses outside the grid return it to
        /// Idle.
        /// </summary>
        private ActionQueue.DragState dragState;
        protected bool AllowColumnDrag;
        protected double DragOpacity;
        protected bool IsRowHighlightEnabled;
        protected bool IsDragPreviewHidden;
        protected bool IsSelectionDragEnabled;
        /// <summary>
        /// Row and column of the item under the last press that started a gesture. They are only
        /// written when a non-collapsed item was hit.
        /// </summary>
        protected int SourceRowIndex;
        protected int SourceColumnIndex;
        /// <summary>
        /// Preview added by HandleMouseMoveAsync once a move passes the drag threshold.
        /// EndMouseCapture removes it only while the state is still Moving.
        /// </summary>
        protected SplitCell DragVisual;
        protected SplitCell PressedItem;
        protected SplitCell HitItem;
        protected TileVisual RowHighlightVisual;
        /// <summary>
        /// Moves RowHighlightVisual sideways to the focused column. X is parked at -1000 whenever
        /// no highlight is shown.
        /// </summary>
        STranslateTransform highlightTransform;
        /// <summary>
        /// Press position, kept so HandleMouseMoveAsync can compare later moves with the system
        /// minimum drag distances before it starts a drag.
        /// </summary>
        protected RosterViewerLib.SimpleFramework.SPoint MouseDownPoint;
        private bool isMouseCaptured;
        /// <summary>
        /// True while the polling loop in AutoScrollAsync is running. Mouse moves return early
        /// while it is set, so the loop is not started again.
        /// </summary>
        private bool isAutoScrolling;
        protected RosterViewerLib.SimpleFramework.SPoint LastMousePosition;
        const int AutoScrollDelay = 5;
        /// <summary>
        /// Last row index sent to the employee table, or -1 for none. HighlightRow compares against
        /// it so repeated moves over one row do no extra work.
        /// </summary>
        private int highlightedRowIndex;
        protected int LastDragColumnIndex;
        /// <summary>
        /// Handle returned by CreateResizeHandle on a press. A non-null value is what switches the
        /// gesture to Resizing.
        /// </summary>
        protected Optimization.Segment ActivePopup;
        /// <summary>
        /// Content object the current popup was built for. ShowPopup compares by reference, so
        /// hovering the same content keeps the existing popup.
        /// </summary>
        protected object PopupSource;
        /// <summary>
        /// Visuals of the open popup. First is the text and Second the background, as built by
        /// CreateViolationPopup.
        /// </summary>
        protected Optimization.TilePair ActivePopupVisuals;
        /// <summary>
        /// Last column index sent to the header and cover body highlights, or -1 for none.
        /// </summary>
        int hoveredColumnIndex;
        Optimization.GridBuilder gridBuilder;

        #region abstract method declarations

        protected abstract double GetRowOffset(int i);

        /// <summary>
        /// Vertical extent of a row. DrawSelectionBox uses it to decide which rows lie fully inside
        /// the box.
        /// </summary>
        protected abstract (double Top, double Bottom) GetRowVerticalBounds(int i);

        /// <summary>
        /// Movable items of a cell. CreateCellVisuals adds each one after its Anchor, and GetItemAt
        /// hit-tests them.
        /// </summary>
        protected abstract List<SplitCell> GetCellItems(RowObject rowObject, int columnIndex);

        protected abstract List<LabeledCell> GetCellLabels(RowObject rowObject, int columnIndex);

        internal abstract void ResetVisualState();

        internal abstract void RedrawVisuals();

        protected abstract CoverGrid.CellVisual CreateRowVisual(RowObject rowObject, int columnIndex);

        internal abstract void ClearDragState();

        protected abstract SplitCell CreateDragVisual(object content, bool isCollapsed, RowObject row, bool first, bool second, int layer, bool preview);

        protected abstract void ShowContextMenu(bool hasItem, int columnIndex, RowObject row, bool isSelected);

        /// <summary>
        /// Polled by AutoScrollAsync while a move is in progress. The loop keeps running only while
        /// this returns true.
        /// </summary>
        protected abstract bool IsOverResizeHandle(RosterViewerLib.SimpleFramework.SPoint position);

        #endregion

        #region member variables and properties

        internal Optimization.GridBuilder TableContext
        {
            get { return gridBuilder; }
        }

        /// <summary>
        /// Every geometry query goes through this property, so gridBuilder must be set by
        /// Initialize before any of it is used.
        /// </summary>
        Optimization.ITableLayout Layout { get { return gridBuilder.TableLayout; } }

        /// <summary>
        /// Each row is Layout.ColumnWidth tall, matching GetRowHeight. For example, 10 rows at 20
        /// give 200.
        /// </summary>
        internal override double TableHeight => RowCount * Layout.ColumnWidth;

        /// <summary>
        /// Each column is Layout.RowHeight wide, and LeftOffset is added once for the area before
        /// the first column.
        /// </summary>
        internal override double TableWidth => (ColumnCount * Layout.RowHeight) + Layout.LeftOffset;

        /// <summary>
        /// Copying needs both a visible roster in the menu strip and a visible selection box.
        /// </summary>
        public override bool CanCopy => gridBuilder.Window.menuStrip.RosterVisible && IsSelectionBoxVisible();

        #endregion

        /// <summary>
        /// Defaults: no gesture, column drag on, restored drag opacity 0.3, selection drag on, and
        /// no highlighted row or hovered column.
        /// </summary>
        protected ActionQueue()
        {
            this.dragState = ActionQueue.DragState.Idle;
            this.AllowColumnDrag = true;
            this.DragOpacity = 0.3;
            this.IsSelectionDragEnabled = true;
            this.highlightedRowIndex = -1;
            this.hoveredColumnIndex = -1;
        }

        /// <summary>
        /// Order matters here: gridBuilder must be assigned and the transform created before
        /// CreateRowHighlight, because that method reads TableHeight through Layout and attaches
        /// and parks highlightTransform.
        /// </summary>
        protected void Initialize(Optimization.GridBuilder customHalEnvironment)
        {
            this.gridBuilder = customHalEnvironment;
            this.BackgroundExternalBrush = Theme.Current.BackgroundBrush;
            this.highlightTransform = GraphicsInterface.Current.CreateTranslateTransform();
            this.CreateRowHighlight();
        }

        protected override void OnScroll(object sender, ScrollableElementEventArgs e)
        {
            // Vertical deltas scroll the row tracks up or down and all others sideways; the event is
            // always marked handled.
            if (e.ScrollEventType == ScrollableElementEventType.Vertical)
            {
                this.gridBuilder.GetRowTracks.ScrollVerticalBy(e.Delta);
            }
            else
            {
                this.gridBuilder.GetRowTracks.ScrollHorizontalBy(e.Delta);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Unlike ConvertYCoordToRowIndex, the index is not range-checked here. The top edge is
        /// index times row height, so index 3 with ColumnWidth 20 gives 60.
        /// </summary>
        internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(double y)
        {
            int rowIndex = this.Layout.GetRowIndexAt(y);
            double topEdge = (double) rowIndex * this.Layout.ColumnWidth;
            return (rowIndex, topEdge);
        }

        /// <summary>
        /// Builds one tile: a background visual with row and column border lines, then the cell
        /// visuals of every column overlapping the tile for each row DrawRowBorderLines reported.
        /// </summary>
        protected override Tile CreateTile(double leftEdge, double rightEdge)
        {
            TileVisual backgroundVisual = new TileVisual(0);
            IDrawingContext context = backgroundVisual.RenderOpen();
            this.DrawTileBackground(context, leftEdge, rightEdge, Theme.Current.BackgroundBrush);
            (int Item1, int Item2) tuple = this.DrawRowBorderLines(context, leftEdge, rightEdge, Theme.Current.TblRowPen,
                                                                   Theme.Current.TblRowPen);
            int firstRow = tuple.Item1;
            int lastRow = tuple.Item2;
            double virtualTableWidth = this.TableWidth;
            double leftOffset = this.Layout.LeftOffset;
            // Column overlap is tested against leftEdge plus tileWidth, while rightEdge is what
            // the Tile itself is created with.
            double tileEnd = leftEdge + tileWidth;
            this.DrawColumnBorderLines(context, leftOffset, virtualTableWidth, leftEdge, rightEdge, Theme.Current.DayColumnPen,
                                       Theme.Current.ColumnPen);

            context.Close();
            this.AddVisual(backgroundVisual);

            Tile tile = new Tile(rightEdge, firstRow, lastRow);
            tile.Add(backgroundVisual);
            for (int i = 0; i < this.ColumnCount; i++)
            {
                (double Left, double Right) bounds = this.GetColumnBounds(i);
                double columnLeft = bounds.Left;
                double columnRight = bounds.Right;
                // Columns are walked left to right, so the first column that starts at or past the
                // tile end ends the scan.
                if (!(columnLeft < tileEnd))
                {
                    break;
                }
                // Columns ending at or before leftEdge lie wholly to the left of the tile and are
                // skipped.
                if (columnRight > leftEdge)
                {
                    for (int j = tile.FirstRow; j <= tile.LastRow; j++)
                    {
                        this.AddCellVisuals(tile, j, i);
                    }
                }
            }
            return tile;
        }

        protected override (double, double) GetCellHorizontalContentBounds(int rowIndex, int columnIndex)
        {
            return this.GetColumnBounds(columnIndex);
        }

        protected override double GetColumnWidth(int index)
        {
            return this.Layout.RowHeight;
        }

        (double Left, double Right) GetColumnBounds(int i)
        {
            double left = this.Layout.GetRowTop(i);
            double right = left + this.Layout.RowHeight;
            return (left, right);
        }

        protected override (double, double) GetCellVerticalContentBounds(int rowIndex, int columnIndex)
        {
            double top = this.Layout.GetColumnX(rowIndex);
            return (top, top + this.Layout.ColumnWidth);
        }

        protected override double GetRowHeight(int index)
        {
            return this.Layout.ColumnWidth;
        }

        protected override (double, double) GetCellSize(int rowIndex, int columnIndex)
        {
            return (this.Layout.RowHeight, this.Layout.ColumnWidth);
        }

        /// <summary>
        /// Returns -1 when Layout reports an index outside the rows array, so callers can treat it
        /// as no row.
        /// </summary>
        protected override int ConvertYCoordToRowIndex(double y)
        {
            int rowIndex = this.Layout.GetRowIndexAt(y);
            if (rowIndex >= 0 && rowIndex < this.Layout.GetRows().Length)
            {
                return rowIndex;
            }
            return -1;
        }

        protected override int ConvertXCoordToColumnIndex(double x)
        {
            return this.Layout.GetRowIndexFromY(x);
        }

        protected override double GetXCoord(int index)
        {
            return this.Layout.GetRowTop(index);
        }

        internal override double GetYCoord(int rowIndex)
        {
            return this.Layout.GetColumnX(rowIndex);
        }

        /// <summary>
        /// Builds the visuals of one cell in drawing order: the row visual if any, then the labels,
        /// then each item preceded by its Anchor when one exists. Capacity allows for every item
        /// having an anchor.
        /// </summary>
        protected override List<CoverGrid.CellVisual> CreateCellVisuals(int rowIndex, int columnIndex)
        {
            RowObject rowObject = this.gridBuilder.TableLayout.GetRows()[rowIndex];
            CoverGrid.CellVisual rowVisual = this.CreateRowVisual(rowObject, columnIndex);
            List<LabeledCell> list = this.GetCellLabels(rowObject, columnIndex);
            List<SplitCell> list2 = this.GetCellItems(rowObject, columnIndex);
            List<CoverGrid.CellVisual> list3 = new List<CoverGrid.CellVisual>(1 + list.Count + (list2.Count * 2) + 1);
            if (rowVisual != null)
            {
                list3.Add(rowVisual);
            }
            list3.AddRange(list);
            foreach (SplitCell item in list2)
            {
                if (item.Anchor != null)
                {
                    list3.Add(item.Anchor);
                }
                list3.Add(item);
            }
            return list3;
        }

        /// <summary>
        /// While the mouse is captured, a release only ends the drag gesture and is not passed to
        /// the base table handler.
        /// </summary>
        protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            if (this.isMouseCaptured)
            {
                this.EndMouseCapture();
                e.Handled = true;
                return;
            }
            this.VirtualTableMouseUp(sender, e);
        }

        /// <summary>
        /// The drag visual is removed before the state returns to Idle, because removal is keyed on
        /// the Moving state. Clearing both flags lets the next mouse move be processed again.
        /// </summary>
        private void EndMouseCapture()
        {
            if (this.dragState == ActionQueue.DragState.Moving)
            {
                this.RemoveVisual(this.DragVisual);
            }
            this.isMouseCaptured = false;
            this.isAutoScrolling = false;
            this.dragState = ActionQueue.DragState.Idle;
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Picks the gesture for a press. A press outside any row or column resets it to Idle. A
        /// press on the selection box, on empty space or on a collapsed item returns without
        /// starting one. A hit on a handle starts Resizing, and otherwise a move starts when
        /// selection drag is enabled.
        /// </summary>
        protected virtual void HandleMouseDown(object sender, SimpleMouseButtonEventArgs e)
        {
            this.SetKeyboardFocus();
            RosterViewerLib.SimpleFramework.SPoint position = e.GetPosition((SimpleFrameworkElement) sender);
            RowObject row = this.Layout.GetRowAtPosition(position.Y);
            int columnIndex = this.Layout.GetRowIndexFromY(position.X);
            this.MouseDownPoint = position;
            if (row != null && columnIndex >= 0)
            {
                // The pressed row is applied to the grid builder before any hit testing, so even
                // presses that start nothing update it.
                this.gridBuilder.ApplyRow(row);
                if (IsOnSelectionBox(position))
                {
                    return;
                }
                SplitCell item = this.GetItemAt(position);
                if (item != null && !item.IsCollapsed)
                {
                    this.HitItem = item;
                    this.ActivePopup = this.CreateResizeHandle(position, this.HitItem);
                    if (this.ActivePopup != null)
                    {
                        this.dragState = ActionQueue.DragState.Resizing;
                        // Setting the base drag action to None keeps the base table from starting
                        // its own selection drag for this press.
                        this.virtualTableDragAction = VirtualTableDragAction.None;
                        // The column is recomputed from the press position and also stored as the
                        // last drag column, so a resize starts from the pressed column.
                        this.SourceColumnIndex = this.Layout.GetRowIndexFromY(position.X);
                        this.LastDragColumnIndex = this.SourceColumnIndex;
                        this.PressedItem = this.HitItem;
                        this.SourceRowIndex = row.Index;
                        e.Handled = true;
                        return;
                    }
                    this.PressedItem = this.HitItem;
                    this.SourceRowIndex = row.Index;
                    if (this.IsSelectionDragEnabled)
                    {
                        this.dragState = ActionQueue.DragState.Moving;
                        this.virtualTableDragAction = VirtualTableDragAction.None;
                    }
                    // Only a left press that starts a move is marked handled; others fall through to
                    // the base table.
                    if (this.IsSelectionDragEnabled && e.LeftButton == SimpleMouseButtonState.Pressed)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                this.dragState = ActionQueue.DragState.Idle;
            }
        }

        /// <summary>
        /// Resets the gesture first so a pending move or resize cannot continue behind the menu.
        /// The menu is told whether a non-collapsed item sits under the point.
        /// </summary>
        protected override void ShowMouseDownContextMenu(int itemIndex, int columnIndex, bool isSelected,
                                                         RosterViewerLib.SimpleFramework.SPoint position)
        {
            this.dragState = ActionQueue.DragState.Idle;
            RowObject row = this.Layout.GetRowAtPosition(position.Y);
            int column = this.Layout.GetRowIndexFromY(position.X);
            if (row != null && column >= 0)
            {
                SplitCell item = this.GetItemAt(position);
                bool hasItem = false;
                if (item != null && !item.IsCollapsed)
                {
                    hasItem = true;
                }
                this.ShowContextMenu(hasItem, column, row, isSelected);
            }
        }

        /// <summary>
        /// The base table only sees presses this class did not mark handled, which covers right
        /// clicks and presses that started nothing.
        /// </summary>
        protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
        {
            this.HandleMouseDown(sender, e);
            if (e.Handled)
            {
                return;
            }
            this.VirtualTableMouseDown(sender, e);
        }

        /// <summary>
        /// Async void event handler: the base move handler runs only after the local handling has
        /// finished and left the event unhandled.
        /// </summary>
        protected override async void OnMouseMove(object sender, SimpleMouseEventArgs e)
        {
            await this.HandleMouseMoveAsync(sender, e);
            if (!e.Handled)
            {
                await this.VirtualTableMouseMove(sender, e);
            }
        }

        /// <summary>
        /// Handles a move in three modes: during auto-scroll it returns early; while captured it
        /// runs the polling loop; otherwise it updates hover feedback and either starts a pending
        /// drag or updates the cursor and popup.
        /// </summary>
        protected virtual async Task HandleMouseMoveAsync(object sender, SimpleMouseEventArgs e)
        {
            if (this.isAutoScrolling)
            {
                return;
            }
            if (this.isMouseCaptured)
            {
                await this.AutoScrollAsync();
                e.Handled = true;
                return;
            }
            RosterViewerLib.SimpleFramework.SPoint position = e.GetPosition((SimpleFrameworkElement) sender);
            RowObject row = this.Layout.GetRowAtPosition(position.Y);
            int columnIndex = this.Layout.GetRowIndexFromY(position.X);
            this.HighlightRow(row);
            this.SetHoveredColumn(columnIndex);
            // Hover highlights are already updated here, but selection box hits and base table
            // drags get no item handling.
            if (IsOnSelectionBox(position) || this.virtualTableDragAction != VirtualTableDragAction.None)
            {
                return;
            }

            if (e.LeftButton == SimpleMouseButtonState.Pressed)
            {
                if (this.dragState != ActionQueue.DragState.Idle)
                {
                    this.RemoveSelectionBox();
                    // Moves within the system minimum drag distance on both axes are swallowed, so
                    // a small jitter after a press does not start a drag.
                    if (Math.Abs(position.X - this.MouseDownPoint.X) <= WindowInterface.Current.MinimumHorizontalDragDistance &&
                        Math.Abs(position.Y - this.MouseDownPoint.Y) <= WindowInterface.Current.MinimumVerticalDragDistance)
                    {
                        e.Handled = true;
                        return;
                    }

                    if (this.dragState == ActionQueue.DragState.Moving)
                    {
                        // Only Moving creates a preview, at layer 3 with preview set. A Resizing
                        // gesture goes straight to mouse capture.
                        this.DragVisual = this.CreateDragVisual(this.HitItem.Content, this.HitItem.IsCollapsed, row, false, false, 3, true);
                        if (this.IsDragPreviewHidden)
                        {
                            this.FadeDragVisual();
                        }
                        else
                        {
                            // A visible preview starts at 0.4, which differs from DragOpacity used
                            // by RestoreDragVisual.
                            this.DragVisual.Opacity = 0.4;
                        }
                        this.AddVisual(this.DragVisual);
                    }
                    // This awaits the whole polling loop, so the handler does not finish until the
                    // loop stops.
                    await this.StartMouseCaptureAsync(position);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // With no button pressed, the item under the pointer drives the popup and the
                // cursor. A collapsed item shows the popup but leaves the event unhandled.
                SplitCell item = this.GetItemAt(position);
                if (item != null)
                {
                    this.HandleItemHover(item, row.Index);
                    this.ShowPopup(item.Content, columnIndex, row.Index);
                    if (item.IsCollapsed)
                    {
                        this.Cursor = SCursorType.Default;
                        return;
                    }
                    // The same handle test as a press is used, so the SizeWE cursor appears
                    // exactly where a press would start Resizing.
                    if (this.CreateResizeHandle(position, item) != null)
                    {
                        this.Cursor = SCursorType.SizeWE;
                    }
                    else
                    {
                        this.Cursor = SCursorType.Hand;
                    }
                    e.Handled = true;
                    return;
                }
                this.Cursor = SCursorType.Default;
                this.ClearHoverState();
                this.HidePopup();
            }
        }

        /// <summary>
        /// Returns the first SplitCell in the tile's visual order whose bounds contain the point,
        /// or null when no tile or no item is there.
        /// </summary>
        protected SplitCell GetItemAt(RosterViewerLib.SimpleFramework.SPoint p)
        {
            Tile tile = this.GetTile(p);
            if (tile == null)
            {
                return null;
            }
            foreach (TileVisual item in tile.Visuals)
            {
                SplitCell cell = item as SplitCell;
                if (cell != null && cell.Bounds.Contains(p))
                {
                    return cell;
                }
            }
            return null;
        }

        protected virtual void HandleItemHover(ClickableCell fc, int addRemoveIndex)
        {
        }

        /// <summary>
        /// Default has no resize handles, so presses never start Resizing unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual Optimization.Segment CreateResizeHandle(RosterViewerLib.SimpleFramework.SPoint position, SplitCell box)
        {
            return null;
        }

        protected virtual void ClearHoverState()
        {
        }

        protected virtual double GetMinimumItemWidth(ClickableCell fc)
        {
            return this.Layout.MaxLabelWidth;
        }

        private async Task StartMouseCaptureAsync(RosterViewerLib.SimpleFramework.SPoint p)
        {
            this.isMouseCaptured = true;
            this.CaptureMouse();
            this.LastMousePosition = p;
            await this.AutoScrollAsync();
        }

        /// <summary>
        /// Polling loop that runs while the left button is held. Each pass reads the mouse
        /// position, asks the state's handle test whether to continue, renders, and waits 5 ms. It
        /// stops when the test fails or the button is released, and clears isAutoScrolling either
        /// on a failed test or when the button is released while the flag is still set.
        /// </summary>
        private async Task AutoScrollAsync()
        {
            while (InputInterface.Current.MouseLeftButtonState == SimpleMouseButtonState.Pressed)
            {
                bool keepGoing = false;
                RosterViewerLib.SimpleFramework.SPoint spoint = this.GetRelativeMousePosition();
                // Moving polls IsOverResizeHandle and Resizing polls IsOverDragHandle. Any other
                // state leaves keepGoing false and stops at once.
                if (this.dragState == ActionQueue.DragState.Moving)
                {
                    keepGoing = this.IsOverResizeHandle(spoint);
                }
                else if (this.dragState == ActionQueue.DragState.Resizing)
                {
                    keepGoing = this.IsOverDragHandle(spoint);
                }
                // The position is stored before the decision, so LastMousePosition always holds
                // the last polled point.
                this.LastMousePosition = spoint;
                if (!keepGoing)
                {
                    this.isAutoScrolling = false;
                    break;
                }
                else
                {
                    SimpleGraphicsManager.Current.Render();
                    this.isAutoScrolling = true;
                    await Task.Delay(5);
                }
            }
        }

        /// <summary>
        /// Right edge is the item's ReadTop plus one row height plus spacing. For example, 100 + 20
        /// + 2 gives 122; the matching GetLeftEdge gives 98.
        /// </summary>
        protected virtual double GetRightEdge(ClickableCell fc)
        {
            return fc.ReadTop + this.Layout.ColumnWidth + this.Layout.RowSpacing;
        }

        protected virtual double GetLeftEdge(ClickableCell fc)
        {
            return fc.ReadTop - this.Layout.RowSpacing;
        }

        /// <summary>
        /// Default returns false, so a Resizing loop ends on its first pass unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual bool IsOverDragHandle(RosterViewerLib.SimpleFramework.SPoint position)
        {
            return false;
        }

        /// <summary>
        /// Clears every hover effect and resets both cached indexes to -1, so the next HighlightRow
        /// or SetHoveredColumn call repaints even for the same row or column.
        /// </summary>
        protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
        {
            this.gridBuilder.EmployeeTable.Body.DeHighlightRow();
            this.highlightedRowIndex = -1;
            this.gridBuilder.CoverBody.HideHighlight();
            this.hoveredColumnIndex = -1;
            this.gridBuilder.DayHeader.HideHighlight();
            this.ClearStatusText();
            this.Cursor = SCursorType.Default;
        }

        /// <summary>
        /// Draws a selection box snapped to whole cells. The horizontal extent comes from the Top
        /// and Bottom of the drag rectangle and the vertical extent from Left and Right. Columns
        /// and rows are snapped to cell edges, the rows fully inside are recorded, a shine is drawn
        /// per cell, and the box is shown through SelectionBoxManager.
        /// </summary>
        protected override void DrawSelectionBox(RosterViewerLib.SimpleFramework.SPoint startingPoint,
                                                 RosterViewerLib.SimpleFramework.SPoint startingTile,
                                                 RosterViewerLib.SimpleFramework.SPoint endingTile)
        {
            var tuple = DragFunctions.GetRectSides(startingPoint, startingTile);
            double left = tuple.Left;
            double right = tuple.Right;
            double top = tuple.Top;
            double bottom = tuple.Bottom;
            // Vertical start is clamped to 0, and the end is clamped to one pixel above the bottom
            // of the last row.
            if (left < 0.0)
            {
                left = 0.0;
            }
            double tableBottom = this.Layout.GetColumnX(RowCount);
            if (right >= tableBottom)
            {
                right = tableBottom - 1.0;
            }
            // The row and column under the drag end are highlighted, as with plain hover.
            int hoveredColumn = this.Layout.GetRowIndexFromY(endingTile.X);
            RowObject hoveredRow = this.Layout.GetRowAtPosition(endingTile.Y);
            this.HighlightRow(hoveredRow);
            this.SetHoveredColumn(hoveredColumn);
            bool snapColumns = true;
            bool snapRows = true;
            double boxLeft = top;
            int firstColumn = this.Layout.GetRowIndexFromY(top);
            // A -1 column for the box start snaps to column 0, while -2 or -3 draw no box at all.
            if (firstColumn == -1)
            {
                firstColumn = 0;
                boxLeft = this.Layout.GetRowTop(firstColumn);
            }
            else
            {
                if (firstColumn == -2)
                {
                    return;
                }
                if (firstColumn == -3)
                {
                    return;
                }
                if (snapColumns)
                {
                    boxLeft = this.Layout.GetRowTop(firstColumn);
                }
            }
            double boxRight = bottom;
            int lastColumn = this.Layout.GetRowIndexFromY(bottom);
            // For the box end the handling is reversed: -1 draws no box and -2 clamps to the last
            // column. Snapped, the right edge is that column's left plus RowHeight.
            if (lastColumn == -1)
            {
                return;
            }
            if (lastColumn == -2)
            {
                lastColumn = this.ColumnCount - 1;
                boxRight = this.Layout.GetRowTop(lastColumn) + this.Layout.RowHeight;
            }
            else if (snapColumns)
            {
                boxRight = this.Layout.GetRowTop(lastColumn) + this.Layout.RowHeight;
            }
            double firstColumnOffset = this.GetRowOffset(firstColumn);
            if (!snapColumns)
            {
                if (firstColumnOffset < boxLeft)
                {
                    firstColumn++;
                    firstColumnOffset += this.Layout.RowHeight;
                }
                if (boxRight < this.GetRowOffset(lastColumn) + this.Layout.MaxLabelWidth)
                {
                    lastColumn--;
                }
            }
            // Only one selection box is shown at a time, so any existing one is removed first.
            if (SelectionBoxManager.Current.IsVisible)
            {
                SelectionBoxManager.Current.RemoveSelectionBox();
            }
            RowObject currentRow = this.Layout.GetRowAtPosition(left);
            // Vertical edges snap to the rows containing them, one pixel above the first row's top
            // and one pixel above the last row's bottom.
            if (snapRows)
            {
                if (currentRow != null)
                {
                    left = this.Layout.GetColumnX(currentRow.Index) - 1.0;
                }
                RowObject lastRow = this.Layout.GetRowAtPosition(right);
                if (lastRow != null)
                {
                    right = this.Layout.GetColumnX(lastRow.Index) + this.Layout.ColumnWidth - 1.0;
                }
            }
            SRect dragRect = new SRect(startingPoint, startingTile);
            SRect boxRect = new SRect(new RosterViewerLib.SimpleFramework.SPoint(boxLeft, left),
                                    new RosterViewerLib.SimpleFramework.SPoint(boxRight, right));
            TableSelectionBox selectionBox = new TableSelectionBox(dragRect, boxRect, firstColumn, lastColumn, 3, this);
            IDrawingContext rc = selectionBox.RenderOpen();
            SCornerRadius cornerRadius =
                new SCornerRadius(2.0, 2.0, 2.0, 2.0);
            List<int> rows = new List<int>();
            double nextY = left;
            // Clipping is used only for small selections: the column index span times the number
            // of whole rows must be below 40. For example, a span of 3 over 10 rows gives 30 and
            // clips, while 5 over 10 gives 50 and does not.
            bool clipCells = (((double) (lastColumn - firstColumn)) * ((int) ((right - left) / this.Layout.ColumnWidth))) < 40.0;
            SGeometry geometry = null;
            if (clipCells)
            {
                // Clip region starts as the rounded box grown by one pixel on each side. Each
                // cell's shine rectangle is then excluded from it.
                geometry = DrawingHelper.CreateRoundedGeometry(new SRect(boxRect.X - 1.0, boxRect.Y - 1.0, boxRect.Width + 2.0, boxRect.Height + 2.0),
                                       cornerRadius, false, true);
            }
            List<SRect> cellRects = new List<SRect>();
            // Walks rows downward from the first one. A row counts only if it lies strictly inside
            // the box, and then it gets one cell rectangle per column step of RowHeight while a
            // full MaxLabelWidth still fits before boxRight.
            while (currentRow != null)
            {
                (double Top, double Bottom) rowBounds = this.GetRowVerticalBounds(currentRow.Index);
                double rowTop = rowBounds.Top;
                double rowBottom = rowBounds.Bottom;
                if (rowTop > left && rowBottom < right)
                {
                    double cellX = firstColumnOffset;
                    while ((cellX + this.Layout.MaxLabelWidth) <= boxRight)
                    {
                        SRect cellRect = new SRect(new RosterViewerLib.SimpleFramework.SPoint(cellX, rowTop - 1.0),
                                                        new RosterViewerLib.SimpleFramework.SPoint(cellX + this.Layout.MaxLabelWidth,
                                                         rowBottom));
                        cellRects.Add(cellRect);
                        SRect shineRect = new SRect(new RosterViewerLib.SimpleFramework.SPoint(cellX + 1.0, rowTop),
                                                        new RosterViewerLib.SimpleFramework.SPoint(cellX + this.Layout.MaxLabelWidth,
                                                         rowBottom));
                        if (clipCells)
                        {
                            SGeometry cellGeometry = DrawingHelper.CreateRoundedGeometry(shineRect, this.Layout.CornerRadius, false, true);
                            geometry = GraphicsInterface.Current.GeometryCombine(geometry, cellGeometry,
                                                                                 SGeometryCombineMode.Exclude);
                        }
                        // Dark themes shade the top two thirds of the cell, and light themes the
                        // bottom 40 percent. For a 30-pixel row that is 20 pixels at the top, or
                        // 12 pixels ending at rowBottom.
                        if (Theme.Current.DarkBackground)
                        {
                            shineRect.Height = shineRect.Height / 1.5;
                            DrawingHelper.DrawRectangle(rc, Theme.Current.ShinyShiftBrush, null, shineRect, this.Layout.CornerRadius);
                        }
                        else
                        {
                            shineRect.Height = shineRect.Height / 2.5;
                            shineRect.Y = rowBottom - shineRect.Height;

                            DrawingHelper.DrawRectangle(rc, Theme.Current.ShinyShiftBrush, null, shineRect, this.Layout.CornerRadius);
                        }
                        cellX += this.Layout.RowHeight;
                    }
                    rows.Add(currentRow.Index);
                }
                // The next probe point is one row height below this row's bottom. The walk stops
                // past the box end or when no row is found there.
                nextY = rowBottom + this.Layout.ColumnWidth;
                if (nextY > right)
                {
                    break;
                }
                currentRow = this.Layout.GetRowAtPosition(nextY);
            }
            selectionBox.Rows = rows;
            if (clipCells)
            {
                // The clip is pushed after the shines are drawn, so only the highlight fill, the
                // box border and the cell borders are clipped. This keeps the fill out of the cell
                // areas.
                rc.PushClip(geometry);
            }
            DrawingHelper.DrawRectangle(rc, Theme.Current.HighlightBrush, null, boxRect, cornerRadius);
            DrawingHelper.DrawRectangle(rc, null, Theme.Current.HighlightBorderPen, boxRect, cornerRadius);
            foreach (SRect cellBorder in cellRects)
            {
                DrawingHelper.DrawRectangle(rc, null, Theme.Current.SelectionBoxBorderPen, cellBorder, Layout.CornerRadius);
            }
            rc.Close();
            SelectionBoxManager.Current.ShowSelectionBox(selectionBox);
        }

        /// <summary>
        /// Finds the cached item visual whose Content is the same reference as obj. It logs a
        /// warning and returns null when none matches.
        /// </summary>
        protected SplitCell FindItemVisual(int rowIndex, int columnIndex, object obj)
        {
            List<CoverGrid.CellVisual> visuals = this.GetCachedVisuals(rowIndex, columnIndex);
            for (int i = 0; i < visuals.Count; i++)
            {
                SplitCell cell = visuals[i] as SplitCell;
                if (cell != null && cell.Content == obj)
                {
                    return cell;
                }
            }
            Console.WriteLine("Warning: Cannot find TableItemVisual");
            return null;
        }

        /// <summary>
        /// Hides the preview and its anchor together. The guard makes repeated calls do nothing.
        /// </summary>
        protected void FadeDragVisual()
        {
            if (this.DragVisual.Opacity > 0.0)
            {
                this.DragVisual.Opacity = 0.0;
                if (this.DragVisual.Anchor != null)
                {
                    this.DragVisual.Anchor.Opacity = 0.0;
                }
            }
        }

        /// <summary>
        /// Brings a hidden preview back to DragOpacity, the default 0.3, and leaves a preview that
        /// is already visible unchanged.
        /// </summary>
        protected void RestoreDragVisual()
        {
            if (this.DragVisual.Opacity <= 0.0)
            {
                this.DragVisual.Opacity = this.DragOpacity;
                if (this.DragVisual.Anchor != null)
                {
                    this.DragVisual.Anchor.Opacity = this.DragOpacity;
                }
            }
        }

        protected void RefreshRows(IEnumerable<int> list)
        {
            this.gridBuilder.CoverBody.Refresh();
            this.gridBuilder.CoverTable.Redraw(true);
        }

        /// <summary>
        /// Rebuilds the popup only when the hovered content changes. The popup sits over the cell's
        /// column and row, placed within the roster body viewport. When no label is found,
        /// PopupSource is still set and no popup is shown for that content.
        /// </summary>
        protected virtual void ShowPopup(object id, int columnIndex, int rowIndex)
        {
            if (this.PopupSource == null || this.PopupSource != id)
            {
                this.HidePopup();
                this.PopupSource = id;
                string name = this.FindCellLabel(id, rowIndex, columnIndex);
                double x = this.Layout.GetRowTop(columnIndex);
                double width = this.Layout.RowHeight;
                double y = this.Layout.GetColumnX(rowIndex);
                SRect viewport = new SRect(this.gridBuilder.RosterBody.ViewportLeft, this.gridBuilder.RosterBody.ViewportTop,
                                          this.gridBuilder.RosterBody.ViewportWidth, this.gridBuilder.RosterBody.ViewportHeight);
                this.ActivePopupVisuals = ActionQueue.CreateViolationPopup(name, x, y, this.Layout.ColumnWidth, width, viewport);
                if (this.ActivePopupVisuals != null)
                {
                    // Background is added before text so the text draws on top.
                    this.AddVisual(this.ActivePopupVisuals.Second);
                    this.AddVisual(this.ActivePopupVisuals.First);
                }
            }
        }

        /// <summary>
        /// Clearing PopupSource lets the next ShowPopup for any content build a new popup.
        /// </summary>
        protected void HidePopup()
        {
            this.PopupSource = null;
            if (this.ActivePopupVisuals != null)
            {
                this.RemoveVisual(this.ActivePopupVisuals.Second);
                this.RemoveVisual(this.ActivePopupVisuals.First);
                this.ActivePopupVisuals = null;
            }
        }

        /// <summary>
        /// Returns the label of the first cached LabeledCell whose Tag is null or the same
        /// reference as Id. A null Tag therefore matches any content.
        /// </summary>
        private string FindCellLabel(object Id, int rowIndex, int columnIndex)
        {
            List<CoverGrid.CellVisual> cachedVisuals = this.GetCachedVisuals(rowIndex, columnIndex);
            if (cachedVisuals == null)
            {
                Console.WriteLine("Warning: Unexpected null visuals @ LVS");
                return null;
            }
            foreach (CoverGrid.CellVisual item in cachedVisuals)
            {
                LabeledCell labeledCell = item as LabeledCell;
                if (labeledCell != null && (labeledCell.Tag == null || labeledCell.Tag == Id))
                {
                    return labeledCell.Label;
                }
            }
            return null;
        }

        /// <summary>
        /// Null maps to -1. The employee table is called only on a change, and it is always
        /// de-highlighted before a new row is highlighted.
        /// </summary>
        protected void HighlightRow(RowObject row)
        {
            int index;
            if (row != null)
            {
                index = row.Index;
            }
            else
            {
                index = -1;
            }
            if (this.highlightedRowIndex != index)
            {
                this.highlightedRowIndex = index;
                if (index < 0)
                {
                    this.gridBuilder.EmployeeTable.Body.DeHighlightRow();
                    return;
                }
                this.gridBuilder.EmployeeTable.Body.DeHighlightRow();
                this.gridBuilder.EmployeeTable.Body.HighlightRow(index);
            }
        }

        /// <summary>
        /// Same change-only pattern as HighlightRow, covering the day header, the cover body column
        /// highlight and the status text together.
        /// </summary>
        protected void SetHoveredColumn(int columnIndex)
        {
            if (this.hoveredColumnIndex != columnIndex)
            {
                this.hoveredColumnIndex = columnIndex;
                if (columnIndex < 0)
                {
                    this.gridBuilder.DayHeader.HideHighlight();
                    this.gridBuilder.CoverBody.HideHighlight();
                    this.ClearStatusText();
                    return;
                }
                this.gridBuilder.DayHeader.HideHighlight();
                this.gridBuilder.DayHeader.MoveHighlight(columnIndex);
                this.gridBuilder.CoverBody.HideHighlight();
                this.gridBuilder.CoverBody.HighlightColumn(columnIndex);
                this.SetStatusText(columnIndex);
            }
        }

        /// <summary>
        /// Removal comes first so AddRemoveTiles recreates every tile from current layout and
        /// content rather than keeping existing tiles.
        /// </summary>
        internal void RebuildTiles()
        {
            this.RemoveAllTiles();
            this.AddRemoveTiles();
        }

        /// <summary>
        /// Recreates the column highlight, for example after the table height changes. The old
        /// opacity carries over, the bar is RowHeight wide and drawn only when TableHeight is at
        /// least 1, and the shared transform is reset to X -1000 so it stays off-screen until
        /// OnRowFocused.
        /// </summary>
        protected void CreateRowHighlight()
        {
            double opacity = 0.0;
            if (this.RowHighlightVisual != null)
            {
                opacity = this.RowHighlightVisual.Opacity;
                this.RowHighlightVisual.Transform = null;
                this.RemoveVisual(this.RowHighlightVisual);
            }
            this.RowHighlightVisual = new TileVisual(3);
            IDrawingContext context = this.RowHighlightVisual.RenderOpen();
            if (this.TableHeight >= 1.0)
            {
                DrawingHelper.DrawRectangle(context, Theme.Current.HighlightBrush, null, new SRect(0.0, this.Layout.OriginX, this.Layout.RowHeight,
                                                                                       this.TableHeight - 1.0));
                DrawingHelper.DrawLine(context, Theme.Current.HighlightBorderPen, new RosterViewerLib.SimpleFramework.SPoint(0.0, this.Layout.OriginX),
                                   new RosterViewerLib.SimpleFramework.SPoint(0.0, this.TableHeight - 1.0));
                DrawingHelper.DrawLine(context, Theme.Current.HighlightBorderPen,
                                   new RosterViewerLib.SimpleFramework.SPoint(this.Layout.RowHeight - 0.0, this.Layout.OriginX),
                                   new RosterViewerLib.SimpleFramework.SPoint(this.Layout.RowHeight - 0.0,
                                    this.TableHeight - 1.0));
            }
            this.RowHighlightVisual.Opacity = opacity;
            context.Close();
            this.RowHighlightVisual.Transform = this.highlightTransform;
            this.highlightTransform.X = -1000.0;
            this.AddVisual(this.RowHighlightVisual);
        }

        protected void OnTileRefresh(int columnIndex)
        {
            this.RebuildTiles();
        }

        /// <summary>
        /// Moves the highlight to the column's left edge and makes it fully opaque when
        /// highlighting is enabled. The status text is updated either way.
        /// </summary>
        internal void OnRowFocused(int columnIndex)
        {
            if (this.IsRowHighlightEnabled)
            {
                double x = this.Layout.GetRowTop(columnIndex);
                this.highlightTransform.X = x;
                if (this.RowHighlightVisual != null)
                {
                    this.RowHighlightVisual.Opacity = 1.0;
                }
            }
            this.SetStatusText(columnIndex);
        }

        /// <summary>
        /// Parks the highlight at -1000 and hides it, but only when highlighting is enabled. The
        /// status text is always cleared.
        /// </summary>
        internal void HideRowHighlight()
        {
            if (this.IsRowHighlightEnabled)
            {
                if (this.highlightTransform.X != -1000.0)
                {
                    this.highlightTransform.X = -1000.0;
                }
                if (this.RowHighlightVisual != null && this.RowHighlightVisual.Opacity > 0.0)
                {
                    this.RowHighlightVisual.Opacity = 0.0;
                }
            }
            this.ClearStatusText();
        }

        protected void ClearStatusText()
        {
            this.gridBuilder.Window.SetStatusText("");
        }

        /// <summary>
        /// Shows the column label followed by the index in parentheses, so label L at index 4 gives
        /// "L (4)".
        /// </summary>
        protected virtual void SetStatusText(int columnIndex)
        {
            string name = this.Layout.ColumnLabels[columnIndex] + " (" + columnIndex.ToString() + ")";
            this.gridBuilder.Window.SetStatusText(name);
        }

        /// <summary>
        /// Builds a two-visual popup with a "Violations" heading above the text, or null for null
        /// text. Padding is 5 on each side, so text 80 by 30 gives a popup 90 by 40.
        /// </summary>
        internal static Optimization.TilePair CreateViolationPopup(string text, double xCoord, double yCoord, double minHeight, double defWidth, RosterViewerLib.SimpleFramework.SRect bounds)
        {
            if (text == null)
            {
                return null;
            }
            text = "Violations" + Environment.NewLine + text;
            TileVisual textVisual = new TileVisual(3);
            IDrawingContext textContext = textVisual.RenderOpen();
            SimpleFormattedText simpleFormattedText = new SimpleFormattedText(text, Theme.Current.Culture,
                                                                              Theme.Current.DefaultGlyphTypeface,
                                                                              Theme.Current.PopupFontSize);
            double width = simpleFormattedText.Width;
            double height = simpleFormattedText.Height;
            double popupHeight = height + 5.0 + 5.0;
            double popupWidth = width + 5.0 + 5.0;
            // The alternative places the popup so its right edge meets the cell's right edge. For
            // example, x 200, cell width 50 and popup width 90 give 160, ending at 250.
            double alternativeX = xCoord - (popupWidth - defWidth);
            // The popup first goes 3 pixels above the cell's bottom edge, and the alternative ends
            // 3 pixels below the cell's top. ClampPopupPosition chooses between them.
            double belowY = yCoord + minHeight - 3.0;
            double aboveY = yCoord - popupHeight + 3.0;
            RosterViewerLib.SimpleFramework.SPoint position = ActionQueue.ClampPopupPosition(xCoord, alternativeX, belowY, aboveY, popupWidth, popupHeight, bounds);
            xCoord = position.X;
            belowY = position.Y;
            DrawingHelper.DrawText(textContext, simpleFormattedText, Theme.Current.PopUpForeground,
                               new RosterViewerLib.SimpleFramework.SPoint(xCoord + 5.0, belowY + 5.0));
            textContext.Close();
            TileVisual backgroundVisual = new TileVisual(3);
            IDrawingContext backgroundContext = backgroundVisual.RenderOpen();
            double height2 = height + 5.0 + 5.0;
            double width2 = width + 5.0 + 5.0;
            SRect rectangle = new SRect(xCoord, belowY, width2, height2);
            // Background gets a black drop shadow and corners of radius 3, at the same position
            // and padded size as the text area.
            DrawingHelper.AddDropShadow(backgroundVisual, SColors.Black, 3, 0.5);
            DrawingHelper.FillRoundedRectangle(backgroundContext, Theme.Current.PopupBackgroundBrush, null, rectangle, 3.0, 3.0);

            backgroundContext.Close();
            return new Optimization.TilePair(textVisual, backgroundVisual);
        }

        /// <summary>
        /// Checks each axis separately. Visible size is the full size minus the overhang past each
        /// side of bounds, and the alternative is used only when the first choice is cut off, the
        /// alternative is non-negative and it shows more. For example, bounds 0 to 300 with x 250
        /// and width 90 leave 50 visible, so alternative 160 with all 90 visible wins.
        /// </summary>
        internal static RosterViewerLib.SimpleFramework.SPoint ClampPopupPosition(double x, double alternativeX, double y, double alternativeY, double width, double height, RosterViewerLib.SimpleFramework.SRect bounds)
        {
            double boundsLeft = bounds.X;
            double boundsRight = bounds.X + bounds.Width;
            double fullSize = width;
            double visibleSize = width - (Math.Max(0.0, boundsLeft - x) + Math.Max(0.0, (x + width) - boundsRight));
            if (visibleSize < fullSize)
            {
                double alternativeVisibleWidth = width - (Math.Max(0.0, boundsLeft - alternativeX) + Math.Max(0.0, alternativeX + width - boundsRight));
                if ((alternativeX >= 0.0) && (alternativeVisibleWidth > visibleSize))
                {
                    x = alternativeX;
                }
            }
            double top = bounds.Y;
            double boundsBottom = bounds.Y + bounds.Height;
            fullSize = height;
            visibleSize = height - (Math.Max(0.0, top - y) + Math.Max(0.0, (y + height) - boundsBottom));
            if (visibleSize < fullSize)
            {
                double alternativeVisibleHeight = height - (Math.Max(0.0, top - alternativeY) + Math.Max(0.0, (alternativeY + height) - boundsBottom));
                if ((alternativeY >= 0.0) && (alternativeVisibleHeight > visibleSize))
                {
                    y = alternativeY;
                }
            }
            return new RosterViewerLib.SimpleFramework.SPoint(x, y);
        }

        /// <summary>
        /// After the base draw, row tracks are reset when the offset change differs from the
        /// viewport change in either dimension, compared with tolerance.
        /// </summary>
        protected override void OnDraw(RosterViewerLib.SimpleFramework.SPoint offset, SSize offsetDelta,
                                       RosterViewerLib.SimpleFramework.SPoint viewport, SSize viewportDelta)
        {
            base.OnDraw(offset, offsetDelta, viewport, viewportDelta);
            if (DoubleTolerance.AreNotEqual(offsetDelta.Width, viewportDelta.Width) || DoubleTolerance.AreNotEqual(offsetDelta.Height, viewportDelta.Height))
            {
                this.gridBuilder.ResetRowTracks();
            }
        }

        /// <summary>
        /// Gesture states. Idle means no press has started a move or resize.
        /// </summary>
        enum DragState
        {
            Moving,
            Resizing,
            Idle
        }
    }
}
