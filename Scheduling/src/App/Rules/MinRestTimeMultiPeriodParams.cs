/*
 * Holds the settings of one multi-period minimum-rest rule and turns them into report text. The
 * minimum is kept both in minutes and in ticks, so evaluation can compare against tick-based rest
 * windows directly.
 */
using System;
using System.Text;
using Scheduling;

namespace App.Rules
{
    internal class MinRestTimeMultiPeriodParams
    {
        /// <summary>
        /// Holds the constructor's minutes argument unchanged; Describe prints it as minutes.
        /// </summary>
        internal readonly double MinRestHours;
        internal readonly long MinRestTicks;
        internal readonly int RequiredPeriodCount;
        internal readonly int[] RestShiftTypes;
        internal readonly int[] AppliesToShifts;
        internal MinRestTimeMultiPeriodParams(double minutes, int periodCount, int[] restShiftTypes, int[] appliesToShifts)
        {
            // The cast truncates fractional ticks: 600 minutes gives 600 × 600,000,000 =
            // 360,000,000,000 ticks.
            MinRestHours = minutes; MinRestTicks = (long)(minutes * TimeSpan.TicksPerMinute); RequiredPeriodCount = periodCount;
            RestShiftTypes = restShiftTypes; AppliesToShifts = appliesToShifts;
        }
        internal string Describe(SchedulingPeriod period)
        {
            StringBuilder s = new StringBuilder("Min rest time = " + Format.Number(MinRestHours) + " minutes (" + Format.Duration(MinRestHours) + ") over " + RequiredPeriodCount.ToString() + " consecutive rest periods.");

            s.Append("<br/>[Hard Constraint]");
            // A null or empty shift list leaves its line out.
            if (AppliesToShifts != null && AppliesToShifts.Length != 0) { s.Append("<br/>[Only applies to the following shifts: " + ShiftSet.DescribeShifts(period, AppliesToShifts) + "]. "); }
            if (RestShiftTypes != null && RestShiftTypes.Length != 0) { s.Append("<br/>[The following shift types are rest: " + ShiftSet.DescribeShifts(period, RestShiftTypes) + "]. "); }

            return s.ToString();
        }
    }
}
