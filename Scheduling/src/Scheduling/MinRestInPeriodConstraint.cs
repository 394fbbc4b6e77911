/*
 * Checks, for one employee, rules that demand an unbroken rest of a given length somewhere between
 * a start time and an end time spanning several days. It produces a penalty, a hard-violation
 * count, an HTML table and violation records. Rules are appended with AddRestPeriod, and their
 * array order must match the indexes of employee.RestResults, where EvaluateRange stores each
 * rule's penalty, violation count and longest rest. GetHtmlReport only reads those stored values.
 * GetViolation runs Evaluate first to refresh them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NORRELIX.ScheduleSolver.Core;
using App.Rules;

namespace Scheduling
{
    internal class MinRestInPeriodConstraint : ConstraintBase
    {
        private SchedulingPeriod schedulingPeriod;

        internal override string Name() { return "MinRestInPeriod"; }
        internal override string Title() { return "MinRestInPeriod"; }

        /// <summary>
        /// The pd index of each rule here is the index used in the employee's stored results.
        /// </summary>
        internal RestPeriodConstraint[] RestPeriods = new RestPeriodConstraint[] { };

        internal MinRestInPeriodConstraint(SchedulingPeriod period)
        {
            schedulingPeriod = period;
        }

        internal void AddRestPeriod(RestPeriodConstraint restPeriod)
        {
            // Only rules with one of these three functions feed the period's weight range.
            if (restPeriod.Function == TaskCategory.Neutral || restPeriod.Function == TaskCategory.Warning || restPeriod.Function == TaskCategory.Highlight)
            {
                schedulingPeriod.UpdateWeightRange(restPeriod.Weight);
            }

            // Grows the array by one and copies it, so each add costs time linear in the current
            // count.
            Array.Resize<RestPeriodConstraint>(ref RestPeriods, RestPeriods.Length + 1);
            RestPeriods[RestPeriods.Length - 1] = restPeriod;
        }

        internal override string GetHtmlReport(Employee employee)
        {
            // With no rules the report is an empty string, not an empty table.
            if (RestPeriods.Length == 0) { return ""; }

            StringBuilder s = new StringBuilder();
            s.Append("<table cellpadding=\"2\" cellspacing=\"0\" border=\"0\" class=\"cnstTbl\">");
            s.Append("<tr class=\"cnstHdr\">");
            s.Append("<td class=\"cnstHdrCell\">Satisfied</td>");
            s.Append("<td class=\"cnstHdrCell\">Constraint</td>");
            s.Append("<td class=\"cnstHdrCell\">Longest Rest</td>");
            s.Append("</tr>");

            // Rows follow the stored results' length and index RestPeriods with the same pd, so
            // both must have the same count.
            for (int pd = 0; pd < employee.RestResults.Penalties.Length; pd++)
            {
                RestPeriodConstraint cns = RestPeriods[pd];
                s.Append("<tr>");

                long lr = employee.RestResults.RestTicks[pd];
                // satisfied is true when the stored rest is shorter than required. A met rule
                // stores exactly Duration.Ticks, so it gives false and gets the tick span and a
                // ">= required minutes" cell. A short rule gets the cross span and its measured
                // minutes.
                bool satisfied = lr < cns.Duration.Ticks;

                if (satisfied)
                {
                    s.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstCross\"></span></td>");
                }
                else
                {
                    s.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\"><span class=\"cnstTick\"></span></td>");
                }

                s.Append("<td class=\"ptrnTblCell\">");
                s.Append(cns.Describe(employee.Solution.Problem));
                if (!String.IsNullOrEmpty(cns.Label))
                {
                    s.Append("<br/><i>" + cns.Label + "</i>");
                }
                s.Append("</td>");

                s.Append("<td style=\"text-align : right;\" class=\"ptrnTblCell\">");
                if (!satisfied)
                {
                    s.Append("&gt;= " + Format.Number(cns.Duration.Ticks / (double)TimeSpan.TicksPerMinute) + "</td>");
                }
                else
                {
                    // Example: 216,000,000,000 stored ticks / 600,000,000 = 360 minutes, followed
                    // by its Format.Duration form in brackets.
                    double lrMin = lr / (double)TimeSpan.TicksPerMinute;
                    s.Append(Format.Number(lrMin) + " [" + Format.Duration(lrMin) + "]</td>");
                }

                s.Append("</tr>");
            }

            s.Append("</table>");
            return s.ToString();
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            ComputeResult c = Evaluate(employee);
            // Unless includeAll is set, a zero penalty with no hard violation returns null at
            // once.
            if (!includeAll && FloatComparer.AreEqual(c.GetPenalty(), 0.0) && c.GetHardCount() == 0) { return null; }

            List<SessionRecord> l = new List<SessionRecord>();

            RestPeriodConstraint[] csa = RestPeriods;
            ConstraintResults b = employee.RestResults;

            for (int pd = 0; pd < csa.Length; pd++)
            {
                RestPeriodConstraint cs = csa[pd];
                long lr = b.RestTicks[pd];

                // Only rules whose stored rest is below the required duration become records.
                if (lr < cs.Duration.Ticks)
                {
                    // Lists every day the rule spans; for example, StartDay 3 and EndDay 5 give
                    // {3, 4, 5}.
                    int[] days = new int[cs.EndDay - cs.StartDay + 1];
                    for (int day = cs.StartDay, dayInd = 0; day <= cs.EndDay; day++, dayInd++)
                    {
                        days[dayInd] = day;
                    }

                    SessionRecord t = new SessionRecord();
                    t.SetIndex(cs.StartDay);
                    t.SetSequence(cs.EndDay);
                    t.SetDays(days);
                    t.SetWeight(cs.Weight);
                    t.SetKind(cs.IsHardConstraint ? "Constraint" : Format.Text(cs.Function));
                    t.SetNotes(cs.Label ?? "");
                    t.SetLabel(Format.Text(TaskLabel.Unassigned));
                    // Building holds the required rest in minutes and Origin the longest rest
                    // found; Limit carries the rule's stored penalty.
                    t.SetBuilding(Format.Number(cs.Duration.TotalMinutes));
                    t.SetOrigin(Format.Number(lr / (double)TimeSpan.TicksPerMinute));
                    t.SetKey("");
                    t.SetLimit(b.Penalties[pd]);

                    l.Add(t);
                }
            }

            Constraint blk = null;

            // Even with includeAll set, the result is null when no rule falls short.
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
            RestPeriodConstraint[] csa = RestPeriods;
            ConstraintResults b = employee.RestResults;

            double val = 0;
            int vio = 0;

            for (int pd = 0; pd < csa.Length; pd++)
            {
                RestPeriodConstraint cs = csa[pd];

                bool usesLinkedTasks = cs.UsesLinkedTasks;

                // A rule ending before firstDay cannot be changed by work from firstDay on, so its
                // stored results are added instead of being recomputed.
                if (firstDay <= cs.EndDay)
                {
                    bool restFound = false;
                    long vlr = 0;
                    double cval = 0;
                    int cvio = 0;
                    // The cursor ac starts at the window start, or at the end of work running into
                    // the window from before StartDay if that is later. Rest therefore counts only
                    // from when work actually stops.
                    long ac = cs.StartTime.Ticks;
                    long lastWorkEnd = employee.GetLastWorkEnd(cs.StartDay, cs.AllowedShiftTypes);
                    if (lastWorkEnd > ac)
                    {
                        ac = lastWorkEnd;
                    }

                    // Whole days from StartDay up to, but not including, EndDay are scanned here,
                    // clamped to the schedule. EndDay is handled below because only work before
                    // EndTime counts there.
                    int start = (cs.StartDay >= 0) ? cs.StartDay : 0;
                    int end = (cs.EndDay < schedulingPeriod.DayCount) ? cs.EndDay : schedulingPeriod.DayCount;
                    for (int c = start; c < end && !restFound; c++)
                    {
                        List<TaskChain> sa = employee.DayChains[c];
                        if (sa.Count == 0) { continue; }

                        // Sort them for this constraint so that we can get the earliest ones
                        if (sa.Count > 1)
                        {
                            // Each gap runs from the cursor to the next start, so chains must be
                            // visited in start order; the sort works on the list CopyShifts
                            // returns.
                            sa = ScheduleSolution.CopyShifts(sa);
                            ScheduleSolution.SortShiftsByStart(sa);
                        }

                        for (int j = 0; j < sa.Count && !restFound; j++)
                        {
                            TaskChain chain = sa[j];
                            // A chain whose resolved shift index is listed in AllowedShiftTypes
                            // counts as rest and does not break it.
                            if (cs.AllowedShiftTypes != null && cs.AllowedShiftTypes.Contains(employee.Solution.ResolveShift(chain).Index))
                            {
                                continue; // ignore shift, as it is a rest shift
                            }

                            if (!usesLinkedTasks)
                            {
                                // Example: with the cursor at 22:00 and the next chain starting at
                                // 06:00 the next day, the gap is 8 hours, which meets an 8-hour
                                // Duration. A shorter gap only raises vlr, which never drops below
                                // its starting 0. The cursor moves to the chain's end only if that
                                // is later, so overlapping chains never pull it back.
                                long s = chain.FirstStart - ac;
                                if (s >= cs.Duration.Ticks)
                                {
                                    restFound = true;
                                    break;
                                }
                                if (s > vlr) { vlr = s; }
                                if (chain.LastEnd > ac) { ac = chain.LastEnd; }
                            }
                            else
                            {
                                // With linked tasks, each time block is treated as separate work,
                                // so a break between blocks inside one chain can itself be the
                                // rest.
                                Node<TimeBlock> w = chain.FirstNode;
                                do
                                {
                                    long s = w.Item.startTicks - ac;
                                    if (s >= cs.Duration.Ticks)
                                    {
                                        restFound = true;
                                        // This break leaves only the block walk; restFound then
                                        // stops both outer loops.
                                        break;
                                    }
                                    if (s > vlr) { vlr = s; }
                                    if (w.Item.endTicks > ac) { ac = w.Item.endTicks; }

                                    w = w.Next;
                                } while (w != null);
                            }
                        }
                    }

                    // On EndDay only work that starts before EndTime can end a gap, because later
                    // work lies outside the window.
                    if (!restFound && cs.EndDay < schedulingPeriod.DayCount && employee.DayChains[cs.EndDay].Count > 0)
                    {
                        List<TaskChain> sa = employee.DayChains[cs.EndDay];

                        // Sort them for this constraint so that we can get the earliest ones
                        if (sa.Count > 1)
                        {
                            sa = ScheduleSolution.CopyShifts(sa);
                            ScheduleSolution.SortShiftsByStart(sa);
                        }

                        for (int j = 0; j < sa.Count && !restFound; j++)
                        {
                            TaskChain chain = sa[j];
                            if (cs.AllowedShiftTypes != null && cs.AllowedShiftTypes.Contains(employee.Solution.ResolveShift(chain).Index))
                            {
                                continue; // ignore shift, as it is a rest shift
                            }

                            if (!usesLinkedTasks)
                            {
                                long sst = chain.FirstStart;
                                if (sst < cs.EndTime.Ticks)
                                {
                                    long s = sst - ac;
                                    if (s >= cs.Duration.Ticks)
                                    {
                                        restFound = true;
                                        break;
                                    }
                                    if (s > vlr) { vlr = s; }
                                    if (chain.LastEnd > ac) { ac = chain.LastEnd; }
                                }
                            }
                            else
                            {
                                Node<TimeBlock> w = chain.FirstNode;
                                do
                                {
                                    long blockStart = w.Item.startTicks;
                                    // Blocks are walked in chain order, and the walk stops at the
                                    // first block starting at or after EndTime.
                                    if (blockStart >= cs.EndTime.Ticks) { break; }

                                    long s = blockStart - ac;
                                    if (s >= cs.Duration.Ticks)
                                    {
                                        restFound = true;
                                        break;
                                    }
                                    if (s > vlr) { vlr = s; }
                                    if (w.Item.endTicks > ac) { ac = w.Item.endTicks; }

                                    w = w.Next;
                                } while (w != null);
                            }
                        }
                    }

                    if (!restFound)
                    {
                        // The stretch from the last work end to EndTime also counts as rest, which
                        // covers a window with no work at all.
                        long finalGap = cs.EndTime.Ticks - ac;
                        if (finalGap >= cs.Duration.Ticks)
                        {
                            restFound = true;
                        }
                        else
                        {
                            if (finalGap > vlr) { vlr = finalGap; }

                            // The penalty comes from the shortfall in minutes: a 480-minute
                            // Duration with a longest gap of 360 minutes passes 120 to
                            // ComputePenalty. Both soft and hard rules add their penalty; only
                            // hard rules add a violation.
                            cval = cs.ComputePenalty((cs.Duration.Ticks - vlr) / (double)TimeSpan.TicksPerMinute);
                            val += cval;

                            if (cs.IsHardConstraint)
                            {
                                cvio = 1;
                                vio++;
                            }
                        }
                    }

                    if (store)
                    {
                        b.Penalties[pd] = cval;
                        b.ViolationCounts[pd] = cvio;
                        // Stores the required duration when the rule is met, otherwise the longest
                        // gap; the report and violation records compare this against Duration.
                        b.RestTicks[pd] = restFound ? cs.Duration.Ticks : vlr;
                    }
                }
                else
                {
                    val += b.Penalties[pd];
                    vio += b.ViolationCounts[pd];
                }

                // With stopEarly set, evaluation quits once the running totals are no better than
                // the best known: more violations, or equal violations with at least the same
                // penalty. The result is then marked as cut short and covers only the rules seen
                // so far.
                if (stopEarly && (vio > bestViolations || (vio == bestViolations && FloatComparer.IsGreaterOrEqual(val, bestPenalty))))
                {
                    return new ComputeResult(val, vio, true);
                }
            }

            return new ComputeResult(val, vio, false);
        }
    }

    /// <summary>
    /// One rest-window rule: the required unbroken Duration between StartTime on StartDay and
    /// EndTime on EndDay, with its weight, label, hard flag, linked-block mode and the shift types
    /// that count as rest.
    /// </summary>
    internal class RestPeriodConstraint : ConstraintResultBase
    {
        internal TimeSpan Duration;
        internal DateTime StartTime, EndTime;
        internal int StartDay, EndDay;
        internal bool UsesLinkedTasks, IsHardConstraint;
        internal int[] AllowedShiftTypes;

        internal RestPeriodConstraint(int startDay, int endDay, DateTime startTime, DateTime endTime, double weight, string note, TimeSpan duration, bool usesLinkedTasks, bool isHardConstraint, int[] allowedShiftTypes)
        {
            StartDay = startDay; EndDay = endDay; StartTime = startTime; EndTime = endTime; Duration = duration;
            Weight = weight;
            Label = note;
            Function = TaskCategory.Neutral;
            UsesLinkedTasks = usesLinkedTasks; IsHardConstraint = isHardConstraint; AllowedShiftTypes = allowedShiftTypes;
        }

        internal string Describe(SchedulingPeriod period)
        {
            // Times use the "G" format with ScheduleXmlReader.Culture, and each is followed by its
            // day index in brackets.
            StringBuilder s = new StringBuilder(
            Duration.TotalMinutes.ToString() + " minutes consecutive rest between " + StartTime.ToString("G", ScheduleXmlReader.Culture) + " (" + StartDay.ToString() + ") - " + EndTime.ToString("G", ScheduleXmlReader.Culture) + " (" + EndDay.ToString() + "), weight=" + Weight.ToString());

            if (IsHardConstraint) { s.Append("<br/>[Hard Constraint]"); }
            if (AllowedShiftTypes != null && AllowedShiftTypes.Length != 0) { s.Append("<br/>[The following shift types are rest: " + ShiftSet.DescribeShifts(period, AllowedShiftTypes) + "]. "); }

            return s.ToString();
        }
    }
}
