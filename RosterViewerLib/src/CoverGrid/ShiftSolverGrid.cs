/*
 * Builds the shift-solver employee grid: one row per employee in the builder's table layout, then
 * a totals row, with columns taken from the saved settings. The constructor fills the row array,
 * loads the columns, and then creates a head and a body row set. Both row sets are sized from the
 * layout that CreateRows returns. Most cells are small text objects holding an employee RuleSet or
 * the whole RosterDataSet, and each works out its figure inside ToString, so the numbers are
 * computed whenever the grid asks for the text. Each per-employee class has a total class that
 * does the same arithmetic over DayAssignments.
 */
namespace CoverGrid
{
    using RosterViewerLib;
    using RosterViewerLib.SimpleFramework;
    using RosterViewerLib.SimpleFramework.Controls;
    using RosterViewerLib.SimpleFramework.Media;
    using Optimization;
    using ShiftSolver;
    using App.Solver.Dialogs;

    internal class ShiftSolverGrid : SortableTableSource
    {
        /// <summary>
        /// Supplies the table layout whose rows become the employee rows and whose sizes set up the
        /// row sets.
        /// </summary>
        private readonly GridBuilder builder;
        private readonly RosterDataSet dataSet;
        private readonly RowSet[] rowSets;

        internal override RowSet[] RowSets {
            get { return rowSets; }
        }

        /// <summary>
        /// Order matters: BuildRows and LoadColumns fill rowArray and columns before the row sets
        /// are made, and the row sets read header height and column width from the layout that
        /// CreateRows returns.
        /// </summary>
        internal ShiftSolverGrid(GridBuilder builder, RosterDataSet dataSet)
        {
            this.builder = builder;
            this.dataSet = dataSet;
            this.BuildRows();
            this.LoadColumns();
            rowSets = new RowSet[]
            {
                new HeadRowSet(this, this.CreateRows().GetHeaderHeight()),
                new BodyRowSet(this, this.CreateRows().ColumnWidth)
            };
        }

        internal void LoadColumns()
        {
            // Replaces the column set from the saved shift-solver column list; calling it again
            // rebuilds from whatever that list holds at that time.
            columns = GridBuilder.BuildColumnSet(RosterViewerWindow.Settings.ShiftSolverEmployeeGridColumns);
        }

        protected override ITableLayout CreateRows()
        {
            return this.builder.TableLayout;
        }

        private void BuildRows()
        {
            var layout = this.builder.TableLayout;
            // One slot beyond the layout rows is kept for the totals row.
            this.rowArray = new object[layout.GetRows().Length + 1][];
            for (int i = 0; i < layout.GetRows().Length; i++)
            {
                // Each layout row is cast to ShiftSolverEmployeeRow, so the layout must hold only
                // that row type, or the cast throws InvalidCastException.
                var emp = ((ShiftSolverEmployeeRow)layout.GetRows()[i]).Employee;
                string eid = emp.Flags.Id;
                emp.Flags.GetContract();
                // An employee with no group shows an empty group cell instead of null.
                string grp = "";
                if (emp.Flags.Group != null)
                {
                    grp = emp.Flags.Group.Name;
                }

                // Nine cells per row in fixed order: id, hours, filled slots, empty slots, cost,
                // cost detail, skills, group, and last the layout row object itself.
                this.rowArray[i] = new object[] { eid, new HoursText(emp),new FilledSlotCountText(emp),new EmptySlotCountText(emp), new CostText(emp), new CostDetailText(emp), emp.Flags.SkillsText(), grp, layout.GetRows()[i] };
            }

            // The totals row goes at index RuleSets.Length, which is the spare last slot only when
            // the layout has one row per RuleSet; for example, 4 layout rows and 4 RuleSets put it
            // at index 4 of a 5-slot array.
            int j = this.dataSet.RuleSets.Length;
            // The totals row keeps the same nine positions, with blank strings for skills, group
            // and the row-object slot.
            this.rowArray[j] = new object[] { "Totals", new TotalHoursText(this.dataSet), new FilledSlotTotalText(this.dataSet), new EmptySlotTotalText(this.dataSet), new TotalCostText(this.dataSet), new TotalCostDetailText(this.dataSet), "", "" ,""};
        }

        /// <summary>
        /// Counts slots in DayAssignments that are null.
        /// </summary>
        class EmptySlotCountText
        {
            private readonly RuleSet rule;

             internal EmptySlotCountText(RuleSet p_sej)
            {
                this.rule = p_sej;

            }

            public override string ToString()
            {
                int cnt = 0;
                // For example, DayAssignments of length 5 with 2 nulls shows "2"; an empty DayAssignments shows "0".
                for (int i = 0; i < rule.DayAssignments.Length; i++)
                {
                    if (rule.DayAssignments[i] == null)
                    {
                        cnt++;
                    }
                }
                return cnt.ToString();
            }
        }

        /// <summary>
        /// Counts slots in DayAssignments that are not null; with EmptySlotCountText it adds up to DayAssignments.Length.
        /// </summary>
        class FilledSlotCountText
        {
            private readonly RuleSet rule;

            internal FilledSlotCountText(RuleSet p_sej)
            {
                this.rule = p_sej;

            }

            public override string ToString()
            {
                int cnt = 0;
                // For example, 5 slots with 2 nulls shows "3", and an empty DayAssignments shows
                // "0".
                for (int i = 0; i < rule.DayAssignments.Length; i++)
                {
                    if (rule.DayAssignments[i] != null)
                    {
                        cnt++;
                    }
                }
                return cnt.ToString();
            }
        }

        class HoursText
        {
            private readonly RuleSet rule;

            internal HoursText(RuleSet p_sej)
            {
                this.rule = p_sej;
            }

            public override string ToString()
        {
            // Hours are the sum of WorkedHours and BreakHours, formatted by the window.
            return RosterViewerWindow.FormatNumber(this.rule.WorkedHours + this.rule.BreakHours);
        }
        }

        class CostText
        {
            private readonly RuleSet rule;

            internal CostText(RuleSet p_sej)
            {
                this.rule = p_sej;

            }

            /// <summary>
            /// Adds each filled slot's GetColumnCount() times the shared length SlotMinutes; for example, two slots with
            /// GetColumnCount() 10 and 12 and SlotMinutes 4 give 88.
            /// </summary>
            public override string ToString()
            {
                int len = this.rule.GetDataSet().GetDays().SlotMinutes;
                double res = 0.0;
                for (int i = 0; i < this.rule.DayAssignments.Length; i++)
                {
                    var sh = this.rule.DayAssignments[i];
                    if (sh != null)
                    {
                        res += sh.GetColumnCount() * len;
                    }
                }
                // The summed minutes are formatted with Calendar.Format, while the hours use
                // FormatNumber.
                return Rostering.Calendar.Format(res);
            }
        }

        class CostDetailText
        {
            private readonly RuleSet rule;

            internal CostDetailText(RuleSet p_sej)
            {
                this.rule = p_sej;
            }

            /// <summary>
            /// Like CostText, but each slot works out its own amount from the length and the
            /// employee's Flags.
            /// </summary>
            public override string ToString()
            {
                int len = this.rule.GetDataSet().GetDays().SlotMinutes;
                double res = 0.0;
                for (int i = 0; i < this.rule.DayAssignments.Length; i++)
                {
                    var sh = this.rule.DayAssignments[i];
                    if (sh != null)
                    {
                        // Unlike CostText, this does not use the slot's column count; PaidMinutes
                        // gets the slot length and the rule's Flags and returns the amount to add.
                        res += sh.PaidMinutes(len,this.rule.Flags);
                    }
                }
                return Rostering.Calendar.Format(res);
            }
        }
        /// <summary>
        /// Shows "0" whatever rule it was given.
        /// </summary>
        class ZeroText
        {
            private readonly RuleSet rule;

            internal ZeroText(RuleSet p_sej)
            {
                this.rule = p_sej;
            }

            public override string ToString()
            {
                return "0";
            }
        }

        /// <summary>
        /// Same count as EmptySlotCountText, over every employee in RuleSets.
        /// </summary>
        class EmptySlotTotalText
        {
            private readonly RosterDataSet data;

            internal EmptySlotTotalText(RosterDataSet p_sec)
            {
                this.data = p_sec;
            }

            public override string ToString()
            {
                int cnt = 0;
                // For example, two employees with 1 and 3 null slots give "4"; an empty RuleSets
                // gives "0".
                foreach (var ruleSet in this.data.RuleSets)
                {for (int i = 0; i < ruleSet.DayAssignments.Length; i++)
                    {
                        if (ruleSet.DayAssignments[i] == null)
                        {
                            cnt++;
                        }
                    }
                }
                return cnt.ToString();
            }
        }

        class FilledSlotTotalText
        {
            private readonly RosterDataSet data;

            internal FilledSlotTotalText(RosterDataSet p_sec)
            {
                this.data = p_sec;
            }

            public override string ToString()
            {
                int cnt = 0;
                // Together with EmptySlotTotalText this adds up to the total slot count over all
                // RuleSets; for example, 3 employees with 7 slots each give 21 across the two
                // cells.
                foreach (var ruleSet in this.data.RuleSets)
                {
                    for (int i = 0; i < ruleSet.DayAssignments.Length; i++)
                    {
                        if (ruleSet.DayAssignments[i] != null)
                        {
                            cnt++;
                        }
                    }
                }
                return cnt.ToString();
            }
        }

        class TotalHoursText
        {
            private readonly RosterDataSet data;

            internal TotalHoursText(RosterDataSet p_sec)
        {
            this.data = p_sec;
        }

            /// <summary>
            /// Sum of WorkedHours and BreakHours over all employees; an empty RuleSets shows the formatted value of zero.
            /// </summary>
            public override string ToString()
            {
                double res = 0.0;
                foreach (var ruleSet in this.data.RuleSets)
                {
                    res += ruleSet.WorkedHours + ruleSet.BreakHours;
                }
                return RosterViewerWindow.FormatNumber(res);
            }
        }

        class TotalCostText
        {
            private readonly RosterDataSet data;

            internal TotalCostText(RosterDataSet p_sec)
            {
                this.data = p_sec;
            }

            public override string ToString()
            {
                // Multiplies each filled slot's GetColumnCount by the data set's slot length and
                // sums this over every employee, so it equals the sum of the per-row CostText
                // values before formatting; for example, rows of 88 and 40 give 128.
                int len = this.data.GetDays().SlotMinutes;
                double res = 0.0;
                foreach (var ruleSet in this.data.RuleSets)
                {
                    for (int i = 0; i < ruleSet.DayAssignments.Length; i++)
                    {
                        var sh = ruleSet.DayAssignments[i];
                        if (sh != null)
                        {
                            res += sh.GetColumnCount() * len;
                        }
                    }
                }
                return Rostering.Calendar.Format(res);
            }
        }

        class TotalCostDetailText
        {
            private readonly RosterDataSet data;

            internal TotalCostDetailText(RosterDataSet p_sec)
            {
                this.data = p_sec;
            }

            /// <summary>
            /// Passes each employee's own Flags, matching the per-row CostDetailText values.
            /// </summary>
            public override string ToString()
            {
                int len = this.data.GetDays().SlotMinutes;
                double res = 0.0;
                foreach (var ruleSet in this.data.RuleSets)
                {
                    for (int i = 0; i < ruleSet.DayAssignments.Length; i++)
                    {
                        var sh = ruleSet.DayAssignments[i];
                        if (sh != null)
                        {
                            res += sh.PaidMinutes(len,ruleSet.Flags);
                        }
                    }
                }
                return Rostering.Calendar.Format(res);
            }
        }

        /// <summary>
        /// Opens the column picker for the given row item, bound to the same settings list that
        /// LoadColumns reads.
        /// </summary>
        internal override void ApplyRow(RowItem reporttable)
        {
            GridBuilder.ShowColumnPicker(reporttable, RosterViewerWindow.Settings.ShiftSolverEmployeeGridColumns);
        }

    }
}
