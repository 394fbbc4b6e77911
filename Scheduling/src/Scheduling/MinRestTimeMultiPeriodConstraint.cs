/*
 * Checks, for one employee, that enough rest builds up within a number of consecutive rest
 * windows. It keeps one flag per rule and day in employee.RestViolations, plus a running total of
 * set flags. EvaluateRange rechecks only the days a change from firstDay on can reach, adjusts the
 * total by the net change in flags, and returns a zero penalty. EvaluateFrom does each day's check
 * by walking forward through later rest windows. GetHtmlReport and GetViolation call Evaluate
 * first and then read the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;

namespace Scheduling
{
    internal class MinRestTimeMultiPeriodConstraint : ConstraintBase
    {
        internal override string Name() { return "MinRestTimeMultiPeriod"; }

        internal override string Title() { return "MinRestTimeMultiPeriod"; }

        /// <summary>
        /// A rule's position in this array is the pd row it uses in the flag grid.
        /// </summary>
        internal void AddPeriod(MinRestTimeMultiPeriodParams period)
        {
            Array.Resize<MinRestTimeMultiPeriodParams>(ref MinRestPeriods, MinRestPeriods.Length + 1);
            MinRestPeriods[MinRestPeriods.Length - 1] = period;
        }

        internal MinRestTimeMultiPeriodParams[] MinRestPeriods = new MinRestTimeMultiPeriodParams[] { };

        internal MinRestTimeMultiPeriodConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            if (MinRestPeriods.Length == 0) { return ""; }

            Evaluate(employee);

            ViolationState bds = employee.RestViolations;

            StringBuilder s = new StringBuilder();
            s.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
            s.Append("<tr class=\"cnstHdr\">");
            s.Append(" <td>Satisfied</td>");
            s.Append(" <td class=\"cnstHdrCell\">Constraint</td>");
            s.Append("</tr>");

            for (int pd = 0; pd < MinRestPeriods.Length; pd++)
            {
                MinRestTimeMultiPeriodParams period = MinRestPeriods[pd];
                s.Append("<tr>");

                // satisfied becomes true when any day's flag is set for this rule, which renders
                // the cross span; a rule with no flags renders the tick span.
                bool satisfied = false;
                for (int day = 0; day < employee.DayChains.Length; day++)
                {
                    if (bds.ViolationGrid[pd, day])
                    {
                        satisfied = true;
                        break;
                    }
                }

                if (satisfied)
                {
                    s.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstCross\"></span></td>");
                }
                else
                {
                    s.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstTick\"></span></td>");
                }

                s.Append("<td class=\"ptrnTblCell\">");
                s.Append(period.Describe(employee.Solution.Problem));
                s.Append("</td>");

                s.Append("</tr>");
            }

            s.Append("</table>");
            return s.ToString();
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            ComputeResult c = Evaluate(employee);
            if (!includeAll && FloatComparer.AreEqual(c.GetPenalty(), 0.0) && c.GetHardCount() == 0) { return null; }

            List<SessionRecord> l = new List<SessionRecord>();

            MinRestTimeMultiPeriodParams[] csa = MinRestPeriods;

            ViolationState bds = employee.RestViolations;

            for (int pd = 0; pd < csa.Length; pd++)
            {
                MinRestTimeMultiPeriodParams cs = csa[pd];
                for (int day = 0; day < employee.DayChains.Length; day++)
                {
                    if (bds.ViolationGrid[pd, day])
                    {
                        // Each flagged day is run again through EvaluateFrom to get the rest
                        // accumulated for the record.
                        long s = employee.GetRestWindow(day, cs.RestShiftTypes, cs.AppliesToShifts).Item2;

                        System.ValueTuple<long, bool> valsTuple = EvaluateFrom(s, day, cs, employee);
                        long rest = valsTuple.Item1;
                        // A false result means the fresh check no longer flags this day. This is
                        // only written to the console, and the record is still added.
                        if (valsTuple.Item2 == false)
                        {
                            System.Console.WriteLine("Warning: vals.Violations[c,day]!=violation @ MRTMP:CV");
                        }

                        SessionRecord t = new SessionRecord();
                        t.SetIndex(day);
                        t.SetSequence(day);
                        t.SetDays(new int[] { day });
                        // Weight and Limit are 0, matching the zero penalty. Building shows the
                        // required minimum and Origin the accumulated rest, both in minutes.
                        t.SetWeight(0);
                        t.SetKind("Constraint");
                        t.SetNotes("");
                        t.SetLabel(Format.Text(TaskLabel.Unassigned));
                        t.SetBuilding(Format.Number(cs.MinRestHours));
                        t.SetOrigin(Format.Number(rest / (double)TimeSpan.TicksPerMinute));
                        t.SetKey("");
                        t.SetLimit(0);

                        l.Add(t);
                    }
                }
            }

            Constraint blk = null;

            if (l.Count != 0)
            {
                blk = new Constraint(Title(), c.GetPenalty(), l.ToArray());
            }

            return blk;
        }

        internal override ComputeResult Evaluate(Employee employee)
        {
            return EvaluateRange(employee, 0, employee.Solution.Problem.DayCount - 1, true);
        }

        internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool store)
        {
            return EvaluateRange(employee, firstDay, lastDay, store, false, 0, 0);
        }

        internal override ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool store, bool stopEarly, double bestPenalty, int bestViolations)
        {
            MinRestTimeMultiPeriodParams[] csa = MinRestPeriods;
            ViolationState bds = employee.RestViolations;

            int vio = 0;

            for (int pd = 0; pd < csa.Length; pd++)
            {
                MinRestTimeMultiPeriodParams cs = csa[pd];

                // A check starting on an earlier day looks across up to RequiredPeriodCount later
                // windows, so changes from firstDay on can change earlier days' flags. This walk
                // steps back over days with chains, skipping days for which RestShiftTypes is set
                // and HasWorkOn is false, until RequiredPeriodCount days are counted. Example:
                // count 2, firstDay 10, and work on days 9 and 7 give recheckFrom 7.
                int recheckFrom = firstDay;
                int vioIdx = 0;
                for (int c = firstDay - 1; c >= 0; c--)
                {
                    if (employee.DayChains[c].Count == 0)
                    {
                        continue;
                    }

                    if (cs.RestShiftTypes != null && !employee.HasWorkOn(c, cs.RestShiftTypes))
                    {
                        continue;	// ignore shift, as it is a rest shift
                    }

                    recheckFrom = c;

                    if (++vioIdx == cs.RequiredPeriodCount)
                    {
                        break;
                    }
                }

                for (int c = recheckFrom; c <= lastDay; c++)
                {
                    // Only the window's end (Item2) is used, as the point from which rest is
                    // counted forward.
                    long s = employee.GetRestWindow(c, cs.RestShiftTypes, cs.AppliesToShifts).Item2;

                    // A negative value means the day has no window. A flag set on such a day from
                    // firstDay on is cleared and taken off the count; days before firstDay keep
                    // their flags.
                    if (s < 0)
                    {
                        if (c >= firstDay && bds.ViolationGrid[pd, c])
                        {
                            vio--;
                            if (store)
                            {
                                bds.ViolationGrid[pd, c] = false;
                            }
                        }

                        continue;
                    }

                    System.ValueTuple<long, bool> valsTuple = EvaluateFrom(s, c, cs, employee);

                    bool isSat = valsTuple.Item2;
                    // The flag records EvaluateFrom's second value. vio counts only changes: +1
                    // for a newly set flag and −1 for a cleared one. With store false the grid
                    // keeps its old flags, and the returned total is what storing would give.
                    if (bds.ViolationGrid[pd, c] != isSat)
                    {
                        vio += (isSat ? 1 : -1);
                        if (store)
                        {
                            bds.ViolationGrid[pd, c] = isSat;
                        }
                    }
                }
            }

            // Example: 3 stored flags and a vio of −1 give 2.
            int violations = bds.ViolationCount + vio;
            if (store)
            {
                bds.ViolationCount = violations;
            }

            return new ComputeResult(0, violations, false);
        }

        private System.ValueTuple<long, bool> EvaluateFrom(long restStart, int day, MinRestTimeMultiPeriodParams period, Employee employee)
        {
            // val sums the positive gaps between consecutive windows; restStart is the latest
            // window end seen so far.
            long val = 0;

            int streak = 1;

            for (int j = day + 1; j < employee.DayChains.Length; j++)
            {
                System.ValueTuple<long, long> valsTuple = employee.GetRestWindow(j, period.RestShiftTypes, null);

                long start = valsTuple.Item1;
                long end = valsTuple.Item2;

                // Days without a window neither add rest nor count toward the streak.
                if (end < 0)
                {
                    continue;
                }

                long vali = start - restStart;
                if (vali > 0)
                {
                    val += vali;
                }

                // Enough accumulated rest ends the check unflagged.
                if (val >= period.MinRestTicks)
                {
                    return new System.ValueTuple<long, bool>(val, false);
                }

                // The day is flagged once RequiredPeriodCount later windows pass without val
                // reaching the minimum. Example: a 1,440-minute minimum, count 2, and gaps of 10 h
                // then 12 h. After the first gap val is 10 h and streak 1, so streak becomes 2.
                // After the second gap val is 22 h, so the result is flagged with val 22 h.
                if (streak >= period.RequiredPeriodCount)
                {
                    return new System.ValueTuple<long, bool>(val, true);
                }

                streak++;

                // restStart only moves forward, so a window ending earlier cannot make the next
                // gap count the same time twice.
                if (end > restStart)
                {
                    restStart = end;
                }
            }

            // Running out of days before the streak completes leaves the day unflagged.
            return new System.ValueTuple<long, bool>(val, false);
        }
    }
}
