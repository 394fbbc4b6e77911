using ShiftSolver;
using ConstraintsBrowser;
using Optimization;
using CoverGrid;
using System.Collections.Generic;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Text;

namespace App.Solver.Dialogs
{

/// <summary>
/// This class implements the tile functionality of the TasksView.
/// </summary>
internal class RowProvider : ActionQueue
{
	private ShiftSolverPanel owner;
	private double durationFontSize;
	private double timeFontSize;
	private double cachedContentWidth;
	internal SBrush[] activityBrushes;
	private TileVisual scaleVisual;

	/// <summary>
	/// Slot columns are laid out horizontally by GetRowTop, and each column is RowHeight wide.
	/// Rows are laid out vertically by GetColumnX, and each row is ColumnWidth high. The rest of
	/// the class uses the layout names this way.
	/// </summary>
	internal ShiftTimelineLayout GetLayout() => owner.Layout;

	protected override int RowCount => GetLayout().GetSource().RuleSets.Length;

	protected override int ColumnCount => GetLayout().GetSource().GetDays().ColumnCount;

	/// <summary>
	/// This is cached once in the constructor. It does not follow later changes to the layout's
	/// slot positions.
	/// </summary>
	internal override double TableWidth => cachedContentWidth;

	private RosterDays GetRosterDays() => GetLayout().GetSource().GetDays();


	// Constructor.
	internal RowProvider(ShiftSolverPanel panel)
	{
		this.durationFontSize = 9;
		this.timeFontSize = 10;
		this.owner = panel;
		this.IsRowHighlightEnabled = true;
		this.IsDragPreviewHidden = true;

		// GetRowTop(ColumnCount) is the x just past the last slot column, so it gives the full
		// content width.
		double contentWidth = GetLayout().GetRowTop(ColumnCount);
		this.cachedContentWidth = contentWidth;

		RosterDays days = panel.Layout.GetSource().GetDays();
		// There is one brush per activity index, built once here. CreateDragVisual indexes this
		// array by ActivityIndex, and a break inside a shift is a stretch of the unassigned
		// pseudo-activity, one past the last task, so the array holds one brush more.
		this.activityBrushes = new SBrush[days.GetActivityCount() + 1];

		for (int i = 0; i < this.activityBrushes.Length; ++i)
		{
			SSolidColorBrush b = new SSolidColorBrush(MiscUtilities.ParseColorSafe(days.GetActivity(i).ColorText));

			activityBrushes[i] = b;
		}

		// Initialize base class.
		this.Initialize((GridBuilder)panel);
	}

	// Converts a y coordinate to the index of the corresponding row in the table and the y coordinate of its top edge.
	internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(double y)
	{
		int rowIndex = ((ITableLayout)GetLayout()).GetRowIndexAt(y);

		// The row top is the row index times the row height, so every row is assumed to have the
		// same height.
		double topEdge = rowIndex * GetLayout().ColumnWidth;

		return (rowIndex, topEdge);
	}

	protected override Tile CreateTile(double x, double y)
	{
		// Create visual for tile.
		TileVisual visual = new TileVisual(0);

		// Add visual to canvas.
		IDrawingContext dc = visual.RenderOpen();

		// Draw background on tile.
		DrawTileBackground(dc, x, y, Theme.Current.BackgroundBrush);

		// The returned pair is the first and last row that this tile covers. The Tile built below
		// takes them as its row range.
		var rowLineIndexes = DrawRowBorderLines(dc, x, y, Theme.Current.TblRowPen, Theme.Current.TblRowPen);

		int firstRowLineIndex = rowLineIndexes.Item1;
		int lastRowLineIndex = rowLineIndexes.Item2;

		// Draw day column border lines.
		double xEndBorder = TableWidth;

		double xEndTile = x + tileWidth;
		double tileEndY = Math.Min(y + tileHeight, TableHeight);

		double startBorder = x;
		double endBorder = xEndTile;

		if (tileEndY > y)
		{
			RosterDays shiftPattern = GetLayout().GetSource().GetDays();

			double leftMargin = GetLayout().LeftOffset;

			// Drawing of the day borders starts one column width past the left offset.
			double colStart = leftMargin + GetLayout().RowHeight;

			for (int i = 0; i < shiftPattern.DayCount; ++i)
			{
				RosterDay day = shiftPattern.Days[i];

				int numberOfColumnsForDay = day.GetColumnCount();

				for (int j = 0; j < numberOfColumnsForDay; ++j)
				{
					// A border is drawn only after the last column of each day, and never after
					// the final day. The table's outer left and right edges are drawn separately
					// below.
					if ((colStart >= startBorder) && j >= (day.GetColumnCount() - 1) && i < (shiftPattern.DayCount - 1))
					{
						DrawColumnLeftBorder(dc, Theme.Current.DayColumnPen, new SPoint(colStart, y), new SPoint(colStart, tileEndY));
					}

					colStart = colStart + GetLayout().RowHeight;

					// Columns past the right edge of this tile need no lines, so the scan stops
					// there.
					if (colStart > endBorder)
						break;
				}

				if (GetLayout().SeparatorAfter[i])
				{
					double separationColBegin = colStart - GetLayout().RowHeight + GetLayout().SeparatorWidth;

					if (separationColBegin >= startBorder && separationColBegin <= endBorder)
					{
						DrawColumnLeftBorder(dc, Theme.Current.DayColumnPen, new SPoint(separationColBegin, y), new SPoint(separationColBegin, tileEndY));
					}

					// A separator adds its own width after the day, so later day borders are
					// shifted right by it.
					colStart = colStart + GetLayout().SeparatorWidth;
				}

				if (colStart > endBorder)
				{
					break;
				}
			}

			// For the first tile add left border as well.
			if (DoubleTolerance.AreEqual(x, 0))
			{
				DrawColumnLeftBorder(dc, Theme.Current.DayColumnPen, new SPoint(leftMargin, y), new SPoint(leftMargin, tileEndY));
			}

			if (xEndBorder >= startBorder && xEndBorder <= endBorder)
			{
				DrawColumnRightBorder(dc, Theme.Current.DayColumnPen, new SPoint(xEndBorder, y), new SPoint(xEndBorder, tileEndY));
			}
		}

		// End drawing.
		dc.Close();

		// Add visual to canvas.
		AddVisual(visual);

		// Create tile.
		Tile tile = new Tile(y, firstRowLineIndex, lastRowLineIndex);

		// Add visual to tile.
		tile.Add(visual);

		// Cell visuals are added only for day cells that overlap this tile horizontally. A cell
		// that only touches the tile edge is skipped.
		for (int dayIndex = 0; dayIndex < this.GetRosterDays().DayCount; dayIndex++)
		{
			for (int rowIndex = tile.FirstRow; rowIndex <= tile.LastRow; rowIndex++)
			{
				var bounds = GetCellHorizontalContentBounds(rowIndex, dayIndex);
				double cellLeft = bounds.Item1;
				double cellRight = bounds.Item2;
				// The bounds come from GetCellHorizontalContentBounds. They stretch to the end of
				// any shift that runs past its day cell, so such a shift is still drawn in the
				// tile it spills into.
				if (cellRight <= x || cellLeft >= xEndTile)
					continue;

				AddCellVisuals(tile, rowIndex, dayIndex);
			}
		}

		// Return tile.
		return tile;
	}

	/// <summary>
	/// Returns the activity index as text, or an empty string for an unassigned column.
	/// </summary>
	protected override string GetCellValue(int rowIndex, int columnIndex)
	{
		RuleSet rosteringRow = ((ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(rowIndex)).Employee;

		int taskIndex = rosteringRow.ColumnActivities[columnIndex];

		// Check if column is unassigned.
		if (taskIndex == rosteringRow.GetDataSet().UnassignedIndex)
		{
			// Return empty string.
			return "";
		}
		else
		{
			// Return task index as string.
			return taskIndex.ToString();
		}
	}

	/// <summary>
	/// Returns the horizontal extent of a day cell. If the row's shift on that day ends past the
	/// cell's right edge, the extent is widened to the shift's end. Invalid row or day indexes fall
	/// back to the bare cell span.
	/// </summary>
	protected override (double, double) GetCellHorizontalContentBounds(int rowIndex, int dayIndex)
	{
		var cellBounds = this.GetLayout().GetSlotSpan(dayIndex);
		double cellLeftX = cellBounds.Item1;
		double cellRightX = cellBounds.Item2;

		// Is the row a valid index?
		if (rowIndex >= 0 && rowIndex < this.owner.Panel.Rows.Length)
		{
			RuleSet row = this.owner.Panel.Rows[rowIndex].Employee;

			// Is the day a valid index?
			if (dayIndex >= 0 && dayIndex < row.DayAssignments.Length)
			{
				Assignment shift = row.DayAssignments[dayIndex];

				if (shift != null)
				{
					// This is the right edge of the shift's last column, which is that column's
					// left edge plus one column width.
					double shiftRight = this.GetLayout().GetRowTop(shift.GetEndColumn()) + this.GetLayout().RowHeight;

					if (shiftRight > cellRightX)
					{
						cellRightX = shiftRight;
					}
				}
			}
		}

		return (cellLeftX, cellRightX);
	}

	protected override double GetRightEdge(ClickableCell data) => data.ReadTop - GetLayout().MinColumnWidth / 2 + this.GetLayout().VerticalInset;

	protected override double GetLeftEdge(ClickableCell data) => data.ReadTop - GetLayout().MinColumnWidth / 2 - this.GetLayout().VerticalInset;

	/// <summary>
	/// A shift is as wide as its slot count times the width of one column.
	/// </summary>
	protected override double GetMinimumItemWidth(ClickableCell data) => ((ShiftRequirements)data.Content).Length * GetLayout().RowHeight;

	protected override double GetRowOffset(int colInx) => GetLayout().GetRowTop(colInx);

	/// <summary>
	/// This handles dragging a boundary of a shift: the start edge, an inner split between
	/// stretches, or the end edge. It rewrites the shift's per-column activities and returns
	/// whether the view scrolled.
	/// </summary>
	protected override bool IsOverDragHandle(SPoint point)
	{
		// Scroll table if cursor is near table border.
		SPoint p = default;

		// The scroll probe is placed 30 px ahead of the cursor in the direction of travel, so the
		// table scrolls before the cursor reaches the edge.
		if (point.X < LastMousePosition.X)
		{
			p.X = point.X - 30;
		}
		else if (point.X > LastMousePosition.X)
		{
			p.X = point.X + 30;
		}
		else
		{
			p.X = point.X;
		}

		p.Y = point.Y;

		bool isScrolling = (ScrollTowardsPoint(p, false).X != 0);

		// Get dragged data object.
		ShiftSolverEmployeeRow row = owner.Panel.Rows[this.SourceRowIndex];
		RuleSet rosteringRow = row.Employee;

		// Reset dragged data row.
		base.HighlightRow(row);

		// Get column under cursor.
		int newStart = GetLayout().GetRowIndexFromY(point.X);

		// Reset dragged data column.
		this.SetHoveredColumn(newStart);

		// Is the point outside the grid?
		if (newStart < 0)
		{
			// Return.
			return isScrolling;
		}

		// Check if the move is valid for the non-arranged columns.
		bool allowedHorizontalMove = true;
		// moveDelta is the column change since the last processed drag step. A positive value
		// means the boundary moves right.
		int moveDelta = newStart - LastDragColumnIndex;
		ShiftRequirements shift = (ShiftRequirements)this.PressedItem.Content;

		if (moveDelta != 0)
		{
			// A boundary move is refused if it would leave a shift or stretch with no columns. The
			// start edge cannot pass the shift end, and the end edge cannot pass the shift start.
			// An inner split must stay inside the shift.
			if (this.ActivePopup.Kind == Segment.SegmentKind.Start)
			{
				if (moveDelta >= shift.Length)
					allowedHorizontalMove = false;
			}
			else if (this.ActivePopup.Kind == Segment.SegmentKind.Middle)
			{
				// For an inner split, ActivePopup.Length is the shift-relative index of the column
				// just left of the split. Length + 1 is the first column to its right.
				if (ActivePopup.Length + 1 + moveDelta < 0)
					allowedHorizontalMove = false;
				else if (ActivePopup.Length + moveDelta >= shift.Length)
					allowedHorizontalMove = false;
			}
			else
			{
				if (moveDelta + shift.Length <= 0)
					allowedHorizontalMove = false;
			}
		}

		if (allowedHorizontalMove == false)
			return isScrolling;

		// Is the point on the same column?
		if (newStart == SourceColumnIndex)
		{
			// Return.
			return isScrolling;
		}

		int newColumn = shift.StartColumn;
		int remainColumns = shift.Length;

		int[] newTasks;
		// This expands the stretches into one activity index per column. For example, stretches
		// A×3 and B×2 become [A,A,A,B,B].
		int[] oldTasks = new int[shift.Length];

		int copyAtIdx = 0;

		foreach (ActivityStretch shiftStretch in shift.Stretches)
		{
			for (int i = 0; i < shiftStretch.Length; ++i)
				oldTasks[copyAtIdx + i] = shiftStretch.ActivityIndex;

			copyAtIdx += shiftStretch.Length;
		}

		if (moveDelta == 0)
		{
			newTasks = new int[oldTasks.Length];

			for (int i = 0; i < oldTasks.Length; ++i)
				newTasks[i] = oldTasks[i];
		}
		else if (this.ActivePopup.Kind == Segment.SegmentKind.Start)
		{
			// Moving the start edge moves the start column and changes the length by the opposite
			// amount. For example, a length-6 shift dragged by −2 becomes length 8, and its two
			// new leading columns copy the first activity. Dragged by +2 it becomes length 4,
			// keeping old columns 2..5.
			newColumn = newColumn + moveDelta;

			remainColumns = remainColumns - moveDelta;

			newTasks = new int[remainColumns];

			if (moveDelta < 0)
			{
				int copiedTask = oldTasks[0];

				int nCopied = 0;

				for (int i = moveDelta; i < 0; ++i)
					newTasks[nCopied++] = copiedTask;

				for (int i = 0; i < oldTasks.Length; ++i)
					newTasks[nCopied++] = oldTasks[i];
			}
			else
			{
				int fillPlace = 0;

				for (int i = moveDelta; i < oldTasks.Length; ++i)
					newTasks[fillPlace++] = oldTasks[i];
			}
		}
		else if (this.ActivePopup.Kind == Segment.SegmentKind.Middle)
		{
			// An inner split keeps the shift length and only moves activity across the split.
			newTasks = new int[remainColumns];

			for (int i = 0; i < oldTasks.Length; ++i)
				newTasks[i] = oldTasks[i];

			if (moveDelta < 0)
			{
				// Moving left spreads the activity right of the split over the columns to its
				// left. With [A,A,A,B,B,B], a split after column 2 and moveDelta −1, the result is
				// [A,A,B,B,B,B].
				int alterColumn = ActivePopup.Length + 1;

				int tskToFill = oldTasks[alterColumn];

				// move backwards
				for (int i = moveDelta; i < 0; ++i)
				{
					alterColumn = --alterColumn; // Propagate back the task for moveDelta
					if (alterColumn < 0)
						break;
					newTasks[alterColumn] = tskToFill;
				}
			}
			else
			{
				// Moving right spreads the activity left of the split over the columns to its
				// right. With [A,A,A,B,B,B], a split after column 2 and moveDelta +1, the result
				// is [A,A,A,A,B,B].
				int alterColumn = ActivePopup.Length;
				int tskToFill = oldTasks[alterColumn];

				// Move forwards
				for (int d = moveDelta; d > 0; --d)
				{
					alterColumn = ++alterColumn; // Propagate forward the task for moveDelta
					if (alterColumn >= newTasks.Length)
						break;
					newTasks[alterColumn] = tskToFill;
				}
			}
		}
		else
		{
			// Moving the end edge changes only the length. Shrinking drops trailing columns.
			// Growing repeats the last activity, so length 6 with moveDelta +3 gives 9 columns
			// with the final three copied.
			remainColumns = remainColumns + moveDelta;

			newTasks = new int[remainColumns];

			if (moveDelta < 0)
			{
				for (int i = 0; i < oldTasks.Length + moveDelta; ++i)
					newTasks[i] = oldTasks[i];
			}
			// moveDelta > 0.
			else
			{
				int newlyFilled = oldTasks[shift.Length - 1];

				for (int i = 0; i < oldTasks.Length; ++i)
					newTasks[i] = oldTasks[i];

				int fillPlace = oldTasks.Length;

				for (int i = 0; i < moveDelta; ++i)
					newTasks[fillPlace++] = newlyFilled;
			}
		}

		ShiftRequirements hitShift = (ShiftRequirements)this.HitItem.Content;

		List<ActivityStretch> allStretches = hitShift.Stretches;
		int shiftColumn = hitShift.StartColumn;
		int remainingColumns = hitShift.Length;

		// Source and target are the same row. CanPlaceShift therefore lets the new range overlap
		// the shift's own current columns but no other assigned or frozen column.
		if (!CanPlaceShift(shiftColumn, newColumn, remainingColumns, remainColumns, rosteringRow, rosteringRow))
		{
			return isScrolling;
		}

		// The edit is applied only if the start or the end of the new range is visible.
		if (!IsPointVisible(new SPoint(this.GetLayout().GetRowTop(newColumn + remainColumns), this.GetLayout().GetColumnX(row.Index))) && !IsPointVisible(new SPoint(this.GetLayout().GetRowTop(newColumn), this.GetLayout().GetColumnX(row.Index))))
		{
			return isScrolling;
		}

		int lastTileIndex = GetDayIndex(rosteringRow.GetDataSet().GetDays(), shiftColumn); // The index number of the last stretch
		int currentTileIndex = GetDayIndex(rosteringRow.GetDataSet().GetDays(), newColumn); // The index number of the current stretch

		// The old columns must be cleared before the new activities are applied. Columns shared by
		// both ranges then keep the new activities and not an empty state.
		this.ClearStretches(allStretches, shiftColumn, rosteringRow, lastTileIndex);
		this.ApplyActivities(newTasks, newColumn, rosteringRow, currentTileIndex);

		// Create new shift.
		ShiftSlot movedShift = MoveShift(shiftColumn, lastTileIndex, rosteringRow, newColumn, currentTileIndex, newTasks, rosteringRow);

		// All tiles are rebuilt, so the old SplitCell is gone. The new visual must be looked up
		// again before it can become HitItem.
		this.RebuildTiles();

		// Draw dragged shift.
		SplitCell shift2 = base.FindItemVisual(row.Index, movedShift.SlotIndex, movedShift.Requirements);
		this.HitItem = shift2;
		// The handled column is recorded so that the next call compares against the boundary's new
		// position.
		this.SourceColumnIndex = newStart;
		this.ClearHoverState();
		this.HandleItemHover(shift2, this.SourceRowIndex);

		this.CommitMove(shiftColumn, remainingColumns, row, newColumn, newTasks.Length, row);
		this.HidePopup();

		this.ShowPopup(shift2.Content, movedShift.Requirements.StartColumn, this.SourceRowIndex);
		return isScrolling;
	}

	/// <summary>
	/// This moves a whole shift, possibly to another row, as the cursor drags it. The drag visual
	/// follows the cursor by translation, and the data is moved only when the target row and column
	/// change.
	/// </summary>
	protected override bool IsOverResizeHandle(SPoint point)
	{
		// Calculate new position.
		double dx = point.X - MouseDownPoint.X;
		double dy = point.Y - MouseDownPoint.Y;
		double x = PressedItem.ReadLeft + dx;
		double y = PressedItem.ReadTop + dy;

		ShiftRequirements data = (ShiftRequirements)HitItem.Content;

		int shiftLength = data.Length;

		// Scroll table if cursor is near table border.
		SPoint p = default;

		if (point.X < LastMousePosition.X)
		{
			// The scroll probe sits past the leading edge of the dragged shift, so scrolling
			// starts when that edge nears the viewport edge and not the cursor.
			p.X = x - GetLayout().RowSpacing;
		}
		else if (point.X > LastMousePosition.X)
		{
			p.X = x + shiftLength * GetLayout().RowHeight + GetLayout().RowSpacing;
		}
		else
		{
			p.X = point.X;
		}

		if (point.Y < LastMousePosition.Y)
		{
			p.Y = y - GetLayout().MinColumnWidth / 2 - this.GetLayout().VerticalInset;
		}
		else if (point.Y > MouseDownPoint.Y)
		{
			p.Y = y + GetLayout().MinColumnWidth / 2 + this.GetLayout().VerticalInset;
		}
		else
		{
			p.Y = point.Y;
		}

		Delta2D delta = ScrollTowardsPoint(p, false);

		bool isScrolling = ((delta.X != 0) || (delta.Y != 0));

		// Move table visual.
		DragVisual.Transform = GraphicsInterface.Current.CreateTranslateTransform(dx, dy);

		// The shadow is a separate visual kept in Anchor, so it must be translated along with the
		// shift.
		if (DragVisual.Anchor != null)
			DragVisual.Anchor.Transform = GraphicsInterface.Current.CreateTranslateTransform(dx, dy);

		// Get mouse coordinate relative to table.
		if (!IsPointVisible(new SPoint(x, y)))
		{
			// Return.
			return isScrolling;
		}

		// Get column under cursor.
		int newColumn = this.GetLayout().GetRowIndexFromY(x);

		// Get row under cursor.
		RowObject newRow = this.GetLayout().GetRowAtPosition(y);
		base.HighlightRow(newRow);

		this.SetHoveredColumn(this.GetLayout().GetRowIndexFromY(point.X));

		// Is the point outside the grid?
		if (newRow == null || newColumn < 0)
		{
			// Remove shift visuals.
			RestoreDragVisual();

			// Return.
			return isScrolling;
		}

		// Is the point on the same row and column?
		if (newRow.Index == SourceRowIndex && newColumn == SourceColumnIndex)
		{
			// Return.
			return isScrolling;
		}

		// Get new row data.
		ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)newRow;
		RuleSet rosteringRow = row.Employee;

		ShiftSolverEmployeeRow selectedDataRowContainer = owner.Panel.Rows[this.SourceRowIndex];
		RuleSet lastEmployeeRosteringRow = selectedDataRowContainer.Employee;

		ShiftRequirements lastGUIShift = (ShiftRequirements)HitItem.Content;

		// The shift keeps its length. The old range is excluded from the occupancy check only when
		// the target is the source row.
		if (!CanPlaceShift(lastGUIShift.StartColumn, newColumn, lastGUIShift.Length, lastGUIShift.Length, lastEmployeeRosteringRow, rosteringRow))
		{
			// Remove shift visuals.
			RestoreDragVisual();

			// Return.
			return isScrolling;
		}

		FadeDragVisual();

		#region Init arrays
		// This expands the stretches to one activity index per column, as in IsOverDragHandle.
		int arrColumns = data.StartColumn;

		int[] tasksArr = new int[data.Length];

		int nCopied2 = 0;

		foreach (ActivityStretch shiftStretch in data.Stretches)
		{
			for (int i = 0; i < shiftStretch.Length; ++i)
				tasksArr[nCopied2 + i] = shiftStretch.ActivityIndex;

			nCopied2 += shiftStretch.Length;
		}
		#endregion

		// Indexes.
		int lastGUItaskGlobalColumn = GetDayIndex(lastEmployeeRosteringRow.GetDataSet().GetDays(), arrColumns); // The index number of the last stretch
		int currentTaskGlobalColumn = GetDayIndex(lastEmployeeRosteringRow.GetDataSet().GetDays(), newColumn); // The index number of the current stretch

		// Remove the stretch instance from the previous employee.
		this.ClearStretches(data.Stretches, arrColumns, lastEmployeeRosteringRow, lastGUItaskGlobalColumn);

		// Add a stretch instance of same task to the new employee.
		this.ApplyActivities(tasksArr, newColumn, rosteringRow, currentTaskGlobalColumn);

		// Move shift instance.
		ShiftSlot movedShift = MoveShift(arrColumns, lastGUItaskGlobalColumn, lastEmployeeRosteringRow, newColumn, currentTaskGlobalColumn, tasksArr, rosteringRow);

		// Calculate new highlight state.
		this.SourceRowIndex = newRow.Index;
		// The source row and column now point at the new position, so the next cursor step is
		// measured from there.
		this.SourceColumnIndex = newColumn;

		this.RebuildTiles();

		// Draw shift.
		SplitCell gridShift = base.FindItemVisual(row.Index, currentTaskGlobalColumn, movedShift.Requirements);
		this.HitItem = gridShift;
		this.ClearHoverState();
		this.HandleItemHover(gridShift, this.SourceRowIndex);
		// Both the source and target rows are passed so that both are redrawn. CommitMove lists a
		// row only once when they are the same.
		this.CommitMove(arrColumns, shiftLength, selectedDataRowContainer, newColumn, shiftLength, row);
		this.HidePopup();

		this.ShowPopup(gridShift.Content, movedShift.Requirements.StartColumn, this.SourceRowIndex);
		return isScrolling;
	}

	// Draws a selection box defined by the given points.
	protected override void DrawSelectionBox(SPoint startPoint, SPoint endPoint, SPoint clickedPoint)
	{
		(double top, double bottom, double left, double right) = DragFunctions.GetRectSides(startPoint, endPoint);

		// Normalize boundaries to prevent out-of-bounds indexing
		if (top < 0) top = 0;

		// This is the y just below the last row. It clamps the box so that row lookups never run
		// past the table.
		double maxHeight = ((ITableLayout)GetLayout()).GetColumnX(RowCount);

		if (bottom >= maxHeight) bottom = maxHeight - 1;

		// Calculate highlight states.
		int col = GetLayout().GetRowIndexFromY(clickedPoint.X);

		RowObject newRow = GetLayout().GetRowAtPosition(clickedPoint.Y);

		base.HighlightRow(newRow);

		this.SetHoveredColumn(col);

		bool selectedPermittedHorizontal = true;
		bool vertical = true;

		// Select horizontal box color.
		double boxLeft = left;

		int boxFirstCol = GetLayout().GetRowIndexFromY(left);

		// If the left edge gives −1 it snaps to column 0. If it gives −2 or −3, no box is drawn.
		if (boxFirstCol == -1)
		{
			boxFirstCol = 0;
			boxLeft = GetLayout().GetRowTop(boxFirstCol);
		}
		else
		{
			if (boxFirstCol == -2)
			{
				return;
			}
			if (boxFirstCol == -3)
			{
				return;
			}

			if (selectedPermittedHorizontal)
			{
				boxLeft = GetLayout().GetRowTop(boxFirstCol);
			}
		}

		double boxRight = right;
		int boxLastCol = GetLayout().GetRowIndexFromY(right);

		// If the right edge gives −1, no box is drawn. If it gives −2, the box extends to the last
		// table column. If it gives −3, it extends to the last column of the day where the box
		// starts.
		if (boxLastCol == -1)
		{
			return;
		}

		if (boxLastCol == -2)
		{
			boxLastCol = GetLayout().GetSource().GetDays().ColumnCount - 1;
			boxRight = GetLayout().GetRowTop(boxLastCol) + GetLayout().RowHeight;
		}
		else if (boxLastCol == -3)
		{
			int shiftIdx = GetDayIndex(GetLayout().GetSource().GetDays(), boxFirstCol);
			RosterDay shiftDay = GetLayout().GetSource().GetDays().Days[shiftIdx];
			boxLastCol = shiftDay.EndColumn - 1;

			boxRight = GetLayout().GetRowTop(boxLastCol) + GetLayout().RowHeight;
		}
		else if (selectedPermittedHorizontal)
		{
			boxRight = GetLayout().GetRowTop(boxLastCol) + GetLayout().RowHeight;
		}

		// A selection must lie within one day. EndColumn is one past a day's last column, so
		// boxLastCol must be below it.
		int selectedDayIdx = GetDayIndex(GetLayout().GetSource().GetDays(), boxFirstCol);

		RosterDay selectedDay = GetLayout().GetSource().GetDays().Days[selectedDayIdx];

		// Is the right pixel of the selection outside the grid?
		if (boxLastCol >= selectedDay.EndColumn)
		{
			// Return.
			return;
		}

		// Remove previous selection box.
		if (SelectionBoxManager.Current.IsVisible)
			SelectionBoxManager.Current.RemoveSelectionBox();

		RowObject row = GetLayout().GetRowAtPosition(top);

		if (vertical)
		{
			if (row != null)
			{
				// The top and bottom are snapped to whole rows. The −1 makes the box cover the row
				// border line.
				top = ((ITableLayout)GetLayout()).GetColumnX(row.Index) - 1;
			}

			RowObject lastRow = GetLayout().GetRowAtPosition(bottom);

			if (lastRow != null)
			{
				bottom = ((ITableLayout)GetLayout()).GetColumnX(lastRow.Index) + GetLayout().ColumnWidth - 1;
			}
		}

		// Create selection box.
		SRect pixelRect = new SRect(startPoint, endPoint);

		SRect selRect = new SRect(new SPoint(boxLeft, top), new SPoint(boxRight, bottom));

		TableSelectionBox selBox = new TableSelectionBox(pixelRect, selRect, boxFirstCol, boxLastCol, 3, this);

		IDrawingContext dc = selBox.RenderOpen();

		// Make selection box highlights
		bool scrollHitTop = false;

		// If the time labels above the box would fall above the viewport, they are drawn below the
		// box instead.
		if ((top - timeFontSize) < owner.RosterBody.ViewportTop)
		{
			scrollHitTop = true;
		}

		if (scrollHitTop)
		{
			DrawTimeScale(boxFirstCol, boxLastCol, dc, boxLeft, bottom + this.timeFontSize + 7);
		}
		else
		{
			DrawTimeScale(boxFirstCol, boxLastCol, dc, boxLeft, top);
		}

		// Draw the horizontal box around the assigned rows.
		List<int> rows = new List<int>();

		double rowTop = top;

		bool showHighlight = true;

		SGeometry shadowClipGeometry = null;

		if (showHighlight)
		{
			// The clip starts as the box grown by 1 px on every side. Each selected row's
			// highlight is then cut out, so the HighlightBrush fill shows only around and between
			// the selected rows.
			shadowClipGeometry = DrawingHelper.CreateRoundedGeometry(new SRect(selRect.X - 1, selRect.Y - 1, selRect.Width + 2, selRect.Height + 2), GetLayout().RoundedCorners, false, true);
		}

		List<SRect> unassignedAreaRects = new List<SRect>();

		while (row != null)
		{
			// Calculate row highlight state.
			(double rowTop2, double rowBottom) = this.GetRowVerticalBounds(row.Index);

			// A row is selected only if it lies strictly inside the snapped box. Its index is
			// added to rows, and those rows are the only ones later edits act on.
			if (rowTop2 > top && rowBottom < bottom)
			{
				SRect horizRect = new SRect(new SPoint(boxLeft, rowTop2 - 1), new SPoint(boxRight, rowBottom));
				unassignedAreaRects.Add(horizRect);

				SRect highlightRect = new SRect(new SPoint(boxLeft + 1, rowTop2), new SPoint(boxRight, rowBottom));

				if (showHighlight)
				{
					SGeometry rectGeom = DrawingHelper.CreateRoundedGeometry(highlightRect, GetLayout().RoundedCorners, false, true);
					shadowClipGeometry = GraphicsInterface.Current.GeometryCombine(shadowClipGeometry, rectGeom, SGeometryCombineMode.Exclude);
				}

				// Draw vertical highlight.
				if (Theme.Current.DarkBackground)
				{
					// The shine is two stacked bands of 1/2.5 and then 1/6.25 of the row height.
					// For a 20 px row that is 8 px and then 3.2 px. On a dark background the bands
					// sit at the row top; otherwise they are anchored to the row bottom.
					highlightRect.Height = highlightRect.Height / 2.5;

					DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShinyShiftBrush, (Pen)null, highlightRect, GetLayout().RoundedCorners);

					highlightRect.Height = highlightRect.Height / 2.5;

					DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShinyShiftBrush, (Pen)null, highlightRect, GetLayout().RoundedCorners);
				}
				else
				{
					highlightRect.Height = highlightRect.Height / 2.5;

					highlightRect.Y = rowBottom - highlightRect.Height;

					DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShinyShiftBrush, (Pen)null, highlightRect, GetLayout().RoundedCorners);

					highlightRect.Height = highlightRect.Height / 2.5;

					highlightRect.Y = rowBottom - highlightRect.Height;

					DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShinyShiftBrush, (Pen)null, highlightRect, GetLayout().RoundedCorners);
				}

				// Add index to list.
				rows.Add(row.Index);
			}

			rowTop = rowBottom + GetLayout().ColumnWidth;

			// Is bottom reached?
			if (rowTop > bottom)
			{
				// Break.
				break;
			}

			// Continue.
			row = GetLayout().GetRowAtPosition(rowTop);
		}

		// Assign rows.
		selBox.Rows = rows;

		// Draw.
		if (showHighlight)
		{
			// The clip must be pushed before the fills so that the row cut-outs apply to them.
			dc.PushClip(shadowClipGeometry);
		}

		DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.HighlightBrush, (Pen)null, selRect, GetLayout().RoundedCorners);

		DrawingHelper.DrawRoundedRectangle(dc, (SBrush)null, Theme.Current.HighlightBorderPen, selRect, GetLayout().RoundedCorners);

		foreach (SRect rect in unassignedAreaRects)
		{
			DrawingHelper.DrawRoundedRectangle(dc, (SBrush)null, Theme.Current.SelectionBoxBorderPen, rect, GetLayout().RoundedCorners);
		}

		dc.Close();

		// Add selection box.
		SelectionBoxManager.Current.ShowSelectionBox(selBox);
	}

	// Calculates the y coordinates of the top and bottom of the row with the given index.
	protected override (double Top, double Bottom) GetRowVerticalBounds(int rowIndex)
	{
		// Calculate y coordinates.
		double topEdge = GetLayout().GetSlotCenter(rowIndex) - GetLayout().MinColumnWidth / 2;
		// The row's vertical bounds are centred on the slot centre for that row and span
		// MinColumnWidth.
		double bottomEdge = topEdge + GetLayout().MinColumnWidth;

		// Return values.
		return (topEdge, bottomEdge);
	}

	private void RefreshRange(int start, int next, List<int> all)
	{
		// Initialize range.
		RosterDays shiftPatterns = owner.Layout.GetSource().GetDays();

		GetDayIndex(shiftPatterns, start);
		GetDayIndex(shiftPatterns, next);

		// Build list of employee indexes.
		List<int> rows = new List<int>(all.Count);

		foreach (int index in all)
		{
			rows.Add(owner.TableLayout.GetDisplayIndex(index));
		}

		owner.CoverBody.Refresh();

		// Redraw.
		owner.CoverTable.Redraw(true);
	}

	// Draws the duration scale of the hovered shift.
	protected override void HandleItemHover(ClickableCell shift, int highlightedRowIndex)
	{
		// Check if scale already exists.
		if (this.scaleVisual == null)
		{
			// Create scale visuals.
			this.scaleVisual = this.CreateStretchScale((ShiftRequirements)shift.Content, highlightedRowIndex);

			// Add scale to canvas.
			this.AddVisual(this.scaleVisual);
		}
	}

	protected override void ClearHoverState()
	{
		// Check if scale exists.
		if (this.scaleVisual != null)
		{
			// Remove scale.
			this.RemoveVisual(this.scaleVisual);

			// Release visual reference.
			this.scaleVisual = null;
		}
	}

	protected override void ShowPopup(object shiftObject, int startColumn, int rowIndex)
	{
		ShiftRequirements shift = (ShiftRequirements)shiftObject;

		// Don't calculate again if the same shift is already set.
		if (PopupSource == null || PopupSource != shift)
		{
			HidePopup();
			PopupSource = shift;

			// The text is the violation text from the shift's marker, so a shift without a
			// violation passes null.
			string employeeName = this.FindLabel(shift, rowIndex);

			double shiftWidth = shift.Length * this.GetLayout().RowHeight;
			double shiftLeft = this.GetLayout().GetRowTop(shift.StartColumn);

			double shiftTop = ((ITableLayout)this.GetLayout()).GetColumnX(rowIndex);

			SRect viewportRect = new SRect(this.owner.RosterBody.ViewportLeft, this.owner.RosterBody.ViewportTop, this.owner.RosterBody.ViewportWidth, this.owner.RosterBody.ViewportHeight);

			// Shift is normal size, add name visuals.
			this.ActivePopupVisuals = ActionQueue.CreateViolationPopup(employeeName, shiftLeft, shiftTop, this.GetLayout().ColumnWidth, shiftWidth, viewportRect);

			if (this.ActivePopupVisuals != null)
			{
				this.AddVisual(this.ActivePopupVisuals.Second);
				this.AddVisual(this.ActivePopupVisuals.First);
			}
		}
	}

	private string FindLabel(ShiftRequirements shiftObject, int rowIndex)
	{
		int tileIndex = GetDayIndex(GetLayout().GetSource().GetDays(), shiftObject.StartColumn);

		// For every Cached Visual of the Tile
		foreach (CellVisual visual in this.GetCachedVisuals(rowIndex, tileIndex))
		{
			// If the visual is a label rendered for the shiftObject.
			if (visual is LabeledCell avatar && avatar.Span == shiftObject.StartColumn)
			{
				// Return the text of the label.
				return avatar.Label;
			}
		}

		// Could not find any valid visual, return null.
		return null;
	}

	// Creates the background visual of a row cell for frozen periods and day separators.
	protected override CellVisual CreateRowVisual(RowObject rowObject, int columnIndex)
	{
		// Visuals for invalid assignments
		RowFlagSet rowVisuals = ((ShiftSolverEmployeeRow)rowObject).Employee.Flags;

		// Get row index.
		int rowIndex = rowObject.Index;

		// Frozen drawing helper.
		bool isFrozen = false;

		// Create drawing visual.
		CellVisual dc = new CellVisual(rowIndex, columnIndex, 1);

		// Fill the drawing visual.
		IDrawingContext dc2 = dc.RenderOpen();

		// Calculate the y coordinate of the row.
		double rowY = ((ITableLayout)this.GetLayout()).GetColumnX(rowIndex);

		// Fixed days are frozen over their whole range.
		if (rowVisuals.FixedDays[columnIndex] != null)
		{
			if (rowVisuals.Frozen == null)
			{
				rowVisuals.Frozen = new bool[GetRosterDays().ColumnCount];
			}

			RosterDay dayRange = GetRosterDays().Days[columnIndex];
			int endCol = dayRange.FirstColumn + dayRange.GetColumnCount();
			for (int colIdx = dayRange.FirstColumn; colIdx < endCol; colIdx++)
			{
				// This writes into Frozen itself, not only into the drawing. All columns of a
				// fixed day stay frozen afterwards, which also blocks placement and fills there.
				rowVisuals.Frozen[colIdx] = true;
			}
		}

		// Frozen highlight
		if (rowVisuals.Frozen != null)
		{
			// Runs of frozen columns are drawn as one rectangle each. For example, if columns
			// 10..12 of a day are frozen, one rectangle spans from the left of column 10 to the
			// right of column 12. The −1 in width and height leaves the grid line visible.
			int rangeStart = 0;
			bool inRange = false;

			RosterDay dayRange = GetRosterDays().Days[columnIndex];
			int endColumn = dayRange.FirstColumn + dayRange.GetColumnCount();

			for (int dayColumnIndex = dayRange.FirstColumn; dayColumnIndex < endColumn; dayColumnIndex++)
			{
				if (rowVisuals.Frozen[dayColumnIndex])
				{
					if (!inRange)
					{
						rangeStart = dayColumnIndex;
						inRange = true;
					}
				}
				else if (inRange)
				{
					double theXFrom = this.GetLayout().GetRowTop(rangeStart);
					double xTo = this.GetLayout().GetRowTop(dayColumnIndex - 1) + this.GetLayout().RowHeight;

					SRect highlightRegion = new SRect(theXFrom, rowY, xTo - theXFrom - 1, this.GetLayout().ColumnWidth - 1);

					DrawingHelper.DrawRectangle(dc2, Theme.Current.FrozenBrush, (Pen)null, highlightRegion);
					isFrozen = true;
					inRange = false;
				}
			}

			// Final range extends to the end
			if (inRange)
			{
				double startX = this.GetLayout().GetRowTop(rangeStart);
				double endX = this.GetLayout().GetRowTop(endColumn - 1) + this.GetLayout().RowHeight;

				SRect highlightRegion = new SRect(startX, rowY, endX - startX - 1, this.GetLayout().ColumnWidth - 1);

				DrawingHelper.DrawRectangle(dc2, Theme.Current.FrozenBrush, (Pen)null, highlightRegion);
				isFrozen = true;
			}
		}

		// Check if there is a weekend margin.
		if (this.GetLayout().SeparatorAfter[columnIndex])
		{
			double left = this.GetLayout().GetSlotSpan(columnIndex).Item2;

			SRect weekendMargin = new SRect(left - GetLayout().SeparatorWidth, rowY, GetLayout().SeparatorWidth, GetLayout().ColumnWidth);

			DrawingHelper.DrawRectangle(dc2, Theme.Current.BetweenDaysBrush, (Pen)null, weekendMargin);

			// isFrozen here only records that something was drawn. The separator counts too, and a
			// visual with nothing drawn is not returned.
			isFrozen = true;
		}

		// Close drawing visual.
		dc2.Close();

		// Check if visual was used.
		if (isFrozen)
		{
			// Return visual.
			return dc;
		}

		// Return null.
		return null;
	}

	// Creates the visual for the given shift.
	protected override SplitCell CreateDragVisual(object shiftObject, bool isFixed, RowObject rowObject, bool drawTimeScale, bool drawShadow, int layer, bool isPreview)
	{
		ShiftRequirements shift = (ShiftRequirements)shiftObject;

		int rowIndex = ((ShiftSolverEmployeeRow)rowObject).Index;
		int dayIndex = GetDayIndex(GetLayout().GetSource().GetDays(), shift.StartColumn);

		// Get shape values.
		double left = GetLayout().GetRowTop(shift.StartColumn);
		double top = ((ITableLayout)GetLayout()).GetColumnX(rowIndex) + GetLayout().VerticalInset;
		double height = GetLayout().MinColumnWidth;

		SplitCell cell = new SplitCell(shift, isFixed, rowIndex, dayIndex, layer);

		IDrawingContext dc = cell.RenderOpen();

		double shiftLeft = left;

		GetLayout().GetSlotCenter(rowIndex);

		// Bounds cover the whole shift: its length times the column width, by MinColumnWidth high.
		cell.Bounds = new SRect(left, top, GetLayout().RowHeight * shift.Length, height);

		List<Segment> segments = new List<Segment>();

		int segmentEnd = -1;

		// Draw the start and end times above the shift.
		if (drawTimeScale)
		{
			int firstColumn = shift.StartColumn;
			int lastColumn = shift.StartColumn + shift.Length - 1;

			this.DrawTimeScale(firstColumn, lastColumn, dc, left, top);
		}

		double cornerTopLeft = GetLayout().RoundedCorners.TopLeft;
		double cornerTopRight = GetLayout().RoundedCorners.TopRight;
		double cornerBottomRight = GetLayout().RoundedCorners.BottomRight;
		double cornerBottomLeft = GetLayout().RoundedCorners.BottomLeft;

		// Draw every stretch.
		for (int i = 0; i < shift.Stretches.Count; i++)
		{
			ActivityStretch stretch = shift.Stretches[i];

			// Only the first stretch keeps the left rounded corners and only the last keeps the
			// right ones. Inner stretches are drawn as plain rectangles, so the shift reads as one
			// rounded block.
			SCornerRadius corners = new SCornerRadius(cornerTopLeft, cornerTopRight, cornerBottomRight, cornerBottomLeft);

			bool isFirst = true;
			bool isLast = true;

			if (i > 0)
			{
				isFirst = false;
				corners.TopLeft = 0;
				corners.BottomLeft = 0;
			}

			if (i + 1 < shift.Stretches.Count)
			{
				isLast = false;
				corners.TopRight = 0;
				corners.BottomRight = 0;
			}

			bool isInner = !isFirst && !isLast;

			double stretchWidth = GetLayout().RowHeight * stretch.Length;

			SRect stretchRect = new SRect(left, top, stretchWidth, height);

			Segment.SegmentKind kind = Segment.SegmentKind.Middle;

			if (i == 0)
			{
				kind = Segment.SegmentKind.Start;
			}

			// Each segment stores the pixel offset of a boundary from the shift start and the
			// shift-relative index of the last column before it. For stretches of 3 and 2 columns
			// of width w this gives (Start, 0, −1), (Middle, 3w, 2) and (End, 5w, 4).
			// IsOverDragHandle relies on that index.
			segments.Add(new Segment(kind, left - shiftLeft, segmentEnd));

			segmentEnd += stretch.Length;

			Activity activity = GetLayout().GetSource().GetDays().GetActivity(stretch.ActivityIndex);

			SBrush brush = activityBrushes[stretch.ActivityIndex];

			// Draw stretch background.
			if (isInner)
			{
				DrawingHelper.DrawRectangle(dc, brush, (Pen)null, stretchRect);
			}
			else
			{
				DrawingHelper.DrawRoundedRectangle(dc, brush, (Pen)null, stretchRect, corners);
			}

			// The first shine band is drawn before the text and the second, thinner one after, so
			// the second overlays the text.
			stretchRect.Height = stretchRect.Height / 2.5;

			if (isInner)
			{
				DrawingHelper.DrawRectangle(dc, Theme.Current.ShiftOverlayBrush, (Pen)null, stretchRect);
			}
			else
			{
				DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShiftOverlayBrush, (Pen)null, stretchRect, corners);
			}

			// Draw activity name.
			double textWidth = stretchWidth - (GetLayout().BorderWidth + GetLayout().BorderWidth);

			SimpleFormattedText text = new SimpleFormattedText(activity.Name, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, GetLayout().HeaderIndent, textWidth, SimpleTextTrimming.None, 1, false);

			// The name is drawn only when the formatted text has glyphs.
			if (text.GlyphIndexes.Length != 0)
			{
				double textTop = (GetLayout().MinColumnWidth - text.Height) / 2;
				double textLeft = (stretchWidth - text.Width) / 2;

				DrawingHelper.DrawText(dc, text, SBrushes.Black, new SPoint(left + textLeft, top + textTop));
			}

			stretchRect.Height = stretchRect.Height / 2.5;

			if (isInner)
			{
				DrawingHelper.DrawRectangle(dc, Theme.Current.ShiftOverlayBrush, (Pen)null, stretchRect);
			}
			else
			{
				DrawingHelper.DrawRoundedRectangle(dc, Theme.Current.ShiftOverlayBrush, (Pen)null, stretchRect, corners);
			}

			// Move left to next stretch.
			left += stretch.Length * GetLayout().RowHeight;
		}

		dc.Close();

		segments.Add(new Segment(Segment.SegmentKind.End, left - shiftLeft, segmentEnd));

		cell.Segments = segments.ToArray();

		// Create shadow.
		if (drawShadow)
		{
			CellVisual shadow = new CellVisual(cell.RowIndex, cell.ColumnIndex, 2);

			IDrawingContext shadowDc = shadow.RenderOpen();

			// The shadow is inset 1 px on each side from the whole shift.
			SRect shadowRect = new SRect(shiftLeft + 1, top + 1, left - shiftLeft - 2, height - 2);

			DrawingHelper.AddDropShadow(shadow, SColors.Black, 4, 0.4);

			DrawingHelper.DrawRoundedRectangle(shadowDc, SBrushes.Black, (Pen)null, shadowRect, GetLayout().RoundedCorners);

			shadowDc.Close();

			// The shadow is kept as Anchor so that IsOverResizeHandle moves it along with the
			// shift.
			cell.Anchor = shadow;
		}

		return cell;
	}

	// Draws the start time, end time and duration above the given column range.
	private void DrawTimeScale(int firstColumn, int lastColumn, IDrawingContext dc, double left, double top)
	{
		int columnCount = lastColumn - firstColumn + 1;

		string startText = GetLayout().SlotStarts[firstColumn].ToString("HH:mm");
		// The end time is the start of the last slot plus one slot length. With 15-minute slots
		// and a last slot at 16:45 it shows 17:00.
		string endText = GetLayout().SlotStarts[lastColumn].AddMinutes(GetLayout().GetSource().GetDays().SlotMinutes).ToString("HH:mm");

		// Draw start time.
		SimpleFormattedText startLabel = new SimpleFormattedText(startText, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, timeFontSize);

		double startWidth = startLabel.Width;
		double labelTop = top - 15;

		// Both time labels are centred on the shift's left and right edges.
		SPoint startPoint = new SPoint(left - startWidth / 2, labelTop);

		double startRight = startPoint.X + startWidth;

		DrawingHelper.DrawText(dc, startLabel, Theme.Current.ForegroundBrush, startPoint);

		// Draw end time if there is room.
		SimpleFormattedText endLabel = new SimpleFormattedText(endText, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, timeFontSize);

		double endWidth = endLabel.Width;
		double right = left + columnCount * GetLayout().RowHeight;

		SPoint endPoint = new SPoint(right - endWidth / 2, labelTop);

		// The end label is drawn only if it clears the start label by more than 2 px.
		if (endPoint.X - 2 > startRight)
		{
			DrawingHelper.DrawText(dc, endLabel, Theme.Current.ForegroundBrush, endPoint);
		}

		// Draw duration between the times if there is room.
		SimpleFormattedText durationLabel = new SimpleFormattedText(this.FormatSlots(columnCount), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, durationFontSize);

		double durationWidth = durationLabel.Width;
		double endLeft = endPoint.X;
		// The duration label is centred in the gap between the two time labels. Lines fill the
		// space on either side, leaving 3 px clear of each label.
		double durationLeft = (endLeft - startRight - durationWidth) / 2 + startRight;

		if (durationLeft - 2 > startRight)
		{
			double durationTop = labelTop + 1;

			DrawingHelper.DrawText(dc, durationLabel, Theme.Current.ForegroundBrush, new SPoint(durationLeft, durationTop));

			double lineY = top - 7;
			double gap = 3;

			DrawingHelper.DrawLine(dc, Theme.Current.ShiftScalePen, new SPoint(startRight + gap, lineY), new SPoint(durationLeft - gap, lineY));

			double lineStart = durationLeft + durationLabel.Width + gap;
			double lineEnd = endLeft - gap;

			DrawingHelper.DrawLine(dc, Theme.Current.ShiftScalePen, new SPoint(lineStart, lineY), new SPoint(lineEnd, lineY));
		}
	}

	// Creates the duration scale below the stretches of the shift.
	private TileVisual CreateStretchScale(ShiftRequirements shift, int rowIndex)
	{
		// Get left coordinate of shift.
		double shiftLeft = this.GetLayout().GetRowTop(shift.StartColumn);

		// Get top coordinate of shift.
		double topOfRow = ((ITableLayout)this.GetLayout()).GetColumnX(rowIndex);
		double shiftTop = topOfRow + GetLayout().VerticalInset;

		// Create visual for tile.
		TileVisual visual = new TileVisual(3);

		// Add visual to canvas.
		IDrawingContext dc = visual.RenderOpen();

		// Draw scale and labels for every stretch.
		for (int i = 0; i < shift.Stretches.Count; i++)
		{
			// Get current stretch.
			ActivityStretch taskStretch = shift.Stretches[i];

			// Calculate width.
			double stretchWidth = this.GetLayout().RowHeight * taskStretch.Length;

			// Calculate coordinates.
			double stretchLeftEndPoints = shiftLeft;
			double upperEndpoint = shiftTop + GetLayout().MinColumnWidth + 4;
			// Tick marks span 8 px, starting 4 px below the shift.
			double lowerEndpoints = upperEndpoint + 8; // Height of the taskstretch rectangle separation

			Pen spen = Theme.Current.ShiftScalePen;

			// Draw left scale line.
			DrawingHelper.DrawLine(dc, spen, new SPoint(stretchLeftEndPoints, upperEndpoint), new SPoint(stretchLeftEndPoints, lowerEndpoints));

			// Check if last stretch.
			if (i == shift.Stretches.Count - 1)
			{
				// Draw right scale line.
				double stretchRightEndPoints = shiftLeft + taskStretch.Length * GetLayout().RowHeight;

				DrawingHelper.DrawLine(dc, spen, new SPoint(stretchRightEndPoints, upperEndpoint), new SPoint(stretchRightEndPoints, lowerEndpoints));
			}

			// Draw label.
			SimpleFormattedText text = new SimpleFormattedText(this.FormatSlots(taskStretch.Length), Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, durationFontSize);

			double labelLeft = stretchLeftEndPoints - 1 + (stretchWidth - text.Width) / 2;
			double labelTop = shiftTop + GetLayout().MinColumnWidth + 3;

			DrawingHelper.DrawText(dc, text, Theme.Current.ForegroundBrush, new SPoint(labelLeft, labelTop));

			// Draw horizontal lines.
			double interLabelSepY = labelTop + text.Height / 2;
			double interLabelSepEndPointsIn = 3;

			// From current label left to left tile side
			DrawingHelper.DrawLine(dc, spen, new SPoint(stretchLeftEndPoints, interLabelSepY), new SPoint(labelLeft - interLabelSepEndPointsIn, interLabelSepY));

			// From current label right to next stretch left tile side or to end of shift.
			double lineStart = labelLeft + text.Width + interLabelSepEndPointsIn;
			double lineEnd = shiftLeft + taskStretch.Length * GetLayout().RowHeight;

			DrawingHelper.DrawLine(dc, spen, new SPoint(lineStart, interLabelSepY), new SPoint(lineEnd, interLabelSepY));

			// Move left to current stretch.
			shiftLeft = shiftLeft + taskStretch.Length * GetLayout().RowHeight;
		}

		// Close drawing visual.
		dc.Close();

		// Return visual.
		return visual;
	}

	// Gets the time amount as string in hours/minutes.
	private string FormatSlots(int timeAmount)
	{
		// This converts a slot count to minutes. With 15-minute slots, 6 slots give "1h 30", 8
		// give "2h" and 3 give "45". Minutes carry no unit, and 0 gives "0".
		int time = timeAmount * GetLayout().GetSource().GetDays().SlotMinutes;

		int hours = time / 60;
		int minutes = time % 60;

		// Create strings.
		if(hours > 0)
		{
			if (minutes > 0)
			{
				return hours.ToString() + "h " + minutes.ToString();
			}
			else
			{
				return hours.ToString() + "h";
			}
		}
		else
		{
			return minutes.ToString();
		}

	}

	// Assigns the given activity to the selected area.
	internal void AssignActivityToSelection(Activity task)
	{
		// Check if existing selection box.
		if (!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null || !(SelectionBoxManager.Current.Box is TableSelectionBox selBox) || selBox.Rows == null || selBox.Rows.Count == 0)
		{
			// Return.
			return;
		}

		// Remove selection box.
		SelectionBoxManager.Current.RemoveSelectionBox();

		// For each row.
		int firstInvalidColumnMinIndex = selBox.FirstColumn;
		int lastInvalidColumnMaxIndex = selBox.LastColumn;

		RosterDays allShiftPatterns = GetLayout().GetSource().GetDays();

		foreach (int rowIndex in selBox.Rows)
		{
			// Get container for employee.
			RuleSet rRow = ((ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(rowIndex)).Employee;

			// From the start of the selection box extend left over the assigned columns of the same day.
			int columnsIterator = selBox.FirstColumn;

			while (columnsIterator - 1 >= 0)
			{
				int columnIndex = columnsIterator - 1;

				// Check not valid
				if (rRow.ColumnActivities[columnIndex] == rRow.GetDataSet().UnassignedIndex || (rRow.Flags.Frozen != null && rRow.Flags.Frozen[columnIndex]))
					break;

				// Current column index
				int dayIndex = GetDayIndex(allShiftPatterns, columnIndex);

				RosterDay containingDay = allShiftPatterns.Days[dayIndex];

				// Stop if the column does not belong to the day anymore
				if (columnsIterator >= containingDay.EndColumn)
					break;

				columnsIterator = columnIndex;
			}

			// Repeat same as above but to the right
			int colIter = selBox.LastColumn;

			while (colIter + 1 < allShiftPatterns.ColumnCount)
			{
				int columnIndex = colIter + 1;

				if (rRow.ColumnActivities[columnIndex] == rRow.GetDataSet().UnassignedIndex || (rRow.Flags.Frozen != null && rRow.Flags.Frozen[columnIndex]))
					break;

				// Current column
				int dayIndex = GetDayIndex(allShiftPatterns, colIter);

				// Stop if the column does not belong to the day anymore.
				RosterDay containingDay = allShiftPatterns.Days[dayIndex];
				if (columnIndex >= containingDay.EndColumn)
					break;

				colIter = columnIndex;
			}

			// Check whether there is any work impossible slot to work for the selected employee.
			// If work impossible slots are found, skip the whole row
			bool containsFrozen = false;

			if (rRow.Flags.Frozen != null)
				for (int colu = columnsIterator; colu <= colIter; colu++)
				{
					if (rRow.Flags.Frozen[colu] == true)
					{
						containsFrozen = true;
						break;
					}
				}

			// If any frozen column falls in the widened range, the whole row is left unchanged,
			// including the selected columns.
			if (containsFrozen)
				continue;

			// The redraw range grows to cover the widened columns of every changed row.
			if (columnsIterator < firstInvalidColumnMinIndex)
			{
				firstInvalidColumnMinIndex = columnsIterator;
			}

			if (colIter > lastInvalidColumnMaxIndex)
			{
				lastInvalidColumnMaxIndex = colIter;
			}

			int[] newTasksField = new int[colIter - columnsIterator + 1];

			// Set activities.
			for (int i = columnsIterator; i <= colIter; i++)
			{
				if (i < selBox.FirstColumn || i > selBox.LastColumn)
				{
					newTasksField[i - columnsIterator] = rRow.ColumnActivities[i];
				}
				else
				{
					newTasksField[i - columnsIterator] = task.Index;
				}
			}

			List<ShiftSlot> newShiftsCol = new List<ShiftSlot>();

			// Compute the indicies of the whole shift.
			int dayShiftStartIdx = GetDayIndex(allShiftPatterns, columnsIterator);
			int dayShiftEndIdx = GetDayIndex(allShiftPatterns, colIter);

			// for every shift starting from the startDayIndex until the endDayIndex
			for (int dayIndex = dayShiftStartIdx; dayIndex <= dayShiftEndIdx; dayIndex++)
			{
				// get the shift at the given dayIndex
				Assignment selectedDaySlot = rRow.DayAssignments[dayIndex];
				if (selectedDaySlot != null)
				{
					for (int j = 0; j < selectedDaySlot.Shifts.Count; j++)
					{
						ShiftRequirements shift = selectedDaySlot.Shifts[j];

						// Check whether the shifts are in the selected range.
						if (shift.StartColumn >= columnsIterator && shift.StartColumn <= colIter)
						{
							newShiftsCol.Add(new ShiftSlot(dayIndex, shift));
						}
					}
				}
			}

			// Remove the shifts in the range.
			for (int j = 0; j < newShiftsCol.Count; j++)
			{
				ShiftSlot slot = newShiftsCol[j];
				ShiftRequirements shift = slot.Requirements;

				// The columns must be cleared before the shift record is removed, because
				// ClearStretches reads the shift's stretches.
				this.ClearStretches(shift.Stretches, shift.StartColumn, rRow, slot.SlotIndex);

				RemoveShift(rRow, slot.SlotIndex, shift.StartColumn);
			}

			// Insert the new shift.
			this.ApplyActivities(newTasksField, columnsIterator, rRow, dayShiftStartIdx);

			InsertShift(rRow, dayShiftStartIdx, columnsIterator, newTasksField);

			// Every day the widened range touched is rebalanced, then the row is updated over
			// those days once.
			for (int ridx = dayShiftStartIdx; ridx <= dayShiftEndIdx; ++ridx)
			{
				SolverAdapter.RebalanceRow(rRow, ridx);
			}

			rRow.UpdateRange(dayShiftStartIdx, dayShiftEndIdx, true);
		}

		// Reset rows.
		this.RebuildTiles();

		// Draw labels.
		this.CommitChange(firstInvalidColumnMinIndex, lastInvalidColumnMaxIndex, selBox.Rows, ((ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(selBox.Rows[0])).Employee);
	}

	// Clearing task assignment.
	internal void TableContext()
	{
		// Check if existing selection box.
		if (!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null || !(SelectionBoxManager.Current.Box is TableSelectionBox selBox) || selBox.Rows == null || selBox.Rows.Count == 0)
		{
			// Return.
			return;
		}

		// Remove selection box.
		SelectionBoxManager.Current.RemoveSelectionBox();

		// For each row.
		int firstInvalidColumnIndexMin = selBox.FirstColumn;
		int lastInvalidColumnMaxIndex = selBox.LastColumn;

		RosterDays allShiftPatterns = GetLayout().GetSource().GetDays();

		foreach (int rowIndex in selBox.Rows)
		{
			// Get container for employee.
			RuleSet rRow = ((ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(rowIndex)).Employee;

			// Find range.
			// From the start of the selection box extend left while the shift is continuous.
			int columnIndex = selBox.FirstColumn;

			while (columnIndex - 1 >= 0)
			{
				int previousColumn = columnIndex - 1;

				// Check not continuous.
				if (rRow.ColumnActivities[previousColumn] == rRow.GetDataSet().UnassignedIndex || rRow.ColumnActivities[columnIndex] == rRow.GetDataSet().UnassignedIndex || (rRow.Flags.Frozen != null && rRow.Flags.Frozen[previousColumn]))
					break;

				// Current column index
				int dayIndex = GetDayIndex(allShiftPatterns, previousColumn);
				RosterDay containingDay = allShiftPatterns.Days[dayIndex];

				// break if the column does not belong to the day anymore
				if (columnIndex >= containingDay.EndColumn)
					break;

				columnIndex = previousColumn;
			}

			// From the end of the selection box extend right while the shift is continuous.
			int colIter = selBox.LastColumn;

			while (colIter + 1 < allShiftPatterns.ColumnCount)
			{
				int nextColumn = colIter + 1;

				// Check not continuous.
				if (rRow.ColumnActivities[nextColumn] == rRow.GetDataSet().UnassignedIndex || rRow.ColumnActivities[colIter] == rRow.GetDataSet().UnassignedIndex || (rRow.Flags.Frozen != null && rRow.Flags.Frozen[nextColumn]))
					break;

				// Current column index
				int dayIndex = GetDayIndex(allShiftPatterns, colIter);
				RosterDay containingDay = allShiftPatterns.Days[dayIndex];

				// break if the column does not belong to the day anymore
				if (nextColumn >= containingDay.EndColumn)
					break;

				colIter = nextColumn;
			}

			// Check whether there is any work impossible slot to work for the selected employee.
			// If work impossible slots are found, skip the whole row
			bool containsFrozen = false;

			if (rRow.Flags.Frozen != null)
				for (int j = columnIndex; j <= colIter; j++)
				{
					if (rRow.Flags.Frozen[j] == true)
					{
						containsFrozen = true;
						break;
					}
				}

			if (containsFrozen)
				continue;

			if (columnIndex < firstInvalidColumnIndexMin)
			{
				firstInvalidColumnIndexMin = columnIndex;
			}

			if (colIter > lastInvalidColumnMaxIndex)
			{
				lastInvalidColumnMaxIndex = colIter;
			}

			int[] fillers = null;
			int[] tasksLeftOvers = null;

			// Find values.
			if (columnIndex != selBox.FirstColumn)
			{
				// This keeps the part left of the selection. For a shift on columns 10..17 with
				// columns 13..14 selected, fillers are columns 10..12 and leftovers are 15..17.
				fillers = new int[selBox.FirstColumn - columnIndex];

				for (int i = columnIndex; i < selBox.FirstColumn; i++)
				{
					fillers[i - columnIndex] = rRow.ColumnActivities[i];
				}
			}

			if (colIter != selBox.LastColumn)
			{
				tasksLeftOvers = new int[colIter - selBox.LastColumn];

				int nCopied = 0;

				for (int i = selBox.LastColumn + 1; i <= colIter; ++i)
				{
					tasksLeftOvers[nCopied] = rRow.ColumnActivities[i];
					nCopied++;
				}
			}

			List<ShiftSlot> newShiftsCol = new List<ShiftSlot>();

			// Compute the indicies of the whole range.
			int dayShiftStartIdx = GetDayIndex(allShiftPatterns, columnIndex);
			int dayShiftEndIdx = GetDayIndex(allShiftPatterns, colIter);

			// for every shift starting from the startDayIndex until the endDayIndex
			for (int dayIndex = dayShiftStartIdx; dayIndex <= dayShiftEndIdx; dayIndex++)
			{
				// get the shift at the given dayIndex
				Assignment selectedDaySlot = rRow.DayAssignments[dayIndex];
				if (selectedDaySlot != null)
				{
					for (int j = 0; j < selectedDaySlot.Shifts.Count; j++)
					{
						ShiftRequirements shift = selectedDaySlot.Shifts[j];

						// Check whether the shifts are in the selected range.
						if (shift.StartColumn >= columnIndex && shift.StartColumn <= colIter)
						{
							newShiftsCol.Add(new ShiftSlot(dayIndex, shift));
						}
					}
				}
			}

			// Remove the shifts in the range.
			for (int j = 0; j < newShiftsCol.Count; j++)
			{
				ShiftSlot shiftEq = newShiftsCol[j];
				ShiftRequirements shift = shiftEq.Requirements;

				this.ClearStretches(shift.Stretches, shift.StartColumn, rRow, shiftEq.SlotIndex);

				RemoveShift(rRow, shiftEq.SlotIndex, shift.StartColumn);
			}

			// Re-insert the parts outside the selection.
			int leftOverDayIdx = dayShiftStartIdx;

			if (fillers != null)
			{
				int start = columnIndex;

				this.ApplyActivities(fillers, start, rRow, dayShiftStartIdx);

				InsertShift(rRow, dayShiftStartIdx, start, fillers);
			}

			if (tasksLeftOvers != null)
			{
				// The right-hand part may lie in a later day than the start, so its day index is
				// computed from its own first column.
				int startColumn = selBox.LastColumn + 1;

				leftOverDayIdx = GetDayIndex(allShiftPatterns, startColumn);

				this.ApplyActivities(tasksLeftOvers, startColumn, rRow, leftOverDayIdx);

				InsertShift(rRow, leftOverDayIdx, startColumn, tasksLeftOvers);
			}

			for (int i = dayShiftStartIdx; i <= dayShiftEndIdx; i++)
			{
				SolverAdapter.RebalanceRow(rRow, i);
			}

			rRow.UpdateRange(dayShiftStartIdx, dayShiftEndIdx, true);
		}

		// Reset rows.
		this.RebuildTiles();

		// Draw labels.
		this.CommitChange(firstInvalidColumnIndexMin, lastInvalidColumnMaxIndex, selBox.Rows, ((ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(selBox.Rows[0])).Employee);
	}

	// Freezes the selected area.
	internal override void ResetVisualState()
	{
		// Check if existing selection box.
		if (!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null || !(SelectionBoxManager.Current.Box is TableSelectionBox selBox) || selBox.Rows == null || selBox.Rows.Count == 0)
		{
			// Return.
			return;
		}

		// Remove selection box.
		SelectionBoxManager.Current.RemoveSelectionBox();

		// Get selection data.
		int firstColumn = selBox.FirstColumn;

		int lastColumn = selBox.LastColumn;

		RosterDays rosteringPeriod = GetLayout().GetSource().GetDays();

		// Enumerate all valid rows.
		foreach (int index in selBox.Rows)
		{
			// Get data row.
			ShiftSolverEmployeeRow dataRow = (ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(index);

			// Get table row.
			RuleSet tableRow = dataRow.Employee;

			// Loop through the row tiles
			for (int i = 0; i < tableRow.DayAssignments.Length; i++)
			{
				Assignment shift = tableRow.DayAssignments[i];

				// Figure out if the shift is relevant for this modification.
				if (shift != null && tableRow.Flags.FixedDays[i] == null && ((shift.GetStartColumn() + shift.GetColumnCount() - 1) >= firstColumn) && (shift.GetStartColumn() <= lastColumn))
				{
					SolverAdapter.AssignEmployee(tableRow, shift, i);
				}
			}

			// Set work impossible.
			if (tableRow.Flags.Frozen == null)
			{
				tableRow.Flags.Frozen = new bool[rosteringPeriod.ColumnCount];
			}

			for (int i = firstColumn; i <= lastColumn; i++)
			{
				tableRow.Flags.Frozen[i] = true;
			}

			// Redo rows.
			OnTileRefresh(dataRow.Index);
		}

	}

	// Unfreezes the selected area.
	internal override void RedrawVisuals()
	{
		// Check if existing selection box.
		if (!SelectionBoxManager.Current.IsVisible || SelectionBoxManager.Current.Box == null || !(SelectionBoxManager.Current.Box is TableSelectionBox selBox) || selBox.Rows == null || selBox.Rows.Count == 0)
		{
			// Return.
			return;
		}

		// Remove selection box.
		SelectionBoxManager.Current.RemoveSelectionBox();

		// Get selection data.
		int firstColumn = selBox.FirstColumn;

		int lastColumn = selBox.LastColumn;

		RosterDays rosteringPeriod = GetLayout().GetSource().GetDays();

		// Enumerate all valid rows.
		foreach (int index in selBox.Rows)
		{
			// Get data row.
			ShiftSolverEmployeeRow dataRow = (ShiftSolverEmployeeRow)((ITableLayout)this.GetLayout()).GetRowByIndex(index);

			// Get table row.
			RuleSet tableRow = dataRow.Employee;

			// Loop through the row tiles
			for (int i = 0; i < tableRow.DayAssignments.Length; ++i)
			{
				Assignment shift = tableRow.DayAssignments[i];

				// Figure out if the shift is relevant for this modification.
				if (shift != null && tableRow.Flags.FixedDays[i] != null && ((shift.GetStartColumn() + shift.GetColumnCount() - 1) >= firstColumn) && (shift.GetStartColumn() <= lastColumn))
				{
					SolverAdapter.UnassignEmployee(tableRow, shift, i);
				}
			}

			// Set work possible.
			if (tableRow.Flags.Frozen == null)
			{
				tableRow.Flags.Frozen = new bool[rosteringPeriod.ColumnCount];
			}

			for (int i = firstColumn; i <= lastColumn; ++i)
			{
				tableRow.Flags.Frozen[i] = false;
			}

			// Redo rows.
			OnTileRefresh(dataRow.Index);
		}
	}

	// Returns the shift visuals for the given row and day.
	protected override List<SplitCell> GetCellItems(RowObject rowObject, int columnIndex)
	{
		ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)rowObject;

		RuleSet rowShifts = row.Employee;

		// Create list.
		List<SplitCell> shifts = new List<SplitCell>();

		// Find shift.
		Assignment dayShifts = rowShifts.DayAssignments[columnIndex];

		if (dayShifts != null)
		{
			// Shifts on fixed days are drawn without a shadow.
			bool isFixed = rowShifts.Flags.FixedDays[columnIndex] != null;

			foreach (ShiftRequirements shst in dayShifts.Shifts)
			{
				SplitCell shiftVisual = this.CreateDragVisual(shst, isFixed, row, true, !isFixed, 2, false);

				shifts.Add(shiftVisual);
			}
		}

		// Return shifts.
		return shifts;
	}

	// Returns the violation markers for the given row and day.
	protected override List<LabeledCell> GetCellLabels(RowObject rowObject, int columnIndex)
	{
		ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)rowObject;

		RuleSet rosteringRow = row.Employee;

		// Create list.
		List<LabeledCell> avatars = new List<LabeledCell>();

		// Find shift.
		Assignment shiftsForColumn = rosteringRow.DayAssignments[columnIndex];

		// Does the shift exist?
		if (shiftsForColumn != null)
		{
			// For every shift.
			for (int i = 0; i < shiftsForColumn.Shifts.Count; ++i)
			{
				// Get marker.
				LabeledCell avatar = this.CreateViolationMarker(shiftsForColumn, row, i);

				// Check if marker exists.
				if (avatar != null)
				{
					// Add to list.
					avatars.Add(avatar);
				}
			}
		}

		// Return markers.
		return avatars;
	}

	// Redraws the grid and records the change.
	private void CommitChange(int start, int next, List<int> all, RuleSet undoRecovery)
	{
		owner.EmployeeTable.Body.RedrawCanvas();

		this.owner.Panel.Window.SetActiveView(this.owner.Panel.GetSolver());

		this.owner.Panel.Window.MainPanel.Refresh();

		// Only the given row is shown in the constraints panel.
		this.owner.Panel.DataPanel.ShowItem(undoRecovery, true);
	}

	private LabeledCell CreateViolationMarker(Assignment shift, ShiftSolverEmployeeRow row, int index)
	{
		// Validate.
		Header validity = ValidateShift(shift, row.Employee, index);

		if (validity == null)
		{
			return null;
		}

		ShiftRequirements stretch = shift.Shifts[index];

		int rowIndex = row.Index;

		double rowY = ((ITableLayout)GetLayout()).GetColumnX(rowIndex);

		// Span must be the shift's start column, because FindLabel finds the popup text by it.
		LabeledCell gridElement = new LabeledCell(validity.Title, stretch.StartColumn, row.Index, shift.DayIndex, 2);

		// Create error indicator.
		IDrawingContext dc = gridElement.RenderOpen();

		// Get shape values.
		double left = GetLayout().GetRowTop(stretch.StartColumn);
		double top = rowY + 8;
		double width = stretch.Length * GetLayout().RowHeight;
		double height = GetLayout().ColumnWidth - 16;

		SPoint bottomRight = new SPoint(left + width, top + height);
		SPoint bottomLeft = new SPoint(left, top + height);

		// Draw error indicator.
		Pen pen = validity.Kind == Header.HeaderKind.Large ? Theme.Current.ViolationHighlightPenTasksView : Theme.Current.WarningHighlightPenTasksView;

		DrawingHelper.DrawLine(dc, pen, bottomRight, bottomLeft);

		// Close context.
		dc.Close();

		return gridElement;
	}

	/// <summary>
	/// The redraw range runs from the earlier start to the later end of the old and new ranges. An
	/// old shift at 10..15 moved to 12..17 gives 10..17.
	/// </summary>
	private void CommitMove(int taskCodeIndex, int colCount, RowObject employeeRowObject, int newStartColumn, int newColCount, RowObject additionalRow)
	{
		int minColumn;
		if (taskCodeIndex < newStartColumn)
		{
			minColumn = taskCodeIndex;
		} else
		{
			minColumn = newStartColumn;
		}

		int start = taskCodeIndex + colCount - 1;
		int next = newStartColumn + newColCount - 1;

		int maxColumn;

		if (start > next)
		{
			maxColumn = start;
		} else
		{
			maxColumn = next;
		}

		List<int> all = new List<int>(2) { additionalRow.Index };

		// A move within one row lists that row once.
		if (employeeRowObject != additionalRow)
		{
			all.Add(employeeRowObject.Index);
		}

		this.CommitChange(minColumn, maxColumn, all, ((ShiftSolverEmployeeRow)additionalRow).Employee);
	}

	protected override void SetStatusText(int columnIndex) => owner.Panel.Window.SetStatusText(GetLayout().SlotStarts[columnIndex].ToString());

	internal override void ClearDragState()
	{
		// Validate the solution.
		SolverAdapter.ValidateSolution(owner.Panel.GetSolver());

		owner.Panel.RefreshContent();
	}

	/// <summary>
	/// This removes the hit shift from its row and clears the hover scale and popup that belonged
	/// to it.
	/// </summary>
	internal void CancelDrag()
	{
		ShiftRequirements shift = (ShiftRequirements)this.HitItem.Content;

		ShiftSolverEmployeeRow employeeRow = this.owner.Panel.Rows[this.HitItem.RowIndex];
		RuleSet rosteringRow = employeeRow.Employee;

		int dayIndex = GetDayIndex(rosteringRow.GetDataSet().GetDays(), shift.StartColumn);

		// Remove the shift.
		this.ClearStretches(shift.Stretches, shift.StartColumn, rosteringRow, dayIndex);

		RemoveShift(rosteringRow, dayIndex, shift.StartColumn);

		// Cleanup.
		SolverAdapter.RebalanceRow(rosteringRow, dayIndex);

		rosteringRow.UpdateRange(dayIndex, dayIndex, true);

		// Redraw.
		this.RebuildTiles();

		// Redo rows.
		List<int> rows = new List<int>(1) { employeeRow.Index };

		// The redraw range is the removed shift's own columns.
		this.CommitChange(shift.StartColumn, shift.StartColumn + shift.Length - 1, rows, rosteringRow);

		// Reset shift visuals.
		this.HitItem = null;
		this.ClearHoverState();
		this.HidePopup();
	}

	// Checks and activates the split point under the given point.
	protected override Segment CreateResizeHandle(SPoint point, SplitCell shift)
	{
		// Find splitter under point.
		double relativeX = point.X - shift.ReadLeft;

		// Each boundary has a hit zone of ±5 px. The first match in segment order wins, so where
		// stretches are under 10 px wide the earlier boundary is taken.
		for (int i = 0; i < shift.Segments.Length; i++)
		{
			// Get splitter.
			Segment splitter = shift.Segments[i];

			// Check if point is over splitter margin.
			if (relativeX >= (splitter.Offset - 5) && relativeX <= (splitter.Offset + 5))
			{
				// Return splitter.
				return splitter;
			}
		}

		// Could not find any splitter.
		return null;
	}

	// Moves a shift from its old day and row to a new one.
	private static ShiftSlot MoveShift(
		int oldStartColumn,
		int oldDayIndex,
		RuleSet oldRow,
		int newStartColumn,
		int newDayIndex,
		int[] newTasks,
		RuleSet newRow)
	{
		// Invalidate old shift.
		RemoveShift(oldRow, oldDayIndex, oldStartColumn);

		// The old shift is removed before the new one is inserted. A move within the same day and
		// row then never leaves both copies in the day's list.
		ShiftRequirements shiftSequence = InsertShift(newRow, newDayIndex, newStartColumn, newTasks);

		// Calculate row heights and conflicts.
		SolverAdapter.RebalanceRow(oldRow, oldDayIndex);

		oldRow.UpdateRange(oldDayIndex, oldDayIndex, true);

		// The new day is rebalanced only when it differs from the old one, so the same day is not
		// rebalanced twice.
		if (oldRow != newRow || newDayIndex != oldDayIndex)
		{
			// Update conflicts and heights on new row.
			SolverAdapter.RebalanceRow(newRow, newDayIndex);

			newRow.UpdateRange(newDayIndex, newDayIndex, true);
		}

		return new ShiftSlot(newDayIndex, shiftSequence);
	}

	/// <summary>
	/// Inserts a shift into a day's assignment and keeps the day's shifts sorted by StartColumn.
	/// ValidateShift relies on that order to find the previous and next shift.
	/// </summary>
	private static ShiftRequirements InsertShift(RuleSet rosteringRow, int startIdx, int startColumnIdx, int[] newShift)
	{
		RowFlagSet rowValidity = rosteringRow.Flags;
		RosterDays allShiftPatterns = rowValidity.Days;

		// Get indicies.
		int unassignedTaskIdx = allShiftPatterns.Unassigned.Index;

		// Create shift.
		ShiftRequirements shiftSequence = new ShiftRequirements(startColumnIdx, newShift.Length, 0);

		// Find tasks.
		shiftSequence.Fill(newShift, 0, newShift.Length, unassignedTaskIdx);

		// Insert newly generated range.
		List<ShiftRequirements> currSplitTSeq = new List<ShiftRequirements>();

		Assignment tasks = rosteringRow.DayAssignments[startIdx];

		// Insert if current shift is unassigned
		if (tasks == null || tasks.Shifts.Count == 0)
		{
			currSplitTSeq.Add(shiftSequence);
		}
		else
		{
			bool insertAt = false;

			for(int i = 0; i < tasks.Shifts.Count; ++i)
			{
				ShiftRequirements insertCurrTask = tasks.Shifts[i];

				// Check if need to insert the new stretches before this.
				if (!insertAt && shiftSequence.StartColumn <= insertCurrTask.StartColumn)
				{
					currSplitTSeq.Add(shiftSequence);

					insertAt = true;
				}

				currSplitTSeq.Add(insertCurrTask);
			}

			// Add new range if it is not added yet (rightmost)
			if (insertAt == false)
			{
				currSplitTSeq.Add(shiftSequence);
			}
		}

		// Initialize all tasks list.
		Assignment allTasks = Assignment.Create(currSplitTSeq, startIdx, allShiftPatterns);

		global::BreakPatterns.BreakPatternMatcher.Matches(rosteringRow, allTasks.DayIndex, shiftSequence, unassignedTaskIdx, true, allTasks.State != AssignmentState.Open);

		// Update row.
		rosteringRow.DayAssignments[startIdx] = allTasks;

		// Return shift.
		return shiftSequence;
	}


	// Removes the shift starting at the given column from the given day of the row.
	private static void RemoveShift(RuleSet rowObject, int dayIndex, int startSplitIdx)
	{
		Assignment tasks = rowObject.DayAssignments[dayIndex];

		// Nothing to remove.
		if (tasks == null)
		{
			// Return.
			return;
		}

		// Remove the whole assignment if it holds a single shift.
		if (tasks.Shifts.Count == 1)
		{
			// Remove all tasks.
			rowObject.DayAssignments[dayIndex] = null;

			// Return.
			return;
		}

		// Remove old stretch.
		List<ShiftRequirements> newRow = new List<ShiftRequirements>(tasks.Shifts.Count);
		Assignment allStretches;

		for (int i = 0; i < tasks.Shifts.Count; i++)
		{
			ShiftRequirements task = tasks.Shifts[i];

			// Otherwise every shift starting at startSplitIdx is dropped and the day is rebuilt
			// from the rest.
			if (task.StartColumn != startSplitIdx)
			{
				newRow.Add(task);
			}
		}

		// Set shifts.
		allStretches = Assignment.Create(newRow, dayIndex, rowObject.Flags.Days);
		rowObject.DayAssignments[dayIndex] = allStretches;
	}

	// Returns the index of the day containing the given column.
	internal static int GetDayIndex(RosterDays shiftPattern, int x) => shiftPattern.GetDayIndexOfColumn(x);


	// Assigns the given activity codes to the row from the given start column.
	private void ApplyActivities(int[] taskCodes, int startColumnIndex, RuleSet rosteringRow, int rosteringRowIndex)
	{
		RosterDataSet plannedTasksHolder = rosteringRow.GetDataSet();

		rosteringRow.SetColumns(taskCodes, startColumnIndex, rosteringRowIndex);

		// ApplyAssignment returns a penalty change, which is added to the data set's total.
		plannedTasksHolder.Penalty += plannedTasksHolder.ApplyAssignment(taskCodes, startColumnIndex, rosteringRow, rosteringRowIndex, true);

		List<int> origRows = new List<int>();

		for (int j = 0; j < taskCodes.Length; ++j)
		{
			int taskIdx = taskCodes[j];
			// This collects the distinct rows affected by each assigned activity. Unassigned
			// columns add none.
			if (taskIdx != plannedTasksHolder.UnassignedIndex)
			{
				RosterRow[] affectedRule = rosteringRow.ActivityRows[taskIdx];
				if (affectedRule != null)
				{
					for (int k = 0; k < affectedRule.Length; ++k)
					{
						int rowIndex = affectedRule[k].RowIndex;

						if (!origRows.Contains(rowIndex))
						{
							origRows.Add(rowIndex);
						}
					}
				}
			}
		}

		this.RefreshRange(startColumnIndex, taskCodes.Length + startColumnIndex, origRows);
	}

	// Clears the columns of the given stretches from the row.
	private void ClearStretches(List<ActivityStretch> shift, int start, RuleSet rosteringRow, int index)
	{
		int newTasksCol = 0;

		// Find length.
		foreach (ActivityStretch task in shift)
		{
			// The number of columns to clear is the sum of the stretch lengths.
			newTasksCol += task.Length;
		}

		RosterDataSet plannedTasks = rosteringRow.GetDataSet();

		rosteringRow.ClearColumns(start, newTasksCol, index);

		// Set shift.
		plannedTasks.Penalty += plannedTasks.ApplyAssignment(shift, start, rosteringRow, index, true);

		List<int> originalRowsToReCalculate = new List<int>();

		// Recalc all affected patterns.
		for (int i = 0; i < shift.Count; i++)
		{
			ActivityStretch task = shift[i];

			if (task.ActivityIndex != plannedTasks.UnassignedIndex)
			{
				// Get affected patterns.
				RosterRow[] affectedPatterns = rosteringRow.ActivityRows[task.ActivityIndex];

				// Does the task have any affected patterns?
				if (affectedPatterns != null)
				{
					// For every pattern.
					for (int j = 0; j < affectedPatterns.Length; j++)
					{
						int rowIndex = affectedPatterns[j].RowIndex;

						if (!originalRowsToReCalculate.Contains(rowIndex))
						{
							originalRowsToReCalculate.Add(rowIndex);
						}
					}
				}
			}
		}

		RefreshRange(start, newTasksCol + start, originalRowsToReCalculate);
	}

	// Checks whether a shift can be placed at the given position.
	private bool CanPlaceShift(int rowBegin, int newStart, int stretchCount, int newStretchCount, RuleSet fromRow, RuleSet toRow)
	{
		// Get the shift pattern of the target row
		RosterDays yCoordTasks = toRow.Flags.Days;

		// If the new shift lies out of the bounds of the table, return invalid
		if (((newStretchCount + newStart) > yCoordTasks.ColumnCount))
		{
			return false;
		}

		// Does the shift cover non-valid day cells?
		for (int i = 0; i < newStretchCount; i++)
		{
			int colIdx = newStart + i;
			if (toRow.ColumnActivities[colIdx] != toRow.GetDataSet().UnassignedIndex)
			{
				// On the source row, the columns [rowBegin, rowBegin + stretchCount) belong to the
				// shift being moved, so they count as free.
				if (toRow != fromRow || colIdx < rowBegin || colIdx >= (rowBegin + stretchCount))
				{
					return false;
				}
			}

		}

		// Does the shift cover a non-working period?
		if (toRow.Flags.Frozen != null)
		{
			for (int i = 0; i < newStretchCount; i++)
			{
				if (toRow.Flags.Frozen[newStart + i] == true)
				{
					// Return.
					return false;
				}
			}
		}

		int startDayCol = GetDayIndex(yCoordTasks, newStart);
		RosterDay day = yCoordTasks.Days[startDayCol];

		// Does the shift cross a day boundary?
		if ((newStart + newStretchCount) > day.EndColumn)
		{
			return false;
		}

		return true;
	}

	// Removes all shifts that violate hard rules.
	internal static void ValidateAllShifts(SolverInput input)
	{
		bool anyStretchesRemoved = false;

		RosterDataSet dataSet = input.GetDataSet();

		for (int i = 0; i < dataSet.RuleSets.Length; i++)
		{
			RuleSet currentStretch = dataSet.RuleSets[i];

			for (int j = 0; j < currentStretch.DayAssignments.Length; j++)
			{
				Assignment tasks = currentStretch.DayAssignments[j];
				if (tasks != null)
				{
					for (int k = 0; k < tasks.Shifts.Count; ++k)
					{
						// Highlight stretch violation.
						Header vioColor = ValidateShift(tasks, currentStretch, k);

						// A single Large violation in any shift drops every shift of that day. All
						// their columns are cleared and their penalty is applied before the day is
						// set to null.
						if (vioColor != null && vioColor.Kind == Header.HeaderKind.Large)
						{
							// Remove the whole assignment of the day.
							for (int mIdx = 0; mIdx < tasks.Shifts.Count; ++mIdx)
							{
								ShiftRequirements shift = tasks.Shifts[mIdx];

								// Invalidate.
								currentStretch.ClearColumns(shift.StartColumn, shift.Length, j);

								dataSet.Penalty += dataSet.ApplyAssignment(shift.Stretches, shift.StartColumn, currentStretch, j, true);
							}

							currentStretch.DayAssignments[j] = null;

							if (currentStretch.DayRequests[j].Count > 0)
							{
								// A day that had requests is handed back for rescheduling once its
								// assignment is removed.
								dataSet.Reschedule(currentStretch, j, 1);
							}

							anyStretchesRemoved = true;
							// The day's assignment has just been removed, so no further shifts of
							// it are checked.
							break;
						}
					}
				}
			}
		}

		// Counts and totals are recomputed once at the end, and only if something was removed.
		if (anyStretchesRemoved)
		{
			dataSet.UpdateCounts();
			dataSet.UpdateTotals();
		}
	}

	// Returns the type of invalid colored rectangle to outline the shift stretch with.
	internal static Header ValidateShift(Assignment allTasks, RuleSet rosteringRow, int index)
	{
		// Locked and fixed shifts as well as fixed days are not reviewed.
		if (allTasks.State == AssignmentState.Locked || allTasks.State == AssignmentState.Fixed || rosteringRow.Flags.FixedDays[allTasks.DayIndex] != null)
		{
			// Return.
			return null;
		}

		// Initialize review.
		ShiftRequirements shift = allTasks.Shifts[index];

		Header.HeaderKind highlight = Header.HeaderKind.Small;
		StringBuilder violatedRules = new StringBuilder();

		// Check tasks.
		RosterDays row = rosteringRow.GetDataSet().GetDays();

		int unassignedTaskIdx = row.Unassigned.Index;

		// An activity that fails the stretch check is reported only once per shift.
		List<int> notFoundYetIndexes = new List<int>();

		int colIdx = shift.StartColumn;

		foreach (ActivityStretch shiftStretch in shift.Stretches)
		{
			if (shiftStretch.ActivityIndex != unassignedTaskIdx &&
				!rosteringRow.Flags.HasActivity(shiftStretch.ActivityIndex) &&
				!notFoundYetIndexes.Contains(shiftStretch.ActivityIndex))
			{
				if (!rosteringRow.Flags.IsActivityAllowed(shiftStretch.ActivityIndex))
				{
					violatedRules.AppendLine("The employee cannot be assigned activity '" + row.GetActivity(shiftStretch.ActivityIndex).Name + "' (this task assignment is not included in cover and task load).");

					highlight = Header.HeaderKind.Large;
				}
				else if (!RosterDays.CanAssignStretch(shiftStretch, allTasks, rosteringRow.Flags, index, colIdx))
				{
					violatedRules.AppendLine("The employee cannot be assigned activity '" + row.GetActivity(shiftStretch.ActivityIndex).Name + "'.");

					highlight = Header.HeaderKind.Large;

					notFoundYetIndexes.Add(shiftStretch.ActivityIndex);
				}
			}
			// colIdx keeps the absolute start column of the next stretch.
			colIdx += shiftStretch.Length;
		}

		// Check whether the shift obeys the minimum rest time with respect to the shift before or after.
		if (!rosteringRow.HasValidRest(allTasks.DayIndex, allTasks))
		{
			violatedRules.AppendLine("The minimum rest time before or after this shift is not valid.");

			highlight = Header.HeaderKind.Large;
		}

		// Check shift.
		if (!rosteringRow.Flags.IsValidShiftTime(allTasks.DayIndex, shift, allTasks))
		{
			violatedRules.AppendLine("The shift start or end is not a defined valid time for this employee.");

			highlight = Header.HeaderKind.Large;
		}

		// Task pattern.
		if (!global::BreakPatterns.BreakPatternMatcher.Matches(rosteringRow, allTasks.DayIndex, shift, unassignedTaskIdx, false, allTasks.State != AssignmentState.Open))
		{
			violatedRules.AppendLine("The break pattern does not match any of the defined options for this employee.");

			highlight = Header.HeaderKind.Large;
		}

		if(!row.HasRequiredFixedTasks(rosteringRow.Flags, allTasks))
		{
			violatedRules.AppendLine("Shift does not contain a required FixedShiftTask.");

			highlight = Header.HeaderKind.Large;
		}

		// Handling of fixed dependent tasks.
		if (rosteringRow.Flags.GetFixedDependencies() != null && !rosteringRow.Flags.GetFixedDependencies().IsSatisfiedBy(shift))
		{
			violatedRules.AppendLine("Shift does not satisfy the FixedDependentTask constraints.");

			highlight = Header.HeaderKind.Large;
		}

		// Check task transfer.
		if (rosteringRow.Flags.TransferRules != null && !rosteringRow.Flags.TransferRules.IsValid(rosteringRow.Flags, shift, unassignedTaskIdx))
		{
			violatedRules.AppendLine("Contains a non-valid task transfer for this employee.");

			highlight = Header.HeaderKind.Large;
		}

		// Check shift.
		if (allTasks.Shifts.Count > 1)
		{
			// Check split-shift defines.
			if (!rosteringRow.Flags.GetSplitRules().AllowSplit)
			{
				violatedRules.AppendLine("The employee cannot be assigned split-shifts according to their contract.");
				highlight = Header.HeaderKind.Large;
			}
			else
			{
				if (shift.Length < rosteringRow.Flags.GetSplitRules().MinShiftLength)
				{
					violatedRules.AppendLine("The shift is shorter than the split-shift MinShiftLength.");
					highlight = Header.HeaderKind.Large;
				}
				else if (shift.Length > rosteringRow.Flags.GetSplitRules().MaxShiftLength)
				{
					violatedRules.AppendLine("The shift is longer than the split-shift MaxShiftLength.");
					highlight = Header.HeaderKind.Large;
				}


				// The day's shifts are sorted by StartColumn, so the neighbours in the list are
				// the shifts just before and after this one.
				int currentShiftIndex = 0;
				for (int i = 0; i < allTasks.Shifts.Count; ++i)
				{
					if (allTasks.Shifts[i].StartColumn == shift.StartColumn)
					{
						currentShiftIndex = i;
						break;
					}
				}

				// Check previous slot containing a shift before this one
				if ((currentShiftIndex - 1) >= 0)
				{
					ShiftRequirements prevShift = allTasks.Shifts[currentShiftIndex - 1];
					bool useState = allTasks.State != AssignmentState.Open;
					if (!rosteringRow.Flags.GetSplitRules().IsValidSplit(prevShift, shift, rosteringRow, useState))
					{
						// Tick difference divided by ticks per minute gives minutes, so a
						// 90-minute gap shows as "90".
						double splitInterval = (rosteringRow.Flags.GetStartTicks(shift, useState) - rosteringRow.Flags.GetEndTicks(prevShift, useState)) / TimeSpan.TicksPerMinute;

						violatedRules.AppendLine("The split length (" + splitInterval.ToString() + " minutes) between this activity stretch and the previous one is not valid according to the Min/Max SplitLength constraints.");

						highlight = Header.HeaderKind.Large;
					}
				}

				// Check next slot containing a shift after this one
				if ((currentShiftIndex + 1) < allTasks.Shifts.Count)
				{
					ShiftRequirements postShift = allTasks.Shifts[currentShiftIndex + 1];
					bool useState = allTasks.State != AssignmentState.Open;
					if (!rosteringRow.Flags.GetSplitRules().IsValidSplit(shift, postShift, rosteringRow, useState))
					{
						double splitInterval = (rosteringRow.Flags.GetStartTicks(postShift, useState) - rosteringRow.Flags.GetEndTicks(shift, useState)) / TimeSpan.TicksPerMinute;

						violatedRules.AppendLine("The split length (" + splitInterval.ToString() + " minutes) between this activity stretch and the next is not valid according to the Min/Max SplitLength constraints.");

						highlight = Header.HeaderKind.Large;
					}
				}
			}
		}

		// Visualizing task dependencies.
		if (rosteringRow.Flags.Dependencies != null && allTasks.State == AssignmentState.Open)
		{
			// Retrieve tasks.
			List<ActivityStretch> stretches = shift.Stretches;

			// Check start shift task.
			if (stretches.Count > 0)
			{
				// Get dependent task of the first stretch.
				TaskDependency constraint = rosteringRow.Flags.Dependencies.Find(ShiftRequirements.First(stretches));

				if (constraint != null && DoubleTolerance.IsGreater(constraint.LeadMinutes, 0))
				{
					// The actual start is the shift start minus the lead minutes. A start at 08:00
					// with a 30-minute lead shows 07:30.
					DateTime takenBackDateTime = row.GetColumnTime(shift.StartColumn);
					takenBackDateTime = takenBackDateTime.Subtract(TimeSpan.FromMinutes(constraint.LeadMinutes));
					string dateString = takenBackDateTime.ToString("HH:mm");

					violatedRules.AppendLine("The first task (" + constraint.Activity.Code + ") has a dependent task (" + constraint.LeadActivity + ") which starts " + constraint.LeadMinutes.ToString() + " minutes before the task creating an actual start time of " + dateString);

					// Dependency notes raise the severity only to Medium and never lower a Large
					// result.
					if (highlight == Header.HeaderKind.Small)
					{
						highlight = Header.HeaderKind.Medium;
					}
				}

				// Check end shift task.
				constraint = rosteringRow.Flags.Dependencies.Find(ShiftRequirements.Last(stretches));

				if (constraint != null && DoubleTolerance.IsGreater(constraint.TrailMinutes, 0))
				{
					// The time of the column after the last one is the shift's end. The trail
					// minutes are added to that.
					DateTime takenForward = row.GetColumnTime(shift.GetLastColumn() + 1);
					takenForward = takenForward.AddMinutes(constraint.TrailMinutes);

					string dateString = takenForward.ToString("HH:mm");

					violatedRules.AppendLine("The last task (" + constraint.Activity.Code + ") has a dependent task (" + constraint.TrailActivity + ") which finishes " + constraint.TrailMinutes.ToString() + " minutes after the task creating an actual end time of " + dateString);

					if (highlight == Header.HeaderKind.Small)
					{
						highlight = Header.HeaderKind.Medium;
					}
				}
			}
		}

		// Check whether any violatedRules occurred
		if (violatedRules.Length == 0)
		{
			// Return.
			return null;
		}

		// Return.
		return new Header(violatedRules.ToString(), highlight);
	}

	protected override void ShowContextMenu(bool first, int columnCount, RowObject selectedRow, bool iterations)
	{
		// iterations selects the full activity menu. Otherwise only a remove or clear item is
		// shown.
		if (iterations)
			ShowFullContextMenu(first, columnCount, selectedRow);
		else
			ShowSimpleContextMenu(first, columnCount, selectedRow);
	}

	protected void ShowFullContextMenu(bool first, int columnCount, RowObject rowObject)
	{
		ShiftSolverEmployeeRow selectedDataRow = (ShiftSolverEmployeeRow)rowObject;
		RuleSet rosteringRow = selectedDataRow.Employee;

		int numberOfTasks = GetLayout().GetSource().GetDays().GetActivityCount();

		// Setup menu
		SimpleContextMenu contextMenu = new SimpleContextMenu(this);

		contextMenu.Items.Add(new NoActivityMenuItem(this));

		// With more than 50 activities, only show those available on this employee row
		if (numberOfTasks > 50 && rosteringRow != null)
		{
			for (int i = 0; i < numberOfTasks; ++i)
			{
				if (rosteringRow.Flags.HasActivity(i))
				{
					Activity task = this.GetLayout().GetSource().GetDays().GetActivity(i);

					contextMenu.Items.Add(new ActivityMenuItem(this, task));
				}
			}
		}
		else
		{
			for (int i = 0; i < this.GetLayout().GetSource().GetDays().GetActivityCount(); ++i)
			{
				Activity task = this.GetLayout().GetSource().GetDays().GetActivity(i);

				contextMenu.Items.Add(new ActivityMenuItem(this, task));
			}
		}

		contextMenu.Items.Add(new SimpleMenuSeparator());
		contextMenu.Items.Add(new FreezeMenuItem(this));
		contextMenu.Items.Add(new UnfreezeMenuItem(this));
		contextMenu.Items.Add(new SimpleMenuSeparator());
		contextMenu.Items.Add(new ClearRosterMenuItem(this));

		// Open context menu.
		contextMenu.Open();
	}

	protected void ShowSimpleContextMenu(bool first, int columnCount, RowObject rowObject)
	{
		// Setup menu
		SimpleContextMenu contextMenu = new SimpleContextMenu(this);

		// first selects the remove-shift item; otherwise the clear item is shown.
		if (first)
		{
			contextMenu.Items.Add(new RemoveTimelineShiftMenuItem(this));
		}
		else
		{
			contextMenu.Items.Add(new ClearRosterMenuItem(this));
		}

		// Open context menu.
		contextMenu.Open();
	}
}
}
