using System;
using System.Collections.Generic;
using System.Text;
using App.Solver.Dialogs;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace CoverGrid
{
	/// <summary>
	/// The roster grid of a ScheduleSolver roster: one row per employee, one column per day. In
	/// mode One a cell shows the employee's shifts (task chains) of the day, otherwise its tasks.
	/// </summary>
	internal class ScheduleHost : GridBuilder
	{
		internal readonly AssignmentSearchPresenter Presenter;
		internal readonly SearchScopeKind Mode;
		internal readonly ScheduleDocument Document;
		private readonly ScheduleTableView view;
		private readonly InteractionHandler interaction;
		private readonly ScheduleCoverGrid coverGrid;
		private readonly ScheduleEmployeeGrid employeeGrid;
		private readonly CellSource cellSource;
		private readonly ActionSet coverBody;

		/// <summary>
		/// Order matters: the document before the view, the view before Bind, the cover grid
		/// before the tables that take it, and Build last once every getter has its value.
		/// </summary>
		internal ScheduleHost(AssignmentSearchPresenter presenter, SearchScopeKind mode)
		{
			this.Presenter = presenter;
			this.Mode = mode;
			this.Document = new ScheduleDocument(presenter);
			this.view = new ScheduleTableView(this);
			this.interaction = new InteractionHandler();
			this.interaction.Bind(this.view, this.Document);
			this.coverGrid = new ScheduleCoverGrid(this);
			this.employeeGrid = new ScheduleEmployeeGrid(this);
			this.cellSource = new CellSource(this, this.coverGrid);
			this.coverBody = new ActionSet(this, new ScheduleCoverReader(this.Document, this.coverGrid));
			this.Build();
		}

		internal override ITableLayout TableLayout => this.Document;

		internal override ActionQueue RosterBody => this.view;

		internal override CoverGridBase CoverData => this.coverGrid;

		internal override SortableTableSource EmployeeData => this.employeeGrid;

		internal override RosterViewerWindow Window => this.Presenter.Window;

		internal override IHost Host => this.Presenter;

		internal override CellSource CoverTable => this.cellSource;

		internal override InteractionHandler DayHeader => this.interaction;

		internal override ActionSet CoverBody => this.coverBody;

		protected override void RefreshLayout()
		{
			GridBuilder.ApplyColumnWidths(this.EmployeeTable, RosterViewerWindow.Settings.ScheduleSolverEmployeeGridColumns);
			GridBuilder.ApplyColumnWidths(this.CoverTable, RosterViewerWindow.Settings.ScheduleSolverCoverGridColumns);
		}

		/// <summary>
		/// A chosen employee row shows that employee's constraints in the panel below.
		/// </summary>
		internal override void ApplyRow(RowObject row)
		{
			if (row != null)
			{
				this.Presenter.DataPanel.ShowItem(((CoverRowItem)row).Record, false);
			}
		}
	}

	/// <summary>
	/// Geometry of the ScheduleSolver grid. Day columns run along x (ITableLayout's row
	/// members), employee rows along y (its column members); the items of a cell are stacked.
	/// </summary>
	internal class ScheduleDocument : ITableLayout
	{
		private readonly AssignmentSearchPresenter presenter;

		/// <summary>
		/// Space left free above and below the items of a cell, and between two items.
		/// </summary>
		internal const double ItemMargin = 4.0;
		private const double ItemGap = 2.0;

		internal ScheduleDocument(AssignmentSearchPresenter presenter)
		{
			this.presenter = presenter;
			SchedulingPeriod period = this.GetSchedule().Problem;
			this.ColumnLabels = new string[period.DayCount];
			for (int i = 0; i < period.DayCount; i++)
			{
				this.ColumnLabels[i] = period.GetDate(i).ToString("ddd dd MMM");
			}
		}

		internal ClonedRosterState GetState()
		{
			return this.presenter.Content();
		}

		internal ScheduleSolution GetSchedule()
		{
			return this.GetState().GetRoster();
		}

		internal override RowObject[] GetRows()
		{
			return this.presenter.rows;
		}

		internal override int GetRowCount()
		{
			return this.GetSchedule().Problem.DayCount;
		}

		internal override DateTime GetStartDate()
		{
			return this.GetSchedule().Problem.StartDate;
		}

		/// <summary>
		/// Items are centred in their day column: a column 80 wide and items 60 wide give a
		/// margin of 10 on each side.
		/// </summary>
		internal double GetItemLeft(int column)
		{
			return this.GetRowTop(column) + (this.RowHeight - this.MaxLabelWidth) / 2.0;
		}

		/// <summary>
		/// Top and height of an item (a TaskChain in mode One, a TimeBlock otherwise) of the
		/// employee in row index: the cell's items share the row height in display order.
		/// </summary>
		internal ValueTuple<double, double> GetItemBounds(int index, object item, Employee record)
		{
			List<object> items = new List<object>();
			TaskChain chain = item as TaskChain;
			if (chain != null)
			{
				items.AddRange(record.DayChains[chain.Index]);
			}
			else
			{
				TimeBlock task = (TimeBlock)item;
				for (int day = task.Index; day >= 0; day--)
				{
					foreach (TaskChain other in record.DayChains[day])
					{
						for (Node<TimeBlock> node = other.FirstNode; node != null; node = node.Next)
						{
							if (node.Item.Index == task.Index)
							{
								items.Add(node.Item);
							}
						}
					}
				}
			}
			int count = Math.Max(1, items.Count);
			int position = Math.Max(0, items.IndexOf(item));
			double slot = (this.ColumnWidth - 2.0 * ItemMargin + ItemGap) / count;
			double top = this.GetColumnX(index) + ItemMargin + position * slot;
			return new ValueTuple<double, double>(top, slot - ItemGap);
		}
	}

	/// <summary>
	/// The employee table left of the grid: one row per employee and a totals row.
	/// </summary>
	internal class ScheduleEmployeeGrid : SortableTableSource
	{
		private readonly ScheduleHost host;
		private readonly RowSet[] rowSets;

		internal override RowSet[] RowSets => this.rowSets;

		internal ScheduleEmployeeGrid(ScheduleHost host)
		{
			this.host = host;
			this.BuildRows();
			this.columns = GridBuilder.BuildColumnSet(RosterViewerWindow.Settings.ScheduleSolverEmployeeGridColumns);
			this.rowSets = new RowSet[]
			{
				new HeadRowSet(this, this.CreateRows().GetHeaderHeight()),
				new BodyRowSet(this, this.CreateRows().ColumnWidth)
			};
		}

		protected override ITableLayout CreateRows()
		{
			return this.host.TableLayout;
		}

		/// <summary>
		/// Cells are objects whose ToString reads the employee when shown, so edits show up at
		/// the next redraw; the last cell holds the row object.
		/// </summary>
		private void BuildRows()
		{
			RowObject[] rows = this.host.Document.GetRows();
			this.rowArray = new object[rows.Length + 1][];
			for (int i = 0; i < rows.Length; i++)
			{
				Employee employee = ((CoverRowItem)rows[i]).Record;
				this.rowArray[i] = new object[]
				{
					employee.Definition.Name, new EmployeeValue(employee, EmployeeValue.Kind.Penalty), new EmployeeValue(employee, EmployeeValue.Kind.DaysOn),
					new EmployeeValue(employee, EmployeeValue.Kind.DaysOff), new EmployeeValue(employee, EmployeeValue.Kind.ShiftLength), new EmployeeValue(employee, EmployeeValue.Kind.WorkTime),
					new EmployeeValue(employee, EmployeeValue.Kind.Skills), employee.Definition.ContractIds, new EmployeeValue(employee, EmployeeValue.Kind.Violations), rows[i]
				};
			}
			ScheduleSolution solution = this.host.Document.GetSchedule();
			this.rowArray[rows.Length] = new object[] { "Totals", new TotalValue(solution, false), "", "", "", "", "", "", new TotalValue(solution, true) };
		}

		internal override void ApplyRow(RowItem table)
		{
			GridBuilder.ShowColumnPicker(table, RosterViewerWindow.Settings.ScheduleSolverEmployeeGridColumns);
		}

		private class EmployeeValue
		{
			internal enum Kind { Penalty, DaysOn, DaysOff, ShiftLength, WorkTime, Skills, Violations }

			private readonly Employee employee;
			private readonly Kind kind;

			internal EmployeeValue(Employee employee, Kind kind)
			{
				this.employee = employee;
				this.kind = kind;
			}

			/// <summary>
			/// ShiftLength is the hours from first start to last end of every shift, WorkTime the
			/// hours the contracts count for the tasks (GetWorkedTime gives minutes).
			/// </summary>
			public override string ToString()
			{
				int daysOn = 0;
				double shiftHours = 0.0;
				double workMinutes = 0.0;
				for (int day = 0; day < this.employee.DayChains.Length; day++)
				{
					if (this.employee.DayChains[day].Count > 0)
					{
						daysOn++;
					}
					foreach (TaskChain chain in this.employee.DayChains[day])
					{
						if (chain.Count > 0)
						{
							shiftHours += TimeSpan.FromTicks(chain.LastEnd - chain.FirstStart).TotalHours;
						}
					}
					workMinutes += this.employee.GetWorkedTime(day);
				}
				switch (this.kind)
				{
					case Kind.Penalty:
						return RosterViewerWindow.FormatNumber(this.employee.Penalty);
					case Kind.DaysOn:
						return daysOn.ToString();
					case Kind.DaysOff:
						return (this.employee.DayChains.Length - daysOn).ToString();
					case Kind.ShiftLength:
						return RosterViewerWindow.FormatNumber(shiftHours);
					case Kind.WorkTime:
						return RosterViewerWindow.FormatNumber(workMinutes / 60.0);
					case Kind.Skills:
						List<string> names = new List<string>();
						foreach (int skill in this.employee.Definition.GetSkills().Keys)
						{
							names.Add(this.employee.Solution.Problem.GetSkillName(skill));
						}
						return string.Join(", ", names);
					default:
						return this.employee.Violations.ToString();
				}
			}
		}

		private class TotalValue
		{
			private readonly ScheduleSolution solution;
			private readonly bool violations;

			internal TotalValue(ScheduleSolution solution, bool violations)
			{
				this.solution = solution;
				this.violations = violations;
			}

			public override string ToString()
			{
				return this.violations ? this.solution.ViolationCount.ToString() : RosterViewerWindow.FormatNumber(this.solution.Score);
			}
		}
	}

	/// <summary>
	/// The cover table under the employee table: one row for all tasks, with the numbers of
	/// assigned and unassigned tasks of the period.
	/// </summary>
	internal class ScheduleCoverGrid : CoverGridBase
	{
		private int[] numericColumns;
		private readonly RowSet[] rowSets;

		internal override RowSet[] RowSets => this.rowSets;

		internal override int[] GetColumnOrder() => this.numericColumns;

		internal override void SetColumnOrder(int[] order)
		{
			this.numericColumns = order;
		}

		internal ScheduleCoverGrid(ScheduleHost host)
		{
			this.numericColumns = new int[] { 1, 2 };
			ScheduleSolution solution = host.Document.GetSchedule();
			// The row's index in the model follows the three shown columns.
			this.values = new object[][] { new object[] { "Tasks", new TaskCount(solution, true), new TaskCount(solution, false), 0 } };
			this.cellStyles = new CellStyle[1][];
			this.columns = GridBuilder.BuildColumnSet(RosterViewerWindow.Settings.ScheduleSolverCoverGridColumns);
			this.rowSets = new RowSet[] { new DayRowSet(this, host.TableLayout.TopMargin), new TileRowSet(this, host.TableLayout.ColumnWidth) };
		}

		protected override int GetValueColumn()
		{
			return 3;
		}

		internal override int GetValue(int row)
		{
			return (int)this.values[row][this.GetValueColumn()];
		}

		internal override void ConfigureTable(CellSource table)
		{
			GridBuilder.ShowColumnPicker(table, RosterViewerWindow.Settings.ScheduleSolverCoverGridColumns);
		}

		private class TaskCount
		{
			private readonly ScheduleSolution solution;
			private readonly bool assigned;

			internal TaskCount(ScheduleSolution solution, bool assigned)
			{
				this.solution = solution;
				this.assigned = assigned;
			}

			public override string ToString()
			{
				int unassigned = this.solution.UnassignedCount;
				return (this.assigned ? this.solution.Problem.Tasks.Length - unassigned : unassigned).ToString();
			}
		}
	}

	/// <summary>
	/// The cover body: per day the number of tasks assigned, flagged while a task of the day that
	/// costs something is left unassigned.
	/// </summary>
	internal class ScheduleCoverReader : SegmentReader
	{
		private readonly ScheduleDocument document;

		internal ScheduleCoverReader(ScheduleDocument document, CoverGridBase grid) : base(grid)
		{
			this.document = document;
		}

		internal override int Length => 1;

		internal override string ReadText(int row, int column)
		{
			ScheduleSolution solution = this.document.GetSchedule();
			StringBuilder text = new StringBuilder("Tasks on " + this.document.ColumnLabels[column] + Environment.NewLine);
			int assigned = 0;
			foreach (TimeBlock task in solution.Problem.Tasks)
			{
				if (task.Index != column)
				{
					continue;
				}
				if (solution.IsAssigned(task.Rank))
				{
					assigned++;
				}
				else
				{
					text.AppendLine("Not assigned: " + task.GetDisplayName());
				}
			}
			text.Append("Assigned: " + assigned);
			return text.ToString();
		}

		internal override ValueTuple<string, bool> TryReadText(int row, int column)
		{
			ScheduleSolution solution = this.document.GetSchedule();
			int assigned = 0;
			bool missing = false;
			foreach (TimeBlock task in solution.Problem.Tasks)
			{
				if (task.Index != column)
				{
					continue;
				}
				if (solution.IsAssigned(task.Rank))
				{
					assigned++;
				}
				else if (FloatComparer.IsGreaterThan(task.GetCost, 0))
				{
					missing = true;
				}
			}
			return new ValueTuple<string, bool>(assigned.ToString(), missing);
		}
	}
}
