/*
 * Abstract contract shared by the schedule constraints: whole-schedule and day-range penalties, a
 * threshold variant that may stop early, hard-violation counting, violation reporting and HTML
 * rendering.
 */
using Rostering;

namespace Rostering2
{
  internal abstract class ConstraintBase
  {
    internal abstract double Penalty(EmployeeSchedule schedule);

    internal abstract double PenaltyForRange(EmployeeSchedule schedule, int iFromDI, int iToDI, bool bSet);

    /// <summary>
    /// In the shown implementations, Penalty and PenaltyForRange both end here with bThreshold
    /// false.
    /// </summary>
    internal abstract double PenaltyUpTo(EmployeeSchedule schedule,
                                         int iFromDI, int iToDI,
                                         bool bSet, bool bThreshold, double fThreshold);

    internal abstract string RenderHtml(EmployeeSchedule schedule);

    internal abstract int ViolationCount(EmployeeSchedule schedule);

    internal abstract string Name();

    internal abstract string DisplayName();

    internal abstract string Category();

    internal abstract string CollectViolations(EmployeeSchedule schedule, bool bVerbose);
  }
}
