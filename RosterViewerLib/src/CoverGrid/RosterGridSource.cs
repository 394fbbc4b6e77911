/*
 * Builds the per-employee summary grid of a solved roster. Each displayed employee row gets its
 * cost, days worked, days unfilled, PenaltyTotal, hours, skills, team and the row object, and a
 * Totals row follows. The constructor keeps the view model, fills rowArray from the layout's rows,
 * builds columns from the AutoRosterEmployeeGridColumns setting, and then creates head and body
 * row sets sized from that same layout. Numeric cells hold an EmployeeSchedule or the Roster and
 * compute their text in ToString, so they show values as of drawing time. Day counts and hours
 * come from AssignedFlags for employees with combination rules and from Assignments otherwise.
 */
using System;
using Rostering;
using ELTERO.NRP.Core;
using App.Solver.Dialogs;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;

namespace CoverGrid
{
    /// <summary>
    /// Adapter for displaying auto roster results in a summary window (cost, assigned days, unfilled days, shifts and hours worked)
    /// </summary>
    internal class RosterGridSource : SortableTableSource
    {
        /// <summary>
        /// Head row set sized by RowLabelHeight and body row set sized by RowHeight.
        /// </summary>
        private RowSet[] rows;
        private ScheduleViewModel source;

        internal override RowSet[] RowSets
        {
            get { return rows; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal RosterGridSource(ScheduleViewModel autoRosterViewWindow)
        {
            source = autoRosterViewWindow;
            initTableData();
            InitColumns();
            // CreateRows returns the view model's TableLayout, so both heights come from the
            // layout that filled rowArray.
            rows = new RowSet[] { new HeadRowSet(this, CreateRows().RowLabelHeight),
                new BodyRowSet(this, CreateRows().RowHeight) };
        }

        protected override ITableLayout CreateRows()
        {
            return source.TableLayout;
        }

        internal void InitColumns()
        {
            columns = GridBuilder.BuildColumnSet(RosterViewerLib.RosterViewerWindow.Settings.AutoRosterEmployeeGridColumns);
        }

        private void initTableData()
        {
            Roster app = source.Table().Roster();
            ITableLayout presenter = source.TableLayout;
            // One extra slot, at index GetRows().Length, holds the Totals row.
            rowArray = new object[presenter.GetRows().Length + 1][];

            for (int i = 0; i < presenter.GetRows().Length; i++)
            {
                // Every layout row must be an EmployeeRow, because the cast throws
                // InvalidCastException for any other type.
                EmployeeSchedule contractReq = ((EmployeeRow)presenter.GetRows()[i]).employee;
                String emp = contractReq.Person.Id;
                string team = "";
                // Team stays an empty string when the person has no Constraints.
                if (contractReq.Person.Constraints != null)
                    team = contractReq.Person.Constraints.DisplayName;
                // Column order is id, cost, assigned days, unfilled days, PenaltyTotal, hours,
                // skill list, team, and the layout row itself last.
                rowArray[i] = new object[] { emp,
                      new CostCell(contractReq),
                      new AssignedCount(contractReq),
                      new UnfilledCount(contractReq),
                      new ShiftCountCell(contractReq),
                      new HoursCell(contractReq),
                      contractReq.Person.SkillList,
                      team,
                      presenter.GetRows()[i]
                  };
            }
            // The Totals row keeps the same column order. Its cells sum over roster.employees
            // rather than over the displayed rows, and its last three columns are blank.
            rowArray[presenter.GetRows().Length] = new object[] { "Totals",
                    new TotalCostCell(app),
                    new TotalAssignedCell(app),
                    new TotalUnfilledCell(app),
                    new RosterGrids(app),
                    new TotalHoursCell(app),
                    "", "", "" };
        }

        /// <summary>
        /// Set the table object, which already contains the DESIRED data.
        /// All we need to do is to apply the display settings.
        /// </summary>
        /// <param name="table"></param>
        internal override void ApplyRow(RowItem table)
        {
            GridBuilder.ShowColumnPicker(table, RosterViewerLib.RosterViewerWindow.Settings.AutoRosterEmployeeGridColumns);
        }

        /// <summary>
        /// Days worked by one employee. Each day counts once however many of its shifts are set;
        /// with three shift types, day 2 is checked in flags 6 to 8.
        /// </summary>
        private class AssignedCount
        {
            private readonly EmployeeSchedule row;

            internal AssignedCount(EmployeeSchedule f)
            {
                row = f;
            }

            public override String ToString()
            {
                int assignedDays = 0;
                // Shift-pattern employees use a flat boolean array indexed day * ShiftTypeCount() +
                // shift; the others use one assignment code per day.
                if (row.Person.HasCombinationRules)
                {
                    int shifts = row.Context.problem.ShiftTypeCount();
                    for (int i = 0; i < row.Context.problem.DayCount; i++)
                    {
                        int ind = i * shifts;
                        // The backward scan stops at the first set flag, so a day with two shifts
                        // still adds only one.
                        for (int j = ind + shifts - 1; j >= ind; j--)
                        {
                            if (row.AssignedFlags[j])
                            {
                                assignedDays++;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Any day whose code differs from the roster's unassigned shift counts as
                    // worked.
                    int offshift = row.Context.unassignedShift;
                    for (int i = 0; i < row.Assignments.Length; i++)
                    {
                        if (row.Assignments[i] != offshift)
                            assignedDays++;
                    }
                }

                return assignedDays.ToString();
            }
        }

        /// <summary>
        /// Complement of AssignedCount: for the same employee the two add up to DayCount under
        /// combination rules, or to Assignments.Length otherwise.
        /// </summary>
        private class UnfilledCount
        {
            private readonly EmployeeSchedule row;

            internal UnfilledCount(EmployeeSchedule f)
            {
                row = f;
            }

            public override String ToString()
            {
                int unfilledDays = 0;
                // A day with no shift set in its block of ShiftTypeCount() entries is counted as
                // unfilled.
                if (row.Person.HasCombinationRules)
                {
                    int shifts = row.Context.problem.ShiftTypeCount();
                    for (int i = 0; i < row.Context.problem.DayCount; i++)
                    {
                        int ind = i * shifts;
                        bool assigned = false;
                        for (int j = ind + shifts - 1; j >= ind; j--)
                        {
                            if (row.AssignedFlags[j])
                            {
                                assigned = true;
                                break;
                            }
                        }
                        if (!assigned)
                            unfilledDays++;
                    }
                }
                else
                {
                    int offshift = row.Context.unassignedShift;
                    for (int i = 0; i < row.Assignments.Length; i++)
                    {
                        if (row.Assignments[i] == offshift)
                            unfilledDays++;
                    }
                }
                return unfilledDays.ToString();
            }
        }

        /// <summary>
        /// Employee cost formatted with FormatNumber; TotalCostCell adds up the same Cost values.
        /// </summary>
        private class CostCell
        {
            private readonly EmployeeSchedule cost;

            internal CostCell(EmployeeSchedule f)
            {
                cost = f;
            }

            public override String ToString()
            {
                return RosterViewerLib.RosterViewerWindow.FormatNumber(cost.Cost);
            }
        }

        /// <summary>
        /// Applies the same per-day rules as AssignedCount to each employee in the roster and sums
        /// them. The total equals the column's sum only while both use the same rules and the
        /// roster lists the same employees as the displayed rows.
        /// </summary>
        private class TotalAssignedCell
        {
            private readonly Roster table;

            internal TotalAssignedCell(Roster f)
            {
                table = f;
            }

            public override String ToString()
            {
                int totalAssigned = 0;
                foreach (EmployeeSchedule cr in table.employees)
                {
                    if (cr.Person.HasCombinationRules)
                    {
                        int shifts = cr.Context.problem.ShiftTypeCount();
                        for (int i = 0; i < cr.Context.problem.DayCount; i++)
                        {
                            int ind = i * shifts;
                            for (int j = ind + shifts - 1; j >= ind; j--)
                            {
                                if (cr.AssignedFlags[j])
                                {
                                    totalAssigned++;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        int offshift = cr.Context.unassignedShift;
                        for (int i = 0; i < cr.Assignments.Length; i++)
                        {
                            if (cr.Assignments[i] != offshift)
                                totalAssigned++;
                        }
                    }
                }
                return totalAssigned.ToString();
            }
        }

        /// <summary>
        /// Hours for one employee come from the TimeUnits resource; the cell shows "-" when the
        /// problem has no such resource.
        /// </summary>
        private class HoursCell
        {
            private readonly EmployeeSchedule row;

            internal HoursCell(EmployeeSchedule f)
            {
                row = f;
            }

            public override String ToString()
            {
                int ind = row.Context.problem.GetResourceIndex("TimeUnits");
                if (ind < 0)
                    return "-";
                double u = 0;
                if (row.Person.HasCombinationRules)
                {
                    int shifts = row.Context.problem.ShiftTypeCount();
                    for (int w = 0; w < row.Context.problem.DayCount; w++)
                    {
                        int wind = w * shifts;
                        // d is the shift's position within the day, and it is passed to GetShiftType
                        // as the shift index.
                        for (int d = 0; d < shifts; d++)
                        {
                            int inde = wind + d;
                            if (row.AssignedFlags[inde])
                            {
                                ShiftType s = row.Context.problem.GetShiftType(d);
                                // ColumnMap turns the resource index into a row of SkillDayValues,
                                // which is then read at day w. A shift with ColumnMap entry 1 adds
                                // SkillDayValues[1][w].
                                int h = s.ColumnMap[ind];
                                // A negative ColumnMap entry means the shift carries no value
                                // for this unit, so it adds nothing.
                                if (h >= 0)
                                    u += s.SkillDayValues[h][w];
                            }
                        }
                    }
                }
                else
                {
                    int offshift = row.Context.unassignedShift;
                    for (int i = 0; i < row.Assignments.Length; i++)
                    {
                        // Here the stored code itself is the shift index given to GetShiftType,
                        // and i is the day that indexes SkillDayValues.
                        int assign = row.Assignments[i];
                        if (assign != offshift)
                        {
                            ShiftType s = row.Context.problem.GetShiftType(assign);
                            int h = s.ColumnMap[ind];
                            if (h >= 0)
                                u += s.SkillDayValues[h][i];
                        }
                    }
                }


                // Hours are formatted with Calendar.Format, while the cost columns use
                // FormatNumber.
                return Calendar.Format(u);
            }
        }

        /// <summary>
        /// The fourth column shows the employee's PenaltyTotal as integer text; RosterGrids sums
        /// the same field for the Totals row.
        /// </summary>
        private class ShiftCountCell
        {
            private readonly EmployeeSchedule shift;

            internal ShiftCountCell(EmployeeSchedule f)
            {
                shift = f;
            }

            public override String ToString()
            {
                return shift.PenaltyTotal.ToString();
            }
        }

        /// <summary>
        /// Unfilled days of every employee in the roster, counted by the same rules as
        /// UnfilledCount and summed.
        /// </summary>
        private class TotalUnfilledCell
        {
            private readonly Roster table;

            internal TotalUnfilledCell(Roster f)
            {
                table = f;
            }

            public override String ToString()
            {
                int totalUnfilled = 0;
                foreach (EmployeeSchedule cr in table.employees)
                {
                    if (cr.Person.HasCombinationRules)
                    {
                        int shifts = cr.Context.problem.ShiftTypeCount();
                        for (int i = 0; i < cr.Context.problem.DayCount; i++)
                        {
                            int ind = i * shifts;
                            bool assigned = false;
                            for (int j = ind + shifts - 1; j >= ind; j--)
                            {
                                if (cr.AssignedFlags[j])
                                {
                                    assigned = true;
                                    break;
                                }
                            }
                            if (!assigned)
                                totalUnfilled++;
                        }
                    }
                    else
                    {
                        int offshift = cr.Context.unassignedShift;
                        for (int i = 0; i < cr.Assignments.Length; i++)
                        {
                            if (cr.Assignments[i] == offshift)
                                totalUnfilled++;
                        }
                    }
                }
                return totalUnfilled.ToString();
            }
        }

        /// <summary>
        /// Sum of every employee's Cost in the roster, formatted like the per-row cost cells.
        /// </summary>
        private class TotalCostCell
        {
            private readonly Roster table;

            internal TotalCostCell(Roster f)
            {
                table = f;
            }

            public override String ToString()
            {
                double totalCost = 0.0;
                foreach (EmployeeSchedule cr in table.employees)
                {
                    totalCost += cr.Cost;
                }

                return RosterViewerLib.RosterViewerWindow.FormatNumber(totalCost);
            }
        }

        /// <summary>
        /// Hours over all employees in the roster. An employee whose problem lacks a TimeUnits
        /// resource adds nothing, so the total shows a formatted zero instead of "-" when none has
        /// it.
        /// </summary>
        private class TotalHoursCell
        {
            private readonly Roster table;

            internal TotalHoursCell(Roster f)
            {
                table = f;
            }

            public override String ToString()
            {
                double utm = 0;
                foreach (EmployeeSchedule cr in table.employees)
                {
                    // The resource index is looked up for each employee because each schedule
                    // carries its own Context.problem.
                    int ind = cr.Context.problem.GetResourceIndex("TimeUnits");
                    if (ind < 0)
                        continue;
                    if (cr.Person.HasCombinationRules)
                    {
                        int shifts = cr.Context.problem.ShiftTypeCount();
                        for (int w = 0; w < cr.Context.problem.DayCount; w++)
                        {
                            int wind = w * shifts;
                            for (int d = 0; d < shifts; d++)
                            {
                                int inde = wind + d;
                                if (cr.AssignedFlags[inde])
                                {
                                    ShiftType s = cr.Context.problem.GetShiftType(d);
                                    int h = s.ColumnMap[ind];
                                    if (h >= 0)
                                        utm += s.SkillDayValues[h][w];
                                }
                            }
                        }
                    }
                    else
                    {
                        int offshift = cr.Context.unassignedShift;
                        for (int i = 0; i < cr.Assignments.Length; i++)
                        {
                            int assign = cr.Assignments[i];
                            if (assign != offshift)
                            {
                                ShiftType s = cr.Context.problem.GetShiftType(assign);
                                int h = s.ColumnMap[ind];
                                if (h >= 0)
                                    utm += s.SkillDayValues[h][i];
                            }
                        }
                    }
                }


                // Per employee, the same hour rules as HoursCell apply, so the total matches the
                // column's sum wherever every row found TimeUnits.
                return Calendar.Format(utm);
            }
        }

        /// <summary>
        /// Totals the shift column by adding each group's PenaltyTotal.
        /// </summary>
        private class RosterGrids
        {
            private readonly Roster table;

            internal RosterGrids(Roster f)
            {
                table = f;
            }

            public override String ToString()
            {
                int totalShifts = 0;
                foreach (EmployeeSchedule cr in table.employees)
                {
                    // Summed as integers, so the total lines up with the integer text of each
                    // ShiftCountCell.
                    totalShifts += cr.PenaltyTotal;
                }
                return totalShifts.ToString();
            }
        }
    }
}
