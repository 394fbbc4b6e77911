using CoverGrid;
using System;
using System.Collections.Generic;
using A;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using RequirementKind = A.Requirement.RequirementKind;
using SkillSelector = A.Requirement.SkillSelector;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// Adapter for displaying cover requirement results in a summary window.
    /// </summary>
    internal class CoverGridSource : CoverGridBase
    {
        private RowSet[] rows;
        private int[] columnOrder;
        private int valueColumn;
        private ScheduleViewModel source;

        internal override RowSet[] GetRows()
        {
            return rows;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        internal CoverGridSource(ScheduleViewModel autoRosterViewWindow)
        {
            // The grid is built from the controller's current solution at construction; later
            // changes appear only through cells that compute on ToString.
            source = autoRosterViewWindow;

            // Default ordering uses columns 2 and 3 (required and target) of each cell row.
            columnOrder = new int[] { 2, 3 };

            // Column 4 holds the row number, so GetValue returns a row's original position.
            valueColumn = 4;

            BuildCells();
            InitColumns();

            rows = new RowSet[] { new DayRowSet(this, autoRosterViewWindow.Layout().CoverTableModel),
                new TileRowSet(this, autoRosterViewWindow.Layout().CoverRowLabels) };

        }

        internal override int[] GetColumnOrder()
        {
            return columnOrder;
        }

        internal override void SetColumnOrder(int[] f)
        {
            columnOrder = f;
        }


        internal void InitColumns()
        {
            columns = GridBuilder.LoadColumns(RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
        }

        protected override int GetValueColumn()
        {
            return this.valueColumn;
        }

        internal override int GetValue(int f)
        {
            // The cast relies on column 4 holding a boxed int, which BuildCells always stores.
            return (int)cells[f][GetValueColumn()];
        }

        //Enter the data!
        internal void BuildCells()
        {
            List<object[]> b = new List<object[]>();
            List<CellStyle[]> s = new List<CellStyle[]>();

            Roster f = source.controller.CurrentSolution().Roster;
            Schedule p = f.Schedule;

            // rowCount runs across all three passes and the totals row, so every row gets a unique
            // and increasing number.
            int rowCount = 0;

            //shift groups
            for (int i = 0; i < p.Cover.Requirements.Length; i++)
            {
                Requirement cFS = p.Cover.Requirements[i];
                if (cFS.Kind == RequirementKind.ShiftGroup)
                {
                    Allocation c = f.Allocations[i];

                    String skillName = "-";
                    if (cFS.SkillSelection == SkillSelector.Any)
                        skillName = "All";
                    else if (cFS.SkillSelection == SkillSelector.Single)
                    {
                        Skill sk = f.Schedule.FindSkill(cFS.SkillCode);
                        if (sk != null)
                            skillName = "Skill: " + sk.Name;
                        else
                            skillName = "Skill: " + cFS.SkillCode;
                    }
                    else if (cFS.SkillSelection == SkillSelector.Group)
                        skillName = p.GetSkillGroup(cFS.SkillCode).Names();

                    ShiftPeriod grp = p.GetShiftGroup(cFS.TargetCode);
                    // Assumes the shift group has at least one shift; the codes are joined with
                    // commas, for example "E, L, N".
                    String shiftNames = grp.Shifts[0].Code;
                    for (int j = 1; j < grp.Shifts.Length; j++)
                    {
                        shiftNames += ", " + grp.Shifts[j].Code;
                    }

                    b.Add(new object[] { skillName, shiftNames, new RowTotalCell(c), new TargetCell(c), rowCount++ });
                    // Styles are kept parallel to the cells, one entry per row; null means default
                    // styling.
                    s.Add(null);
                }
            }

            //shifts
            for (int i = 0; i < p.Cover.Requirements.Length; i++)
            {
                Requirement sFS = p.Cover.Requirements[i];
                if (sFS.Kind == RequirementKind.Shift) //on shifts
                {
                    Allocation c = f.Allocations[i];

                    String skillName = "-";
                    if (sFS.SkillSelection == SkillSelector.Any)
                        skillName = "All";
                    else if (sFS.SkillSelection == SkillSelector.Single)
                    {
                        Skill sk = f.Schedule.FindSkill(sFS.SkillCode);
                        if (sk != null)
                            skillName = "Skill: " + sk.Name;
                        else
                            skillName = "Skill: " + sFS.SkillCode;
                    }
                    else if (sFS.SkillSelection == SkillSelector.Group)
                        skillName = p.GetSkillGroup(sFS.SkillCode).Names();


                    Shift e = p.GetShift(sFS.TargetCode);
                    String shiftCode = e.Code + " (" + e.Name() + ")";


                    // Only shift rows colour the shift column with the shift's own colour.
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
            for (int i = 0; i < p.Cover.Requirements.Length; i++)
            {
                Requirement pFS = p.Cover.Requirements[i];
                if (pFS.Kind == RequirementKind.Period) //on Period
                {
                    Allocation c = f.Allocations[i];

                    String skillName = "-";
                    if (pFS.SkillSelection == SkillSelector.Any)
                        skillName = "All";
                    else if (pFS.SkillSelection == SkillSelector.Single)
                    {
                        Skill sk = p.FindSkill(pFS.SkillCode);
                        // Period rows show the bare skill name without the "Skill: " prefix,
                        // unlike the other two kinds.
                        if (sk != null)
                            skillName = sk.Name;
                        else
                            skillName = pFS.SkillCode;
                    }
                    else if (pFS.SkillSelection == SkillSelector.Group)
                        skillName = p.GetSkillGroup(pFS.SkillCode).Names();

                    TimeRange t = p.GetPeriod(pFS.TargetCode);
                    String pd = " " + TimeFormat.Format(t.Start()) + "-" + TimeFormat.Format(t.End());

                    String periodLimit = pFS.PeriodLimit(p);
                    if (!String.IsNullOrEmpty(periodLimit))
                    {
                        pd += " from " + periodLimit;
                    }
                    b.Add(new object[] { skillName, pd, new RowTotalCell(c), new TargetCell(c), rowCount++ });
                    s.Add(null);
                }

            }

            // The totals row adds up every allocation, including requirement kinds that were not
            // given a row above.
            b.Add(new object[] { "Totals", "", new RequiredTotalCell(f.Allocations), new TargetTotalCell(f.Allocations), rowCount++ });
            s.Add(null);


            cells = b.ToArray();
            styles = s.ToArray();
        }

        /// <summary>
        /// Set the table object, which already contains the DESIRED data.
        /// All we need to do is to format it.
        /// </summary>
        /// <param name="table"></param>
        internal override void ConfigureTable(TableControl table)
        {
            GridBuilder.ApplyColumns((ReadOnlyTable)table, RosterViewerLib.RosterViewerWindow.Settings.AutoRosterCoverGridColumns);
        }

        private class RequiredTotalCell
        {
            private readonly Allocation[] targets;

            internal RequiredTotalCell(Allocation[] f)
            {
                targets = f;
            }

            public override String ToString()
            {
                double req = 0.0;
                foreach (Allocation cu in targets)
                {
                    for (int i = 0; i < cu.Required.Length; i++)
                    {
                        req += cu.Required[i];
                    }
                }

                return RosterViewerLib.RosterViewerWindow.FormatNumber(req);
            }
        }

        /// <summary>
        /// Adds Target once for each entry in Required, so an allocation with a target of 2 over 7
        /// days adds 14.
        /// </summary>
        private class TargetTotalCell
        {
            private readonly Allocation[] targets;

            internal TargetTotalCell(Allocation[] f)
            {
                targets = f;
            }

            public override String ToString()
            {
                double ovt = 0.0;
                foreach (Allocation cu in targets)
                {
                    for (int i = 0; i < cu.Required.Length; i++)
                    {
                        ovt += cu.Target;
                    }
                }

                return RosterViewerLib.RosterViewerWindow.FormatNumber(ovt);
            }
        }

        /// <summary>
        /// The row's required total is the sum of its Required entries across all days.
        /// </summary>
        private class RowTotalCell
        {
            private readonly Allocation row;

            public RowTotalCell(Allocation f)
            {
                row = f;
            }

            public override String ToString()
            {
                double req = 0.0;
                for (int i = 0; i < row.Required.Length; i++)
                {
                    req += row.Required[i];
                }
                return RosterViewerLib.RosterViewerWindow.FormatNumber(req);
            }
        }

        private class TargetCell
        {
            private readonly Allocation target;

            public TargetCell(Allocation f)
            {
                target = f;
            }

            public override String ToString()
            {
                return target.Target.ToString();
            }
        }
    }
}
