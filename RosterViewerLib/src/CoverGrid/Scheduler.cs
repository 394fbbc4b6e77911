using System.Collections.Generic;
using App.Solver.Dialogs;
using Optimization;
using Rostering;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace CoverGrid
{
	/// <summary>
	/// The AutoRoster roster grid of a ScheduleViewModel: one row per employee (EmployeeRow), one
	/// column per day, a coloured box per assigned shift (stacked by ScheduleTableLayout.GetShiftTop
	/// for employees who may work several shifts a day), frozen days shaded, violated days outlined.
	/// Its context menu assigns a shift (or Off) to the selected cells through the presenter, which
	/// keeps the undo history.
	/// </summary>
	internal class Scheduler : ActionQueue, IEditableElement
	{
		private readonly ScheduleViewModel viewModel;
		private readonly SBrush[] shiftBrushes;

		internal Scheduler(ScheduleViewModel viewModel)
		{
			this.viewModel = viewModel;
			Calendar problem = viewModel.Table().Roster().problem;
			shiftBrushes = new SBrush[problem.ShiftTypeCount()];
			for (int i = 0; i < shiftBrushes.Length; i++)
			{
				shiftBrushes[i] = new SSolidColorBrush(MiscUtilities.ParseColorSafe(problem.GetShiftType(i).Color));
			}
			// A shift box is not dragged: no AutoRoster move takes it to another cell.
			IsSelectionDragEnabled = false;
			Initialize(viewModel);
		}

		protected override int RowCount => viewModel.Table().GetRows().Length;

		protected override int ColumnCount => viewModel.Table().GetRowCount();

		/// <summary>
		/// The copied text of a cell: the codes of the shifts worked that day joined by '|', "" for
		/// a day off.
		/// </summary>
		protected override string GetCellValue(int row, int col)
		{
			EmployeeSchedule employee = ((EmployeeRow)viewModel.Table().GetRowByIndex(row)).employee;
			List<string> codes = new List<string>();
			foreach (int shift in AssignedShifts(employee, col))
			{
				codes.Add(GetRoster().problem.GetShiftType(shift).Code);
			}
			return string.Join("|", codes);
		}

		internal ScheduleViewModel GetViewModel()
		{
			return viewModel;
		}

		internal Roster GetRoster()
		{
			return viewModel.Table().Roster();
		}

		/// <summary>
		/// Also Ctrl+Z / Ctrl+Y on the focused grid (IEditableElement, whose VirtualTable members do
		/// nothing).
		/// </summary>
		public new void Undo()
		{
			viewModel.controller.Undo();
		}

		public new void Redo()
		{
			viewModel.controller.Redo();
		}

		/// <summary>
		/// The cells of the selection box (every day of every selected row), or none without one.
		/// </summary>
		internal List<RowPosition> GetSelectedCells()
		{
			List<RowPosition> cells = new List<RowPosition>();
			TableSelectionBox selection = SelectionBoxManager.Current.IsVisible ? SelectionBoxManager.Current.Box as TableSelectionBox : null;
			if (selection == null || selection.Rows == null)
			{
				return cells;
			}
			foreach (int row in selection.Rows)
			{
				EmployeeRow employeeRow = viewModel.Table().GetRowByIndex(row) as EmployeeRow;
				if (employeeRow == null)
				{
					continue;
				}
				for (int day = selection.FirstColumn; day <= selection.LastColumn; day++)
				{
					cells.Add(new RowPosition(employeeRow, day));
				}
			}
			return cells;
		}

		/// <summary>
		/// The menu icon of a shift (null = Off): a box in the shift's colour, or in the background
		/// colour for Off, centred in the space given; too little space returns the size it needs.
		/// </summary>
		internal CellLayoutResult DrawShift(ShiftType shift, IDrawingContext context, double left, double top, double width, ColumnHorizontalAlignment alignment, double height, double marginLeft, double marginRight, bool measureOnly, double marginTop, double marginBottom)
		{
			double boxHeight = RosterViewerLib.RosterViewerWindow.FrozenOutlineHeight;
			double boxWidth = RosterViewerLib.RosterViewerWindow.FrozenOutlineWidth;
			double requiredWidth = boxWidth + marginLeft + marginRight;
			double requiredHeight = boxHeight + marginTop + marginBottom;
			if (requiredWidth > width || requiredHeight > height)
			{
				return new CellLayoutResult(false, default(SPoint), boxWidth, requiredWidth, boxHeight, requiredHeight);
			}
			SPoint point = new SPoint(left + (width - boxWidth) / 2, top + (height - boxHeight) / 2);
			if (!measureOnly)
			{
				SRect box = new SRect(point, new SSize(boxWidth, boxHeight));
				SBrush brush = shift == null ? Theme.Current.BackgroundBrush : shiftBrushes[shift.Index];
				DrawingHelper.FillRoundedRectangle(context, brush, null, box, 2, 2);
				if (shift != null)
				{
					box.Height = box.Height / 2.5;
					DrawingHelper.FillRoundedRectangle(context, Theme.Current.MenuItemShiftBrush, null, box, 2, 2);
				}
			}
			return new CellLayoutResult(true, point, boxWidth, requiredWidth, boxHeight, requiredHeight);
		}

		protected override double GetRowOffset(int i)
		{
			return viewModel.Table().GetDayX(i);
		}

		protected override (double Top, double Bottom) GetRowVerticalBounds(int i)
		{
			double top = viewModel.Table().GetRowY(i);
			return (top, top + viewModel.Table().cellHeight);
		}

		protected override List<SplitCell> GetCellItems(RowObject rowObject, int columnIndex)
		{
			EmployeeSchedule employee = ((EmployeeRow)rowObject).employee;
			List<SplitCell> list = new List<SplitCell>();
			foreach (int shift in AssignedShifts(employee, columnIndex))
			{
				bool frozen = employee.Person.FixedDays[columnIndex];
				list.Add(CreateShiftVisual(employee, rowObject.Index, columnIndex, shift, frozen));
			}
			return list;
		}

		protected override List<LabeledCell> GetCellLabels(RowObject rowObject, int columnIndex)
		{
			EmployeeSchedule employee = ((EmployeeRow)rowObject).employee;
			List<LabeledCell> list = new List<LabeledCell>();
			if (!employee.IsViolated(columnIndex))
			{
				return list;
			}
			LabeledCell label = new LabeledCell(employee.GetNote(columnIndex), rowObject.Index, columnIndex, 2);
			IDrawingContext context = label.RenderOpen();
			ScheduleTableLayout layout = viewModel.Table();
			SRect rect = new SRect(layout.GetRowTop(columnIndex) + 1.0, layout.GetColumnX(rowObject.Index) + 1.0, layout.RowHeight - 2.0, layout.ColumnWidth - 2.0);
			DrawingHelper.DrawRectangle(context, null, Theme.Current.ViolationHighlightPenShiftsView, rect, layout.CornerRadius);
			context.Close();
			list.Add(label);
			return list;
		}

		/// <summary>
		/// Freeze: the selected days of the selected employees become fixed days.
		/// </summary>
		internal override void ResetVisualState()
		{
			SetFixedDays(true);
		}

		/// <summary>
		/// Unfreeze: the selected days of the selected employees are no longer fixed.
		/// </summary>
		internal override void RedrawVisuals()
		{
			SetFixedDays(false);
		}

		/// <summary>
		/// Unassign all: takes every shift off every day that is not fixed, as one undoable move.
		/// </summary>
		internal override void ClearDragState()
		{
			Roster roster = GetRoster();
			ImprovingMoveRecord batch = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Composite, 0.0, 0);
			foreach (EmployeeSchedule employee in roster.employees)
			{
				for (int day = 0; day < roster.problem.DayCount; day++)
				{
					if (employee.Person.FixedDays[day])
					{
						continue;
					}
					foreach (int shift in AssignedShifts(employee, day))
					{
						ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, 0.0, 1);
						move.employee = employee;
						move.startDay = day;
						move.newShifts = new int[] { shift };
						move.oldShifts = new int[] { roster.unassignedShift };
						batch.AddChild(move);
					}
				}
			}
			viewModel.controller.Execute(batch);
		}

		protected override CellVisual CreateRowVisual(RowObject rowObject, int columnIndex)
		{
			EmployeeSchedule employee = ((EmployeeRow)rowObject).employee;
			if (!employee.Person.FixedDays[columnIndex])
			{
				return null;
			}
			ScheduleTableLayout layout = viewModel.Table();
			CellVisual visual = new CellVisual(rowObject.Index, columnIndex, 1);
			IDrawingContext context = visual.RenderOpen();
			DrawingHelper.DrawRectangle(context, Theme.Current.FrozenBrush, null, new SRect(layout.GetRowTop(columnIndex), layout.GetColumnX(rowObject.Index), layout.RowHeight, layout.ColumnWidth - 1.0));
			context.Close();
			return visual;
		}

		protected override SplitCell CreateDragVisual(object content, bool isCollapsed, RowObject row, bool first, bool second, int layer, bool preview)
		{
			EmployeeSchedule employee = ((EmployeeRow)row).employee;
			ShiftType shift = (ShiftType)content;
			return CreateShiftVisual(employee, row.Index, LastDragColumnIndex, shift.Index, isCollapsed);
		}

		protected override void ShowContextMenu(bool hasItem, int columnIndex, RowObject row, bool isSelected)
		{
			SimpleContextMenu menu = new SimpleContextMenu(this);
			if (isSelected)
			{
				Calendar problem = GetRoster().problem;
				for (int i = 0; i < problem.ShiftTypeCount(); i++)
				{
					menu.Items.Add(new ShiftMenuItem(this, problem.GetShiftType(i)));
				}
				menu.Items.Add(new ShiftMenuItem(this, null));
				menu.Items.Add(new SimpleMenuSeparator());
				menu.Items.Add(new FreezeMenuItem(this));
				menu.Items.Add(new UnfreezeMenuItem(this));
				menu.Items.Add(new SimpleMenuSeparator());
			}
			menu.Items.Add(new ActionMenuItem("Redo", this));
			// The single-shift moves of the clicked day, scored, in the assignments window.
			SimpleMenuItem findMoves = new SimpleMenuItem { Header = "Find assignments..." };
			findMoves.Click += (sender, e) => viewModel.controller.ShowMoveOptions(columnIndex);
			menu.Items.Add(findMoves);
			menu.Items.Add(new ClearRosterMenuItem(this));
			menu.Open();
		}

		protected override bool IsOverResizeHandle(SPoint position)
		{
			return false;
		}

		/// <summary>
		/// The shift indices an employee works on a day, in shift order; none on a day off.
		/// </summary>
		private static List<int> AssignedShifts(EmployeeSchedule employee, int day)
		{
			List<int> shifts = new List<int>();
			int shiftCount = employee.Context.problem.ShiftTypeCount();
			if (employee.Person.HasCombinationRules)
			{
				for (int s = 0; s < shiftCount; s++)
				{
					if (employee.AssignedFlags[day * shiftCount + s])
					{
						shifts.Add(s);
					}
				}
			}
			else if (employee.Assignments[day] != employee.Context.unassignedShift)
			{
				shifts.Add(employee.Assignments[day]);
			}
			return shifts;
		}

		private SplitCell CreateShiftVisual(EmployeeSchedule employee, int row, int day, int shift, bool frozen)
		{
			ScheduleTableLayout layout = viewModel.Table();
			ShiftType shiftType = GetRoster().problem.GetShiftType(shift);
			SplitCell cell = new SplitCell(shiftType, frozen, row, day, 2);
			IDrawingContext context = cell.RenderOpen();
			double top = layout.GetShiftTop(new ShiftTypeSlot(shiftType, row), employee);
			SRect bounds = new SRect(layout.GetDayX(day), top, layout.cellWidth, layout.cellHeight);
			cell.Bounds = bounds;
			DrawingHelper.DrawRectangle(context, shiftBrushes[shift], null, bounds, layout.CornerRadius);
			SimpleFormattedText text = new SimpleFormattedText(shiftType.Code, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11.0);
			DrawingHelper.DrawText(context, text, SBrushes.Black, new SPoint(bounds.Left + (bounds.Width - text.Width) / 2.0, bounds.Top + (bounds.Height - text.Height) / 2.0));
			context.Close();
			return cell;
		}

		private void SetFixedDays(bool isFixed)
		{
			TableSelectionBox selection = SelectionBoxManager.Current.IsVisible ? SelectionBoxManager.Current.Box as TableSelectionBox : null;
			if (selection == null || selection.Rows == null || selection.Rows.Count == 0)
			{
				return;
			}
			SelectionBoxManager.Current.RemoveSelectionBox();
			foreach (int row in selection.Rows)
			{
				EmployeeRow employeeRow = viewModel.Table().GetRowByIndex(row) as EmployeeRow;
				if (employeeRow == null)
				{
					continue;
				}
				for (int day = selection.FirstColumn; day <= selection.LastColumn; day++)
				{
					employeeRow.employee.SetFixed(day, isFixed);
				}
				OnTileRefresh(row);
			}
			viewModel.controller.RefreshContent();
		}
	}
}
