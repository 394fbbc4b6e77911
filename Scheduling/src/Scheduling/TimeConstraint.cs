namespace Scheduling
{
    using System;
    using App.Rules;

    /// <summary>
    /// A start or end time limit as read from a contract: for one day (DayIndex) or, with a
    /// negative DayIndex, for every day without its own limit. EndOffset is the time of day.
    /// </summary>
    internal class TimeConstraintInput
    {
        internal readonly int DayIndex;
        internal readonly TimeSpan EndOffset;
        internal readonly TaskLabel Kind;
        internal readonly double Weight;
        internal readonly TaskCategory Function;
        internal readonly string Label;
        internal readonly bool IsHard;

        internal TimeConstraintInput(int dayIndex, TimeSpan offset, TaskLabel kind, double weight, TaskCategory function, string label, bool isHard)
        {
            DayIndex = dayIndex;
            EndOffset = offset;
            Kind = kind;
            Weight = weight;
            Function = function;
            Label = label;
            IsHard = isHard;
        }
    }

    /// <summary>
    /// A time limit placed on one day; Kind Assigned is a latest time, Unassigned an earliest one.
    /// </summary>
    internal class TimeConstraint : ConstraintResultBase
    {
        internal readonly TaskLabel Kind;
        internal readonly DateTime EndTime;
        internal readonly bool IsHard;

        internal TimeConstraint(double weight, TaskCategory function, string label, TaskLabel kind, DateTime time, bool isHard)
        {
            Weight = weight;
            Function = function;
            Label = label;
            Kind = kind;
            EndTime = time;
            IsHard = isHard;
        }
    }

    internal class TimeCheck
    {
        internal readonly bool Violated;
        internal readonly double Penalty;
        internal readonly double Minutes;

        internal TimeCheck(bool violated, double penalty, double minutes)
        {
            Violated = violated;
            Penalty = penalty;
            Minutes = minutes;
        }
    }

    /// <summary>
    /// Per-day penalties and hard counts of one constraint for one employee, with their totals.
    /// </summary>
    internal class Tally
    {
        internal double[] DayPenalties;
        internal int[] DayHardCounts;
        internal double TotalPenalty;
        internal int TotalHardCount;

        internal Tally(SchedulingPeriod period)
        {
            DayPenalties = new double[period.DayCount];
            DayHardCounts = new int[period.DayCount];
        }

        /// <summary>
        /// Swaps each stored day of firstDay..lastDay for what scoreDay gives (stored when commit).
        /// </summary>
        internal ComputeResult Rescore(int firstDay, int lastDay, bool commit, Func<int, (double Penalty, int Hard)> scoreDay)
        {
            double totalPenalty = TotalPenalty;
            int totalHard = TotalHardCount;
            for (int day = firstDay; day <= lastDay; day++)
            {
                (double dayPenalty, int dayHard) = scoreDay(day);
                totalPenalty -= DayPenalties[day] - dayPenalty;
                totalHard -= DayHardCounts[day] - dayHard;
                if (commit)
                {
                    DayPenalties[day] = dayPenalty;
                    DayHardCounts[day] = dayHard;
                }
            }
            if (commit)
            {
                TotalPenalty = totalPenalty;
                TotalHardCount = totalHard;
            }
            return new ComputeResult(totalPenalty, totalHard, false);
        }
    }

    /// <summary>
    /// The window a shift must fit: it starts between EarliestStart and LatestStart and ends
    /// between EarliestEnd and LatestEnd.
    /// </summary>
    internal class ShiftInterval
    {
        internal readonly DateTime EarliestStart;
        internal readonly DateTime LatestStart;
        internal readonly DateTime EarliestEnd;
        internal readonly DateTime LatestEnd;

        internal ShiftInterval(DateTime earliestStart, DateTime latestStart, DateTime earliestEnd, DateTime latestEnd)
        {
            EarliestStart = earliestStart;
            LatestStart = latestStart;
            EarliestEnd = earliestEnd;
            LatestEnd = latestEnd;
        }

        internal bool Fits(long startTicks, long endTicks)
        {
            return startTicks >= EarliestStart.Ticks && startTicks <= LatestStart.Ticks && endTicks >= EarliestEnd.Ticks && endTicks <= LatestEnd.Ticks;
        }
    }
}
