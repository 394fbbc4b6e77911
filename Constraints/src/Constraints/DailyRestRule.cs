/*
 * Holds the settings of one minimum daily rest rule and formats them as readable text;
 * DailyRestConstraint reads these fields to check the rule day by day.
 */
using System;
using System.Text;
using Rostering;
using Rostering2;

namespace Constraints
{
  internal class DailyRestRule : WeightedRule
  {
    internal string Label;
    /// <summary>
    /// Required rest length in TimeSpan ticks; Describe prints it in minutes, so 11 hours shows as
    /// 660.
    /// </summary>
    internal long MinRestTicks;
    /// <summary>
    /// Shift codes that the rest check skips: they neither end nor interrupt a rest gap.
    /// </summary>
    internal int[] RestShifts;
    internal TimeSpan DayStart;
    /// <summary>
    /// Shift codes on the following day that make the rule hold for the day whatever the rest
    /// length.
    /// </summary>
    internal int[] NextDayExceptions;

    internal DailyRestRule(TimeSpan dayStart, double weight, string label, int[] restShifts,
                           long minRestTicks, bool isHard, int[] nextDayExceptions)
    {
      DayStart = dayStart;
      Weight = weight;
      Label = label;
      RestShifts = restShifts;
      MinRestTicks = minRestTicks;
      IsHard = isHard;
      NextDayExceptions = nextDayExceptions;
    }

    /// <summary>
    /// Linear scan; with an empty RestShifts array every shift counts as work.
    /// </summary>
    internal bool IsRestShift(int shift)
    {
      for (int i = 0; i < RestShifts.Length; i++) {
        if (RestShifts[i] == shift) {
          return true;
        }
      }
      return false;
    }

    internal bool IsNextDayException(int shift)
    {
      for (int i = 0; i < NextDayExceptions.Length; i++) {
        if (NextDayExceptions[i] == shift) {
          return true;
        }
      }
      return false;
    }

    internal string Describe(Calendar calendar)
    {
      // TotalMinutes is a double, so a rest length that is not a whole number of minutes prints
      // with a fraction.
      StringBuilder sb = new StringBuilder(TimeSpan.FromTicks(MinRestTicks).TotalMinutes.ToString() +
                                           " minutes daily consecutive rest. Day starts @ " +
                                           TimeWindow.FormatTime(DayStart));
      // Each list section is appended only when it is non-empty, with codes separated by commas.
      if (RestShifts.Length != 0) {
        sb.Append(" (rest shifts= '");
        for (int i = 0; i < RestShifts.Length; i++) {
          if (i > 0) {
            sb.Append(", ");
          }
          sb.Append(calendar.GetShiftType(RestShifts[i]).Code);
        }
        sb.Append("')");
      }
      if (NextDayExceptions.Length != 0) {
        sb.Append(" (next day exceptions= '");
        for (int i = 0; i < NextDayExceptions.Length; i++) {
          if (i > 0) {
            sb.Append(", ");
          }
          // Code equal to calendar.ShiftTypeCount() is printed as "DayOff" instead of being looked up as a
          // shift.
          if (NextDayExceptions[i] == calendar.ShiftTypeCount()) {
            sb.Append("DayOff");
          }
          else {
            sb.Append(calendar.GetShiftType(NextDayExceptions[i]).Code);
          }
        }
        sb.Append("')");
      }
      return sb.ToString();
    }
  }
}
