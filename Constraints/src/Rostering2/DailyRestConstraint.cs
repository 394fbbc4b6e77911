/*
 * Checks a minimum daily rest for each day of one person's schedule against a list of rest rules.
 * IsSatisfied judges one rule on one day by tracking where the current rest gap starts. It moves
 * that start past the previous day's shifts, this day's shifts and, when the rule's day does not
 * start at midnight, early shifts of the next day. PenaltyUpTo rescores a day range incrementally
 * into the schedule's RestState, counting only soft rules. CollectViolations recounts every rule
 * on every day for the violation count and the HTML report.
 */
using System;
using System.Text;
using Rostering;
using Constraints;

namespace Rostering2
{
  /// <summary>
  /// Per-schedule running state: PenaltyUpTo keeps PenaltyPerDay and TotalPenalty, and
  /// CollectViolations keeps HardViolationCount and ViolationsPerConstraint.
  /// </summary>
  internal class RestState
  {
    internal double TotalPenalty;
    internal double[] PenaltyPerDay;
    internal bool UsesDayStart;
    internal int HardViolationCount;
    internal int[] ViolationsPerConstraint;

    internal RestState(ScheduleModel model)
    {
      PenaltyPerDay = new double[model.Calendar.DayCount];
      ViolationsPerConstraint = new int[model.GoalList.Length];
      DailyRestRule[] rules = model.GoalList;
      UsesDayStart = false;
      for (int i = 0; i < rules.Length; i++) {
        // Returning at the first rule with a non-zero DayStart leaves both arrays intact, since
        // they were allocated above.
        if (rules[i].DayStart.Ticks != 0L) {
          UsesDayStart = true;
          return;
        }
      }
    }

    internal void Reset()
    {
      HardViolationCount = 0;
      TotalPenalty = 0.0;
      for (int i = 0; i < PenaltyPerDay.Length; i++) {
        PenaltyPerDay[i] = 0.0;
      }
      for (int i = 0; i < ViolationsPerConstraint.Length; i++) {
        ViolationsPerConstraint[i] = 0;
      }
    }
  }

  internal class DailyRestConstraint : ConstraintBase
  {
    /// <summary>
    /// The model argument is not stored; rules and calendar are read from each schedule's person.
    /// </summary>
    internal DailyRestConstraint(ScheduleModel model)
    {
    }

    internal override string DisplayName() { return "DailyRest"; }
    internal override string Name() { return "DailyRest"; }
    internal override string Category() { return "Other"; }

    internal override int ViolationCount(EmployeeSchedule schedule)
    {
      return schedule.OtherCosts.HardViolationCount;
    }

    internal override string RenderHtml(EmployeeSchedule schedule)
    {
      ScheduleModel model = schedule.Person.Constraints;
      if (model.GoalList.Length == 0) {
        return "";
      }

      RestState state = schedule.OtherCosts;

      StringBuilder sb = new StringBuilder();

      sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"");
      sb.Append(">");
      sb.Append("<tr class=\"cnstHdr\">");
      sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Satisfied</td>");
      sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Constraint</td>");
      sb.Append("</tr>");

      for (int i = 0; i < model.GoalList.Length; i++) {
        DailyRestRule rule = model.GoalList[i];
        sb.Append("<tr>");

        // Relies on ViolationsPerConstraint from the last CollectViolations run.
        bool bViolated = state.ViolationsPerConstraint[i] > 0;

        sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\">");
        if (bViolated) {
          sb.Append("<span class=\"cnstCross\"></span>");
        }
        else {
          sb.Append("<span class=\"cnstTick\"></span>");
        }
        sb.Append("</td>");

        sb.Append("<td class=\"ptrnTblCell\">");
        if (null != rule.Label && "" != rule.Label) {
          sb.Append("<i>" + rule.Label + "</i><br/>");
        }
        sb.Append("<span style=\"\" class=\"\">" + rule.Describe(model.Calendar) + "</span>");
        if (rule.IsHard) {
          sb.Append("<br/>[Hard constraint].");
        }
        else {
          sb.Append("<br/>[Soft constraint, weight=" + Calendar.Format(rule.Weight) + "].");
        }
        sb.Append("</td>");

        sb.Append("</tr>");
      }

      sb.Append("</table>");

      return sb.ToString();
    }

    internal override double Penalty(EmployeeSchedule schedule)
    {
      return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount - 1, true);
    }

    internal override double PenaltyForRange(EmployeeSchedule schedule, int iFromDI, int iToDI, bool bSet)
    {
      return this.PenaltyUpTo(schedule, iFromDI, iToDI, bSet, false, 0);
    }

    /// <summary>
    /// Hard rules add nothing here, and bThreshold is ignored. The result is the stored total with
    /// each rescored day's old cost replaced by its new one.
    /// </summary>
    internal override double PenaltyUpTo(EmployeeSchedule schedule,
                                         int iFromDI, int iToDI,
                                         bool bSet, bool bThreshold, double fThreshold)
    {
      DailyRestRule[] rules = schedule.Person.Constraints.GoalList;
      RestState state = schedule.OtherCosts;
      Calendar calendar = schedule.Person.Calendar;
      bool multipleShifts = schedule.Person.HasCombinationRules;

      // The previous day's rest can depend on this day's shifts (next-day exceptions or a day
      // start other than midnight), so the day before the range is rescored when it exists.
      int fromDay = iFromDI > 0 ? iFromDI - 1 : iFromDI;
      // The day after the range is rescored too, because its rest starts where the range's last
      // shift ends.
      int toDay = iToDI + 1 < calendar.DayCount ? iToDI + 1 : iToDI;

      double fTotal = state.TotalPenalty;
      for (int day = fromDay; day <= toDay; day++) {
        double fDayCost = 0.0;
        for (int k = 0; k < rules.Length; k++) {
          DailyRestRule rule = rules[k];
          if (!rule.IsHard && !this.IsSatisfied(schedule, rule, day, multipleShifts, calendar)) {
            fDayCost += rule.Weight;
          }
        }
        // Swaps the stored day cost for the new one: a stored 3.0 and a new 1.0 lower the total by
        // 2.0. Without bSet neither PenaltyPerDay nor TotalPenalty changes, so the call only
        // previews the result.
        fTotal -= state.PenaltyPerDay[day] - fDayCost;
        if (bSet) {
          state.PenaltyPerDay[day] = fDayCost;
        }
      }

      if (bSet) {
        state.TotalPenalty = fTotal;
      }
      return fTotal;
    }

    /// <summary>
    /// The rule holds if some gap between restStart and the end of the rule's day reaches
    /// MinRestTicks. restStart advances past each work shift in turn, and the first gap that is
    /// long enough returns true.
    /// </summary>
    private bool IsSatisfied(EmployeeSchedule schedule, DailyRestRule rule, int day,
                             bool multipleShifts, Calendar calendar)
    {
      // 1. An excepted assignment on the next day satisfies the rule

      if (rule.NextDayExceptions.Length != 0 && day + 1 < calendar.DayCount) {
        int nextShift = schedule.Assignments[day + 1];
        // In single-shift mode Assignments holds the only shift of the day, so it is compared with
        // the exception list directly, including the unassigned code.
        if (!multipleShifts) {
          if (rule.IsNextDayException(nextShift)) {
            return true;
          }
        }
        else if (nextShift == schedule.Context.unassignedShift) {
          // With several shifts allowed, an unassigned next day is still matched by its code;
          // otherwise each exception's flag is looked up in AssignedFlags.
          if (rule.IsNextDayException(nextShift)) {
            return true;
          }
        }
        else {
          // AssignedFlags is laid out day by day, with calendar.ShiftTypeCount() flags per day.
          int offset = (day + 1) * calendar.ShiftTypeCount();
          for (int i = 0; i < rule.NextDayExceptions.Length; i++) {
            int shift = rule.NextDayExceptions[i];
            if (shift != schedule.Context.unassignedShift && schedule.AssignedFlags[offset + shift]) {
              return true;
            }
          }
        }
      }

      // 2. Rest starts at the day start or when the previous day's work ends

      long restStart = rule.DayStart.Ticks;
      int prevDay = day - 1;
      if (prevDay >= 0) {
        int prevShift = schedule.Assignments[prevDay];
        if (prevShift != schedule.Context.unassignedShift) {
          if (!multipleShifts) {
            if (!rule.IsRestShift(prevShift)) {
              // The shift's end is moved back one day onto this day's clock. An end at 30 hours
              // (06:00 next morning) becomes 6 hours, which replaces a DayStart of 0.
              long end = calendar.GetShiftType(prevShift).GetLastEnd().Ticks - TimeSpan.TicksPerDay;
              if (end > restStart) {
                restStart = end;
              }
            }
          }
          else {
            int offset = prevDay * calendar.ShiftTypeCount();
            // Scanning from the highest shift index down, only the first assigned non-rest shift
            // found supplies the end time.
            for (int s = calendar.ShiftTypeCount() - 1; s >= 0; s--) {
              if (schedule.AssignedFlags[offset + s] && !rule.IsRestShift(s)) {
                long end = calendar.GetShiftType(s).GetLastEnd().Ticks - TimeSpan.TicksPerDay;
                if (end > restStart) {
                  restStart = end;
                }
                break;
              }
            }
          }
        }
      }

      // 3. Look for a long enough gap before each shift of the day

      int shiftOfDay = schedule.Assignments[day];
      if (shiftOfDay != schedule.Context.unassignedShift) {
        if (!multipleShifts) {
          if (!rule.IsRestShift(shiftOfDay)) {
            // Example: restStart at 6 hours, a shift starting at 8 hours and MinRestTicks of 11
            // hours leave a 2-hour gap. restStart then moves to that shift's end and the search
            // continues.
            if (calendar.GetShiftType(shiftOfDay).GetFirstStart().Ticks - restStart >= rule.MinRestTicks) {
              return true;
            }
            restStart = calendar.GetShiftType(shiftOfDay).GetLastEnd().Ticks;
          }
        }
        else {
          int offset = day * calendar.ShiftTypeCount();
          // Each assigned non-rest shift of the day is tested the same way, in index order.
          for (int s = 0; s < calendar.ShiftTypeCount(); s++) {
            if (schedule.AssignedFlags[offset + s] && !rule.IsRestShift(s)) {
              if (calendar.GetShiftType(s).GetFirstStart().Ticks - restStart >= rule.MinRestTicks) {
                return true;
              }
              restStart = calendar.GetShiftType(s).GetLastEnd().Ticks;
            }
          }
        }
      }

      // 4. Next day's shifts starting before the end of this day also count

      long dayEnd = rule.DayStart.Ticks + TimeSpan.TicksPerDay;
      int nextDay = day + 1;
      // dayEnd is one day after DayStart, so 06:00 gives 30 hours; next-day shifts are only
      // checked when DayStart is not midnight.
      if (nextDay < calendar.DayCount && rule.DayStart.Ticks != 0L) {
        int nextShift = schedule.Assignments[nextDay];
        if (nextShift != schedule.Context.unassignedShift) {
          if (!multipleShifts) {
            if (!rule.IsRestShift(nextShift)) {
              // The next day's start is moved onto this day's clock. With dayEnd at 30 hours, a
              // 05:00 shift becomes 29 hours and still falls inside this day.
              long start = calendar.GetShiftType(nextShift).GetFirstStart().Ticks + TimeSpan.TicksPerDay;
              if (start <= dayEnd) {
                if (start - restStart >= rule.MinRestTicks) {
                  return true;
                }
                long end = calendar.GetShiftType(nextShift).GetLastEnd().Ticks + TimeSpan.TicksPerDay;
                if (end > restStart) {
                  restStart = end;
                }
              }
            }
          }
          else {
            int offset = nextDay * calendar.ShiftTypeCount();
            for (int s = 0; s < calendar.ShiftTypeCount(); s++) {
              if (schedule.AssignedFlags[offset + s] && !rule.IsRestShift(s)) {
                long start = calendar.GetShiftType(s).GetFirstStart().Ticks + TimeSpan.TicksPerDay;
                // Stops at the first next-day shift, in index order, that starts after dayEnd.
                if (start > dayEnd) {
                  break;
                }
                if (start - restStart >= rule.MinRestTicks) {
                  return true;
                }
                long end = calendar.GetShiftType(s).GetLastEnd().Ticks + TimeSpan.TicksPerDay;
                if (end > restStart) {
                  restStart = end;
                }
              }
            }
          }
        }
      }

      // Final gap from the last work end to the end of the day: restStart at 16 hours and dayEnd
      // at 24 hours leave 8 hours.
      return dayEnd - restStart >= rule.MinRestTicks;
    }

    /// <summary>
    /// Full recount of every rule on every day, hard and soft. Each failed day counts once per rule
    /// and, with bVerbose, yields one XML violation naming that day. PenaltyPerDay and TotalPenalty
    /// are not touched.
    /// </summary>
    internal override string CollectViolations(EmployeeSchedule schedule, bool bVerbose)
    {
      DailyRestRule[] rules = schedule.Person.Constraints.GoalList;
      RestState state = schedule.OtherCosts;
      Calendar calendar = schedule.Person.Calendar;
      bool multipleShifts = schedule.Person.HasCombinationRules;

      StringBuilder sb = new StringBuilder();

      state.HardViolationCount = 0;
      for (int i = 0; i < rules.Length; i++) {
        state.ViolationsPerConstraint[i] = 0;
      }

      for (int day = 0; day < calendar.DayCount; day++) {
        for (int k = 0; k < rules.Length; k++) {
          DailyRestRule rule = rules[k];
          if (!this.IsSatisfied(schedule, rule, day, multipleShifts, calendar)) {
            if (rule.IsHard) {
              state.HardViolationCount++;
            }
            state.ViolationsPerConstraint[k]++;
            if (bVerbose) {
              // Hard rules are labelled with the Constraint kind and soft ones with Constant.
              sb.AppendLine("<Violation>" +
                            "<Constraint>" + this.Name() + "</Constraint>" +
                            "<Label>" + XmlText.EscapeXml(rule.Label) + "</Label>" +
                            "<Count>1</Count>" +
                            "<WeightFunction>" +
                            (rule.IsHard
                               ? RosterConstraint.DescribeKind(RosterConstraint.ConstraintKind.Constraint)
                               : RosterConstraint.DescribeKind(RosterConstraint.ConstraintKind.Constant)) +
                            "</WeightFunction>" +
                            "<Penalty>" + Calendar.Format(rule.Weight) + "</Penalty>" +
                            "<Cells><Cell>" + day.ToString() + "</Cell></Cells>" +
                            "</Violation>");
            }
          }
        }
      }

      if (bVerbose) {
        return sb.ToString();
      }
      return null;
    }
  }
}
