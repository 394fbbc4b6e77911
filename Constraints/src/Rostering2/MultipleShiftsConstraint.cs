/*
 * Reports in HTML whether the person may work several shifts per day, but adds no penalty, counts
 * no violations and returns no violation XML.
 */
using System.Text;
using Rostering;
using ELTERO.NRP.Core;

namespace Rostering2
{
  internal class MultipleShiftsConstraint : ConstraintBase
  {
    internal MultipleShiftsConstraint()
    {
    }

    internal override string DisplayName() { return "MultipleShiftsPerDay"; }
    internal override string Name() { return "MultipleShiftsPerDay"; }
    internal override string Category() { return "Other"; }

    /// <summary>
    /// Always 0, whatever the schedule.
    /// </summary>
    internal override int ViolationCount(EmployeeSchedule _)
    {
      return 0;
    }

    internal override string RenderHtml(EmployeeSchedule schedule)
    {
      StringBuilder sb = new StringBuilder();

      // Reads HasCombinationRules, the same flag DailyRestConstraint uses to choose between
      // per-day Assignments and AssignedFlags.
      if (schedule.Person.HasCombinationRules) {
        sb.Append("<p>Multiple shifts per day are allowed</p>");
      }
      else {
        sb.Append("<p>Multiple shifts per day are not allowed</p>");
      }

      return sb.ToString();
    }

    internal override double Penalty(EmployeeSchedule schedule)
    {
      return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount-1, true);
    }

    internal override double PenaltyForRange(EmployeeSchedule schedule, int iFromDI, int iToDI, bool bSet)
    {
      return this.PenaltyUpTo(schedule, iFromDI, iToDI, bSet, false, 0);
    }

    internal override double PenaltyUpTo(EmployeeSchedule schedule,
                               int iFromDI, int iToDI,
                               bool bSet, bool bThreshold, double fThreshold)
    {
      // Every penalty path ends here, so Penalty and PenaltyForRange also return 0.
      return 0;
    }

    internal override string CollectViolations(EmployeeSchedule schedule, bool bVerbose)
    {
      // Returns null even when bVerbose is true.
      return null;
    }
  }
}
