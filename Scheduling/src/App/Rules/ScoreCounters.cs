namespace App.Rules
{
    using Scheduling;

    /// <summary>
    /// Per-day and total hard violations of the valid-group rule for multiple shifts per day.
    /// </summary>
    internal class ScoreCounters
    {
        internal int[] DayViolations;
        internal int TotalViolations;

        internal ScoreCounters(SchedulingPeriod period)
        {
            DayViolations = new int[period.DayCount];
        }
    }
}
