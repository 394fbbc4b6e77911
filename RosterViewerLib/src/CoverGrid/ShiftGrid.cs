/*
 * Builds the rows of a cover grid from the solver's schedule. Each row holds a filter caption, an
 * activity or shift name, a lazily summed staffing total and the row's own index. BuildRows fills
 * values and cellStyles with one entry per schedule row plus a final totals row. The constructor
 * runs BuildRows and ApplyGridColumns before creating the day and tile row sets. The index in
 * column 3 is what GetValue returns.
 */
using ShiftSolver;
using App.Solver.Dialogs;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using System;

namespace CoverGrid
{
    internal class ShiftGrid : CoverGridBase
	{
		private RowSet[] rowSets;
		private int[] columnSorting;
		private int dataColumnIndex;
		private ShiftSolverPanel panel;

		internal override RowSet[] RowSets
		{
			get { return rowSets; }
		}

		internal ShiftGrid(ShiftSolverPanel parent) : base()
		{
			// Default sort on column 2, the hours summary; column 3 holds each row's index.
			columnSorting = new int[] { 2 };
			dataColumnIndex = 3;
			panel = parent;

			BuildRows();
			ApplyGridColumns();
			rowSets = new RowSet[]
			{
				new DayRowSet(this, parent.TableLayout.RowLabelHeight),
				new TileRowSet(this, parent.TableLayout.ColumnLabelHeight)
			};
		}

		internal override int[] GetColumnOrder()
		{
			return columnSorting;
		}

		internal override void SetColumnOrder(int[] value)
		{
			columnSorting = value;
		}

		internal void ApplyGridColumns()
		{
			columns = GridBuilder.BuildColumnSet(RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
		}

		protected override int GetValueColumn()
		{
			return dataColumnIndex;
		}

		internal override int GetValue(int row)
		{
			return Convert.ToInt32(values[row][GetValueColumn()]);
		}

		/// <summary>
		/// Defers the total until display: ToString sums every ReqStaff value over the given hour
		/// sets and skips null inner arrays.
		/// </summary>
		private class HoursSummary
		{
			private HourSet[] rows;

			internal HoursSummary(HourSet[] rows)
			{
				this.rows = rows;
			}

			public override string ToString()
			{
				double total = 0;
				foreach (HourSet row in rows)
				{
					for (int i = 0; i < row.ReqStaff.Length; i++)
					{
						double[] data = row.ReqStaff[i];
						if (data != null)
						{
							for (int j = 0; j < data.Length; j++)
							{
								total += data[j];
							}
						}
					}
				}

				return RosterViewerWindow.FormatNumber(total);
			}
		}

		internal void BuildRows()
		{
			RosterDataSet solverContents = panel.Panel.GetSolver().GetSchedule();
			RosterDays sln = solverContents.GetDays();

			// One extra slot holds the totals row at index rows.Length.
			values = new object[solverContents.rows.Length + 1][];
			cellStyles = new CellStyle[solverContents.rows.Length + 1][];

			// Local 3 sizes the style array to columns 0–2.
			int dataColumnIndex = 3;

			for (int row = 0; row < solverContents.rows.Length; row++)
			{
				RosterRow group = solverContents.rows[row];
				HourSet[] hours = new HourSet[group.cells.Length];

				for (int j = 0; j < group.cells.Length; j++)
				{
					CellReference cell = group.cells[j];
					// Collects the hour sets that this row's cells reference, by their index into
					// hourSets.
					hours[j] = solverContents.hourSets[cell.index];
				}

				string filterText = GetFilterText(group, sln);

				if (group.selectionType == CellReference.CellKind.Activity)
				{
					Activity activity = sln.GetActivity(group.refIndex);

					if (cellStyles[row] == null)
					{
						cellStyles[row] = new CellStyle[dataColumnIndex];
					}

					CellStyle cs = new CellStyle();
					// Tints the name column (index 1) with the activity's colour at 0.4 opacity.
					cs.BackgroundColor = MiscUtilities.ParseColorSafe(activity.ColorText);
					cs.BackgroundOpacity = 0.4;
					cellStyles[row][1] = cs;

					values[row] = new object[] { 
						filterText, 
						activity.Name, 
						new HoursSummary(hours), 
						row };
				}
				else if (group.selectionType == CellReference.CellKind.Shift)
				{
					ValueList s = sln.GetShiftList(group.refIndex);
					// Joins all shift names with ", ". The list is read from its first element, so
					// it needs at least one entry.
					string shiftNames = s.els[0].Name;
					for (int i = 1; i < s.els.Length; i++)
					{
						shiftNames += ", " + s.els[i].Name;
					}
					values[row] = new object[] { 
						filterText, 
						shiftNames, 
						new HoursSummary(hours), 
						row };
				}
			}

			// The totals row sums over every hour set in the schedule, not only the referenced
			// ones.
			values[solverContents.rows.Length] = new object[] { "Totals", "", new HoursSummary(solverContents.hourSets), solverContents.rows.Length };
		}

		private string GetFilterText(RosterRow group, RosterDays sln)
		{
			// Filter kinds other than All, Group and RoleSet show "-". A group without a matching
			// lookup item shows its raw identifier.
			string groupText = "-";
			if (group.groupBy == CellReference.FilterKind.All)
			{
				groupText = "All";
			}
			else if (group.groupBy == CellReference.FilterKind.Group)
			{
				LookupItem skill = sln.FindItem(group.textIdentifier);
				if (skill != null)
				{
					groupText = skill.caption;
				}
				else
				{
					groupText = group.textIdentifier;
				}
			}
			else if (group.groupBy == CellReference.FilterKind.RoleSet)
			{
				groupText = sln.GetRoleSet(group.textIdentifier).Describe();
			}

			return groupText;
		}

		internal override void ConfigureTable(CellSource table)
		{
			GridBuilder.ShowColumnPicker(table, RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
		}

	}
}
