using System;
using System.Text;
using A;
using ELTERO.NRP.Core;
using App.Solver.Dialogs;
using Optimization;
using RequirementKind = A.Requirement.RequirementKind;
using SkillSelector = A.Requirement.SkillSelector;
using RequirementBound = A.Requirement.RequirementBound;
using RequirementFlag = A.Requirement.RequirementFlag;

namespace CoverGrid
{
    /// <summary>
    /// Tooltip and cell-text source for the cover grid: one row per requirement, one cell per day.
    /// </summary>
    internal class RequirementGridSource : SegmentReader
    {
        private ScheduleTableLayout roster;
        private System.Collections.Generic.List<RequirementCell[]> requirementRows;

        /// <summary>
        /// Constructor
        /// </summary>
        internal RequirementGridSource(ScheduleTableLayout b, CoverGridSource c) : base(c)
        {
            roster = b;
            Roster setup = b.Roster();
            Schedule problem = setup.Schedule;
            int solutionsCount = setup.Schedule.Days;
            requirementRows = new System.Collections.Generic.List<RequirementCell[]>();
            // Rows are added in three passes (shift groups, then shifts, then periods) so row
            // order matches the cover table built in CoverGridSource.BuildCells.
            for (int i = 0; i < problem.Cover.Requirements.Length; i++)
            {
                Requirement req = problem.Cover.Requirements[i];
                if (req.Kind == RequirementKind.ShiftGroup) //on shift groups
                {
                    // Allocations is indexed in parallel with Cover.Requirements, so index i links
                    // a requirement to its coverage.
                    Coverage cand = setup.Allocations[i].Coverage;
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.Schedule.Days; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, req, j, RequirementKind.ShiftGroup);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }


            for (int i = 0; i < problem.Cover.Requirements.Length; i++)
            {
                Requirement req = problem.Cover.Requirements[i];
                if (req.Kind == RequirementKind.Shift) //on shifts
                {
                    Coverage cand = setup.Allocations[i].Coverage;
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.Schedule.Days; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, req, j, RequirementKind.Shift);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }


            for (int i = 0; i < problem.Cover.Requirements.Length; i++)
            {
                Requirement r = problem.Cover.Requirements[i];
                if (r.Kind == RequirementKind.Period) //on Period
                {
                    Coverage cand = setup.Allocations[i].Coverage;
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.Schedule.Days; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, r, j, RequirementKind.Period);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }

        }

        internal override int Length()
        {
            return requirementRows.Count;
        }

        /// <summary>
        /// Builds the multi-line tooltip: the column label, then skill, then shift, shift group or
        /// period, then min or max, then the assigned count.
        /// </summary>
        internal override string ReadText(int rowIndex, int colInd)
        {
            // The display row index is mapped to a position in requirementRows through GetOffset.
            int i = GetOffset(rowIndex);
            RequirementCell c = requirementRows[i][colInd];
            Roster setup = roster.Roster();
            Schedule currentSolution = setup.Schedule;
            StringBuilder tooltip = new StringBuilder("Cover requirement on ");
            tooltip.Append(this.roster.ColumnLabels[colInd]);
            tooltip.Append(" " + Environment.NewLine);
            String skillTooltip = "";
            if (c.Requirement().SkillSelection == SkillSelector.Any) //ANY
                skillTooltip = "Skill: Any";
            else if (c.Requirement().SkillSelection == SkillSelector.Single)
            {
                Skill sk = currentSolution.FindSkill(c.Requirement().SkillCode);
                if (sk != null)
                    skillTooltip = "Skill: " + sk.Name;
                else
                    skillTooltip = "Skill: " + c.Requirement().SkillCode;
            }
            else if (c.Requirement().SkillSelection == SkillSelector.Group)
                skillTooltip = "Skills: " + currentSolution.GetSkillGroup(c.Requirement().SkillCode).Names();
            tooltip.Append("" + skillTooltip + ". ");
            if (c.Kind() == RequirementKind.Shift)
            {
                tooltip.Append("Shift: " + currentSolution.GetShift(c.Requirement().TargetCode).Code + Environment.NewLine);
            }
            else if (c.Kind() == RequirementKind.ShiftGroup)
            {
                tooltip.Append("Shifts: " + currentSolution.GetShiftGroup(c.Requirement().TargetCode).ShiftNames() + Environment.NewLine);
            }
            else if (c.Kind() == RequirementKind.Period)
            {
                tooltip.Append("Period: " + currentSolution.GetPeriod(c.Requirement().TargetCode).Describe());
                String periodLimit = c.Requirement().PeriodLimit(currentSolution);
                if (!String.IsNullOrEmpty(periodLimit))
                {
                    tooltip.Append(" from " + periodLimit);
                }
                tooltip.Append(Environment.NewLine);
            }

            double reqOnIt = c.Requirement().Values[c.Index()];
            double assigned = c.Source().Assigned(c.Index());

            // A negative requirement value means no bound is set on that day, so the min/max line
            // is left out.
            if (Dbl.GE(reqOnIt, 0)) //min req is not NA
            {
                if (c.Requirement().Bound == RequirementBound.Min) //min
                    tooltip.Append("Min: " + Schedule.FormatNumber(reqOnIt) + " ");
                else //max
                    tooltip.Append("Max: " + Schedule.FormatNumber(reqOnIt) + " ");
            }
            // The assigned line is added only for non-negative counts.
            if (Dbl.GE(assigned, 0))
            {
                tooltip.Append(Environment.NewLine + "Assigned: " + Schedule.FormatNumber(assigned));
            }
            return tooltip.ToString();
        }

        internal override (String, bool) TryReadText(int rowInd, int colInd)
        {
            int i = GetOffset(rowInd);
            // Offsets beyond the body rows get a blank, non-highlighted cell instead of an index
            // error.
            if (i < requirementRows.Count) //body row
            {
                RequirementCell c = requirementRows[i][colInd];
                // The cell shows the assigned count, and the flag marks it as out of range.
                return (Schedule.FormatNumber(c.Value()), c.IsOutOfRange());
            }
            else //should never go here.
                return (" ", false);
        }

        internal class RequirementCell
        {
            internal int Index()
            {
                return index;
            }

            internal Requirement Requirement()
            {
                return requirement;
            }

            internal RequirementKind Kind()
            {
                return kind;
            }

            internal Coverage Source()
            {
                return source;
            }

            internal RequirementCell(Coverage f, Requirement g, int h, RequirementKind i)
            {
                requirement = g;
                source = f;
                kind = i;
                index = h;
            }
            internal double Value()
            {
                return source.Assigned(index);
            }

            /// <summary>
            /// Out of range means below a min or above a max, but only when the requirement is hard
            /// or has a positive weight; a zero-weight soft breach is not flagged.
            /// </summary>
            internal bool IsOutOfRange()
            {
                bool b = false;
                if (requirement.Bound == RequirementBound.Min) //min
                {
                    if (Dbl.GT(requirement.Values[index], source.Assigned(index)))
                    {
                        if (Dbl.GT(requirement.Weight(), 0) || requirement.Flag == RequirementFlag.Hard)
                            b = true;
                    }
                }
                else
                {   //max
                    // A max with a negative value is treated as unset, so it can never be
                    // breached.
                    if (Dbl.GE(requirement.Values[index], 0) && Dbl.LT(requirement.Values[index], source.Assigned(index)))
                    {
                        if (Dbl.GT(requirement.Weight(), 0) || requirement.Flag == RequirementFlag.Hard)
                            b = true;
                    }
                }

                return b;

            }
            internal Requirement requirement;//the requirement

            internal Coverage source;//the coverage of the requirement
            private RequirementKind kind;
            private int index;
        }
    }
}
