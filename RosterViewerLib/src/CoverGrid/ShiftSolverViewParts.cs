/*
 * Connects a shift solver's roster data set to a roster viewer's grids and menus. SolverAdapter
 * wraps one RosterDataSet and has static helpers that work on a RuleSet and a day index. They
 * bring a day's requested slots in line with its assignment, rescoring the shared Penalty as they
 * go. They freeze or unfreeze a day's columns when an employee is fixed or released, and they
 * clear unfrozen solver results before rescheduling unfixed days. The menu items measure and draw
 * a small centred icon and pass clicks to a RowProvider, and CoverRequirementRow turns
 * cover-requirement rows into tooltip text, assigned amounts and violation flags.
 * ShiftSolverDayPanel creates its header layout, action handlers, cover data and grids in a fixed
 * order and then calls Build.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CoverGrid
{
	/// <summary>
	/// Implements IRosterProgress over the single RosterDataSet held in Schedule; the instance
	/// members read or reset that data set, while the static helpers act on whatever RuleSet they
	/// are passed.
	/// </summary>
	internal class SolverAdapter : Optimization.IRosterProgress
	{
		/// <summary>
		/// Set once by the constructor; ValidateSolution reaches it through GetSchedule.
		/// </summary>
		internal ShiftSolver.RosterDataSet Schedule;
		internal SolverAdapter(ShiftSolver.RosterDataSet dataSet)
		{
			this.Schedule = dataSet;
		}
		internal ShiftSolver.RosterDataSet GetSchedule()
		{
			return this.Schedule;
		}
		public double GetTimeLimitSeconds()
		{
			// Hands back the data set's Penalty, the same total that RebalanceRow adds Rescore
			// results to.
			return this.Schedule.Penalty;
		}
		public bool IsStopRequested()
		{
			return true;
		}
		public void Reset()
		{
			// Delegates to Initialise on the wrapped data set; ValidateSolution calls this as its
			// final step.
			this.Schedule.Initialise();
		}
		public string GetLabel()
		{
			return "";
		}
		/// <summary>
		/// Brings one day of a rule in line with its assignment: the day's requested slots are
		/// passed to ClearSlots and the assigned slots to WriteSlots, each step followed by a
		/// rescore and a one-day range update. A null rule does nothing.
		/// </summary>
		internal static void RebalanceRow(ShiftSolver.RuleSet rule, Int32 day)
		{
			if (rule == null)
			{
				return;
			}
			// The List copy constructor copies the day's entries, so the ShiftSet does not share
			// rule.DayRequests[day]'s list.
			ShiftSolver.ShiftSet workedSlots = new ShiftSolver.ShiftSet(new List<Int32>(rule.DayRequests[day]));
			// With no assignment on this day, ShiftSolver.ShiftSet.Empty is used in its place.
			ShiftSolver.ShiftSet shiftSlots = (rule.DayAssignments[day] != null) ? rule.DayAssignments[day].Slots : ShiftSolver.ShiftSet.Empty;
			// Returns early whenever ShiftSolver.ShiftSet.SameSlots holds for the two sets; otherwise each non-empty
			// set is processed in turn.
			if (ShiftSolver.ShiftSet.SameSlots(shiftSlots, workedSlots))
			{
				return;
			}
			
			// The clear step runs before the write step, so when both sets are non-empty the
			// requested slots are cleared before the assigned ones are written.
			if (workedSlots.Count > 0)
			{
				ShiftSolver.ShiftSet[] workedSets = new ShiftSolver.ShiftSet[] { workedSlots };
				rule.GetDataSet().ClearSlots(rule, day, workedSets);
				// Rescore's result is added to Penalty rather than assigned, so Penalty
				// accumulates across both branches and across repeated calls.
				rule.GetDataSet().Penalty += rule.GetDataSet().Rescore(true);
				// Passing day as both ends of the range limits the update to this single day.
				rule.UpdateRange(day, day, true);
			}
			// An empty assigned set, including the Empty substitute for a null assignment, skips
			// the write step entirely.
			if (shiftSlots.Count > 0)
			{
				ShiftSolver.ShiftSet[] shiftSets = new ShiftSolver.ShiftSet[] { shiftSlots };
				rule.GetDataSet().WriteSlots(rule, shiftSets, day);
				rule.GetDataSet().Penalty += rule.GetDataSet().Rescore(true);
				rule.UpdateRange(day, day, true);
			}
		}
		/// <summary>
		/// Frozen is allocated on first use with days.ColumnCount entries, and every write below relies on that
		/// length.
		/// </summary>
		internal static void AssignEmployee(ShiftSolver.RuleSet rule, ShiftSolver.Assignment assignment, Int32 day)
		{
			ShiftSolver.RowFlagSet flags = rule.Flags;
			ShiftSolver.RosterDays days = flags.Days;
			if (flags.Frozen == null)
			{
				flags.Frozen = new Boolean[days.ColumnCount];
			}
			// The day covers FirstColumn up to but not including end; for example FirstColumn 48
			// with 24 columns gives end 72, so columns 48 to 71 are frozen.
			ShiftSolver.RosterDay rosterDay = days.Days[day];
			Int32 end = rosterDay.FirstColumn + rosterDay.GetColumnCount();
			// Flags every slot of the day, from FirstColumn up to but not including FirstColumn + GetColumnCount(), before any
			// assignment-specific slot.
			for (Int32 i = rosterDay.FirstColumn; i < end; i++)
			{
				flags.Frozen[i] = true;
			}
			// The assignment's own columns are frozen in a separate loop from GetStartColumn, so
			// they are flagged even if they fall outside the day's column range.
			if (assignment != null)
			{
				flags.FixedDays[day] = assignment;
				// Marks the assignment as fixed and removes it from the solver; UnassignEmployee
				// sets both fields back.
				assignment.State = ShiftSolver.AssignmentState.Assigned;
				assignment.LeftToSolver = false;
				for (Int32 j = 0; j < assignment.GetColumnCount(); j++)
				{
					flags.Frozen[assignment.GetStartColumn() + j] = true;
				}
				// Runs only when an assignment is given; a null assignment leaves FixedDays and Requests for
				// the day untouched.
				flags.Requests[day] = null;
			}
		}
		/// <summary>
		/// FixedDays[day] is cleared even when assignment is null; the day's slot range is then cleared
		/// only if Frozen already exists.
		/// </summary>
		internal static void UnassignEmployee(ShiftSolver.RuleSet rule, ShiftSolver.Assignment assignment, Int32 day)
		{
			ShiftSolver.RowFlagSet flags = rule.Flags;
			ShiftSolver.RosterDays days = flags.Days;
			flags.FixedDays[day] = null;
			if (assignment != null)
			{
				// Frozen is allocated here as well, because the loop below writes into it by
				// column index.
				if (flags.Frozen == null)
				{
					flags.Frozen = new Boolean[days.ColumnCount];
				}
				// Unfreezes the assignment's own columns first, then the day's whole range is
				// unfrozen below.
				for (Int32 i = 0; i < assignment.GetColumnCount(); i++)
				{
					flags.Frozen[assignment.GetStartColumn() + i] = false;
				}
				// Hands the assignment back to the solver, reversing what AssignEmployee set.
				assignment.State = ShiftSolver.AssignmentState.Unassigned;
				assignment.LeftToSolver = true;
			}
			// When assignment is null and Frozen was never created, nothing is unfrozen and only
			// FixedDays changes.
			if (flags.Frozen != null)
			{
				ShiftSolver.RosterDay rosterDay = days.Days[day];
				Int32 end = rosterDay.FirstColumn + rosterDay.GetColumnCount();
				for (Int32 i = rosterDay.FirstColumn; i < end; i++)
				{
					flags.Frozen[i] = false;
				}
			}
		}
		/// <summary>
		/// Two passes per rule: the first reads DayAssignments for every day before the second nulls it on days
		/// with no FixedDays entry, so those days are still walked with their old assignment.
		/// </summary>
		internal static void ValidateSolution(SolverAdapter adapter)
		{
			ShiftSolver.RosterDataSet dataSet = adapter.GetSchedule();
			Int32 dayCount = dataSet.GetDays().DayCount;
			// Each rule is handled fully, with both passes, before the next rule starts.
			for (Int32 i = 0; i < dataSet.RuleSets.Length; i++)
			{
				ShiftSolver.RuleSet rule = dataSet.RuleSets[i];
				for (Int32 dayIndex = 0; dayIndex < dayCount; dayIndex++)
				{
					// First pass: walks every day's current assignment and clears the
					// solver-placed columns it covers.
					ShiftSolver.Assignment assignment = rule.DayAssignments[dayIndex];
					if (assignment != null)
					{

						foreach (ShiftSolver.ShiftRequirements requirements in assignment.Shifts)
						{
							if (requirements != null)
							{
								// Covers slots StartColumn through StartColumn + Length - 1; with StartColumn 10 and Length 3 that is
								// slots 10, 11 and 12.
								for (Int32 offset = 0; offset < requirements.Length; offset++)
								{
									Int32 slot = requirements.StartColumn + offset;
									// Calls rule.ClearColumns only for slots that are not flagged in Frozen and
									// whose ColumnActivities value differs from UnassignedIndex; a null Frozen counts as
									// nothing flagged.
									if ((rule.Flags.Frozen == null || rule.Flags.Frozen[slot] == false) && rule.ColumnActivities[slot] != rule.GetDataSet().UnassignedIndex)
									{
										// Clears one column at a time and passes the day index, so
										// frozen columns between cleared ones stay untouched.
										rule.ClearColumns(slot, 1, dayIndex);
									}
								}
							}
						}
					}
				}
				// Second pass: days with no fixed assignment lose their DayAssignments entry and,
				// if they still hold requests, are passed to Reschedule with a count of 1; fixed
				// days keep their assignment.
				for (Int32 j = 0; j < dayCount; j++)
				{
					if (rule.Flags.FixedDays[j] == null)
					{
						rule.DayAssignments[j] = null;
						if (rule.DayRequests[j].Count > 0)
						{
							dataSet.Reschedule(rule, j, 1);
						}
					}
				}
			}
			// Runs once, after every rule has been handled, and calls Schedule.Initialise().
			adapter.Reset();
		}
		/// <summary>
		/// Finds the column on toDay at the same time of day as slot; fromDay is only compared with
		/// toDay, and the slot comes back unchanged when the two are equal.
		/// </summary>
		internal static Int32 ResolveTimeOffset(Int32 fromDay, Int32 toDay, Int32 slot, ShiftSolver.RosterDays days)
		{
			if (toDay == fromDay)
			{
				return slot;
			}
			DateTime sourceTime = days.GetColumnTime(slot);
			DateTime targetDay = days.GetDate(toDay);
			// Builds midnight of the target date as UTC and adds the source column's time of day;
			// a source column at 14:30 maps to 14:30 on toDay's date.
			DateTime targetDate = new DateTime(targetDay.Year, targetDay.Month, targetDay.Day, 0, 0, 0, 0, DateTimeKind.Utc);
			DateTime time = targetDate.Add(sourceTime.TimeOfDay);
			ShiftSolver.ShiftResult result = days.FindSlot(time);
			if (result.Code != ShiftSolver.ShiftResult.ResultCode.Success)
			{
				// Any result code other than Success gives -1, so callers must check for it before
				// using the value as a column index.
				return -1;
			}
			return result.Column;
		}
	}
	/// <summary>
	/// Grid row object that carries a RuleSet and its row index; ShiftSolverDayPanel.ApplyRow casts
	/// rows back to this type to reach Employee.
	/// </summary>
	internal class ShiftSolverEmployeeRow : RosterViewerLib.SimpleFramework.Controls.RowObject
	{

		internal ShiftSolver.RuleSet Employee;
		internal ShiftSolverEmployeeRow(ShiftSolver.RuleSet employee, Int32 index)
		{
			this.Employee = employee;
			this.Index = index;
		}
	}
	/// <summary>
	/// Menu entry for one activity: the header is the activity's Code, the icon is drawn by this
	/// item through IconImageRenderer, and a click assigns the activity to the current selection.
	/// </summary>
	internal class ActivityMenuItem : RosterViewerLib.SimpleFramework.Controls.SimpleMenuItem, RosterViewerLib.SimpleFramework.Controls.IDynamicTableImage
	{
		private ShiftSolver.Activity activity;
		private App.Solver.Dialogs.RowProvider rowProvider;
		internal override RosterViewerLib.SimpleFramework.Controls.IDynamicTableImage IconImageRenderer
		{
			get { return this; }
		}
		internal ActivityMenuItem(App.Solver.Dialogs.RowProvider provider, ShiftSolver.Activity activity)
		{
			this.activity = activity;
			this.rowProvider = provider;
			Header = activity.Code;
			this.Click += new EventHandler<RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs>(this.OnClick);
		}
		/// <summary>
		/// Returns false with the required size when the icon and margins do not fit; otherwise
		/// centres it, e.g. width 40 and an outline width of 22 give posx 9.
		/// </summary>
		public Optimization.CellLayoutResult DrawContent(RosterViewerLib.SimpleFramework.Media.IDrawingContext context, double left, double top, double width, RosterViewerLib.SimpleFramework.Controls.ColumnHorizontalAlignment alignment, double height, double marginLeft, double marginRight, bool measureOnly, double marginTop, double marginBottom, RosterViewerLib.SimpleFramework.Controls.CellStyle style)
		{
			// The icon height comes from FrozenOutlineHeight and its width from
			// FrozenOutlineWidth; the margins are added only to the required size, not to the
			// centring.
			var sizeofRowCol = RosterViewerLib.RosterViewerWindow.FrozenOutlineHeight;
			var sizeofRowRow = RosterViewerLib.RosterViewerWindow.FrozenOutlineWidth;
			var requiredWidth = sizeofRowRow + marginLeft + marginRight;
			var requiredHeight = sizeofRowCol + marginTop + marginBottom;

			if (requiredWidth > width || requiredHeight > height)
			{
				// When the icon does not fit, the returned point is the default value and the
				// required sizes are still reported so the caller can resize.
				return new Optimization.CellLayoutResult(false, default(RosterViewerLib.SimpleFramework.SPoint), sizeofRowRow, requiredWidth, sizeofRowCol, requiredHeight);
			}


			var posx = (width - sizeofRowRow) / 2;
			var posy = (height - sizeofRowCol) / 2;
			var point = new RosterViewerLib.SimpleFramework.SPoint(left + posx, top + posy);
			if (!measureOnly)
			{
				var squares = new RosterViewerLib.SimpleFramework.SRect(point, new RosterViewerLib.SimpleFramework.SSize(sizeofRowRow, sizeofRowCol));
				// The fill brush is looked up in the provider's activityBrushes by the activity's
				// Index.
				var gbrush = this.rowProvider.activityBrushes[this.activity.Index];
				Optimization.DrawingHelper.FillRoundedRectangle(context, gbrush, null, squares, 2, 2);
				// Two overlays in MenuItemShiftBrush are drawn from the same top-left point, each
				// shorter than the last; with a height of 20 the overlays are 8 and then 3.2 high.
				squares.Height = squares.Height / 2.5;
				Optimization.DrawingHelper.FillRoundedRectangle(context, RosterViewerLib.SimpleFramework.Theme.Current.MenuItemShiftBrush, null, squares, 2, 2);
				squares.Height = squares.Height / 2.5;
				Optimization.DrawingHelper.FillRoundedRectangle(context, RosterViewerLib.SimpleFramework.Theme.Current.MenuItemShiftBrush, null, squares, 2, 2);
			}
			return new Optimization.CellLayoutResult(true, point, sizeofRowRow, requiredWidth, sizeofRowCol, requiredHeight);
		}
		private void OnClick(object sender, RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs e)
		{
			this.rowProvider.AssignActivityToSelection(this.activity);
		}
	}
	internal partial class NoActivityMenuItem : RosterViewerLib.SimpleFramework.Controls.SimpleMenuItem, RosterViewerLib.SimpleFramework.Controls.IDynamicTableImage
	{
		private App.Solver.Dialogs.RowProvider rowProvider;
		internal override RosterViewerLib.SimpleFramework.Controls.IDynamicTableImage IconImageRenderer
		{
			get { return this; }
		}
		internal NoActivityMenuItem(App.Solver.Dialogs.RowProvider provider)
		{
			this.rowProvider = provider;
			Header = "No activity";
			this.Click += new EventHandler<RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs>(this.OnClick);
		}
		/// <summary>
		/// Uses the same fit test and centring as ActivityMenuItem but fills the icon with the
		/// theme's BackgroundBrush only.
		/// </summary>
		public Optimization.CellLayoutResult DrawContent(RosterViewerLib.SimpleFramework.Media.IDrawingContext context, double left, double top, double width, RosterViewerLib.SimpleFramework.Controls.ColumnHorizontalAlignment alignment, double height, double marginLeft, double marginRight, bool measureOnly, double marginTop, double marginBottom, RosterViewerLib.SimpleFramework.Controls.CellStyle style)
		{
			var sizeofRowCol = RosterViewerLib.RosterViewerWindow.FrozenOutlineHeight;
			var sizeofRowRow = RosterViewerLib.RosterViewerWindow.FrozenOutlineWidth;
			var requiredWidth = sizeofRowRow + marginLeft + marginRight;
			var requiredHeight = sizeofRowCol + marginTop + marginBottom;

			if (requiredWidth > width || requiredHeight > height)
			{
				return new Optimization.CellLayoutResult(false, default(RosterViewerLib.SimpleFramework.SPoint), sizeofRowRow, requiredWidth, sizeofRowCol, requiredHeight);
			}


			var posx = (width - sizeofRowRow) / 2;
			var posy = (height - sizeofRowCol) / 2;
			var point = new RosterViewerLib.SimpleFramework.SPoint(left + posx, top + posy);
			if (!measureOnly)
			{
				var squares = new RosterViewerLib.SimpleFramework.SRect(point, new RosterViewerLib.SimpleFramework.SSize(sizeofRowRow, sizeofRowCol));
				Optimization.DrawingHelper.FillRoundedRectangle(context, RosterViewerLib.SimpleFramework.Theme.Current.BackgroundBrush, null, squares, 2, 2);
			}
			return new Optimization.CellLayoutResult(true, point, sizeofRowRow, requiredWidth, sizeofRowCol, requiredHeight);
		}
		private void OnClick(object sender, RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs e)
		{
			this.rowProvider.TableContext();
		}
	}
	/// <summary>
	/// Menu entry headed "Remove shift" whose click calls CancelDrag on the RowProvider.
	/// </summary>
	internal class RemoveTimelineShiftMenuItem : RosterViewerLib.SimpleFramework.Controls.SimpleMenuItem
	{
		private App.Solver.Dialogs.RowProvider rowProvider;
		internal RemoveTimelineShiftMenuItem(App.Solver.Dialogs.RowProvider provider)
		{
			this.rowProvider = provider;
			Header = "Remove shift";
			this.Click += new EventHandler<RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs>(this.OnClick);
		}
		private void OnClick(object sender, RosterViewerLib.SimpleFramework.Controls.MenuItemClickedEventArgs e)
		{
			this.rowProvider.CancelDrag();
		}
	}

	/// <summary>
	/// Presents the layout source's rows as a segment of the cover grid, turning each row and
	/// column into tooltip text, an assigned amount and a violation flag.
	/// </summary>
	internal class CoverRequirementRow : Optimization.SegmentReader
	{
		private ShiftTimelineLayout layout;
		private readonly Int32 length;
		internal override Int32 Length
		{
			get { return this.length; }
		}
		internal CoverRequirementRow(ShiftTimelineLayout layout, Optimization.CoverGridBase grid)
			: base(grid)
		{
			this.layout = layout;
			// The length is read once here, so later changes to the size of the rows array are not
			// reflected in Length.
			this.length = layout.GetSource().rows.Length;
		}

		/// <summary>
		/// Indexes rows with no range check on the offset, so row must map to an entry that exists.
		/// </summary>
		internal override string ReadText(Int32 row, Int32 column)
		{
			Int32 offset = this.GetOffset(row);
			ShiftSolver.RosterRow rosterRow = layout.GetSource().rows[offset];
			StringBuilder builder = new StringBuilder("Cover requirement on ");
			builder.Append(this.layout.SlotLabels[column] + " " + Environment.NewLine);
			string text = "";
			if (rosterRow.groupBy == ShiftSolver.CellReference.FilterKind.All)
			{
				text = "Skill: Any";
			}
			else if (rosterRow.groupBy == ShiftSolver.CellReference.FilterKind.Group)
			{
				ShiftSolver.LookupItem item = this.layout.GetSource().GetDays().FindItem(rosterRow.textIdentifier);
				if (item != null)
				{
					text = "Skill: " + item.caption;
				}
				else
				{
					// Falls back to the raw textIdentifier value when the lookup finds nothing.
					text = "Skill: " + rosterRow.textIdentifier;
				}
			}
			else if (rosterRow.groupBy == ShiftSolver.CellReference.FilterKind.RoleSet)
			{
				// RoleSet rows list every skill in the set through Describe.
				text = "Skills: " + this.layout.GetSource().GetDays().GetRoleSet(rosterRow.textIdentifier).Describe();
			}
			builder.Append(text + ". ");
			if (rosterRow.selectionType == ShiftSolver.CellReference.CellKind.Activity)
			{
				builder.Append("Task: " + this.layout.GetSource().GetDays().GetActivity(rosterRow.refIndex).Name + Environment.NewLine);
			}
			else if (rosterRow.selectionType == ShiftSolver.CellReference.CellKind.Shift)
			{
				builder.Append("Tasks: " + this.layout.GetSource().GetDays().GetShiftList(rosterRow.refIndex).Names() + Environment.NewLine);
			}
			// Each entry in cells holds a Conditions array indexed by column, and a null entry
			// means that column has no conditions.
			for (Int32 i = 0; i < rosterRow.cells.Length; i++)
			{
				ShiftSolver.ShiftCell[] cells = rosterRow.cells[i].Conditions[column];
				if (cells != null)
				{
					for (Int32 j = 0; j < cells.Length; j++)
					{
						ShiftSolver.ShiftCell cell = cells[j];
						if (ConstraintsBrowser.DoubleTolerance.IsGreaterOrEqual(cell.Value, 0))
						{
							// Any condition whose Kind is not Min is reported as Max.
							if (cell.Kind == ShiftSolver.TermKind.Min)
							{
								builder.AppendLine("Min: " + Rostering.Calendar.Format(cell.Value) + " (weight=" + cell.Weight + ", func=" + ShiftSolver.RosterDays.FunctionName(cell.Function) + ") ");
							}
							else
							{
								builder.AppendLine("Max: " + Rostering.Calendar.Format(cell.Value) + " (weight=" + cell.Weight + ", func=" + ShiftSolver.RosterDays.FunctionName(cell.Function) + ") ");
							}
						}
					}
				}
			}
			double assigned = rosterRow.SlotCounts[column];
			if (ConstraintsBrowser.DoubleTolerance.IsGreaterOrEqual(assigned, 0))
			{
				builder.Append(Environment.NewLine + "Assigned: " + Rostering.Calendar.Format(assigned));
			}
			return builder.ToString();
		}
		internal override ValueTuple<string, bool> TryReadText(Int32 row, Int32 column)
		{
			// Pairs the formatted assigned amount with the violation flag, presumably for cell
			// text and highlighting.
			return new ValueTuple<string, bool>(Rostering.Calendar.Format(this.GetAssignedAmount(row, column)), this.IsViolated(row, column));
		}
		/// <summary>
		/// True when any Min condition with positive weight asks for more than is assigned, or any
		/// other condition with a non-negative value and positive weight allows less than is
		/// assigned; for example Min 3 with 2 assigned and weight 1 gives true.
		/// </summary>
		private Boolean IsViolated(Int32 row, Int32 column)
		{
			Int32 offset = this.GetOffset(row);
			// Offsets past the end of rows count as not violated, matching GetAssignedAmount
			// returning 0.
			if (offset >= layout.GetSource().rows.Length)
			{
				return false;
			}
			ShiftSolver.RosterRow rosterRow = layout.GetSource().rows[offset];
			for (Int32 i = 0; i < rosterRow.cells.Length; i++)
			{
				ShiftSolver.ShiftCell[] cells = rosterRow.cells[i].Conditions[column];
				if (cells != null)
				{
					for (Int32 j = 0; j < cells.Length; j++)
					{
						ShiftSolver.ShiftCell cell = cells[j];
						double assigned = rosterRow.SlotCounts[column];
						if (cell.Kind == ShiftSolver.TermKind.Min)
						{
							// A condition with zero weight never counts as violated, whatever the
							// gap.
							if (ConstraintsBrowser.DoubleTolerance.IsGreater(cell.Value, assigned) && ConstraintsBrowser.DoubleTolerance.IsGreater(cell.Weight, 0))
							{
								return true;
							}
						}
						else if (ConstraintsBrowser.DoubleTolerance.IsGreaterOrEqual(cell.Value, 0) && ConstraintsBrowser.DoubleTolerance.IsLess(cell.Value, assigned) && ConstraintsBrowser.DoubleTolerance.IsGreater(cell.Weight, 0))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Returns the row's SlotCounts value for the column, or 0 when the offset lies past the
		/// last row.
		/// </summary>
		internal double GetAssignedAmount(Int32 row, Int32 column)
		{
			Int32 offset = this.GetOffset(row);

			if (offset < layout.GetSource().rows.Length)
			{
				ShiftSolver.RosterRow rosterRow = layout.GetSource().rows[offset];
				return rosterRow.SlotCounts[column];
			}

			return 0;
		}
	}

	/// <summary>
	/// Grid builder for the shift solver view; its overrides expose the fields created in the
	/// constructor.
	/// </summary>
	internal class ShiftSolverDayPanel : Optimization.GridBuilder
	{
		private readonly ShiftHeaderLayout headerLayout;
		internal ShiftHeaderLayout GetHeaderLayout()
		{
			return this.headerLayout;
		}
		internal override Optimization.ITableLayout TableLayout
		{
			get { return this.GetHeaderLayout(); }
		}
		internal RosterViewModel SolverView;
		private App.Solver.Dialogs.ShiftMenuActions GetMenuActions()
		{
			return this.rosterBody;
		}
		internal override App.Solver.Dialogs.ActionQueue RosterBody
		{
			get { return this.GetMenuActions(); }
		}
		private App.Solver.Dialogs.InteractionHandler GetInteraction()
		{
			return this.dayHeader;
		}
		internal override App.Solver.Dialogs.InteractionHandler DayHeader
		{
			get { return this.GetInteraction(); }
		}
		internal override Optimization.CoverGridBase CoverData
		{
			get { return this.coverData; }
		}
		internal override Optimization.SortableTableSource EmployeeData
		{
			get { return this.employeeData; }
		}
		internal override App.Solver.Dialogs.ActionSet CoverBody
		{
			get { return this.coverBody; }
		}
		internal override App.Solver.Dialogs.CellSource CoverTable
		{
			get { return this.cellSource; }
		}
		private readonly App.Solver.Dialogs.CellSource cellSource;
		internal override RosterViewerLib.RosterViewerWindow Window
		{
			get { return this.SolverView.Window; }
		}
		internal override Optimization.IHost Host
		{
			get { return this.SolverView; }
		}
		internal readonly Optimization.SearchScopeKind Mode;
		private App.Solver.Dialogs.ShiftMenuActions rosterBody;
		private App.Solver.Dialogs.InteractionHandler dayHeader;
		private CoverGridTable coverData;
		private ShiftSolverGrid employeeData;
		private App.Solver.Dialogs.ActionSet coverBody;
		/// <summary>
		/// Order matters: headerLayout must exist before TableLayout is used, rosterBody before Bind, coverData
		/// before cellSource and coverBody take it, and Build runs last once every field is set.
		/// </summary>
		internal ShiftSolverDayPanel(RosterViewModel model, Optimization.SearchScopeKind mode)
		{
			this.Mode = mode;
			this.headerLayout = new ShiftHeaderLayout(model);
			// Mode One uses compact cells: 28-wide columns and 32-high rows, each rounded to exact
			// pixels, with a minimum column width of 20 and a maximum label width of 22.
			if (mode == Optimization.SearchScopeKind.One)
			{
				this.TableLayout.ColumnWidth = RosterViewerLib.SimpleFramework.Media.SimpleGraphicsInterface.RoundToExactPixelsY(28);
				this.TableLayout.RowHeight = RosterViewerLib.SimpleFramework.Media.SimpleGraphicsInterface.RoundToExactPixelsX(32);
				this.TableLayout.MinColumnWidth = 20;
				this.TableLayout.MaxLabelWidth = 22;
			}
			this.SolverView = model;
			this.rosterBody = new App.Solver.Dialogs.ShiftMenuActions(this);
			this.dayHeader = new App.Solver.Dialogs.InteractionHandler();
			// Binds the interaction handler to the menu actions and header layout, both of which
			// must already exist at this point.
			this.GetInteraction().Bind(this.GetMenuActions(), this.GetHeaderLayout());
			this.coverData = new CoverGridTable(this);
			// The employee grid takes its schedule from the header layout built at the start of
			// the constructor.
			this.employeeData = new ShiftSolverGrid(this, this.GetHeaderLayout().GetSchedule());
			this.cellSource = new App.Solver.Dialogs.CellSource(this, this.coverData);
			// The cover action set gets a CoverGridModel over the header layout and the same
			// coverData instance used by cellSource.
			this.coverBody = new App.Solver.Dialogs.ActionSet(this, new CoverGridModel(this.GetHeaderLayout(), this.coverData));
			this.Build();
		}
		protected override void RefreshLayout()
		{
			// Uses the base class's employee table, not this class's headerLayout.
			Optimization.GridBuilder.ApplyColumnWidths(base.EmployeeTable, RosterViewerLib.RosterViewerWindow.Settings.ShiftSolverEmployeeGridColumns);
			// Column widths for both grids come from the window's saved settings.
			Optimization.GridBuilder.ApplyColumnWidths(this.CoverTable, RosterViewerLib.RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
		}
		/// <summary>
		/// A null row is ignored; otherwise the row's rule is shown in the data panel with false as
		/// the second argument.
		/// </summary>
		internal override void ApplyRow(RosterViewerLib.SimpleFramework.Controls.RowObject row)
		{
			if (row != null)
			{
				// Any non-null row that is not a ShiftSolverEmployeeRow throws InvalidCastException here.
				ShiftSolver.RuleSet rule = ((ShiftSolverEmployeeRow)row).Employee;
				this.SolverView.DataPanel.ShowItem(rule, false);
			}
		}
	}
	/// <summary>
	/// Grid row object that carries a scheduling employee record and its row index.
	/// </summary>
	internal class CoverRowItem : RosterViewerLib.SimpleFramework.Controls.RowObject
	{
		internal Scheduling.Employee Record;
		internal CoverRowItem(Scheduling.Employee record, Int32 index)
		{
			this.Record = record;
			this.Index = index;
		}
	}
}
