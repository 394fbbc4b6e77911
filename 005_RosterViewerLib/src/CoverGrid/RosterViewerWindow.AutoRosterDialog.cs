using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ELTERO.NRP.Core;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

using A;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;

namespace CoverGrid
{
	internal class SearchSpaceItem : IRosterProgress
	{
		internal SearchSpaceItem(Roster roster)
		{
			this.roster = roster;
		}

		[SpecialName]
		public double GetTimeLimitSeconds()
		{
			return roster.GetPenalty();
		}

		public bool IsStopRequested()
		{
			return roster.IsStopRequested();
		}

		public void Reset()
		{
			roster.Reset(true);
		}

		[SpecialName]
		public string GetLabel()
		{
			int cellCount = roster.Schedule.DayCount * roster.Groups.Length;
			int optionCount = roster.Schedule.GetShiftCount() + 1;
			if (cellCount == 0)
			{
				return "Search space size: 0";
			}
			if (optionCount == 1)
			{
				return "Search space size: 1";
			}
			// The number of options per cell raised to the power of the cell count, written as a
			// power of ten. For example, 3 shifts plus off on 28 days for 5 employees gives 140 ×
			// log10(4) ≈ 84.3.
			double exponent = Math.Log10((double)optionCount) * (double)cellCount;
			string format;
			if (cellCount > 10)
			{
				format = "0.";
			}
			else
			{
				format = "0.#";
			}
			string result;
			// With exactly ten options the exponent equals the cell count, so it is shown as an
			// exact integer.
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

	internal class EmployeeRow : RowObject
	{
		internal EmployeeRow(ConstraintGroup employee, int index)
		{
			this.employee = employee;
			Index = index;
		}

		internal ConstraintGroup employee;
	}

	internal partial class ShiftMenuItem : SimpleMenuItem, IDynamicTableImage
	{
		[SpecialName]
		internal override IDynamicTableImage TableImage()
		{
			return this;
		}

		internal ShiftMenuItem(Scheduler owner, Shift shift)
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
				shift.Name,
				" (",
				shift.GetDescription(),
				")"
			});
		}

		public CellLayoutResult DrawContent(IDrawingContext drawingContext, double left, double top, double width, ColumnHorizontalAlignment ha, double fontSize, double minPixelsPerCharacter, double verticalAlign, bool isSelected, double cornerRounding, double margin, CellStyle columnStyle)
		{
			return scheduler.DrawShift(this.shift, drawingContext, left, top, width, ha, fontSize, minPixelsPerCharacter, verticalAlign, isSelected, cornerRounding, margin);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			List<RowPosition> list = scheduler.GetSelectedCells();
			Roster roster = this.scheduler.GetRoster();
			ImprovingMoveRecord batch = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Batch, 0.0, list.Count);
			int targetShift;
			if (this.shift != null)
			{
				targetShift = this.shift.Index;
			}
			else
			{
				targetShift = roster.OffShiftIndex;
			}
			for (int i = 0; i < list.Count; i++)
			{
				RowPosition cell = list[i];
				int day = cell.index;
				ConstraintGroup employee = cell.row.employee;
				// Fixed days are never changed. Locked shifts are left alone unless the cell is
				// currently off.
				if (!employee.Definition.FixedDays[day])
				{
					int current = employee.Assignments[day];
					if (current == roster.OffShiftIndex || !employee.Definition.LockedShifts[employee.Roster.Schedule.GetShiftCount() * day + current])
					{
						if (current != roster.OffShiftIndex)
						{
							roster.Unassign(employee, day, new int[]
							{
								current
							});
						}
						bool blocked = employee.IsBlocked(day, targetShift);
						if (current != roster.OffShiftIndex)
						{
							roster.Assign(employee, new int[]
							{
								current
							}, day);
						}
						if (!blocked)
						{
							// The old shift is read after the reassign, so it is the cell's shift
							// as it stands.
							int[] oldShifts = new int[]
							{
								employee.Assignments[day]
							};
							int[] newShifts = new int[]
							{
								targetShift
							};
							ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single2, 0.0, 1);
							move.Employee = employee;
							move.Day = day;
							move.OldShifts = oldShifts;
							move.NewShifts = newShifts;
							batch.Add(move);
						}
					}
				}
			}
			// All selected cells go through as one batch, so a single undo reverts the whole
			// selection.
			this.scheduler.GetViewModel().controller.Execute(batch);
		}

		private Shift shift;
	}

	internal partial class ActionMenuItem : SimpleMenuItem, IDynamicTableImage
	{
		[SpecialName]
		internal override IDynamicTableImage TableImage()
		{
			return this;
		}

		internal ActionMenuItem(string header, Scheduler owner)
		{
			this.scheduler = owner;
			this.Header = header;
			Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		public CellLayoutResult DrawContent(IDrawingContext drawingContext, double left, double top, double width, ColumnHorizontalAlignment ha, double fontSize, double minPixelsPerCharacter, double verticalAlign, bool isSelected, double cornerRounding, double margin, CellStyle columnStyle)
		{
			return this.scheduler.DrawShift(null, drawingContext, left, top, width, ha, fontSize, minPixelsPerCharacter, verticalAlign, isSelected, cornerRounding, margin);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.scheduler.Redo();
		}
	}

	internal class ScheduleTableLayout : ITableLayout
	{
		[SpecialName]
		internal SearchSpaceItem SearchSpace()
		{
			return this.controller.GetSearchSpace();
		}

		[SpecialName]
		internal Roster Roster()
		{
			return this.SearchSpace().roster;
		}

		internal double GetDayCenterX(int day)
		{
			return GetColumnLeft(day) + columnWidth / 2.0;
		}

		[SpecialName]
		internal override int DayCount()
		{
			return Roster().Schedule.DayCount;
		}

		[SpecialName]
		internal override DateTime StartDate()
		{
			return Roster().Schedule.GetStartDate();
		}

		[SpecialName]
		internal override RowObject[] Rows()
		{
			RowObject[] rows = controller.Rows;
			return rows;
		}

		internal double GetDayX(int day)
		{
			return GetColumnLeft(day) + (columnWidth - cellWidth) / 2.0;
		}

		internal double GetRowY(int row)
		{
			return GetRowTop(row) + (rowHeight - cellHeight) / 2.0;
		}

		internal ScheduleTableLayout(AutoRosterController controller)
		{
			this.columnWidth = SimpleGraphicsInterface.RoundToExactPixelsY(28.0);
			this.rowHeight = SimpleGraphicsInterface.RoundToExactPixelsX(32.0);
			this.cellHeight = 22.0;
			this.cellWidth = 20.0;
			this.controller = controller;
			Schedule schedule = this.SearchSpace().roster.Schedule;
			bool multipleShifts = false;
			for (int i = 0; i < schedule.GetContractCount(); i++)
			{
				if (schedule.GetContract(i).AllowsMultipleShifts())
				{
					multipleShifts = true;
					break;
				}
			}
			// When any contract allows several shifts a day, rows are tall enough for three
			// stacked cells with spacing.
			if (multipleShifts)
			{
				this.rowHeight = SimpleGraphicsInterface.RoundToExactPixelsX((this.cellHeight + this.CellSpacing) * 3.0 + this.CellSpacing);
			}
			this.columnHeaders = new string[schedule.DayCount];
			for (int j = 0; j < schedule.DayCount; j++)
			{
				this.columnHeaders[j] = schedule.GetStartDate().AddDays((double)j).ToString("dd MMM yyyy");
			}
		}

		internal double GetShiftTop(ShiftSlot2 slot, ConstraintGroup employee)
		{
			int count = 0;
			int position = 0;
			// For multi-shift employees, a cell's vertical slot is its rank among the shifts
			// assigned that day. Single-shift employees always fill one centred slot.
			if (employee.Definition.AllowsMultipleShifts())
			{
				int shiftCount = employee.Roster.Schedule.GetShiftCount();
				for (int i = 0; i < shiftCount; i++)
				{
					if (employee.AssignedShifts[slot.shiftIndex * shiftCount + i])
					{
						if (i == slot.Duration())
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
			double height = Math.Min(this.rowHeight - 2.0, this.cellHeight * (double)count + (double)(count - 1) * this.CellSpacing);
			double top = this.GetRowTop(slot.shiftIndex) + (this.rowHeight - height) / 2.0;
			double spacing = this.CellSpacing;
			if (count > 1)
			{
				// Spacing shrinks so that count cells fit inside rowHeight, but it never grows
				// past CellSpacing.
				spacing = Math.Min((this.rowHeight - (double)count * this.cellHeight) / (double)(count - 1), this.CellSpacing);
			}
			return top + (double)position * (this.cellHeight + spacing);
		}

		private AutoRosterController controller;

		internal double CellSpacing = 8.0;
	}

	internal partial class ScheduleViewModel : GridBuilder
	{
		[SpecialName]
		internal ScheduleTableLayout Table()
		{
			return this.table;
		}

		[SpecialName]
		internal override ITableLayout Layout()
		{
			return Table();
		}

		internal ScheduleViewModel(AutoRosterController controller, SearchScopeKind settings)
		{
			this.settings = settings;
			this.table = new ScheduleTableLayout(controller);
			this.controller = controller;
			this.scheduler = new Scheduler(this);
			this.interaction = new InteractionHandler();
			GetInteraction().Attach(this.GetScheduler(), Table());
			this.coverGrid = new CoverGridSource(this);
			this.rosterGrid = new RosterGridSource(this);
			this.grid = new CellSource(this, coverGrid);
			this.actionSet = new ActionSet(this, new RequirementGridSource(Table(), this.coverGrid));
			this.Initialize();
		}

		protected override void ApplyColumns()
		{
			GridBuilder.ApplyColumnLayout(base.EmployeeTable(), RosterViewerLib.RosterViewerWindow.Settings.AutoRosterEmployeeGridColumns);
			GridBuilder.ApplyColumnLayout(Grid(), RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
		}

		internal override void SelectEmployee(RowObject row)
		{
			if (row != null)
			{
				ConstraintGroup employee = ((EmployeeRow)row).employee;
				controller.EmployeeSelector.Select(employee, false);
			}
		}

		[SpecialName]
		private Scheduler GetScheduler()
		{
			return this.scheduler;
		}

		[SpecialName]
		internal override ActionQueue Actions()
		{
			return GetScheduler();
		}

		[SpecialName]
		private InteractionHandler GetInteraction()
		{
			return this.interaction;
		}

		[SpecialName]
		internal override InteractionHandler Selection()
		{
			return GetInteraction();
		}

		[SpecialName]
		internal override CoverGridBase Filter()
		{
			return this.coverGrid;
		}

		[SpecialName]
		internal override SortableTableSource Commands()
		{
			return this.rosterGrid;
		}

		[SpecialName]
		internal override ActionSet Export()
		{
			return this.actionSet;
		}

		[SpecialName]
		internal override CellSource Grid()
		{
			return this.grid;
		}

		[SpecialName]
		internal override RosterViewerLib.RosterViewerWindow Window()
		{
			return this.controller.GetWindow();
		}

		[SpecialName]
		internal override IHost Host()
		{
			return this.controller;
		}

		internal override int RowCount()
		{
			return this.GetScheduler().GetSelectedCells().Count;
		}

		internal override void Undo()
		{
			this.GetScheduler().Undo();
		}

		internal override void Redo()
		{
			this.GetScheduler().Redo();
		}

		internal AutoRosterController controller;
		internal readonly SearchScopeKind settings;
		private readonly ScheduleTableLayout table;
		private readonly CellSource grid;
	}
}

namespace Optimization
{
	internal class RowPosition
	{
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
		internal ShiftAssignment(ConstraintGroup employee, int dayIndex, Shift shift)
		{
			this.employee = employee;
			this.dayIndex = dayIndex;
			this.shift = shift;
		}

		internal ConstraintGroup employee;
		internal int dayIndex;
		internal Shift shift;
	}

	internal class ShiftSlot2
	{
		internal ShiftSlot2(Shift shift, int shiftIndex)
		{
			this.shift = shift;
			this.shiftIndex = shiftIndex;
		}

		[SpecialName]
		internal int Duration()
		{
			return this.shift.Index;
		}

		[SpecialName]
		internal int Span()
		{
			return this.shift.Index;
		}

		internal Shift shift;
		internal int shiftIndex;
	}

	internal class SwapSearch
	{
		internal int Search(Roster roster, Evaluator evaluator, SearchStatistics statistics, IProgressSink progress, int maxChanges)
		{
			ConstraintGroup[] groups = roster.Groups;
			if (this.useTimeLimit)
			{
				this.deadline = DateTime.UtcNow.AddSeconds(this.timeLimitSeconds);
			}
			Schedule schedule = roster.Schedule;
			// Block size cannot exceed the number of days. improvementsByBlock is sized after this
			// clamp.
			if (this.maxBlockSize > schedule.DayCount)
			{
				this.maxBlockSize = schedule.DayCount;
			}
			int total = 0;
			this.stopped = false;
			this.improvementsByBlock = new int[this.maxBlockSize];
			int shiftCount = schedule.GetShiftCount();
			this.swappableShifts = new bool[shiftCount + 1];
			// The off index is always swappable. For the other shifts the flag follows
			// IsSwappable.
			this.swappableShifts[roster.OffShiftIndex] = true;
			for (int i = 0; i < shiftCount; i++)
			{
				if (!schedule.GetShift(i).IsSwappable)
				{
					this.swappableShifts[i] = false;
				}
				else
				{
					this.swappableShifts[i] = true;
				}
			}
			// Block sizes are searched from 1 upward. Each size goes through every employee before
			// the next size starts.
			for (int blockSize = 1; blockSize <= this.maxBlockSize; blockSize++)
			{
				int found = 0;
				for (int k = 0; k < groups.Length; k++)
				{
					found += this.SearchEmployee(roster, groups[k], blockSize, evaluator, statistics, progress, maxChanges);
				}
				total += found;
				statistics.ImprovingMoves += found;
				progress.Report("Stage : Searching for improvements", statistics);
				if (this.verbose)
				{
					global::a.Log2.Write(string.Concat(new string[]
					{
						"After SwapShiftsDepthOne (blockSize=",
						blockSize.ToString(),
						") (",
						found.ToString(),
						" moves), roster.Penalty = ",
						roster.GetPenalty().ToString()
					}));
				}
				// Time and cancel checks between block sizes. A size that has started always
				// finishes for all employees, apart from the stop check after each day inside
				// SearchEmployee.
				if ((this.useTimeLimit && DateTime.UtcNow > this.deadline) || (this.stopCriteria != null && (this.stopCriteria.IsCancelled() || this.stopCriteria.IsTimeUp())))
				{
					break;
				}
			}
			if (this.verbose)
			{
				global::a.Log2.Write(string.Concat(new string[]
				{
					"Hrz1Emp1Swp finished. Total moves tested=",
					this.evaluations.ToString(),
					", totalImprovingMoves=",
					total.ToString()
				}));
			}
			return total;
		}

		private int SearchEmployee(Roster roster, ConstraintGroup employee, int blockSize, Evaluator evaluator, SearchStatistics statistics, IProgressSink progress, int maxChanges)
		{
			int found = 0;
			// With skipZeroPenaltyEmployees set, an employee whose penalty is already zero is not
			// searched.
			if (this.skipZeroPenaltyEmployees && Dbl.EQ(employee.Penalty, 0.0))
			{
				return 0;
			}
			// Each candidate second block starts at least one block after this one, so the first
			// block must end early enough for a later block to fit; with 14 days and blockSize 2,
			// day runs 0 to 10.
			for (int day = 0; day < roster.Schedule.DayCount - blockSize + 1 - blockSize; day++)
			{
				if (this.verbose)
				{
					global::a.Log2.Write(string.Concat(new object[]
					{
						"H/1E/1S: Swap..D1: BlockSize=",
						blockSize.ToString(),
						" E1=",
						employee.Definition.Name,
						" Day=",
						day.ToString(),
						" Evals=",
						this.evaluations.ToString(),
						" Pen=",
						roster.GetPenalty().ToString()
					}));
				}
				bool skipDay = false;
				// Where locks are enforced for this employee's type, any block touching a
				// protected day is skipped.
				if (evaluator.EnforceLocks[employee.Definition.TypeIndex])
				{
					for (int t = 0; t < blockSize; t++)
					{
						if (employee.Definition.ProtectedDays[day + t])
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
				double penaltyBefore = roster.GetPenalty();
				int[] original = new int[blockSize];
				double employeePenalty = employee.Penalty;
				double cachedPenalty = roster.CachedPenalty;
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
				// Removes the first block and re-evaluates it before any second day is tried. The
				// loop below always works on the employee with this block unassigned.
				roster.Unassign(employee, day, original);
				roster.PendingDelta += roster.EvaluateBlock(original, day, employee, true);
				// The second block starts no more than 42 days after the first, clipped to the
				// schedule. With DayCount 30, day 20 and blockSize 2, limit becomes 30 - 2 + 1 =
				// 29, so other runs 22 to 28.
				int limit = day + 42;
				if (limit > roster.Schedule.DayCount)
				{
					limit = roster.Schedule.DayCount;
				}
				limit = limit - blockSize + 1;
				for (int other = day + blockSize; other < limit; other++)
				{
					bool skipOther = false;
					if (evaluator.EnforceLocks[employee.Definition.TypeIndex])
					{
						for (int t = 0; t < blockSize; t++)
						{
							if (employee.Definition.ProtectedDays[other + t])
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
					// The pair is only tried when both the first and the last shift of the blocks
					// differ. A swap whose two ends match is skipped even if the inner shifts
					// differ.
					if (original[0] != candidate[0] && original[blockSize - 1] != candidate[blockSize - 1])
					{
						int changes = 0;
						for (int n = 0; n < blockSize; n++)
						{
							if (original[n] != candidate[n])
							{
								// Each differing position counts as two changes, one on each of
								// the two days. maxChanges therefore caps twice the number of
								// differing days.
								changes += 2;
							}
						}
						if (changes <= maxChanges)
						{
							// For employees who may work several shifts a day, the candidate block
							// must not conflict with what remains on the first day.
							if (!employee.Definition.AllowsMultipleShifts() || !employee.ConflictsWith(day, candidate))
							{
								roster.Unassign(employee, other, candidate);
								// If the original block cannot go onto the second day, the
								// candidate block is put back and this pair is dropped.
								if (employee.Definition.AllowsMultipleShifts() && employee.ConflictsWith(other, original))
								{
									roster.Assign(employee, candidate, other);
								}
								else
								{
									roster.PendingDelta += roster.EvaluateBlock(candidate, other, employee, true);
									// Saved here because the trial Recalculate below overwrites
									// both values. They are restored once the trial is over,
									// whether or not it improved.
									double savedEmployeePenalty = employee.Penalty;
									double savedCachedPenalty = roster.CachedPenalty;
									roster.Assign(employee, original, other);
									roster.Assign(employee, candidate, day);
									// The span covers every day from the start of the first block
									// to the end of the second. It is evaluated as one piece
									// because rules that cross days between the blocks change too.
									// With day 3, other 7 and blockSize 2, the span is 6 days.
									int[] span = new int[other + blockSize - day];
									for (int s = 0; s < span.Length; s++)
									{
										span[s] = employee.Assignments[day + s];
									}
									double spanDelta = roster.EvaluateBlock(span, day, employee, false);
									roster.PendingDelta += spanDelta;
									employee.Recalculate(penaltyBefore, day, other + blockSize - 1, false);
									this.evaluations++;
									// Only a strictly lower penalty counts. improvement is
									// negative, the new penalty minus the old.
									if (Dbl.LT(roster.GetPenalty(), penaltyBefore))
									{
										double improvement = roster.GetPenalty() - penaltyBefore;
										if (statistics.Accepts(improvement, 0))
										{
											int hash = progress.GetHash(roster);
											// The roster hash keeps a state reached before from
											// being recorded twice. Only new states add to found
											// and to the move list.
											if (!progress.Contains(hash))
											{
												found++;
												progress.Remember(hash);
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
												ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swap, improvement, changes);
												move.Employee = employee;
												move.Day = day;
												move.SecondDay = other;
												move.OldShifts = oldShifts;
												move.NewShifts = newShifts;
												statistics.Add(move);
												this.improvementsByBlock[blockSize - 1]++;
											}
										}
									}
									// Undoes the trial swap in reverse order and restores the
									// saved penalties and the span delta. The roster then matches
									// its state before this pair, with the first block still
									// unassigned.
									roster.Unassign(employee, day, candidate);
									roster.Unassign(employee, other, original);
									employee.Penalty = savedEmployeePenalty;
									roster.CachedPenalty = savedCachedPenalty;
									roster.PendingDelta -= spanDelta;
									roster.Assign(employee, candidate, other);
									roster.PendingDelta += roster.EvaluateBlock(candidate, other, employee, true);
								}
							}
						}
					}
				}
				// Puts the first block back and restores the penalties saved before the loop, so
				// each day starts from the unmodified roster.
				roster.Assign(employee, original, day);
				employee.Penalty = employeePenalty;
				roster.CachedPenalty = cachedPenalty;
				roster.PendingDelta += roster.EvaluateBlock(original, day, employee, true);
				// Stop and time-limit checks run only after a whole first day is finished, so the
				// roster is never left mid-swap.
				if (this.stopped || ((this.useTimeLimit && DateTime.UtcNow > this.deadline) || (this.stopCriteria != null && (this.stopCriteria.IsCancelled() || this.stopCriteria.IsTimeUp()))))
				{
					return found;
				}
			}
			return found;
		}

		internal bool stopped = true;

		internal bool verbose = true;

		internal int maxBlockSize = 2;

		internal double timeLimitSeconds = 10.0;

		internal bool skipZeroPenaltyEmployees = false;

		internal bool useTimeLimit;

		internal int[] improvementsByBlock = null;

		private DateTime deadline;

		internal long evaluations = 0L;

		internal IStopCriterion stopCriteria = null;

		private bool[] swappableShifts;
	}
}
