/*
 * Supplies per-day cell text and tooltips for the cover requirement grid, with one row per cover
 * objective and one column per day. The constructor builds requirementRows in three passes over
 * the objectives: Personal, then Global, then Daily. That is the same row order CoverGridSource
 * uses. Each RequirementCell keeps the objective, its ObjectiveTerm, the day index and the scope.
 * TryReadText returns a cell's formatted net value with an out-of-range flag, and ReadText builds
 * the tooltip; both first map the display row through GetOffset.
 */
using System;
using System.Text;
using Rostering;
using ELTERO.NRP.Core;
using App.Solver.Dialogs;
using Optimization;
using RequirementKind = Rostering.Objective.Scope;

namespace CoverGrid
{
    internal class RequirementGridSource : SegmentReader
    {
        /// <summary>
        /// Layout whose Roster() is read again when a tooltip is built, and whose ColumnLabels name
        /// the day in that tooltip.
        /// </summary>
        private ScheduleTableLayout roster;
        /// <summary>
        /// One array per objective, each holding DayCount cells, kept in Personal, Global, Daily
        /// order.
        /// </summary>
        private System.Collections.Generic.List<RequirementCell[]> requirementRows;

        /// <summary>
        /// Constructor
        /// </summary>
        internal RequirementGridSource(ScheduleTableLayout b, CoverGridSource c) : base(c)
        {
            roster = b;
            // ruleStates[i] pairs with Cover.Objectives[i], so every cell in a row shares that
            // TermGroup's Term.
            Roster setup = b.Roster();
            Calendar problem = setup.problem;
            int solutionsCount = setup.problem.DayCount;
            requirementRows = new System.Collections.Generic.List<RequirementCell[]>();
            for (int i = 0; i < problem.Cover.Objectives.Length; i++)
            {
                Objective req = problem.Cover.Objectives[i];
                if (req.ScopeLevel == RequirementKind.Personal) //on shift groups
                {
                    ObjectiveTerm cand = setup.ruleStates[i].Term;
                    // One cell per day; the day number is the index later used with Weights and
                    // NetValue.
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.problem.DayCount; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, req, j, RequirementKind.Personal);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }


            for (int i = 0; i < problem.Cover.Objectives.Length; i++)
            {
                Objective req = problem.Cover.Objectives[i];
                if (req.ScopeLevel == RequirementKind.Global) //on shifts
                {
                    ObjectiveTerm cand = setup.ruleStates[i].Term;
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.problem.DayCount; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, req, j, RequirementKind.Global);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }


            for (int i = 0; i < problem.Cover.Objectives.Length; i++)
            {
                Objective r = problem.Cover.Objectives[i];
                if (r.ScopeLevel == RequirementKind.Daily) //on Period
                {
                    ObjectiveTerm cand = setup.ruleStates[i].Term;
                    RequirementCell[] rowData = new RequirementCell[solutionsCount];
                    for (int j = 0; j < setup.problem.DayCount; j++)
                    {
                        RequirementCell cell = new RequirementCell(cand, r, j, RequirementKind.Daily);
                        rowData[j] = cell;
                    }
                    requirementRows.Add(rowData);
                }
            }

        }

        /// <summary>
        /// Counts only the objectives that have one of the three scopes, since those are the only
        /// ones given rows.
        /// </summary>
        internal override int Length
        {
            get { return requirementRows.Count; }
        }

        internal override string ReadText(int rowIndex, int colInd)
        {
            // The base class turns the display row into a requirementRows index; colInd is the day
            // and also the index into ColumnLabels.
            int i = GetOffset(rowIndex);
            RequirementCell c = requirementRows[i][colInd];
            Roster setup = roster.Roster();
            Calendar currentSolution = setup.problem;
            StringBuilder tooltip = new StringBuilder("Cover requirement on ");
            tooltip.Append(this.roster.ColumnLabels[colInd]);
            tooltip.Append(" " + Environment.NewLine);
            String skillTooltip = "";
            // Independent shows "Skill: Any". Shared shows the found skill or the raw Name.
            // Exclusive lists the group's skills, and any other mode leaves the skill part empty.
            if (c.Requirement().Mode == Objective.Coupling.Independent) //ANY
                skillTooltip = "Skill: Any";
            else if (c.Requirement().Mode == Objective.Coupling.Shared)
            {
                Skill sk = currentSolution.FindSkill(c.Requirement().Name);
                if (sk != null)
                    skillTooltip = "Skill: " + sk.Name;
                else
                    skillTooltip = "Skill: " + c.Requirement().Name;
            }
            else if (c.Requirement().Mode == Objective.Coupling.Exclusive)
                skillTooltip = "Skills: " + currentSolution.FindSkillGroup(c.Requirement().Name).SkillNames();
            tooltip.Append("" + skillTooltip + ". ");
            // The scope picks the second part: a single shift code, a shift group description, or
            // a period label with an optional " from ..." suffix.
            if (c.Kind() == RequirementKind.Global)
            {
                tooltip.Append("Shift: " + currentSolution.GetShiftType(c.Requirement().ContractIndex).Code + Environment.NewLine);
            }
            else if (c.Kind() == RequirementKind.Personal)
            {
                tooltip.Append("Shifts: " + currentSolution.GetShiftGroup(c.Requirement().ContractIndex).Describe() + Environment.NewLine);
            }
            else if (c.Kind() == RequirementKind.Daily)
            {
                tooltip.Append("Period: " + currentSolution.GetTimePeriod(c.Requirement().ContractIndex).Label);
                String periodLimit = c.Requirement().DescribeArguments(currentSolution);
                if (!String.IsNullOrEmpty(periodLimit))
                {
                    tooltip.Append(" from " + periodLimit);
                }
                tooltip.Append(Environment.NewLine);
            }

            // The day's weight is the bound. A negative weight skips the Min/Max line, and a
            // negative net value skips the Assigned line. On a Minimum objective, weight 3 and net
            // 2 give a Min line with 3 and then an Assigned line with 2.
            double reqOnIt = c.Requirement().Weights[c.Index()];
            double assigned = c.Source().NetValue(c.Index());

            if (Dbl.GE(reqOnIt, 0)) //min req is not NA
            {
                if (c.Requirement().Direction == Objective.Sense.Minimum) //min
                    tooltip.Append("Min: " + Calendar.Format(reqOnIt) + " ");
                else //max
                    tooltip.Append("Max: " + Calendar.Format(reqOnIt) + " ");
            }
            if (Dbl.GE(assigned, 0))
            {
                tooltip.Append(Environment.NewLine + "Assigned: " + Calendar.Format(assigned));
            }
            return tooltip.ToString();
        }

        internal override (String, bool) TryReadText(int rowInd, int colInd)
        {
            int i = GetOffset(rowInd);
            // An offset past the last requirement row yields a blank cell that is not flagged.
            if (i < requirementRows.Count) //body row
            {
                RequirementCell c = requirementRows[i][colInd];
                // Returns the day's net value as text together with IsOutOfRange, which the grid
                // can use to mark the cell.
                return (Calendar.Format(c.Value()), c.IsOutOfRange());
            }
            else //should never go here.
                return (" ", false);
        }

        /// <summary>
        /// Links one objective's coverage term to one day. Value and IsOutOfRange read NetValue on
        /// every call, so they follow later changes to the term.
        /// </summary>
        internal class RequirementCell
        {
            internal int Index()
            {
                return index;
            }

            internal Objective Requirement()
            {
                return requirement;
            }

            internal RequirementKind Kind()
            {
                return kind;
            }

            internal ObjectiveTerm Source()
            {
                return source;
            }

            internal RequirementCell(ObjectiveTerm f, Objective g, int h, RequirementKind i)
            {
                requirement = g;
                source = f;
                kind = i;
                index = h;
            }
            internal double Value()
            {
                return source.NetValue(index);
            }

            /// <summary>
            /// For a Minimum objective, a cell is out of range when the day's weight is above the
            /// net value, as with weight 3 and net 2. For a Maximum objective, it is out of range
            /// only when the weight is non-negative and below the net value, as with weight 2 and
            /// net 3. Either case is flagged only when the objective's Value is above 0 or its
            /// Function is Constraint.
            /// </summary>
            internal bool IsOutOfRange()
            {
                bool b = false;
                if (requirement.Direction == Objective.Sense.Minimum) //min
                {
                    if (Dbl.GT(requirement.Weights[index], source.NetValue(index)))
                    {
                        if (Dbl.GT(requirement.Value, 0) || requirement.Function == Objective.FunctionKind.Constraint)
                            b = true;
                    }
                }
                else
                {   //max
                    if (Dbl.GE(requirement.Weights[index], 0) && Dbl.LT(requirement.Weights[index], source.NetValue(index)))
                    {
                        if (Dbl.GT(requirement.Value, 0) || requirement.Function == Objective.FunctionKind.Constraint)
                            b = true;
                    }
                }

                return b;

            }
            internal Objective requirement;//the requirement

            internal ObjectiveTerm source;//the coverage of the requirement
            private RequirementKind kind;
            private int index;
        }
    }
}
