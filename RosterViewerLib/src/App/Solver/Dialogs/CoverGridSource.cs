/*
 * Builds the rows of the cover requirement summary grid from the solver's roster and hands them to
 * the grid framework through the CoverGridBase overrides. The constructor keeps the view model and
 * sets the default column order and value column. It then runs BuildCells to fill the shared
 * values and cellStyles arrays, runs InitColumns to build the column set from the saved setting,
 * and only after that creates the day and tile row sets. Each row holds a skill label, a shift or
 * period label, two cells that format TermGroup data whenever ToString is called, and its own row
 * number.
 */
using CoverGrid;
using System;
using System.Collections.Generic;
using Rostering;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// Adapter for displaying cover requirement results in a summary window.
    /// </summary>
    internal class CoverGridSource : CoverGridBase
    {
        /// <summary>
        /// Row sets handed to the framework: a day row set sized by the layout's RowLabelHeight and
        /// a tile row set sized by its ColumnLabelHeight.
        /// </summary>
        private RowSet[] rows;
        /// <summary>
        /// Column indexes in display order. They start as {2, 3}, the two numeric cells of each
        /// row, and SetColumnOrder replaces the array whole.
        /// </summary>
        private int[] columnOrder;
        /// <summary>
        /// Index within each values row that GetValue reads; 4 is the running row number that
        /// BuildCells stores last in every row.
        /// </summary>
        private int valueColumn;
        /// <summary>
        /// View model that supplies both the roster, through its controller, and the table layout
        /// heights.
        /// </summary>
        private ScheduleViewModel source;

        internal override RowSet[] RowSets
        {
            get { return rows; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal CoverGridSource(ScheduleViewModel autoRosterViewWindow)
        {
            source = autoRosterViewWindow;

            columnOrder = new int[] { 2, 3 };

            valueColumn = 4;

            // BuildCells runs before the row sets below are created, so values and cellStyles are
            // already filled when the row sets are attached to this source.
            BuildCells();
            InitColumns();

            rows = new RowSet[] { new DayRowSet(this, autoRosterViewWindow.TableLayout.RowLabelHeight),
                new TileRowSet(this, autoRosterViewWindow.TableLayout.ColumnLabelHeight) };

        }

        internal override int[] GetColumnOrder()
        {
            return columnOrder;
        }

        internal override void SetColumnOrder(int[] f)
        {
            // The caller's array itself is kept, so later changes the caller makes to that array
            // also change the order this source reports.
            columnOrder = f;
        }


        internal void InitColumns()
        {
            // Column definitions come from the AutoRosterCoverGridColumns setting, the same
            // setting ConfigureTable applies.
            columns = GridBuilder.BuildColumnSet(RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
        }

        protected override int GetValueColumn()
        {
            return this.valueColumn;
        }

        internal override int GetValue(int f)
        {
            // Returns the row number stored at the value column. For the third row built,
            // values[2][4] is 2, so GetValue(2) yields 2.
            return (int)values[f][GetValueColumn()];
        }

        //Enter the data!
        internal void BuildCells()
        {
            // b collects one object row per shown objective plus a final Totals row, and s
            // collects the style row at the same index, so values and cellStyles stay parallel.
            List<object[]> b = new List<object[]>();
            List<CellStyle[]> s = new List<CellStyle[]>();

            // The problem (a Calendar) and ruleStates of this Roster feed every row; ruleStates[i]
            // belongs to Cover.Objectives[i], so each loop below indexes both with the same i.
            Roster f = source.controller.InitializeLayout();
            Calendar p = f.problem;

            // Running row number written into column 4. Rows are numbered in the order they are
            // added, across all three passes and the Totals row.
            int rowCount = 0;

            //shift groups
            for (int i = 0; i < p.Cover.Objectives.Length; i++)
            {
                // This first pass keeps only Personal objectives, so every shift-group row comes
                // before the shift rows and the period rows; all three passes walk the same array
                // with different scope filters.
                Objective requirement = p.Cover.Objectives[i];
                if (requirement.ScopeLevel == Objective.Scope.Personal)
                {
                    TermGroup c = f.ruleStates[i];

                    // Independent mode shows All. Shared mode shows the found skill's name, or the
                    // objective's own Name when FindSkill returns null. Exclusive mode lists the
                    // skill group's names, and any other mode leaves the dash.
                    String skillName = "-";
                    if (requirement.Mode == Objective.Coupling.Independent)
                        skillName = "All";
                    else if (requirement.Mode == Objective.Coupling.Shared)
                    {
                        Skill sk = f.problem.FindSkill(requirement.Name);
                        if (sk != null)
                            skillName = "Skill: " + sk.Name;
                        else
                            skillName = "Skill: " + requirement.Name;
                    }
                    else if (requirement.Mode == Objective.Coupling.Exclusive)
                        skillName = p.FindSkillGroup(requirement.Name).SkillNames();

                    ShiftGroup grp = p.GetShiftGroup(requirement.ContractIndex);
                    // Shift codes of the group are joined with commas; codes D, E and N give "D,
                    // E, N". The first code is read at index 0, so the group must hold at least
                    // one shift type.
                    String shiftNames = grp.ShiftTypes[0].Code;
                    for (int j = 1; j < grp.ShiftTypes.Length; j++)
                    {
                        shiftNames += ", " + grp.ShiftTypes[j].Code;
                    }

                    // Columns are skill label, shift label, achieved total, target size and row
                    // number; columns 2 and 3 form the default order and column 4 is the value
                    // column.
                    b.Add(new object[] { skillName, shiftNames, new RowTotalCell(c), new TargetCell(c), rowCount++ });
                    // Shift-group rows carry no styles.
                    s.Add(null);
                }
            }

            //shifts
            for (int i = 0; i < p.Cover.Objectives.Length; i++)
            {
                Objective requirement = p.Cover.Objectives[i];
                if (requirement.ScopeLevel == Objective.Scope.Global) //on shifts
                {
                    TermGroup c = f.ruleStates[i];

                    String skillName = "-";
                    if (requirement.Mode == Objective.Coupling.Independent)
                        skillName = "All";
                    else if (requirement.Mode == Objective.Coupling.Shared)
                    {
                        Skill sk = f.problem.FindSkill(requirement.Name);
                        if (sk != null)
                            skillName = "Skill: " + sk.Name;
                        else
                            skillName = "Skill: " + requirement.Name;
                    }
                    else if (requirement.Mode == Objective.Coupling.Exclusive)
                        skillName = p.FindSkillGroup(requirement.Name).SkillNames();


                    // For Global objectives, ContractIndex selects a single shift type, which is
                    // shown as its code followed by its title in parentheses.
                    ShiftType e = p.GetShiftType(requirement.ContractIndex);
                    String shiftCode = e.Code + " (" + e.Title + ")";


                    // The shift's colour string becomes the background of the shift label cell
                    // only; the other entries of the style array stay null.
                    SColor cl = MiscUtilities.ParseColorSafe(e.Color);
                    b.Add(new object[] { skillName, shiftCode, new RowTotalCell(c), new TargetCell(c), rowCount++ });

                    CellStyle[] styles = {
                        null,
                        new CellStyle() {
                            BackgroundColor = cl
                        },
                        null,
                        null
                    };
                    s.Add(styles);
                }
            }

            //Periods
            for (int i = 0; i < p.Cover.Objectives.Length; i++)
            {
                Objective requirement = p.Cover.Objectives[i];
                if (requirement.ScopeLevel == Objective.Scope.Daily) //on Period
                {
                    TermGroup c = f.ruleStates[i];

                    String skillName = "-";
                    if (requirement.Mode == Objective.Coupling.Independent)
                        skillName = "All";
                    else if (requirement.Mode == Objective.Coupling.Shared)
                    {
                        // In this pass a Shared skill is shown without the "Skill: " prefix that
                        // the two earlier passes add.
                        Skill sk = p.FindSkill(requirement.Name);
                        if (sk != null)
                            skillName = sk.Name;
                        else
                            skillName = requirement.Name;
                    }
                    else if (requirement.Mode == Objective.Coupling.Exclusive)
                        skillName = p.FindSkillGroup(requirement.Name).SkillNames();

                    SlotEntry t = p.GetTimePeriod(requirement.ContractIndex);
                    // The period label is a leading space, then the formatted start and end joined
                    // by a dash. DescribeArguments adds a " from ..." suffix only when it returns
                    // non-empty text.
                    String pd = " " + TimeWindow.FormatTime(t.Start) + "-" + TimeWindow.FormatTime(t.End);

                    String periodLimit = requirement.DescribeArguments(p);
                    if (!String.IsNullOrEmpty(periodLimit))
                    {
                        pd += " from " + periodLimit;
                    }
                    b.Add(new object[] { skillName, pd, new RowTotalCell(c), new TargetCell(c), rowCount++ });
                    s.Add(null);
                }

            }

            // The Totals row sums over every TermGroup in ruleStates, not just those of the rows
            // above, and takes the next row number like any other row.
            b.Add(new object[] { "Totals", "", new RequiredTotalCell(f.ruleStates), new TargetTotalCell(f.ruleStates), rowCount++ });
            s.Add(null);


            // Both arrays are replaced whole, so calling BuildCells again rebuilds them from a
            // fresh InitializeLayout result.
            values = b.ToArray();
            cellStyles = s.ToArray();
        }

        /// <summary>
        /// Set the table object, which already contains the DESIRED data.
        /// All we need to do is to format it.
        /// </summary>
        /// <param name="table"></param>
        internal override void ConfigureTable(CellSource table)
        {
            GridBuilder.ShowColumnPicker(table, RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
        }

        /// <summary>
        /// Grand achieved total, computed each time it is formatted, as the sum of every Totals
        /// entry across all groups; groups {1, 2} and {3} give 6.
        /// </summary>
        private class RequiredTotalCell
        {
            private readonly TermGroup[] targets;

            internal RequiredTotalCell(TermGroup[] f)
            {
                targets = f;
            }

            public override String ToString()
            {
                double req = 0.0;
                foreach (TermGroup target in targets)
                {
                    for (int i = 0; i < target.Totals.Length; i++)
                    {
                        req += target.Totals[i];
                    }
                }

                return RosterViewerLib.RosterViewerWindow.FormatNumber(req);
            }
        }

        /// <summary>
        /// Grand target: each group adds its Size once per entry of its Totals, that is Size times
        /// Totals.Length. A group with Size 2 and seven totals adds 14.
        /// </summary>
        private class TargetTotalCell
        {
            private readonly TermGroup[] targets;

            internal TargetTotalCell(TermGroup[] f)
            {
                targets = f;
            }

            public override String ToString()
            {
                double total = 0.0;
                foreach (TermGroup target in targets)
                {
                    for (int i = 0; i < target.Totals.Length; i++)
                    {
                        total += target.Size;
                    }
                }

                return RosterViewerLib.RosterViewerWindow.FormatNumber(total);
            }
        }

        /// <summary>
        /// Achieved total of one objective is the sum of its Totals, so {1, 0, 2} shows 3. It is
        /// recomputed on each ToString and so follows the TermGroup's current values.
        /// </summary>
        private class RowTotalCell
        {
            private readonly TermGroup row;

            public RowTotalCell(TermGroup f)
            {
                row = f;
            }

            public override String ToString()
            {
                double req = 0.0;
                for (int i = 0; i < row.Totals.Length; i++)
                {
                    req += row.Totals[i];
                }
                return RosterViewerLib.RosterViewerWindow.FormatNumber(req);
            }
        }

        /// <summary>
        /// Target column of one row: the group's Size as its plain ToString text, without
        /// FormatNumber.
        /// </summary>
        private class TargetCell
        {
            private readonly TermGroup target;

            public TargetCell(TermGroup f)
            {
                target = f;
            }

            public override String ToString()
            {
                return target.Size.ToString();
            }
        }
    }
}
