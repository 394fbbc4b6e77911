/*
 * Builds the roster editing grid and a block-swap local search over a roster. Shift menu items
 * turn the selected grid cells into one composite batch of single-day moves, which is executed
 * through the view model's controller. The table layout derives its row and column geometry from
 * the roster's calendar and from each employee's combination rules. The view model creates and
 * binds its layout, scheduler, interaction handler and grid sources in its constructor, then calls
 * Build. SwapSearch trial-swaps same-length blocks of days within each employee's schedule on the
 * live roster, offers improving rosters it has not seen before to a top-N collector, and restores
 * the assignments and cached penalties after every trial.
 */
using System;
using System.Collections.Generic;

using ELTERO.NRP.Core;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

using Rostering;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;

namespace CoverGrid
{
	/// <summary>
	/// Adapts a Roster to IRosterProgress; every member reads or evaluates that one roster
	/// directly.
	/// </summary>
	internal class SearchSpaceItem : IRosterProgress
	{
		internal SearchSpaceItem(Roster roster)
		{
			this.roster = roster;
		}

		/// <summary>
		/// Returns the roster's current total penalty.
		/// </summary>
		public double GetTimeLimitSeconds()
		{
			return roster.GetTotalPenalty();
		}

		/// <summary>
		/// True when the roster reports itself feasible.
		/// </summary>
		public bool IsStopRequested()
		{
			return roster.IsFeasible();
		}

		public void Reset()
		{
			roster.EvaluateWithDetails(true);
		}

		/// <summary>
		/// The size is optionCount^cellCount, since each employee-day cell takes any shift type or
		/// off, so only the exponent cellCount·log10(optionCount) is shown. Example: 7 days, 2
		/// employees and 3 shift types give 14 cells and 4 options, so the exponent is 14 × 0.602 ≈
		/// 8.43.
		/// </summary>
		public string GetLabel()
		{
			int cellCount = roster.problem.DayCount * roster.employees.Length;
			int optionCount = roster.problem.ShiftTypeCount() + 1;
			// Returned before the logarithm is taken when there are no days or no employees.
			if (cellCount == 0)
			{
				return "Search space size: 0";
			}
			if (optionCount == 1)
			{
				return "Search space size: 1";
			}
			double exponent = Math.Log10((double)optionCount) * (double)cellCount;
			string format;
			// More than ten cells shows the exponent with no decimals; smaller grids keep one
			// optional decimal, e.g. 5 cells with 3 options give 2.386, printed as 2.4.
			if (cellCount > 10)
			{
				format = "0.";
			}
			else
			{
				format = "0.#";
			}
			string result;
			// With exactly ten options the exponent equals cellCount, so the integer is printed
			// instead of the floating-point product.
			if (optionCount == 10)
			{
				result = "Search space: 10^" + cellCount.ToString();
			}
			else
			{
				result = "Search space: 10^" + exponent.ToString(format);
			}
			return result;
		}

		internal Roster roster;
	}

	/// <summary>
	/// A grid row bound to one employee schedule; Index is the row position given by the caller.
	/// </summary>
	internal class EmployeeRow : RowObject
	{
		internal EmployeeRow(EmployeeSchedule employee, int index)
		{
			this.employee = employee;
			Index = index;
		}

		internal EmployeeSchedule employee;
	}

	internal partial class ShiftMenuItem : SimpleMenuItem, IDynamicTableImage
	{
		internal override IDynamicTableImage IconImageRenderer
		{
			get { return this; }
		}

		/// <summary>
		/// A null shift makes this the "Off" item; otherwise the header shows the shift code and
		/// its intervals.
		/// </summary>
		internal ShiftMenuItem(Scheduler owner, ShiftType shift)
		{
			this.shift = shift;
			this.scheduler = owner;
			Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);

			if (shift == null)
			{
				Header = "Off";
				return;
			}
			Header = string.Concat(new object[]
			{
				shift.Code,
				" (",
				shift.DescribeIntervals(),
				")"
			});
		}

		public CellLayoutResult DrawContent(IDrawingContext drawingContext, double left, double top, double width, ColumnHorizontalAlignment ha, double fontSize, double minPixelsPerCharacter, double verticalAlign, bool isSelected, double cornerRounding, double margin, CellStyle columnStyle)
		{
			return scheduler.DrawShift(this.shift, drawingContext, left, top, width, ha, fontSize, minPixelsPerCharacter, verticalAlign, isSelected, cornerRounding, margin);
		}

		/// <summary>
		/// Adds one child move per selected cell that may change, so the whole selection is applied
		/// as a single action. Cells on fixed days are skipped, and so are cells whose current
		/// non-off shift is fixed.
		/// </summary>
		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			List<RowPosition> list = scheduler.GetSelectedCells();
			Roster roster = this.scheduler.GetRoster();
			ImprovingMoveRecord batch = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Composite, 0.0, list.Count);
			int targetShift;
			if (this.shift != null)
			{
				targetShift = this.shift.Index;
			}
			else
			{
				targetShift = roster.unassignedShift;
			}
			for (int i = 0; i < list.Count; i++)
			{
				RowPosition cell = list[i];
				int day = cell.index;
				EmployeeSchedule employee = cell.row.employee;
				if (!employee.Person.FixedDays[day])
				{
					int current = employee.Assignments[day];
					// FixedShifts is flat with one row per day: index = shiftCount·day + shift,
					// e.g. 3 shift types, day 2, shift 1 → 7. The short-circuit keeps the
					// unassigned index from being used in that lookup.
					if (current == roster.unassignedShift || !employee.Person.FixedShifts[employee.Context.problem.ShiftTypeCount() * day + current])
					{
						// The current shift is released so CanAssign sees the day without it, then
						// re-applied, so the roster is left as it was whether or not a move is
						// added.
						if (current != roster.unassignedShift)
						{
							roster.ReleaseAssignments(employee, day, new int[]
							{
								current
							});
						}
						// A true result from CanAssign skips this cell; only a false result adds a
						// move.
						bool blocked = employee.CanAssign(day, targetShift);
						if (current != roster.unassignedShift)
						{
							roster.ApplyAssignments(employee, new int[]
							{
								current
							}, day);
						}
						if (!blocked)
						{
							int[] oldShifts = new int[]
							{
								employee.Assignments[day]
							};
							int[] newShifts = new int[]
							{
								targetShift
							};
							// Each child has zero improvement and a change count of 1. The batch's
							// count is the number of selected cells, including any that were
							// skipped.
							ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, 0.0, 1);
							move.employee = employee;
							move.startDay = day;
							// The current shift goes into newShifts and the target into oldShifts;
							// SwapSearch fills its records the same way.
							move.newShifts = oldShifts;
							move.oldShifts = newShifts;
							batch.AddChild(move);
						}
					}
				}
			}
			// The batch is executed even when no child was added.
			this.scheduler.GetViewModel().controller.Execute(batch);
		}

		private ShiftType shift;
	}

	internal partial class ActionMenuItem : SimpleMenuItem, IDynamicTableImage
	{
		internal override IDynamicTableImage IconImageRenderer
		{
			get { return this; }
		}

		/// <summary>
		/// A menu item with a caller-supplied header whose click calls the scheduler's Redo.
		/// </summary>
		internal ActionMenuItem(string header, Scheduler owner)
		{
			this.scheduler = owner;
			this.Header = header;
			Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		public CellLayoutResult DrawContent(IDrawingContext drawingContext, double left, double top, double width, ColumnHorizontalAlignment ha, double fontSize, double minPixelsPerCharacter, double verticalAlign, bool isSelected, double cornerRounding, double margin, CellStyle columnStyle)
		{
			// Draws with a null shift, the same rendering the Off item uses.
			return this.scheduler.DrawShift(null, drawingContext, left, top, width, ha, fontSize, minPixelsPerCharacter, verticalAlign, isSelected, cornerRounding, margin);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.scheduler.Redo();
		}
	}

	/// <summary>
	/// Day positions are measured from the base layout's row tops and employee positions from its
	/// column offsets, so the base axes are used crosswise.
	/// </summary>
	internal class ScheduleTableLayout : ITableLayout
	{
		internal SearchSpaceItem SearchSpace()
		{
			return this.controller.GetSearchSpace();
		}

		/// <summary>
		/// Re-queries the controller's search space on every call instead of caching the roster.
		/// </summary>
		internal Roster Roster()
		{
			return this.SearchSpace().roster;
		}

		internal double GetDayCenterX(int day)
		{
			// Midpoint of the day's band: e.g. a row top of 56 with RowHeight 28 gives 70.
			return GetRowTop(day) + RowHeight / 2.0;
		}

		internal override int GetRowCount()
		{
			return Roster().problem.DayCount;
		}

		internal override DateTime GetStartDate()
		{
			return Roster().problem.GetStartDate();
		}

		internal override RowObject[] GetRows()
		{
			// Returns the controller's array itself, not a copy.
			RowObject[] rows = controller.items;
			return rows;
		}

		internal double GetDayX(int day)
		{
			// Centers a cellWidth-wide cell in the band: RowHeight 28 and cellWidth 20 give an
			// offset of 4.
			return GetRowTop(day) + (RowHeight - cellWidth) / 2.0;
		}

		internal double GetRowY(int row)
		{
			// Same centering across ColumnWidth with cellHeight: 32 and 22 give an offset of 5.
			return GetColumnX(row) + (ColumnWidth - cellHeight) / 2.0;
		}

		internal ScheduleTableLayout(ShiftSolverPresenter controller)
		{
			// RowHeight and ColumnWidth are rounded to device pixels; cellHeight and cellWidth
			// keep their raw values.
			this.RowHeight = SimpleGraphicsInterface.RoundToExactPixelsY(28.0);
			this.ColumnWidth = SimpleGraphicsInterface.RoundToExactPixelsX(32.0);
			this.cellHeight = 22.0;
			this.cellWidth = 20.0;
			this.controller = controller;
			Calendar schedule = this.SearchSpace().roster.problem;
			bool multipleShifts = false;
			for (int i = 0; i < schedule.EmployeeCount(); i++)
			{
				if (schedule.GetEmployee(i).HasCombinationRules)
				{
					multipleShifts = true;
					break;
				}
			}
			if (multipleShifts)
			{
				// Widens columns so three stacked cells fit: (22 + 8) × 3 + 8 = 98 before pixel
				// rounding. CellSpacing's initializer has already run by this point.
				this.ColumnWidth = SimpleGraphicsInterface.RoundToExactPixelsX((this.cellHeight + this.CellSpacing) * 3.0 + this.CellSpacing);
			}
			this.ColumnLabels = new string[schedule.DayCount];
			for (int j = 0; j < schedule.DayCount; j++)
			{
				this.ColumnLabels[j] = schedule.GetStartDate().AddDays(j).ToString("dd MMM yyyy");
			}
		}

		/// <summary>
		/// Employees with combination rules get one stacked cell per shift assigned in this column,
		/// in shift order, and position is this shift's rank among them; other employees get a
		/// single cell. Example: ColumnWidth 98, two assigned shifts, and this shift second: height
		/// = min(96, 52) = 52, top = columnX + 23, spacing = 8, result = columnX + 53.
		/// </summary>
		internal double GetShiftTop(ShiftTypeSlot slot, EmployeeSchedule employee)
		{
			int count = 0;
			int position = 0;
			if (employee.Person.HasCombinationRules)
			{
				int shiftCount = employee.Context.problem.ShiftTypeCount();
				for (int i = 0; i < shiftCount; i++)
				{
					// AssignedFlags is flat: slot.shiftIndex·shiftCount + shift.
					if (employee.AssignedFlags[slot.shiftIndex * shiftCount + i])
					{
						if (i == slot.ShiftTypeIndex())
						{
							position = count;
						}
						count++;
					}
				}
			}
			else
			{
				count = 1;
				position = 0;
			}
			// The stack's height is capped two pixels short of the column width.
			double height = Math.Min(this.ColumnWidth - 2.0, this.cellHeight * count + (count - 1) * this.CellSpacing);
			double top = this.GetColumnX(slot.shiftIndex) + (this.ColumnWidth - height) / 2.0;
			double spacing = this.CellSpacing;
			if (count > 1)
			{
				// Spacing shrinks when the cells would not otherwise fit, and never exceeds
				// CellSpacing.
				spacing = Math.Min((this.ColumnWidth - count * this.cellHeight) / (count - 1), this.CellSpacing);
			}
			return top + (double)position * (this.cellHeight + spacing);
		}

		private ShiftSolverPresenter controller;

		internal double CellSpacing = 8.0;

		internal double cellHeight;

		internal double cellWidth;
	}

	internal partial class ScheduleViewModel : GridBuilder
	{
		internal ScheduleTableLayout Table()
		{
			return this.table;
		}

		internal override ITableLayout TableLayout
		{
			get { return Table(); }
		}

		/// <summary>
		/// The layout is created before the scheduler and interaction handler that are bound to it,
		/// and coverGrid before the cell source and action set that take it. Build runs after every
		/// field is set.
		/// </summary>
		internal ScheduleViewModel(ShiftSolverPresenter controller, SearchScopeKind settings)
		{
			this.settings = settings;
			this.table = new ScheduleTableLayout(controller);
			this.controller = controller;
			this.scheduler = new Scheduler(this);
			this.interaction = new InteractionHandler();
			GetInteraction().Bind(this.GetScheduler(), Table());
			this.coverGrid = new CoverGridSource(this);
			this.rosterGrid = new RosterGridSource(this);
			this.grid = new CellSource(this, coverGrid);
			this.actionSet = new ActionSet(this, new RequirementGridSource(Table(), this.coverGrid));
			this.Build();
		}

		protected override void RefreshLayout()
		{
			// Column widths come from the window's saved settings, one entry for the employee
			// table and one for the cover table.
			GridBuilder.ApplyColumnWidths(base.EmployeeTable, RosterViewerLib.RosterViewerWindow.Settings.AutoRosterEmployeeGridColumns);
			GridBuilder.ApplyColumnWidths(CoverTable, RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
		}

		internal override void ApplyRow(RowObject row)
		{
			// A null row is ignored; any other row must be an EmployeeRow or the cast throws.
			if (row != null)
			{
				EmployeeSchedule employee = ((EmployeeRow)row).employee;
				controller.DataPanel.ShowItem(employee, false);
			}
		}

		private Scheduler GetScheduler()
		{
			return this.scheduler;
		}

		internal override ActionQueue RosterBody
		{
			get { return GetScheduler(); }
		}

		private InteractionHandler GetInteraction()
		{
			return this.interaction;
		}

		internal override InteractionHandler DayHeader
		{
			get { return GetInteraction(); }
		}

		internal override CoverGridBase CoverData
		{
			get { return this.coverGrid; }
		}

		internal override SortableTableSource EmployeeData
		{
			get { return this.rosterGrid; }
		}

		internal override ActionSet CoverBody
		{
			get { return this.actionSet; }
		}

		internal override CellSource CoverTable
		{
			get { return this.grid; }
		}

		internal override RosterViewerLib.RosterViewerWindow Window
		{
			get { return this.controller.Window; }
		}

		internal override IHost Host
		{
			get { return this.controller; }
		}

		internal override int GetOffset()
		{
			// Equal to the number of currently selected cells.
			return this.GetScheduler().GetSelectedCells().Count;
		}

		internal void Undo()
		{
			this.GetScheduler().Undo();
		}

		internal void Redo()
		{
			this.GetScheduler().Redo();
		}

		internal ShiftSolverPresenter controller;
		internal readonly SearchScopeKind settings;
		private readonly ScheduleTableLayout table;
		private readonly CellSource grid;
	}
}

namespace Optimization
{
	internal class RowPosition
	{
		/// <summary>
		/// A selected cell: ShiftMenuItem uses index as the day.
		/// </summary>
		internal RowPosition(EmployeeRow row, int index)
		{
			this.row = row;
			this.index = index;
		}

		internal EmployeeRow row;
		internal int index;
	}

	internal class ShiftAssignment
	{
		internal ShiftAssignment(EmployeeSchedule employee, int dayIndex, ShiftType shift)
		{
			this.employee = employee;
			this.dayIndex = dayIndex;
			this.shift = shift;
		}

		internal EmployeeSchedule employee;
		internal int dayIndex;
		internal ShiftType shift;
	}

	internal class ShiftTypeSlot
	{
		/// <summary>
		/// Pairs a shift type with a column index; ShiftTypeIndex and Span both return the shift
		/// type's Index.
		/// </summary>
		internal ShiftTypeSlot(ShiftType shift, int shiftIndex)
		{
			this.shift = shift;
			this.shiftIndex = shiftIndex;
		}

		internal int ShiftTypeIndex()
		{
			return this.shift.Index;
		}

		internal int Span()
		{
			return this.shift.Index;
		}

		internal ShiftType shift;
		internal int shiftIndex;
	}

	internal class SwapSearch
	{
		/// <summary>
		/// Runs block sizes from 1 up to maxBlockSize and searches every employee at each size.
		/// After each size the found count is added to statistics.Reserved and progress is
		/// reported. The loop ends early once the deadline passes or the stop filter fires. Returns
		/// the total number of moves found.
		/// </summary>
		internal int Search(Roster roster, SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
		{
			EmployeeSchedule[] groups = roster.employees;
			if (this.useTimeLimit)
			{
				this.deadline = DateTime.UtcNow.AddSeconds(this.timeLimitSeconds);
			}
			Calendar schedule = roster.problem;
			// The clamp is written back to the field, so it persists on the instance.
			if (this.maxBlockSize > schedule.DayCount)
			{
				this.maxBlockSize = schedule.DayCount;
			}
			int total = 0;
			this.stopped = false;
			// Reset on every call; index blockSize − 1 counts the moves found at that size.
			this.improvementsByBlock = new int[this.maxBlockSize];
			int shiftCount = schedule.ShiftTypeCount();
			this.swappableShifts = new bool[shiftCount + 1];
			// The off index is always swappable. For the other shifts the flag follows
			// IsActive.
			this.swappableShifts[roster.unassignedShift] = true;
			for (int i = 0; i < shiftCount; i++)
			{
				if (!schedule.GetShiftType(i).IsActive)
				{
					this.swappableShifts[i] = false;
				}
				else
				{
					this.swappableShifts[i] = true;
				}
			}
			for (int blockSize = 1; blockSize <= this.maxBlockSize; blockSize++)
			{
				int found = 0;
				for (int k = 0; k < groups.Length; k++)
				{
					found += this.SearchEmployee(roster, groups[k], blockSize, evaluator, statistics, progress, maxChanges);
				}
				total += found;
				statistics.Reserved += found;
				progress.ReportProgress("Stage : Searching for improvements", statistics);
				if (this.verbose)
				{
					// evaluations is never reset here, so the logged count accumulates across
					// calls on the same instance.
					global::Rostering2.Logger.Log(string.Concat(new string[]
					{
						"After SwapShiftsDepthOne (blockSize=",
						blockSize.ToString(),
						") (",
						found.ToString(),
						" moves), roster.Penalty = ",
						roster.GetTotalPenalty().ToString()
					}));
				}
				if ((this.useTimeLimit && DateTime.UtcNow > this.deadline) || (this.stopCriteria != null && (this.stopCriteria.Active || this.stopCriteria.Matches())))
				{
					break;
				}
			}
			if (this.verbose)
			{
				global::Rostering2.Logger.Log(string.Concat(new string[]
				{
					"Hrz1Emp1Swp finished. Total moves tested=",
					this.evaluations.ToString(),
					", totalImprovingMoves=",
					total.ToString()
				}));
			}
			return total;
		}

		/// <summary>
		/// For each start day, removes the employee's block of blockSize days, then tries each
		/// later non-overlapping block as a swap partner. Every trial is applied, scored and
		/// undone, and the original block is restored afterwards with its snapshotted costs.
		/// Returns the number of new improving moves recorded. Requires Search to have built
		/// swappableShifts first.
		/// </summary>
		private int SearchEmployee(Roster roster, EmployeeSchedule employee, int blockSize, SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
		{
			int found = 0;
			if (this.skipZeroPenaltyEmployees && Dbl.EQ(employee.Cost, 0.0))
			{
				return 0;
			}
			// Start days stop at DayCount − 2·blockSize, leaving room for a later block: 14 days
			// and blockSize 2 give start days 0 to 10.
			for (int day = 0; day < roster.problem.DayCount - blockSize + 1 - blockSize; day++)
			{
				if (this.verbose)
				{
					global::Rostering2.Logger.Log(string.Concat(new object[]
					{
						"H/1E/1S: Swap..D1: BlockSize=",
						blockSize.ToString(),
						" E1=",
						employee.Person.Name,
						" Day=",
						day.ToString(),
						" Evals=",
						this.evaluations.ToString(),
						" Pen=",
						roster.GetTotalPenalty().ToString()
					}));
				}
				bool skipDay = false;
				// Fixed days are checked only when the evaluator flags the employee as having
				// locked days.
				if (evaluator.employeeHasLockedDays[employee.Person.EmployeeIndex])
				{
					for (int t = 0; t < blockSize; t++)
					{
						if (employee.Person.FixedDays[day + t])
						{
							skipDay = true;
							break;
						}
					}
				}
				if (skipDay)
				{
					continue;
				}
				// Snapshots the total penalty, the employee's cost and the cached total so that
				// they can be restored directly rather than recomputed.
				double penaltyBefore = roster.GetTotalPenalty();
				int[] original = new int[blockSize];
				double employeePenalty = employee.Cost;
				double cachedPenalty = roster.totalPenalty;
				for (int k = 0; k < original.Length; k++)
				{
					original[k] = employee.Assignments[day + k];
					if (!this.swappableShifts[original[k]])
					{
						skipDay = true;
						break;
					}
				}
				if (skipDay)
				{
					continue;
				}
				// The block stays removed while partners are tried and is re-applied after the
				// loop; rulePenalty is adjusted by the removal's delta.
				roster.ReleaseAssignments(employee, day, original);
				roster.rulePenalty += roster.ComputeDelta(original, day, employee, true);
				// Partner blocks start before min(day + 42, DayCount) − blockSize + 1: day 0, 100
				// days and blockSize 2 allow partners at days 2 to 40.
				int limit = day + 42;
				if (limit > roster.problem.DayCount)
				{
					limit = roster.problem.DayCount;
				}
				limit = limit - blockSize + 1;
				for (int other = day + blockSize; other < limit; other++)
				{
					bool skipOther = false;
					if (evaluator.employeeHasLockedDays[employee.Person.EmployeeIndex])
					{
						for (int t = 0; t < blockSize; t++)
						{
							if (employee.Person.FixedDays[other + t])
							{
								skipOther = true;
								break;
							}
						}
					}
					if (skipOther)
					{
						continue;
					}
					int[] candidate = new int[blockSize];
					for (int m = 0; m < candidate.Length; m++)
					{
						candidate[m] = employee.Assignments[other + m];
						if (!this.swappableShifts[candidate[m]])
						{
							skipOther = true;
							break;
						}
					}
					if (skipOther)
					{
						continue;
					}
					// Both the first and the last positions must differ. changes adds 2 per
					// differing position, one for each block: [1,0] against [2,3] gives 4.
					if (original[0] != candidate[0] && original[blockSize - 1] != candidate[blockSize - 1])
					{
						int changes = 0;
						for (int n = 0; n < blockSize; n++)
						{
							if (original[n] != candidate[n])
							{
								changes += 2;
							}
						}
						if (changes <= maxChanges)
						{
							if (!employee.Person.HasCombinationRules || !employee.CanAssignAll(day, candidate))
							{
								roster.ReleaseAssignments(employee, other, candidate);
								// Under combination rules, if CanAssignAll accepts the original
								// block at the partner's days, the candidate is put back at once
								// and no trial is made.
								if (employee.Person.HasCombinationRules && employee.CanAssignAll(other, original))
								{
									roster.ApplyAssignments(employee, candidate, other);
								}
								else
								{
									roster.rulePenalty += roster.ComputeDelta(candidate, other, employee, true);
									// Saved after the candidate's removal, so the undo below
									// returns to this state.
									double savedEmployeePenalty = employee.Cost;
									double savedCachedPenalty = roster.totalPenalty;
									roster.ApplyAssignments(employee, original, other);
									roster.ApplyAssignments(employee, candidate, day);
									// The span runs from day through the end of the partner block:
									// day 3, other 7 and blockSize 2 give days 3 to 8. Its delta
									// is subtracted exactly during the undo.
									int[] span = new int[other + blockSize - day];
									for (int s = 0; s < span.Length; s++)
									{
										span[s] = employee.Assignments[day + s];
									}
									double spanDelta = roster.ComputeDelta(span, day, employee, false);
									roster.rulePenalty += spanDelta;
									employee.ApplyWithBudget(penaltyBefore, day, other + blockSize - 1, false);
									this.evaluations++;
									if (Dbl.LT(roster.GetTotalPenalty(), penaltyBefore))
									{
										// Negative, since the new penalty is lower than
										// penaltyBefore.
										double improvement = roster.GetTotalPenalty() - penaltyBefore;
										if (statistics.CanAccept(improvement, 0))
										{
											// The hash of the swapped roster prevents the same
											// resulting roster from being recorded twice.
											int hash = progress.ComputeHash(roster);
											if (!progress.ContainsHash(hash))
											{
												found++;
												progress.RecordHash(hash);
												// Copies keep the record independent of original,
												// which is reused for later partners.
												int[] oldShifts = new int[original.Length];
												for (int o = 0; o < oldShifts.Length; o++)
												{
													oldShifts[o] = original[o];
												}
												int[] newShifts = new int[candidate.Length];
												for (int o = 0; o < newShifts.Length; o++)
												{
													newShifts[o] = candidate[o];
												}
												ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Shifted, improvement, changes);
												move.employee = employee;
												move.startDay = day;
												move.altDay = other;
												move.newShifts = oldShifts;
												move.oldShifts = newShifts;
												statistics.Offer(move);
												this.improvementsByBlock[blockSize - 1]++;
											}
										}
									}
									// Undoes the trial: removes both swapped blocks, restores the
									// saved costs, subtracts the span delta, then re-applies the
									// candidate at its own days together with its delta.
									roster.ReleaseAssignments(employee, day, candidate);
									roster.ReleaseAssignments(employee, other, original);
									employee.Cost = savedEmployeePenalty;
									roster.totalPenalty = savedCachedPenalty;
									roster.rulePenalty -= spanDelta;
									roster.ApplyAssignments(employee, candidate, other);
									roster.rulePenalty += roster.ComputeDelta(candidate, other, employee, true);
								}
							}
						}
					}
				}
				// Restores the original block and the snapshot penalties before the stop
				// conditions are checked once per start day.
				roster.ApplyAssignments(employee, original, day);
				employee.Cost = employeePenalty;
				roster.totalPenalty = cachedPenalty;
				roster.rulePenalty += roster.ComputeDelta(original, day, employee, true);
				if (this.stopped || ((this.useTimeLimit && DateTime.UtcNow > this.deadline) || (this.stopCriteria != null && (this.stopCriteria.Active || this.stopCriteria.Matches()))))
				{
					return found;
				}
			}
			return found;
		}

		/// <summary>
		/// Search sets this to false at the start of each call.
		/// </summary>
		internal bool stopped = true;

		internal bool verbose = true;

		internal int maxBlockSize = 2;

		internal double timeLimitSeconds = 10.0;

		internal bool skipZeroPenaltyEmployees = false;

		/// <summary>
		/// Defaults to false, in which case no deadline is set or checked.
		/// </summary>
		internal bool useTimeLimit;

		internal int[] improvementsByBlock = null;

		private DateTime deadline;

		internal long evaluations = 0L;

		internal IFilter stopCriteria = null;

		/// <summary>
		/// Built by Search on each call, with one slot beyond the shift types, and read by
		/// SearchEmployee.
		/// </summary>
		private bool[] swappableShifts;
	}
}
