/*
 * Hard constraint that flags each day on which an employee works more than one shift type and that
 * day's set of types is not one of the configured valid groups. Evaluation keeps a per-day flag
 * and a running total in employee.Counters. It updates only the requested day range and adjusts
 * the total by each day's change, so callers can rescore part of a schedule cheaply. GetViolation
 * and GetHtmlReport read those counters, so they reflect the last committed evaluation. No soft
 * penalty is ever produced; only the hard count is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using App.Rules;
using Candidates;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
    class MultipleShiftsPerDayConstraint : ConstraintBase
    {
        private SchedulingPeriod period;
        private System.Collections.Generic.HashSet<SortedIndexKey> validGroups;
        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Title()
        {
            return "MultipleShiftsPerDayValidGroups";
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Name()
        {
            return "MultipleShiftsPerDayValidGroups";
        }

        #region Public Constructors
        internal MultipleShiftsPerDayConstraint(SchedulingPeriod period, System.Collections.Generic.List<SortedIndexKey> groups)
        {
            this.period = period;
            // Groups that compare equal as SortedIndexKey collapse into one entry here, and
            // lookups in IsValidShiftSet use that same equality.
            this.validGroups = new System.Collections.Generic.HashSet<SortedIndexKey>(groups.ToArray());
        }
        #endregion Public Constructors

        internal override string GetHtmlReport(Employee employee)
        {
            StringBuilder htmlResult = new StringBuilder();

            htmlResult.Append(@"<table cellpadding=""2"" cellspacing=""0"" border=""0"" class=""cnstTbl"">");
            htmlResult.Append(@"<tr class=""cnstHdr""><td class=""cnstHdrCell"">Satisfied</td><td class=""cnstHdrCell"">Valid Shift Groups</td></tr>");

            // TotalViolations is whatever the last committed evaluation left, so the tick or cross
            // is only current if Evaluate or a committing EvaluateRange ran first.
            bool unmet = employee.Counters.TotalViolations != 0;

            // Add table row.
            htmlResult.Append("<tr>");

            if (unmet)
            {
                htmlResult.Append(@"<td style=""text-align : center;"" class=""ptrnTblCell""><span class=""cnstCross""></span></td>");
            }
            else
            {
                htmlResult.Append(@"<td style=""text-align : center;"" class=""ptrnTblCell""><span class=""cnstTick""></span></td>");
            }

            htmlResult.Append(@"<td class=""ptrnTblCell"">");
            // HashSet enumeration order is unspecified, so the listed groups may appear in any
            // order.
            foreach (SortedIndexKey group in this.validGroups)
            {
                htmlResult.Append(ShiftSet.DescribeShifts(employee.Solution.Problem, group.Indices.ToArray()) + "<br/>");
            }
            htmlResult.Append("</td>");
            htmlResult.Append("</tr>");

            htmlResult.Append("</table>");

            return htmlResult.ToString();
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            // Evaluate commits, which refreshes employee.Counters.DayViolations before the loop
            // below reads it.
            ComputeResult result = this.Evaluate(employee);
            if (!includeAll && FloatComparer.AreEqual(result.GetPenalty(), 0) && result.GetHardCount() == 0)
            {
                return null;
            }

            var v = employee.Counters;

            var diagnosisCommon = new System.Collections.Generic.List<SessionRecord>();
            for (int day = 0; day < this.period.DayCount; day++)
            {
                if (v.DayViolations[day] > 0)
                {
                    var record = new SessionRecord();
                    record.SetIndex(day);
                    record.SetSequence(day);
                    record.SetDays(new[] { day });
                    record.SetWeight(0);
                    record.SetCode("Constraint");
                    record.SetKind("Multiple Shifts Per Day Valid Groups");
                    record.SetLabel(Format.Text(TaskLabel.Unassigned));
                    record.SetBuilding(string.Empty);
                    record.SetOrigin(string.Empty);
                    record.SetNotes(string.Empty);
                    record.SetLimit(0);
                    diagnosisCommon.Add(record);
                }
            }

            // Even with includeAll, null is returned when no day is flagged; the reported penalty
            // is always zero because EvaluateRange never produces one.
            return diagnosisCommon.Count == 0 ? null : new Constraint(this.Name(), result.GetPenalty(), diagnosisCommon.ToArray());
        }

        override internal ComputeResult Evaluate(Employee employee)
        {
            return this.EvaluateRange(employee, 0, employee.Solution.Problem.DayCount - 1, true);
        }

        override internal ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit)
        {
            return this.EvaluateRange(employee, first, last, commit, false, 0, 0);
        }

        /// <summary>
        /// The incremental, bound and step arguments are ignored.
        /// </summary>
        override internal ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit, bool incremental, double bound, int step)
        {
            ScoreCounters v = employee.Counters;
            double unmet = 0.0;
            // Starts from the stored total and replaces each day's old flag by its new one; for
            // example a stored total of 3 with day 5 going from 1 to 0 gives 2.
            int unmetHard = v.TotalViolations;
            for (int day = first; day <= last; day++)
            {
                List<int> shiftTypes = employee.ShiftTypesByDay[day];
                int unmetHardU = 0;
                // A null list counts as valid, and a list of one type or none is always valid
                // through IsValidShiftSet.
                if (shiftTypes != null && !this.IsValidShiftSet(shiftTypes, this.validGroups))
                {
                    unmetHardU++;
                }

                unmetHard -= v.DayViolations[day] - unmetHardU;
                // Without commit the counters are untouched, letting callers score a trial change
                // and discard it.
                if (commit)
                {
                    v.DayViolations[day] = unmetHardU;
                }
            }

            if (commit)
            {
                v.TotalViolations = unmetHard;
            }

            return new ComputeResult(unmet, unmetHard, false);
        }

        internal bool IsValidShiftSet(List<int> shiftTypes, HashSet<SortedIndexKey> groups)
        {
            if (shiftTypes.Count <= 1)
            {
                return true; //since no multiple shift issue
            }

            // The day's list is wrapped in a new SortedIndexKey and looked up by that key's
            // equality.
            return groups.Contains(new SortedIndexKey(shiftTypes));
        }

    }
}
