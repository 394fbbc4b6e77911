/*
 * Shows a schedule as a grid with one row per entry of Employees and one column per day of
 * Problem.DayCount, and lets the user edit it. Each cell is drawn as colour-coded tiles, outlined
 * where rules are broken. When Mode is SearchScopeKind.One a tile is a whole Shift2 chain;
 * otherwise it is a single Shift. Drags, freeze and unfreeze commands, selection clearing and
 * context-menu assignments all change the record's Solution through the static helpers near the
 * end, which update the affected day, re-evaluate it and re-sort it. After each change the view
 * calls OnTileRefresh, RefreshRows and RedrawChanges. Drag state (HitItem, SourceRowIndex,
 * SourceColumnIndex) comes from the base class and is updated here as the item moves between rows.
 */
using Candidates;
using ConstraintBlock = Scheduling.Employee;
using ShiftList = Scheduling.SchedulingPeriod;
using Shift = Scheduling.TimeBlock;
using Shift2 = Scheduling.TaskChain;
using Roster = Scheduling.ScheduleSolution;
using RuleSet = Scheduling.Solution;
using Rule = Scheduling.SectionRecord;
using AssignmentChange = Scheduling.Assignment;
using CoverGrid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using NORRELIX.ScheduleSolver.Core;

namespace App.Solver.Dialogs;

internal partial class ScheduleTableView : ActionQueue
{
	private ScheduleHost GetHost()
	{
		return host;
	}

	/// <summary>
	/// Reads Document from host on every call and caches nothing, so row and column counts always
	/// follow the document's current schedule.
	/// </summary>
	private ScheduleDocument GetDocument()
	{
		return GetHost().Document;
	}

	/// <summary>
	/// Read on each access from the current schedule's Employees array.
	/// </summary>
	protected override int RowCount
	{
		get { return GetDocument().GetSchedule().Employees.Length; }
	}

	protected override int ColumnCount
	{
		get { return GetDocument().GetSchedule().Problem.DayCount; }
	}

	private ShiftList GetShiftList()
	{
		return GetDocument().GetSchedule().Problem;
	}

	/// <summary>
	/// shiftBrushes is indexed like ShiftTypeAt, so a category index resolved by the solver picks
	/// that type's colour. Colours are parsed with ParseColorSafe. defaultBrush (SkyBlue) covers
	/// any category outside the array.
	/// </summary>
	internal ScheduleTableView(ScheduleHost scheduleHost)
	{
		host = scheduleHost;
		ShiftList shiftList = scheduleHost.Document.GetSchedule().Problem;
		shiftBrushes = new SBrush[shiftList.ShiftTypeCount];
		// The array is sized from the Problem at construction. Every lookup later checks the index
		// against shiftBrushes.Length before using it.
		for (int i = 0; i < shiftBrushes.Length; i++)
		{
			SSolidColorBrush brush = new SSolidColorBrush(MiscUtilities.ParseColorSafe(shiftList.ShiftTypeAt(i).Color));
			shiftBrushes[i] = brush;
		}
		defaultBrush = new SSolidColorBrush(SKnownColor.SkyBlue);
		// Initialize runs only after both brushes exist.
		Initialize((GridBuilder)scheduleHost);
	}

	/// <summary>
	/// Called while an item is dragged. It scrolls toward the item's leading edge and moves the
	/// drag visual with the pointer. When the pointer reaches the item's own column in another row,
	/// it moves the item into that row's record. Returns true when any scrolling happened, on every
	/// path.
	/// </summary>
	protected override bool IsOverResizeHandle(SPoint point)
	{
		// Offsets are measured from MouseDownPoint, not from the last event, so the translation
		// below is always relative to where the drag started.
		double offsetX = point.X - MouseDownPoint.X;
		double offsetY = point.Y - MouseDownPoint.Y;
		SPoint scrollTarget = default(SPoint);
		double left = PressedItem.ReadLeft + offsetX;
		double top = PressedItem.ReadTop + offsetY;
		// Moving right aims past the item's right edge. Example: left 200, MaxLabelWidth 80,
		// RowSpacing 4 gives X 284. Moving left gives 196, and no horizontal motion uses the
		// pointer's own X.
		if (point.X < LastMousePosition.X)
		{
			scrollTarget.X = left - GetDocument().RowSpacing;
		}
		else if (point.X > LastMousePosition.X)
		{
			scrollTarget.X = left + GetDocument().MaxLabelWidth + GetDocument().RowSpacing;
		}
		else
		{
			scrollTarget.X = point.X;
		}
		// Same rule vertically, with ColumnWidth as the item's extent. Example: top 40,
		// ColumnWidth 30, RowSpacing 4, moving down gives Y 74.
		if (point.Y < LastMousePosition.Y)
		{
			scrollTarget.Y = top - GetDocument().RowSpacing;
		}
		else if (point.Y > LastMousePosition.Y)
		{
			scrollTarget.Y = top + GetDocument().ColumnWidth + GetDocument().RowSpacing;
		}
		else
		{
			scrollTarget.Y = point.Y;
		}
		Delta2D scrolled = ScrollTowardsPoint(scrollTarget, false);
		bool result = scrolled.X != 0.0 || scrolled.Y != 0.0;
		// Both the tile and its anchor get the same translation, so the shadow stays under the
		// dragged tile.
		DragVisual.Transform = GraphicsInterface.Current.CreateTranslateTransform(offsetX, offsetY);
		if (DragVisual.Anchor != null)
		{
			DragVisual.Anchor.Transform = GraphicsInterface.Current.CreateTranslateTransform(offsetX, offsetY);
		}
		// Outside the visible area the scroll and the visual move still happen, but hover
		// highlighting and the move itself are skipped.
		if (!IsPointVisible(point))
		{
			return result;
		}
		int column = ((ITableLayout)GetDocument()).GetRowIndexFromY(point.X);
		RowObject targetRow = GetDocument().GetRowAtPosition(point.Y);
		HighlightRow(targetRow);
		SetHoveredColumn(((ITableLayout)GetDocument()).GetRowIndexFromY(point.X));
		// The hover highlight is set before this check, so it is cleared when no row lies under
		// the pointer.
		if (targetRow == null || column < 0)
		{
			return result;
		}
		// The source cell is updated after every applied move, so this check stops later events
		// over the same cell from applying the move again.
		if (targetRow.Index == SourceRowIndex && column == SourceColumnIndex)
		{
			return result;
		}
		CoverRowItem targetItem = (CoverRowItem)(object)targetRow;
		ConstraintBlock targetRecord = targetItem.Record;
		CoverRowItem sourceItem = GetHost().Presenter.rows[SourceRowIndex];
		ConstraintBlock sourceRecord = sourceItem.Record;
		object content = HitItem.Content;
		Shift shift = null;
		Shift2 shiftBlock;
		// At shift level the item's chain is looked up in the source record; if none is found, a
		// warning is logged and nothing is moved.
		if (content is Shift draggedShift)
		{
			shift = draggedShift;
			shiftBlock = sourceRecord.FindChain(shift);
			if (shiftBlock == null)
			{
				Console.WriteLine("Warning: Unexpected null shift @SDM");
				return result;
			}
		}
		else
		{
			shiftBlock = (Shift2)content;
		}
		// A move is only applied when the dragged item's Index (or the block's Index) equals the hovered
		// column; over any other column the visual follows the mouse but the roster is left
		// unchanged.
		if (((shift != null) ? shift.Index : shiftBlock.Index) != column)
		{
			return result;
		}
		// At shift level the shift leaves its chain in the source record, and RemoveAssignment
		// then evaluates and applies its insertion into the target record. At chain level the
		// whole chain is detached and inserted into the target.
		if (shift != null)
		{
			DetachShift(sourceRecord, shiftBlock, shift);
			RemoveAssignment(targetRecord, shift);
		}
		else
		{
			DetachShiftBlock(sourceRecord, shiftBlock);
			AddShiftBlock(targetRecord, shiftBlock);
		}
		int[] columns = new int[1] { column };
		RefreshRows((IEnumerable<int>)columns);
		// The target becomes the new source, so later events in the same drag move the item on
		// from here.
		SourceRowIndex = targetRow.Index;
		SourceColumnIndex = column;
		// RebuildTiles recreates the cell visuals, so HitItem is pointed at the new visual
		// FindItemVisual finds for the same content.
		RebuildTiles();
		SplitCell visual = FindItemVisual(targetItem.Index, column, content);
		HitItem = visual;
		// One row when the item stayed in its row; otherwise both the target row and the row it
		// left.
		int[] rows = (((object)sourceItem != targetRow) ? new int[2] { targetItem.Index, sourceItem.Index } : new int[1] { targetItem.Index });
		RedrawChanges(columns, rows, targetRecord);
		// The popup is closed and reopened so that it shows the item at its new row and column.
		HidePopup();
		ShowPopup(visual.Content, column, SourceRowIndex);
		return result;
	}

	protected override double GetRowOffset(int column)
	{
		return GetDocument().GetItemLeft(column);
	}

	protected override (double, double) GetRowVerticalBounds(int index)
	{
		// The band the row's items take: the row less ItemMargin above and below.
		double top = GetDocument().GetColumnX(index) + ScheduleDocument.ItemMargin;
		// Example: GetColumnX 100, ColumnWidth 30, ItemMargin 2 gives (102, 128).
		double bottom = GetDocument().GetColumnX(index) + GetDocument().ColumnWidth - ScheduleDocument.ItemMargin;
		return (top, bottom);
	}

	/// <summary>
	/// Builds the background of one cell. Something is drawn only when the record's Definition
	/// reports the day as fixed. Otherwise the opened context is still closed and null is returned,
	/// so no background visual exists for that cell.
	/// </summary>
	protected override CellVisual CreateRowVisual(RowObject row, int column)
	{
		Scheduling.ModelContext filter = ((CoverRowItem)(object)row).Record.Definition;
		int index = row.Index;
		bool drawn = false;
		CellVisual visual = new CellVisual(index, column, 1);
		IDrawingContext context = visual.RenderOpen();
		double top = ((ITableLayout)GetDocument()).GetColumnX(index);
		if (filter.IsDayFixed(column))
		{
			double left = ((ITableLayout)GetDocument()).GetRowTop(column);
			double width = left + GetDocument().RowHeight - left;
			if (width > 0.0)
			{
				// The height is ColumnWidth less one, so fixed backgrounds of neighbouring rows
				// don't touch.
				SRect rect = new SRect(left, top, width, GetDocument().ColumnWidth - 1.0);
				DrawingHelper.DrawRectangle(context, Theme.Current.FrozenBrush, null, rect);
				drawn = true;
			}
		}
		context.Close();
		if (drawn)
		{
			return visual;
		}
		return null;
	}

	/// <summary>
	/// Mode picks the tile kind, so item must be a Shift2 in SearchScopeKind.One mode and a Shift
	/// otherwise, or the cast fails.
	/// </summary>
	protected override SplitCell CreateDragVisual(object item, bool isFrozen, RowObject row, bool isVisible, bool withAnchor, int layer, bool isPreview)
	{
		CoverRowItem rowItem = (CoverRowItem)(object)row;
		if (GetHost().Mode == SearchScopeKind.One)
		{
			return CreateShiftBlockVisual((Shift2)item, isFrozen, rowItem, isVisible, withAnchor, layer, isPreview);
		}
		return CreateShiftVisual((Shift)item, isFrozen, rowItem, isVisible, withAnchor, layer, isPreview);
	}

	/// <summary>
	/// Draws one shift as a tile at GetItemLeft(shift.Index), MaxLabelWidth wide, with its height
	/// and top from GetItemBounds. The fill colour comes from the category the solver resolves for
	/// the shift's chain. The text is centred, and an anchor is added on request.
	/// </summary>
	private SplitCell CreateShiftVisual(Shift shift, bool isFrozen, CoverRowItem rowItem, bool isVisible, bool withAnchor, int layer, bool isPreview)
	{
		ConstraintBlock record = rowItem.Record;
		int index = rowItem.Index;
		double left = GetDocument().GetItemLeft(shift.Index);
		var (top, height) = GetDocument().GetItemBounds(index, shift, record);
		SplitCell cell = new SplitCell(shift, isFrozen, index, shift.Index, layer);
		IDrawingContext context = cell.RenderOpen();
		double width = GetDocument().MaxLabelWidth;
		SRect bounds = new SRect(left, top, width, height);
		cell.Bounds = bounds;
		Shift2 shiftBlock = record.FindChain(shift);
		if (shiftBlock == null)
		{
			Console.WriteLine("Warning: Unexpected null shift @ CTV");
		}
		// With no chain the category is -1, which falls outside the array and gives defaultBrush.
		int category = ((shiftBlock != null) ? GetHost().Presenter.Content().Solution.Solver.ResolveShift(shiftBlock).Index : (-1));
		SBrush brush = ((category >= 0 && category < shiftBrushes.Length) ? shiftBrushes[category] : defaultBrush);
		DrawingHelper.DrawRectangle(context, brush, null, bounds, GetDocument().CornerRadius);
		// The overlay band is the tile's top part: a tile of height 28 gets a band of 10. It is
		// drawn only on tiles that are not frozen.
		bounds.Height /= 2.8;
		if (!isFrozen)
		{
			DrawingHelper.DrawRectangle(context, Theme.Current.ShiftOverlayBrush, null, bounds, GetDocument().CornerRadius);
		}
		// The defaults 1/1 mean a shift without a chain, or alone in its chain, shows no position
		// suffix.
		int blockSize = 1;
		int position = 1;
		if (shiftBlock != null)
		{
			position = GetShiftPosition(shiftBlock, shift) + 1;
			blockSize = shiftBlock.Count;
		}
		// Example: 07:00 to 11:30, third of four in its chain, gives "0700-1130 3/4".
		string text = shift.Start.ToString("HHmm") + "-" + shift.End.ToString("HHmm");
		if (blockSize > 1)
		{
			text = text + " " + position + "/" + blockSize;
		}
		SimpleFormattedText formattedText = new SimpleFormattedText(text, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11.0);
		double textWidth = formattedText.Width;
		double textHeight = formattedText.Height;
		// Centres the text in the tile. Example: tile width 80 and text width 50 give an X offset
		// of 15.
		double offsetY = (height - textHeight) / 2.0;
		double offsetX = (width - textWidth) / 2.0;
		SPoint origin = new SPoint(left + offsetX, top + offsetY);
		DrawingHelper.DrawText(context, formattedText, SBrushes.Black, origin);
		context.Close();
		// The anchor is a separate layer-2 visual inset one unit on each side, with a drop shadow.
		// It is what IsOverResizeHandle moves together with the dragged tile.
		if (withAnchor)
		{
			CellVisual anchor = new CellVisual(cell.RowIndex, cell.ColumnIndex, 2);
			IDrawingContext anchorContext = anchor.RenderOpen();
			SRect rect = new SRect(left + 1.0, top + 1.0, width - 2.0, height - 2.0);
			DrawingHelper.AddDropShadow(anchor, SColors.Black, 4, 0.7);
			DrawingHelper.DrawRectangle(anchorContext, SBrushes.Black, null, rect, GetDocument().CornerRadius);
			anchorContext.Close();
			cell.Anchor = anchor;
		}
		return cell;
	}

	/// <summary>
	/// Zero-based position of shift in the chain's linked list, compared by reference. Example: the
	/// third node gives 2. A shift not in the list gives the node count.
	/// </summary>
	private int GetShiftPosition(Shift2 shiftBlock, Shift shift)
	{
		int position = 0;
		for (Node<Shift> node = shiftBlock.FirstNode; node != null; node = node.Next)
		{
			if (node.Item == shift)
			{
				return position;
			}
			position++;
		}
		return position;
	}

	/// <summary>
	/// Same layout as CreateShiftVisual, but for a whole chain. The label is a short type prefix
	/// followed by the chain's first start and last end. The category is resolved directly, with no
	/// null check on the chain.
	/// </summary>
	private SplitCell CreateShiftBlockVisual(Shift2 shiftBlock, bool isFrozen, CoverRowItem rowItem, bool isVisible, bool withAnchor, int layer, bool isPreview)
	{
		ConstraintBlock record = rowItem.Record;
		int index = rowItem.Index;
		double left = GetDocument().GetItemLeft(shiftBlock.Index);
		var (top, height) = GetDocument().GetItemBounds(index, shiftBlock, record);
		SplitCell cell = new SplitCell(shiftBlock, isFrozen, index, shiftBlock.Index, layer);
		IDrawingContext context = cell.RenderOpen();
		double width = GetDocument().MaxLabelWidth;
		SRect bounds = new SRect(left, top, width, height);
		cell.Bounds = bounds;
		int category = GetHost().Presenter.Content().Solution.Solver.ResolveShift(shiftBlock).Index;
		SBrush brush = ((category >= 0 && category < shiftBrushes.Length) ? shiftBrushes[category] : defaultBrush);
		DrawingHelper.DrawRectangle(context, brush, null, bounds, GetDocument().CornerRadius);
		bounds.Height /= 2.8;
		if (!isFrozen)
		{
			DrawingHelper.DrawRectangle(context, Theme.Current.ShiftOverlayBrush, null, bounds, GetDocument().CornerRadius);
		}
		// The category is checked separately against ShiftTypeCount, since it may be in range for
		// the brushes but not for the type list, or the other way round.
		Scheduling.Shift shiftType = ((category >= 0 && category < GetShiftList().ShiftTypeCount) ? GetShiftList().ShiftTypeAt(category) : null);
		string prefix;
		// Prefix is the first two characters of Name, or the only one: "Night" gives "Ni". An empty
		// prefix still leaves the leading space.
		if (shiftType == null || string.IsNullOrEmpty(shiftType.Name))
		{
			prefix = "";
		}
		else if (shiftType.Name.Length > 1)
		{
			prefix = shiftType.Name.Substring(0, 2);
		}
		else
		{
			prefix = shiftType.Name.Substring(0, 1);
		}
		// FirstStart and LastEnd are passed as ticks to DateTime(long); "HHmm" is 24-hour, so 07:30 to 15:00
		// reads "0730-1500".
		string timeRange = new DateTime(shiftBlock.FirstStart).ToString("HHmm") + "-" + new DateTime(shiftBlock.LastEnd).ToString("HHmm");
		SimpleFormattedText formattedText = new SimpleFormattedText(prefix + " " + timeRange, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11.0);
		double textWidth = formattedText.Width;
		double textHeight = formattedText.Height;
		double offsetY = (height - textHeight) / 2.0;
		double offsetX = (width - textWidth) / 2.0;
		SPoint origin = new SPoint(left + offsetX, top + offsetY);
		DrawingHelper.DrawText(context, formattedText, SBrushes.Black, origin);
		context.Close();
		// Same anchor as for a single shift, except its fill is white.
		if (withAnchor)
		{
			CellVisual anchor = new CellVisual(cell.RowIndex, cell.ColumnIndex, 2);
			IDrawingContext anchorContext = anchor.RenderOpen();
			SRect rect = new SRect(left + 1.0, top + 1.0, width - 2.0, height - 2.0);
			DrawingHelper.AddDropShadow(anchor, SColors.Black, 4, 0.7);
			DrawingHelper.DrawRectangle(anchorContext, SBrushes.White, null, rect, GetDocument().CornerRadius);
			anchorContext.Close();
			cell.Anchor = anchor;
		}
		return cell;
	}

	/// <summary>
	/// Calls ClonedRosterState.UnassignAll on the presenter's content, then RefreshContent so the
	/// view is rebuilt from the result.
	/// </summary>
	internal override void ClearDragState()
	{
		ClonedRosterState.UnassignAll(GetHost().Presenter.Content());
		GetHost().Presenter.RefreshContent();
	}

	/// <summary>
	/// Takes the item held in HitItem out of its row's record: a shift from its chain, or a whole
	/// chain. The row and column are then refreshed, HitItem is cleared and the popup hidden.
	/// HitItem must not be null on entry.
	/// </summary>
	internal void RevertPendingMove()
	{
		object content = HitItem.Content;
		CoverRowItem rowItem = GetHost().Presenter.rows[HitItem.RowIndex];
		Shift shift = null;
		Shift2 shiftBlock;
		if (content is Shift draggedShift)
		{
			shift = draggedShift;
			shiftBlock = rowItem.Record.FindChain(shift);
		}
		else
		{
			shiftBlock = (Shift2)content;
		}
		// The column is read from the item before it is detached.
		int column = ((shift != null) ? shift.Index : shiftBlock.Index);
		if (shift != null)
		{
			DetachShift(rowItem.Record, shiftBlock, shift);
		}
		else
		{
			DetachShiftBlock(rowItem.Record, shiftBlock);
		}
		OnTileRefresh(rowItem.Index);
		int[] columns = new int[1] { column };
		RefreshRows((IEnumerable<int>)columns);
		RedrawChanges(columns, new int[1] { rowItem.Index }, rowItem.Record);
		HitItem = null;
		HidePopup();
	}

	/// <summary>
	/// Text form of one cell. Chains are separated by ';' and the shifts inside a chain by '|',
	/// each written by Name. Example: chains [A,B] and [C] give "A|B;C". A day with no chains gives
	/// "".
	/// </summary>
	protected override string GetCellValue(int row, int column)
	{
		CoverRowItem rowItem = (CoverRowItem)(object)((ITableLayout)GetDocument()).GetRowByIndex(row);
		ConstraintBlock record = rowItem.Record;
		bool blockWritten = false;
		StringBuilder stringBuilder = new StringBuilder();
		List<Shift2> shiftBlocks = record.DayChains[column];
		for (int i = 0; i < shiftBlocks.Count; i++)
		{
			if (blockWritten)
			{
				stringBuilder.Append(';');
			}
			else
			{
				blockWritten = true;
			}
			Shift2 shiftBlock = shiftBlocks[i];
			bool shiftWritten = false;
			for (Node<Shift> node = shiftBlock.FirstNode; node != null; node = node.Next)
			{
				if (shiftWritten)
				{
					stringBuilder.Append('|');
				}
				else
				{
					shiftWritten = true;
				}
				Shift shift = node.Item;
				stringBuilder.Append(shift.Name);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Acts only when a TableSelectionBox with at least one row is visible. The box is removed
	/// first. Then every chain for which IsRemovable is true is detached from each selected row's
	/// days in the column range. Each row's tile is refreshed, then all columns in the range.
	/// </summary>
	internal void ClearSelectedCells()
	{
		if (!SelectionBoxManager.Current.IsVisible)
		{
			return;
		}
		TableSelectionBox selection = SelectionBoxManager.Current.Box as TableSelectionBox;
		if (selection == null || selection.Rows == null || selection.Rows.Count == 0)
		{
			return;
		}
		SelectionBoxManager.Current.RemoveSelectionBox();
		int firstColumn = selection.FirstColumn;
		int lastColumn = selection.LastColumn;
		foreach (int row in selection.Rows)
		{
			CoverRowItem rowItem = (CoverRowItem)(object)((ITableLayout)GetDocument()).GetRowByIndex(row);
			ConstraintBlock record = rowItem.Record;
			for (int i = firstColumn; i <= lastColumn; i++)
			{
				List<Shift2> shiftBlocks = record.DayChains[i];
				for (int j = 0; j < shiftBlocks.Count; j++)
				{
					Shift2 shiftBlock = shiftBlocks[j];
					if (record.IsRemovable(shiftBlock))
					{
						DetachShiftBlock(record, shiftBlock);
						// Stepping back re-reads slot j, which the next block fills when the
						// detach removes this one from shiftBlocks; without it every second block
						// would be skipped. Blocks for which record.IsRemovable returns false stay and are
						// stepped over.
						j--;
					}
				}
			}
			OnTileRefresh(rowItem.Index);
		}
		// One entry per column in the selection. Example: FirstColumn 2, LastColumn 4 gives [2, 3,
		// 4].
		int[] columns = new int[lastColumn - firstColumn + 1];
		for (int k = 0; k < columns.Length; k++)
		{
			columns[k] = firstColumn + k;
		}
		RefreshRows((IEnumerable<int>)columns);
		// RedrawChanges is given the record of the first selected row only.
		RedrawChanges(columns, selection.Rows.ToArray(), ((CoverRowItem)(object)((ITableLayout)GetDocument()).GetRowByIndex(selection.Rows[0])).Record);
	}

	/// <summary>
	/// Same selection checks and box removal as ClearSelectedCells, then freezes every selected row
	/// over the column range.
	/// </summary>
	internal override void ResetVisualState()
	{
		if (!SelectionBoxManager.Current.IsVisible)
		{
			return;
		}
		TableSelectionBox selection = SelectionBoxManager.Current.Box as TableSelectionBox;
		if (selection == null || selection.Rows == null || selection.Rows.Count == 0)
		{
			return;
		}
		SelectionBoxManager.Current.RemoveSelectionBox();
		int firstColumn = selection.FirstColumn;
		int lastColumn = selection.LastColumn;
		FreezeCells(selection.Rows, firstColumn, lastColumn);
	}

	/// <summary>
	/// First pass: every shift now placed in the range's chains is passed to
	/// record.Definition.Assign with null. The second pass checks FixedAssignments only after all
	/// these calls have run.
	/// </summary>
	private void FreezeCells(List<int> rows, int firstColumn, int lastColumn)
	{
		// The shift list comes from GetState().GetRoster(), not from GetSchedule() as elsewhere in
		// this class.
		ShiftList shiftList = GetDocument().GetState().GetRoster().Problem;
		foreach (int row in rows)
		{
			CoverRowItem rowItem = (CoverRowItem)(object)((ITableLayout)GetDocument()).GetRowByIndex(row);
			ConstraintBlock record = rowItem.Record;
			for (int i = firstColumn; i <= lastColumn; i++)
			{
				List<Shift2> shiftBlocks = record.DayChains[i];
				for (int j = 0; j < shiftBlocks.Count; j++)
				{
					Shift2 shiftBlock = shiftBlocks[j];
					for (Node<Shift> node = shiftBlock.FirstNode; node != null; node = node.Next)
					{
						Shift shift = node.Item;
						record.Definition.Assign(shift, null);
					}
				}
			}
			// Second pass: every shift in shiftList whose Index falls in the range and is not yet a
			// key of FixedAssignments is passed to record.Definition.Exclude as well.
			Shift[] shifts = shiftList.Tasks;
			foreach (Shift candidate in shifts)
			{
				if (!record.Definition.FixedAssignments.ContainsKey(candidate) && candidate.Index >= firstColumn && candidate.Index <= lastColumn)
				{
					record.Definition.Exclude(candidate);
				}
			}
			OnTileRefresh(rowItem.Index);
		}
	}

	/// <summary>
	/// Unfreeze counterpart of ResetVisualState, with the same selection checks.
	/// </summary>
	internal override void RedrawVisuals()
	{
		if (!SelectionBoxManager.Current.IsVisible)
		{
			return;
		}
		TableSelectionBox selection = SelectionBoxManager.Current.Box as TableSelectionBox;
		if (selection == null || selection.Rows == null || selection.Rows.Count == 0)
		{
			return;
		}
		SelectionBoxManager.Current.RemoveSelectionBox();
		int firstColumn = selection.FirstColumn;
		int lastColumn = selection.LastColumn;
		UnfreezeCells(selection.Rows, firstColumn, lastColumn);
	}

	/// <summary>
	/// Applies to each listed row over firstColumn..lastColumn inclusive, and refreshes each row's
	/// tile afterwards.
	/// </summary>
	private void UnfreezeCells(List<int> rows, int firstColumn, int lastColumn)
	{
		foreach (int row in rows)
		{
			CoverRowItem rowItem = (CoverRowItem)(object)((ITableLayout)GetDocument()).GetRowByIndex(row);
			ConstraintBlock record = rowItem.Record;
			for (int i = firstColumn; i <= lastColumn; i++)
			{
				List<Shift2> shiftBlocks = record.DayChains[i];
				for (int j = 0; j < shiftBlocks.Count; j++)
				{
					Shift2 shiftBlock = shiftBlocks[j];
					for (Node<Shift> node = shiftBlock.FirstNode; node != null; node = node.Next)
					{
						Shift shift = node.Item;
						// Shifts of the cell's blocks leave FixedAssignments, and any Exclusions entry whose Index lies in
						// the range is removed below.
						record.Definition.FixedAssignments.Remove(shift);
					}
				}
			}
			// Copied to an array so Exclusions can be changed inside the loop; removing from a standard
			// collection while enumerating it throws InvalidOperationException.
			Shift[] pending = record.Definition.Exclusions.ToArray();
			foreach (Shift candidate in pending)
			{
				if (candidate.Index >= firstColumn && candidate.Index <= lastColumn)
				{
					record.Definition.Exclusions.Remove(candidate);
				}
			}
			OnTileRefresh(rowItem.Index);
		}
	}

	/// <summary>
	/// Returns the tiles for one cell, all on layer 2. A tile gets an anchor only when it is not
	/// frozen and AllowColumnDrag is set.
	/// </summary>
	protected override List<SplitCell> GetCellItems(RowObject row, int column)
	{
		CoverRowItem rowItem = (CoverRowItem)(object)row;
		ConstraintBlock record = rowItem.Record;
		List<SplitCell> list = new List<SplitCell>();
		if (GetHost().Mode == SearchScopeKind.One)
		{
			foreach (Shift2 shiftBlock in record.DayChains[column])
			{
				// A block counts as frozen when any one of its shifts is a key of FixedAssignments; frozen items
				// get no anchor.
				bool isFrozen = false;
				Shift[] shifts = shiftBlock.Items;
				foreach (Shift shift in shifts)
				{
					if (record.Definition.FixedAssignments.ContainsKey(shift))
					{
						isFrozen = true;
						break;
					}
				}
				bool withAnchor = !isFrozen && AllowColumnDrag;
				SplitCell cell = CreateShiftBlockVisual(shiftBlock, isFrozen, rowItem, isVisible: true, withAnchor, 2, isPreview: false);
				list.Add(cell);
			}
			return list;
		}
		// Walks back from this column to 0 because a block stored under an earlier column can hold
		// a shift whose Index is this column; only those matching shifts are drawn here.
		for (int i = column; i >= 0; i--)
		{
			foreach (Shift2 shiftBlock in record.DayChains[i])
			{
				Shift[] shifts = shiftBlock.Items;
				foreach (Shift shift in shifts)
				{
					if (shift.Index == column)
					{
						// At shift level each shift is frozen or not by itself, unlike chains,
						// where one fixed shift freezes the whole chain.
						bool isFrozen = record.Definition.FixedAssignments.ContainsKey(shift);
						bool withAnchor = !isFrozen && AllowColumnDrag;
						SplitCell cell = CreateShiftVisual(shift, isFrozen, rowItem, isVisible: true, withAnchor, 2, isPreview: false);
						list.Add(cell);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Violation outlines for one cell. It finds items the same way GetCellItems does, and skips
	/// items that have nothing to report.
	/// </summary>
	protected override List<LabeledCell> GetCellLabels(RowObject row, int column)
	{
		CoverRowItem rowItem = (CoverRowItem)(object)row;
		ConstraintBlock record = rowItem.Record;
		List<LabeledCell> list = new List<LabeledCell>();
		if (GetHost().Mode == SearchScopeKind.One)
		{
			foreach (Shift2 shiftBlock in record.DayChains[column])
			{
				LabeledCell label = CreateViolationCell(shiftBlock, null, rowItem);
				if (label != null)
				{
					list.Add(label);
				}
			}
			return list;
		}
		for (int i = column; i >= 0; i--)
		{
			foreach (Shift2 shiftBlock in record.DayChains[i])
			{
				for (Node<Shift> node = shiftBlock.FirstNode; node != null; node = node.Next)
				{
					Shift shift = node.Item;
					if (shift.Index == column)
					{
						LabeledCell label = CreateViolationCell(shiftBlock, shift, rowItem);
						if (label != null)
						{
							list.Add(label);
						}
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Redraws the employee table canvas, sets the presenter's content as the window's active view,
	/// refreshes the main panel and shows record in DataPanel.
	/// </summary>
	private void RedrawChanges(int[] columns, int[] rows, ConstraintBlock record)
	{
		GetHost().EmployeeTable.Body.RedrawCanvas();
		GetHost().Presenter.Window.SetActiveView(GetHost().Presenter.Content());
		GetHost().Presenter.Window.MainPanel.Refresh();
		GetHost().Presenter.DataPanel.ShowItem(record, true);
	}

	/// <summary>
	/// Returns null when BuildViolationHeader finds nothing. Otherwise it draws an outline around
	/// the item's tile, with the header text as the label. At shift level shift must not be null,
	/// since its Index and bounds are read.
	/// </summary>
	private LabeledCell CreateViolationCell(Shift2 shiftBlock, Shift shift, CoverRowItem rowItem)
	{
		ConstraintBlock record = rowItem.Record;
		StringBuilder tooltip = new StringBuilder();
		Header header = BuildViolationHeader(GetHost().Presenter.Content().Solution, shiftBlock, shift, record);
		if (header != null)
		{
			tooltip.Append(header.Title);
		}
		if (tooltip.Length == 0)
		{
			return null;
		}
		int index = rowItem.Index;
		double marginX = 3.0;
		double marginY = 3.0;
		double top;
		double height;
		int column;
		object content;
		if (GetHost().Mode == SearchScopeKind.One)
		{
			var (itemTop, itemHeight) = GetDocument().GetItemBounds(index, shiftBlock, record);
			top = itemTop;
			height = itemHeight;
			column = shiftBlock.Index;
			content = shiftBlock;
		}
		else
		{
			var (itemTop, itemHeight) = GetDocument().GetItemBounds(index, shift, record);
			top = itemTop;
			height = itemHeight;
			column = shift.Index;
			content = shift;
		}
		LabeledCell label = new LabeledCell(tooltip.ToString(), rowItem.Index, column, 2)
		{
			Tag = content
		};
		IDrawingContext context = label.RenderOpen();
		double left = GetDocument().GetItemLeft(column);
		double width = GetDocument().MaxLabelWidth;
		// The outline is grown by 3 on each side, less one unit of height. Example: a tile at
		// (100, 40), 80 by 20, gives a rect at (97, 37), 86 by 25.
		SRect rect = new SRect(left - marginX, top - marginY, width + marginX + marginX, height + marginY + marginY - 1.0);
		// Large headers get the violation pen; Small and Medium get the warning pen.
		Pen pen = ((header.Kind != Header.HeaderKind.Large) ? Theme.Current.WarningHighlightPenTasksView : Theme.Current.ViolationHighlightPenShiftsView);
		DrawingHelper.DrawRectangle(context, null, pen, rect, GetDocument().CornerRadius);
		context.Close();
		return label;
	}

	/// <summary>
	/// Applies a change that was already evaluated, such as one chosen from the context menu, to
	/// the row's record. It then refreshes that row and the shift's column.
	/// </summary>
	internal void MoveShift(AssignmentChange change, CoverRowItem rowItem, Shift shift)
	{
		ApplyAssignment(change, rowItem.Record, shift);
		OnTileRefresh(rowItem.Index);
		int[] columns = new int[1] { shift.Index };
		RefreshRows((IEnumerable<int>)columns);
		RedrawChanges(columns, new int[1] { rowItem.Index }, rowItem.Record);
	}

	/// <summary>
	/// Inserts the chain at the position GetInsertIndex gives for its day. The day is then
	/// refreshed, re-evaluated by EvaluateDelta and re-sorted by start, the same order the other
	/// helpers use.
	/// </summary>
	private static void AddShiftBlock(ConstraintBlock record, Shift2 shiftBlock)
	{
		record.Solution.InsertShiftAt(record, shiftBlock, record.GetInsertIndex(shiftBlock.Index));
		record.RefreshDays(shiftBlock.Index, shiftBlock.Index, true);
		record.Solution.EvaluateDelta(record, shiftBlock.Index, shiftBlock.Index, true);
		RecalculateColumn(record, shiftBlock.Index);
	}

	/// <summary>
	/// Evaluates inserting shift into record with EvaluateInsertion and applies the result through
	/// ApplyAssignment.
	/// </summary>
	internal static void RemoveAssignment(ConstraintBlock record, Shift shift)
	{
		ApplyAssignment(RosterSolver.EvaluateInsertion(record, shift, false, 0.0, 0, false), record, shift);
	}

	/// <summary>
	/// Applies an insertion change to the roster.
	/// </summary>
	internal static void ApplyAssignment(AssignmentChange change, ConstraintBlock record, Shift shift)
	{
		// When IsActive is set, the change is applied through RosterSolver.CommitCandidate and the column is taken
		// from Worker's Index, or Shift's Index when Worker is null.
		if (change.IsActive)
		{
			RosterSolver.CommitCandidate(change, change.Weight, change.Priority);
			RecalculateColumn(change.Calendar, (change.Worker != null) ? change.Worker.Index : change.Shift.Index);
			return;
		}
		// Otherwise the shift joins the first chain stored under its day. If the day has none, a
		// new chain is created with the day's Index and null, and added to the day.
		Shift2 shiftBlock;
		if (record.DayChains[shift.Index].Count > 0)
		{
			shiftBlock = record.DayChains[shift.Index][0];
		}
		else
		{
			shiftBlock = new Shift2(shift.Index, null);
			record.DayChains[shift.Index].Add(shiftBlock);
		}
		record.Solution.AppendTask(record, shiftBlock, shift);
		record.RefreshDays(shift.Index, shift.Index, true);
		record.Solution.EvaluateDelta(record, shift.Index, shift.Index, true);
		RecalculateColumn(record, shiftBlock.Index);
	}

	/// <summary>
	/// Sorts every day's chains by start for every record. The day count is taken from each
	/// record's own DayChains.
	/// </summary>
	internal static void RecalculateRoster(Roster roster)
	{
		for (int i = 0; i < roster.Employees.Length; i++)
		{
			ConstraintBlock record = roster.Employees[i];
			for (int j = 0; j < record.DayChains.Length; j++)
			{
				RecalculateColumn(record, j);
			}
		}
	}

	/// <summary>
	/// Only sorts the day's chain list by start time. It does not re-evaluate anything.
	/// </summary>
	private static void RecalculateColumn(ConstraintBlock record, int column)
	{
		Roster.SortShiftsByStart(record.DayChains[column]);
	}

	/// <summary>
	/// Removes one shift from its chain, then refreshes and re-evaluates the chain's day. Unlike
	/// the insertion helpers, it does not re-sort.
	/// </summary>
	private static void DetachShift(ConstraintBlock record, Shift2 shiftBlock, Shift shift)
	{
		record.Solution.RemoveTask(record, shiftBlock, shift);
		record.RefreshDays(shiftBlock.Index, shiftBlock.Index, true);
		record.Solution.EvaluateDelta(record, shiftBlock.Index, shiftBlock.Index, true);
	}

	private static void DetachShiftBlock(ConstraintBlock record, Shift2 shiftBlock)
	{
		record.Solution.RemoveShift(record, shiftBlock);
		record.RefreshDays(shiftBlock.Index, shiftBlock.Index, true);
		record.Solution.EvaluateDelta(record, shiftBlock.Index, shiftBlock.Index, true);
	}

	/// <summary>
	/// Collects the text for one item. The record's own DescribeViolations output comes first, then
	/// matching constraint ranges, then reports on the same day. Severity starts Small; any own
	/// violation text makes it Large. A matching range with code "Constraint" makes it Large, any
	/// other match raises it to Medium, and Large is never lowered. Returns null when no text was
	/// collected.
	/// </summary>
	private static Header BuildViolationHeader(RuleSet ruleSet, Shift2 shiftBlock, Shift shift, ConstraintBlock record)
	{
		Header.HeaderKind kind = Header.HeaderKind.Small;
		StringBuilder stringBuilder;
		int column;
		if (shift == null)
		{
			stringBuilder = record.DescribeViolations(shiftBlock);
			column = shiftBlock.Index;
		}
		else
		{
			stringBuilder = record.DescribeViolations(shiftBlock, shift);
			column = shift.Index;
		}
		if (stringBuilder.Length > 0)
		{
			kind = Header.HeaderKind.Large;
		}
		Scheduling.ConstraintSet group = ruleSet.FindTaskView(record.Definition.Id);
		if (group != null)
		{
			for (int i = 0; i < group.GetConstraints().Length; i++)
			{
				App.Rules.Constraint entry = group.GetConstraints()[i];
				for (int j = 0; j < entry.GetItems().Length; j++)
				{
					Scheduling.SessionRecord range = entry.GetItems()[j];
					// A range applies only when the column lies within GetIndex()..GetSequence() inclusive and is
					// also listed in GetDays().
					if (column >= range.GetIndex() && column <= range.GetSequence() && range.GetDays().Contains(column))
					{
						stringBuilder.Append(entry.GetName() + " : " + range.GetLabel());
						// "Assigned" is appended only when GetOrigin parses as a double; the
						// overload used parses with the current culture.
						if (double.TryParse(range.GetOrigin(), out var assigned))
						{
							stringBuilder.Append(". Assigned : " + App.Rules.Format.Number(assigned));
						}
						stringBuilder.AppendLine();
						if (range.GetCode().Equals("Constraint", StringComparison.InvariantCultureIgnoreCase))
						{
							kind = Header.HeaderKind.Large;
						}
						else if (kind != Header.HeaderKind.Large)
						{
							kind = Header.HeaderKind.Medium;
						}
					}
				}
			}
		}
		// A report applies only when its GetDayIndexes list exists and contains the column. Any
		// applying report raises Small to Medium.
		Rule[] rules = ruleSet.FindReports(record.Definition.Id);
		if (rules != null)
		{
			for (int k = 0; k < rules.Length; k++)
			{
				Rule rule = rules[k];
				if (rule.GetDayIndexes() != null && rule.GetDayIndexes().Contains(column))
				{
					stringBuilder.Append(rule.GetTitle() + " : " + rule.GetSection());
					if (!string.IsNullOrEmpty(rule.GetDepartment()))
					{
						stringBuilder.Append(" ID : " + rule.GetDepartment());
					}
					stringBuilder.Append(" Penalty : " + RosterViewerWindow.FormatNumber(rule.GetCredits()));
					stringBuilder.AppendLine();
					if (kind != Header.HeaderKind.Large)
					{
						kind = Header.HeaderKind.Medium;
					}
				}
			}
		}
		if (stringBuilder.Length == 0)
		{
			return null;
		}
		return new Header(stringBuilder.ToString(), kind);
	}

	/// <summary>
	/// Freezes a single cell: the row's one column.
	/// </summary>
	internal void ApplyColumnChange(int column, CoverRowItem rowItem)
	{
		FreezeCells(new List<int> { rowItem.Index }, column, column);
	}

	/// <summary>
	/// Unfreezes a single cell.
	/// </summary>
	internal void ApplyColumnRemoval(int column, CoverRowItem rowItem)
	{
		UnfreezeCells(new List<int> { rowItem.Index }, column, column);
	}

	/// <summary>
	/// The same evaluation RemoveAssignment performs, without applying it. The context menu uses it
	/// to price candidate shifts.
	/// </summary>
	internal static AssignmentChange BuildAssignmentChange(ConstraintBlock record, Shift shift)
	{
		return RosterSolver.EvaluateInsertion(record, shift, false, 0.0, 0, false);
	}

	private static string DescribeChange(RuleSet ruleSet, AssignmentChange change)
	{
		// Worked example: Weight 120, ruleSet.Penalty 100, Priority 3, ruleSet.Overlaps 5 gives "Penalty change = +20
		// [Violation change = -2]". Zero has no sign; negatives carry their own minus.
		if (change.IsActive)
		{
			// Default double formatting is used, so a fractional difference shows all its digits.
			double penaltyChange = change.Weight - ruleSet.Penalty;
			string penaltySign = ((penaltyChange > 0.0) ? "+" : "");
			int violationChange = change.Priority - ruleSet.Overlaps;
			string violationSign = ((violationChange > 0) ? "+" : "");
			return "Penalty change = " + penaltySign + penaltyChange + " [Violation change = " + violationSign + violationChange + "]";
		}
		return "Infeasible";
	}

	/// <summary>
	/// useFrozenMenu picks the fixed menu; otherwise the menu depends on hasSelection and the cell.
	/// </summary>
	protected override void ShowContextMenu(bool hasSelection, int column, RowObject row, bool useFrozenMenu)
	{
		if (useFrozenMenu)
		{
			ShowFrozenContextMenu(hasSelection, column, row);
		}
		else
		{
			ShowCellContextMenu(hasSelection, column, row);
		}
	}

	/// <summary>
	/// The same items whatever hasSelection and row are.
	/// </summary>
	protected void ShowFrozenContextMenu(bool hasSelection, int column, RowObject row)
	{
		SimpleContextMenu menu = new SimpleContextMenu(this)
		{
			Items = 
			{
				new RemoveSelectedTasksMenuItem(this),
				(SimpleMenuItem)new SimpleMenuSeparator(),
				(SimpleMenuItem)new FreezeMenuItem(this),
				(SimpleMenuItem)new UnfreezeMenuItem(this),
				(SimpleMenuItem)new SimpleMenuSeparator(),
				new FindAssignmentsMenuItem(GetHost().Presenter, column),
				(SimpleMenuItem)new ClearRosterMenuItem(this)
			}
		};
		menu.Open();
	}

	/// <summary>
	/// With a selection, the menu offers removal and freeze commands for the cell. Without one it
	/// offers the day freeze commands and then one assignment entry per candidate shift.
	/// </summary>
	protected void ShowCellContextMenu(bool hasSelection, int column, RowObject row)
	{
		CoverRowItem rowItem = (CoverRowItem)(object)row;
		SimpleContextMenu menu = new SimpleContextMenu(this);
		if (hasSelection)
		{
			menu.Items.Add(new RemoveTaskMenuItem(this));
			menu.Items.Add(new SimpleMenuSeparator());
			menu.Items.Add(new FreezeDayMenuItem(this, column, rowItem));
			menu.Items.Add(new UnfreezeDayMenuItem(this, column, rowItem));
			menu.Items.Add(new SimpleMenuSeparator());
			menu.Items.Add(new FindAssignmentsMenuItem(GetHost().Presenter, column));
			menu.Items.Add(new ClearRosterMenuItem(this));
		}
		else
		{
			menu.Items.Add(new FreezeDayMenuItem(this, column, rowItem));
			menu.Items.Add(new UnfreezeDayMenuItem(this, column, rowItem));
			menu.Items.Add(new SimpleMenuSeparator());
			menu.Items.Add(new FindAssignmentsMenuItem(GetHost().Presenter, column));
			menu.Items.Add(new ClearRosterMenuItem(this));
			bool separatorAdded = false;
			RuleSet ruleSet = GetHost().Presenter.Content().Solution;
			ShiftList shiftList = GetHost().Presenter.Content().GetRoster().Problem;
			// Each candidate is evaluated while the menu is built, so this costs one
			// EvaluateInsertion per unassigned shift of the column. The separator is added only
			// before the first candidate, so an empty list leaves none.
			for (int i = 0; i < shiftList.Tasks.Length; i++)
			{
				Shift shift = shiftList.Tasks[i];
				// Only shifts of this column are offered, skipping those for which Solution.IsAssigned(shift.Rank)
				// is true.
				if (shift.Index != column || rowItem.Record.Solution.IsAssigned(shift.Rank))
				{
					continue;
				}
				AssignmentChange change = BuildAssignmentChange(rowItem.Record, shift);
				if (!separatorAdded)
				{
					menu.Items.Add(new SimpleMenuSeparator());
					separatorAdded = true;
				}
				menu.Items.Add(new AssignTaskMenuItem(this, DescribeChange(ruleSet, change), change, rowItem, shift));
			}
		}
		menu.Open();
	}
}
