/*
 * Lays out and presents a shift timeline grid in which each roster slot is a cell along one axis
 * and a separator band can sit between days. ShiftTimelineLayout works out the slot labels, start
 * times and separator positions once, in its constructor, from the solver's schedule, and then
 * maps between slot indices and pixel offsets. ShiftSolverPanel builds that layout first and then
 * builds the row provider, presenter, grids and canvas around it. CoverGridModel counts
 * assignments per day for the cover row, and ShiftHeaderLayout supplies day labels and slot start
 * times for the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework;
using ShiftSolver;
using App.Solver.Dialogs;
using Rostering;
using RosterViewerLib;
using ConstraintsBrowser;
using Optimization;

namespace Optimization
{
	internal class ShiftSlot
	{
		internal ShiftSlot(int slotIndex, ShiftRequirements requirements)
		{
			this.SlotIndex = slotIndex;
			this.Requirements = requirements;
		}

		internal int SlotIndex;

		internal ShiftRequirements Requirements;
	}
}

namespace CoverGrid
{
	internal class ShiftTimelineLayout : ITableLayout
	{
		internal ShiftTimelineLayout(RosterViewModel context, SolverAdapter source)
		{
			this.context = context;
			this.Source = source;
			RosterDays days = this.GetSource().GetDays();
			this.ColumnWidth = SimpleGraphicsInterface.RoundToExactPixelsY(50.0);
			this.MinColumnWidth = 18.0;
			this.RowHeight = SimpleGraphicsInterface.RoundToExactPixelsX(16.0);
			this.HeaderIndent = 11.0;
			this.HeaderHeight = SimpleGraphicsInterface.RoundToExactPixelsY(20.0);
			this.DayLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(16.0);
			this.TimeLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(36.0);
			// The total is the header, day-label and time-label bands plus a 2-unit margin.
			this.totalHeight = this.HeaderHeight + this.DayLabelHeight + this.TimeLabelHeight + SimpleGraphicsInterface.RoundToExactPixelsY(2.0);
			this.LeftAdjust = -4.0;
			this.RightAdjust = 4.0;
			this.SeparatorGap = 2.0;
			this.SeparatorWidth = SimpleGraphicsInterface.RoundToExactPixelsX(20.0);
			this.RowLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(22.0);
			this.ColumnLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(22.0);
			this.BorderWidth = 2.0;
			// This centres the minimum column width inside a full column: with 50 and 18 before
			// pixel rounding, the inset is 16 on each side.
			this.VerticalInset = (this.ColumnWidth - this.MinColumnWidth) / 2.0;
			this.LeftMargin = 40.0;
			List<int> list = new List<int>();
			// SeparatorAfter is indexed by day. The loop stops one day short, so the last day
			// never gets a separator.
			this.SeparatorAfter = new bool[days.Days.Length];
			for (int i = 0; i < days.Days.Length - 1; i++)
			{
				RosterDay day = days.Days[i];
				// A separator goes after a day only when the next day's first slot follows
				// straight on from this day's last column.
				bool flag = day.NextFirstSlot == day.FirstColumn + day.GetColumnCount();
				if (flag)
				{
					this.SeparatorAfter[i] = true;
					// The stored index is the global index of the day's last slot, so
					// SeparatorIndices stays in ascending order.
					list.Add(day.FirstColumn + day.GetColumnCount() - 1);
				}
			}
			this.SeparatorIndices = list.ToArray();
			List<double> list2 = new List<double>();
			// The running position starts one cell in. Each separator offset is the day's end,
			// minus one cell, plus SeparatorWidth. With LeftOffset 0, RowHeight 16 and a 4-slot
			// day: 16 + 64 = 80, and the offset is 80 - 16 + 20 = 84.
			double num = this.LeftOffset + this.RowHeight;
			for (int j = 0; j < days.DayCount; j++)
			{
				RosterDay day = days.Days[j];
				num += this.RowHeight * day.GetColumnCount();
				bool flag2 = this.SeparatorAfter[j];
				if (flag2)
				{
					double item = num - this.RowHeight + this.SeparatorWidth;
					list2.Add(item);
					num += this.SeparatorWidth;
				}
			}
			this.SeparatorOffsets = list2.ToArray();
			this.SlotLabels = new string[days.ColumnCount];
			this.SlotStarts = new DateTime[days.ColumnCount];
			// num2 runs across all days, so SlotLabels and SlotStarts are indexed by global slot.
			// The day slot counts must add up to days.ColumnCount, or the index goes out of range.
			int num2 = 0;
			int slotMinutes = days.SlotMinutes;
			for (int k = 0; k < days.DayCount; k++)
			{
				RosterDay day = days.Days[k];
				DateTime dateTime = day.GetStart();
				for (int l = 0; l < day.GetColumnCount(); l++)
				{
					this.SlotStarts[num2] = new DateTime(dateTime.Ticks);
					// A label reads as the date, "at", the start time, then the end time and the
					// global index: a slot starting at 09:00 with 30-minute slots ends at 09:30
					// and shows index 0 for the first slot.
					this.SlotLabels[num2] = dateTime.ToShortDateString() + " at " + dateTime.ToString("HH:mm");
					dateTime = dateTime.AddMinutes((double)slotMinutes);
					int num3 = num2;
					this.SlotLabels[num3] = this.SlotLabels[num3] + " - " + dateTime.ToString("HH:mm") + " (index " + num2.ToString() + ")";
					num2++;
				}
			}
		}

		internal override double GetHeaderHeight()
		{
			// This returns the time-label band height, not HeaderHeight.
			return this.TimeLabelHeight;
		}

		internal override double GetTotalHeight()
		{
			return this.totalHeight;
		}

		internal RosterDataSet GetSource()
		{
			return this.Source.GetSchedule();
		}

		internal override int GetRowCount()
		{
			return this.GetSource().GetDays().DayCount;
		}

		internal override DateTime GetStartDate()
		{
			return this.GetSource().GetDays().StartDate;
		}

		internal override RowObject[] GetRows()
		{
			return this.context.Rows;
		}

		internal override double GetRowTop(int slot)
		{
			// Every separator that comes after a slot lower than this one pushes the slot along by
			// SeparatorWidth. For example, with separators after slots 3 and 7, RowHeight 16 and
			// SeparatorWidth 20, slot 5 starts at LeftOffset + 20 + 80.
			double num = this.LeftOffset;
			for (int i = 0; i < this.SeparatorIndices.Length; i++)
			{
				bool flag = slot <= this.SeparatorIndices[i];
				if (flag)
				{
					break;
				}
				num += this.SeparatorWidth;
			}
			return num + slot * this.RowHeight;
		}

		/// <summary>
		/// Maps a position along the slot axis to a slot index. It returns -1 before the content,
		/// -2 at or past its end and -3 inside a separator band.
		/// </summary>
		internal override int GetRowIndexFromY(double position)
		{
			double num = this.LeftOffset;
			bool flag = position < num;
			int result;
			if (flag)
			{
				result = -1;
			}
			else
			{
				int slotCount = this.GetSource().GetDays().ColumnCount;
				// GetRowTop(slotCount) is the top of the slot just past the last one, so it gives
				// the right edge of the content, including all separators.
				double num2 = this.GetRowTop(slotCount);
				bool flag2 = position >= num2;
				if (flag2)
				{
					result = -2;
				}
				else
				{
					// Each separator the position has already passed is subtracted from the
					// running distance, so the division below counts only slot cells.
					double num3 = position - num;
					for (int i = 0; i < this.SeparatorOffsets.Length; i++)
					{
						double num4 = this.SeparatorOffsets[i];
						bool flag3 = position < num4;
						if (flag3)
						{
							// A separator band covers the SeparatorWidth just before its offset.
							// With the 84 example, 70 falls in the band (64, 84) and gives -3,
							// while 90 passes it, leaving 70 and slot 70 / 16 = 4.
							bool flag4 = position > num4 - this.SeparatorWidth;
							if (flag4)
							{
								result = -3;
								return result;
							}
							break;
						}
						num3 -= this.SeparatorWidth;
					}
					// Truncation puts any position inside a cell onto that cell's slot.
					int num5 = (int)(num3 / this.RowHeight);
					bool flag5 = num5 < slotCount;
					if (flag5)
					{
						result = num5;
					}
					else
					{
						result = -2;
					}
				}
			}
			return result;
		}

		internal double GetSlotCenter(int slot)
		{
			return this.GetColumnX(slot) + this.ColumnWidth / 2.0;
		}

		internal ValueTuple<double, double> GetSlotSpan(int day)
		{
			// An empty day has no FirstColumn to place it, so it starts where the previous day ends.
			// This recurses back through runs of empty days, and day 0 falls back to the top of
			// slot 0.
			RosterDay rosterDay = this.GetSource().GetDays().Days[day];
			double start;
			if (rosterDay.GetColumnCount() == 0)
			{
				if (day == 0)
				{
					start = this.GetRowTop(0);
				}
				else
				{
					start = this.GetSlotSpan(day - 1).Item2;
				}
			}
			else
			{
				start = this.GetRowTop(rosterDay.FirstColumn);
			}
			// The span covers the day's cells plus its trailing separator, if it has one: a 4-slot
			// day with RowHeight 16 and SeparatorWidth 20 ends 64 + 20 = 84 after its start.
			double end = start + rosterDay.GetColumnCount() * this.RowHeight;
			if (this.SeparatorAfter[day])
			{
				end += this.SeparatorWidth;
			}
			return new ValueTuple<double, double>(start, end);
		}

		internal override int GetDisplayIndex(int slot)
		{
			// The slot is converted to the index of the day that contains it.
			return RowProvider.GetDayIndex(this.GetSource().GetDays(), slot);
		}

		internal double HeaderIndent;

		internal readonly double HeaderHeight;

		internal readonly double DayLabelHeight;

		internal readonly double TimeLabelHeight;

		internal double LeftAdjust;

		internal double RightAdjust;

		internal double SeparatorGap;

		internal readonly double SeparatorWidth;

		internal double BorderWidth;

		private double totalHeight;

		internal double VerticalInset;

		internal SCornerRadius RoundedCorners = new SCornerRadius(2.0);

		internal string[] SlotLabels = new string[0];

		internal DateTime[] SlotStarts = new DateTime[0];

		internal bool[] SeparatorAfter;

		/// <summary>
		/// Holds the global index of the last slot of each day that is followed by a separator.
		/// GetRowTop counts how many of these lie below a slot.
		/// </summary>
		internal int[] SeparatorIndices;

		/// <summary>
		/// Holds the far edge of each separator band, in ascending order. GetRowIndexFromY compares
		/// positions against these edges.
		/// </summary>
		internal double[] SeparatorOffsets;

		internal SolverAdapter Source;

		private RosterViewModel context;
	}

	internal partial class ShiftSolverPanel : GridBuilder
	{
		/// <summary>
		/// The order matters: the layout exists before the presenter binds to it, the store exists
		/// before the cell source and the selection row take it, and Build runs last, after every
		/// field that the overridden properties return has been assigned.
		/// </summary>
		internal ShiftSolverPanel(RosterViewModel context)
		{
			this.Layout = new ShiftTimelineLayout(context, context.GetSolver());
			this.Panel = context;
			this.rowProvider = new RowProvider(this);
			this.presenter = new GridPresenter(this.Layout);
			this.Presenter().Bind(this.RowSupplier(), this.Layout);
			this.store = new ShiftGrid(this);
			this.columns = new ShiftSolverGrid(this, this.Layout.GetSource());
			this.cellSource = new CellSource(this, this.store);
			CoverRequirementRow selection = new CoverRequirementRow(this.Layout, this.store);
			this.actions = new RosterCanvas(this, selection);
			this.Build();
		}

		internal override ITableLayout TableLayout
		{
			get { return this.Layout; }
		}

		private RowProvider RowSupplier()
		{
			return this.rowProvider;
		}

		internal override ActionQueue RosterBody
		{
			get { return this.RowSupplier(); }
		}

		private GridPresenter Presenter()
		{
			return this.presenter;
		}

		internal override InteractionHandler DayHeader
		{
			get { return this.Presenter(); }
		}

		internal override CoverGridBase CoverData
		{
			get { return this.store; }
		}

		internal override SortableTableSource EmployeeData
		{
			get { return this.columns; }
		}

		internal override ActionSet CoverBody
		{
			get { return this.actions; }
		}

		internal override CellSource CoverTable
		{
			get { return this.cellSource; }
		}

		internal override RosterViewerWindow Window
		{
			get { return this.Panel.Window; }
		}

		internal override IHost Host
		{
			get { return this.Panel; }
		}

		protected override void RefreshLayout()
		{
			// Column widths saved in the window settings are applied to the employee table and the
			// cover table separately.
			GridBuilder.ApplyColumnWidths(base.EmployeeTable, RosterViewerWindow.Settings.ShiftSolverEmployeeGridColumns);
			GridBuilder.ApplyColumnWidths(this.CoverTable, RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
		}

		internal override void ApplyRow(RowObject row)
		{
			// A null row leaves the selection unchanged. Any other row must be a ShiftSolverEmployeeRow,
			// or the cast throws.
			if (row != null)
			{
				// Selecting a row shows its employee's rule set in the data panel.
				RuleSet ruleSet = ((ShiftSolverEmployeeRow)row).Employee;
				this.Panel.DataPanel.ShowItem(ruleSet, false);
			}
		}

		internal ShiftTimelineLayout Layout;

		private readonly CellSource cellSource;

		private readonly RowProvider rowProvider;

		private readonly GridPresenter presenter;

		private readonly ShiftGrid store;

		private readonly ShiftSolverGrid columns;

		private readonly RosterCanvas actions;

		internal RosterViewModel Panel;
	}

	/// <summary>
	/// A single menu entry whose click removes one assignment through the shared ShiftMenuActions.
	/// </summary>
	internal class RemoveShiftMenuItem : SimpleMenuItem
	{
		internal RemoveShiftMenuItem(ShiftMenuActions actions)
		{
			this.actions = actions;
			this.Header = "Remove shift";
			this.Click += delegate(object sender, MenuItemClickedEventArgs e)
			{
				this.actions.DeleteAssignment();
			};
		}

		private ShiftMenuActions actions;
	}

	internal class RemoveShiftsMenuItem : SimpleMenuItem
	{
		internal RemoveShiftsMenuItem(ShiftMenuActions actions, int count)
		{
			this.actions = actions;
			// The header is singular only when exactly one shift is selected.
			bool flag = count == 1;
			if (flag)
			{
				this.Header = "Remove shift";
			}
			else
			{
				this.Header = "Remove shifts";
			}
			this.Click += delegate(object sender, MenuItemClickedEventArgs e)
			{
				this.actions.DeleteSelectedAssignments();
			};
		}

		private ShiftMenuActions actions;
	}

	internal class CoverGridModel : SegmentReader
	{
		/// <summary>
		/// The row count is fixed at 1, so the cells array has one row that holds one CoverCell per
		/// day, each bound to that day's index.
		/// </summary>
		internal CoverGridModel(ShiftHeaderLayout layout, CoverGridBase store) : base(store)
		{
			this.layout = layout;
			RosterDataSet rosterDataSet = layout.GetSchedule();
			this.rowCount = 1;
			int dayCount = rosterDataSet.GetDays().DayCount;
			this.cells = new CoverCell[this.Length][];
			int num = 0;
			for (int i = 0; i < this.Length; i++)
			{
				this.cells[num] = new CoverCell[dayCount];
				for (int j = 0; j < dayCount; j++)
				{
					this.cells[num][j] = new CoverCell(rosterDataSet, j);
				}
				num++;
			}
		}

		internal override int Length
		{
			get { return this.rowCount; }
		}

		internal override string ReadText(int row, int column)
		{
			int num = this.GetOffset(row);
			StringBuilder stringBuilder = new StringBuilder("Cover on ");
			stringBuilder.Append(this.layout.ColumnLabels[column] + Environment.NewLine);
			// The count is always at least zero, so the "Assigned" line is always added under the
			// column label.
			double num2 = this.cells[num][column].CountAssigned();
			bool flag = DoubleTolerance.IsGreaterOrEqual(num2, 0.0);
			if (flag)
			{
				stringBuilder.Append(Environment.NewLine + "Assigned: " + Calendar.Format(num2));
			}
			return stringBuilder.ToString();
		}

		internal override ValueTuple<string, bool> TryReadText(int row, int column)
		{
			int num = this.GetOffset(row);
			// An offset past the stored rows gives a blank cell with no warning flag, so the
			// lookup below stays in range.
			bool flag = num >= this.cells.Length;
			ValueTuple<string, bool> result;
			if (flag)
			{
				result = new ValueTuple<string, bool>(" ", false);
			}
			else
			{
				CoverCell cell = this.cells[num][column];
				result = new ValueTuple<string, bool>(Calendar.Format(cell.CountAssigned()), cell.HasWarning());
			}
			return result;
		}

		private CoverCell[][] cells;

		private readonly int rowCount;

		private ShiftHeaderLayout layout;

		internal class CoverCell
		{
			internal CoverCell(RosterDataSet data, int slotIndex)
			{
				this.data = data;
				this.slotIndex = slotIndex;
			}

			/// <summary>
			/// Counts the rule sets that have a non-null assignment at this index: with three rule
			/// sets and two assignments there, it returns 2.0. The result is a double because it
			/// goes straight to Calendar.Format.
			/// </summary>
			internal double CountAssigned()
			{
				double num = 0.0;
				foreach (RuleSet ruleSet in this.data.RuleSets)
				{
					bool flag = ruleSet.DayAssignments[this.slotIndex] != null;
					if (flag)
					{
						num += 1.0;
					}
				}
				return num;
			}

			internal bool HasWarning()
			{
				return false;
			}

			private int slotIndex;

			private RosterDataSet data;
		}
	}

	internal class ShiftHeaderLayout : ITableLayout
	{
		internal ShiftHeaderLayout(RosterViewModel context)
		{
			this.context = context;
			this.ColumnWidth = SimpleGraphicsInterface.RoundToExactPixelsY(46.0);
			this.RowHeight = SimpleGraphicsInterface.RoundToExactPixelsX(64.0);
			this.MaxLabelWidth = 48.0;
			this.MinColumnWidth = 34.0;
			// ColumnLabels holds one entry per day, formatted as day, short month and year.
			// SlotStarts holds one entry per global slot, stepped forward by SlotMinutes within
			// each day.
			RosterDays days = this.GetDataSource().GetSchedule().GetDays();
			this.ColumnLabels = new string[days.DayCount];
			this.SlotStarts = new DateTime[days.ColumnCount];
			int num = 0;
			int slotMinutes = days.SlotMinutes;
			for (int i = 0; i < days.DayCount; i++)
			{
				RosterDay day = days.Days[i];
				DateTime dateTime = day.GetStart();
				this.ColumnLabels[i] = dateTime.ToString("dd MMM yyyy");
				for (int j = 0; j < day.GetColumnCount(); j++)
				{
					this.SlotStarts[num] = new DateTime(dateTime.Ticks);
					dateTime = dateTime.AddMinutes((double)slotMinutes);
					num++;
				}
			}
		}

		internal override int GetRowCount()
		{
			return this.GetSchedule().GetDays().DayCount;
		}

		internal override DateTime GetStartDate()
		{
			return this.GetSchedule().GetDays().StartDate;
		}

		internal RosterDataSet GetSchedule()
		{
			return this.GetDataSource().GetSchedule();
		}

		internal double GetColumnCenter(int column)
		{
			return this.GetColumnX(column) + this.ColumnWidth / 2.0;
		}

		internal double GetColumnLabelX(int column)
		{
			// The label is centred in its column: with 46 and 34 before rounding, it starts 6
			// units in.
			return this.GetColumnX(column) + (this.ColumnWidth - this.MinColumnWidth) / 2.0;
		}

		internal double GetColumnTop(int column)
		{
			// A label of MaxLabelWidth is centred in the row's height: with 64 and 48 before
			// rounding, it starts 8 units past the row top.
			return this.GetRowTop(column) + (this.RowHeight - this.MaxLabelWidth) / 2.0;
		}

		internal override RowObject[] GetRows()
		{
			return this.context.Rows;
		}

		internal SolverAdapter GetDataSource()
		{
			return this.context.GetSolver();
		}

		internal DateTime[] SlotStarts = new DateTime[0];

		private RosterViewModel context;
	}
}
