/*
 * Soft or hard limits on the work time of each day, checked against employee.GetWorkedTime for
 * every day that has work chains. The constructor assigns each limit to its own day or, when its
 * DayIndex is negative, to every day without a day-specific limit. Evaluation reads the cloned
 * per-day limits in employee.WorkTimeState and adjusts the stored per-day costs, hard counts and
 * their running totals for only the requested range. GetViolation and GetHtmlReport re-check the
 * same limits to describe each one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Rules;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
    class WorkTimeConstraint : ConstraintBase
    {
        /// <summary>
        /// One array of limits per day of the period, filled by the constructor.
        /// </summary>
        internal LengthConstraint[][] ConstraintsByDay;
        private readonly SchedulingPeriod period;

        #region Internal Methods
        internal WorkTimeConstraint(SchedulingPeriod period, List<LengthConstraint> constraints)
        {
            this.ConstraintsByDay = new LengthConstraint[period.DayCount][];

            // Marks days that received at least one limit with a nonnegative DayIndex.
            bool[] hasSpecificConstraints = new bool[period.DayCount];

            // The specific pass must finish before the default pass below, so a default limit
            // skips a day even when that day's specific limit comes later in the list.
            for (int i = 0; i < constraints.Count; i++)
            {
                LengthConstraint shiftWorkTimeConstraint = constraints[i];
                int employeeIndex = shiftWorkTimeConstraint.DayIndex;
                if (employeeIndex >= 0)
                {
                    // A limit with a nonnegative DayIndex is added to that day's array through
                    // ArrayHelper.Append.
                    ArrayHelper.Append(this.ConstraintsByDay, employeeIndex, shiftWorkTimeConstraint);
                    hasSpecificConstraints[employeeIndex] = true;
                    if (!shiftWorkTimeConstraint.IsHard)
                    {
                        // Only soft limits widen the period's weight range.
                        period.UpdateWeightRange(shiftWorkTimeConstraint.Weight);
                    }
                }
            }

            // Limits with a negative DayIndex go to every day left without a specific one; for
            // example with four days and a specific limit on day 2, a default limit lands on days
            // 0, 1 and 3.
            for (int i = 0; i < constraints.Count; i++)
            {
                LengthConstraint shiftWorkTimeConstraint = constraints[i];
                int employeeIndex = shiftWorkTimeConstraint.DayIndex;
                if (employeeIndex < 0)
                {
                    bool added = false;
                    for (int index = 0; index < period.DayCount; index++)
                    {
                        if (!hasSpecificConstraints[index])
                        {
                            added = true;
                            ArrayHelper.Append(this.ConstraintsByDay, index, shiftWorkTimeConstraint);
                        }
                    }

                    // A default that reached no day does not touch the weight range.
                    if (added && !shiftWorkTimeConstraint.IsHard)
                    {
                        period.UpdateWeightRange(shiftWorkTimeConstraint.Weight);
                    }
                }
            }

            // period is kept for GetDate in the report.
            this.period = period;
        }
        #endregion Internal Methods

        #region Interface Implementations
        internal override string GetHtmlReport(Employee employee)
        {
            StringBuilder htmlResult = new StringBuilder();

            htmlResult.Append(@"<table cellpadding=""2"" cellspacing=""0"" border=""0"" class=""cnstTbl"">");
            htmlResult.Append(@"<tr class=""cnstHdr""><td class=""cnstHdrCell"">Satisfied</td><td class=""cnstHdrCell"">Constraint</td><td class=""cnstHdrCell"">Length</td></tr>");

            // Rows come from the evaluation copies in WorkTimeState, not from ConstraintsByDay.
            int employeeCount = employee.WorkTimeState.Constraints.Length;
            for (int employeeIndex = 0; employeeIndex < employeeCount; employeeIndex++)
            {
                LengthConstraint[] constraints = employee.WorkTimeState.Constraints[employeeIndex];
                if (constraints != null)
                {
                    // Count of work chains on the day; with none, every row shows a tick.
                    int shiftTypeCount = employee.DayChains[employeeIndex].Count;
                    for (int c = 0; c < constraints.Length; c++)
                    {
                        LengthConstraint t = constraints[c];
                        double guaranteedWorked = employee.GetWorkedTime(employeeIndex);

                        // Add table row.
                        htmlResult.Append("<tr>");
                        bool unmetCellStyleSet = false;
                        if (shiftTypeCount > 0)
                        {
                            // Assigned limits are maximums broken by more worked time and
                            // Unassigned limits are minimums broken by less; any other kind is
                            // shown as satisfied here and printed as Min below.
                            if (t.LimitKind == TaskLabel.Assigned)
                            {
                                if (FloatComparer.IsGreaterThan(guaranteedWorked, t.Limit))
                                {
                                    unmetCellStyleSet = true;
                                }
                            }
                            else if (t.LimitKind == TaskLabel.Unassigned)
                            {
                                if (FloatComparer.IsLessThan(guaranteedWorked, t.Limit))
                                {
                                    unmetCellStyleSet = true;
                                }
                            }
                        }
                        if (unmetCellStyleSet)
                        {
                            htmlResult.Append(@"<td style=""text-align : center;"" class=""ptrnTblCell""><span class=""cnstCross""></span></td>");
                        }
                        else
                        {
                            htmlResult.Append(@"<td style=""text-align : center;"" class=""ptrnTblCell""><span class=""cnstTick""></span></td>");
                        }

                        htmlResult.Append(@"<td class=""ptrnTblCell"">");
                        // A label adds an italic line with the label and the period's date for
                        // this index.
                        if (!String.IsNullOrEmpty(t.Label))
                        {
                            htmlResult.Append("<i>" + t.Label + " (Date=" + this.period.GetDate(employeeIndex).ToString("yyyy-MM-dd") + ")</i><br/>");
                        }
                        if (t.LimitKind == TaskLabel.Assigned)
                        {
                            htmlResult.Append("Max ");
                        }
                        else
                        {
                            htmlResult.Append("Min ");
                        }
                        htmlResult.Append("length=" + Format.Number(t.Limit) + " (units=WorkTime)");
                        if (t.IsHard)
                        {
                            htmlResult.Append("<br/>[Hard Constraint].");
                        }
                        else
                        {
                            htmlResult.Append("<br/>[Soft constraint, weight=" + Format.Number(t.Weight) + ", function=" + Format.Text(t.Function) + "].");
                        }
                        htmlResult.Append("</td>");
                        // The last cell shows the worked time both as a number and through
                        // Format.Duration.
                        htmlResult.Append(@"<td style=""text-align : right;"" class=""ptrnTblCell"">" + Format.Number(guaranteedWorked) + " [" + Format.Duration(guaranteedWorked));
                        htmlResult.Append("]</td>");

                        // Close table row.
                        htmlResult.Append("</tr>");
                    }
                }
            }

            htmlResult.Append("</table>");
            return htmlResult.ToString();
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            // Evaluate commits, so WorkTimeState is refreshed before the records below are built.
            ComputeResult result = this.Evaluate(employee);
            if (!includeAll && FloatComparer.AreEqual(result.GetPenalty(), 0) && result.GetHardCount() == 0)
            {
                return null;
            }

            var diagnosisCommon = new List<SessionRecord>();

            // Loops over the period's days, reading only days with a limit array and at least one
            // chain.
            int employeeCount = employee.Definition.Period.DayCount;
            for (int employeeIndex = 0; employeeIndex < employeeCount; employeeIndex++)
            {
                LengthConstraint[] constraints = employee.WorkTimeState.Constraints[employeeIndex];

                if (constraints != null && employee.DayChains[employeeIndex].Count != 0)
                {
                    double guaranteedWorked = employee.GetWorkedTime(employeeIndex);
                    for (int i = 0; i < constraints.Length; i++)
                    {
                        LengthConstraint t = constraints[i];
                        bool penal = false;
                        double penalty = 0;
                        if (t.LimitKind == TaskLabel.Assigned)
                        {
                            if (FloatComparer.IsGreaterThan(guaranteedWorked, t.Limit))
                            {
                                // The penalty is ComputePenalty of the excess; for a limit of 8
                                // and 10 worked, it is given 2.
                                penalty = t.ComputePenalty(guaranteedWorked - t.Limit);
                                penal = true;
                            }
                        }
                        else if (t.LimitKind == TaskLabel.Unassigned && FloatComparer.IsLessThan(guaranteedWorked, t.Limit))
                        {
                            penalty = t.ComputePenalty(t.Limit - guaranteedWorked);
                            penal = true;
                        }

                        if (penal)
                        {
                            var record = new SessionRecord();
                            record.SetIndex(employeeIndex);
                            record.SetSequence(employeeIndex);
                            record.SetDays(new[] { employeeIndex });
                            // Weight holds the limit's weight and Limit the computed penalty; the
                            // code is "Constraint" for hard limits and the penalty function's text
                            // otherwise.
                            record.SetWeight(t.Weight);
                            record.SetCode(t.IsHard ? "Constraint" : Format.Text(t.Function));
                            record.SetKind(t.Label == null ? string.Empty : t.Label);
                            record.SetLabel(Format.Text(t.LimitKind));
                            // Building receives the limit and Origin the worked time, both as
                            // formatted numbers.
                            record.SetBuilding(Format.Number(t.Limit));
                            record.SetOrigin(Format.Number(guaranteedWorked));
                            record.SetNotes("");
                            record.SetLimit(penalty);
                            diagnosisCommon.Add(record);
                        }
                    }
                }
            }

            // Null when nothing is broken, even with includeAll.
            return diagnosisCommon.Count == 0 ? null : new Constraint(this.Name(), result.GetPenalty(), diagnosisCommon.ToArray());
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Title()
        {
            return "ShiftWorkTime";
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Name()
        {
            return "ShiftWorkTime";
        }

        internal override ComputeResult Evaluate(Employee employee)
        {
            return this.EvaluateRange(employee, 0, employee.Solution.Problem.DayCount - 1, true);
        }

        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit)
        {
            return this.EvaluateRange(employee, first, last, commit, false, 0, 0);
        }

        /// <summary>
        /// The incremental, bound and step arguments are ignored; days first through last are
        /// rescored, and the returned cost and hard count cover the whole period.
        /// </summary>
        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit, bool incremental, double bound, int step)
        {
            var v = employee.WorkTimeState;
            // Starts from the committed totals; each rescored day swaps its old values for new
            // ones, so a total of 12 with a day going from 5 to 2 becomes 9.
            double unmet = v.TotalCost;
            int unmethard = v.TotalCount;
            for (int management = first; management <= last; management++)
            {
                List<TaskChain> shiftTypes = employee.DayChains[management];
                double u = 0;
                int unmethardu = 0;
                // A day with no chains scores zero, clearing whatever it had stored.
                if (shiftTypes.Count > 0)
                {
                    LengthConstraint[] constraints = v.Constraints[management];

                    if (constraints == null)
                    {
                        // A day with chains but no limits is skipped entirely, leaving its stored
                        // cost and count and the totals as they were.
                        continue;
                    }

                    double guaranteedWorked = employee.GetWorkedTime(management);

                    // Check min and max length.
                    for (int x = 0; x < constraints.Length; x++)
                    {
                        LengthConstraint constraint = constraints[x];
                        // Assigned is checked as a maximum; every other kind falls to the else
                        // branch and is checked as a minimum.
                        if (constraint.LimitKind == TaskLabel.Assigned)
                        {
                            if (FloatComparer.IsGreaterThan(guaranteedWorked, constraint.Limit))
                            {
                                u += constraint.ComputePenalty(guaranteedWorked - constraint.Limit);
                                // Hard limits add to the hard count as well as to the cost.
                                if (constraint.IsHard)
                                {
                                    unmethardu++;
                                }
                            }
                        }
                        else if (FloatComparer.IsLessThan(guaranteedWorked, constraint.Limit))
                        {
                            // A minimum's penalty is ComputePenalty of the shortfall.
                            u += constraint.ComputePenalty(constraint.Limit - guaranteedWorked);
                            if (constraint.IsHard)
                            {
                                unmethardu++;
                            }
                        }
                    }
                }

                unmet -= v.DayCosts[management] - u;
                unmethard -= v.DayCounts[management] - unmethardu;

                // Without commit the state is untouched, so a trial score can be discarded.
                if (commit)
                {
                    v.DayCosts[management] = u;
                    v.DayCounts[management] = unmethardu;
                }
            }

            if (commit)
            {
                v.TotalCost = unmet;
                v.TotalCount = unmethard;
            }

            return new ComputeResult(unmet, unmethard, false);
        }
        #endregion Interface Implementations
    }
}
