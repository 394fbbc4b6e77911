/*
 * Scores a set of if-then rules against each schedule's boolean rule flags. PenaltyUpTo sums the
 * weight of every unsatisfied rule. CollectViolations re-evaluates every rule and stores the
 * results in the schedule's EvaluationState. ViolationCount and RenderHtml only read that stored
 * state, so they reflect the last CollectViolations call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rostering;
using Constraints;
using ELTERO.NRP.Core;

namespace Rostering2
{
  /// <summary>
  /// Per-schedule cache written by ConditionalConstraint.CollectViolations, with one flag per rule
  /// in model order.
  /// </summary>
  internal class EvaluationState
  {
    #region Class EvaluationState declarations

    internal int HardViolationCount; // Number of unsatisfied hard constraints

    internal bool[] SatisfiedFlags; // Satisfaction or failure of each conditional

    #endregion Class EvaluationState declarations

    #region Class EvaluationState constructor

    internal EvaluationState(ScheduleModel constraints)
    {
      this.SatisfiedFlags = new bool[constraints.ConstraintCount];
    }

    #endregion Class EvaluationState constructor
  }

  internal class ConditionalConstraint : ConstraintBase
  {
    private ScheduleModel model;

    internal ConditionalConstraint(ScheduleModel model)
    {
      this.model = model;
    }

    #region Constraint Methods

    internal override string Name() { return "Conditionals"; }
    internal override string DisplayName() { return "Conditionals"; }
    internal override string Category() { return "Conditionals"; }

    /// <summary>
    /// Reads the count left by the last CollectViolations call rather than evaluating anything.
    /// </summary>
    internal override int ViolationCount(EmployeeSchedule schedule)
    {
      return schedule.TimeOffCosts.HardViolationCount;
    }

    internal override string RenderHtml(EmployeeSchedule schedule)
    {
      ScheduleModel cst = this.model;
      if (cst.ConstraintCount == 0) {
        return "";
      }

      EvaluationState data = schedule.TimeOffCosts;

      StringBuilder sb = new StringBuilder();

      sb.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"");
      sb.Append(">");
      sb.Append("<tr class=\"cnstHdr\">");
      sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Satisfied</td>");
      sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Conditional</td>");
      sb.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Vars</td>");
      sb.Append("</tr>");

      for (int i = 0; i < cst.ConstraintCount; i++) {
        ConditionalRule cond = cst.GetConstraint(i);
        sb.Append("<tr>");

        // 1. Write satisfied/not-satisfied column

        bool bViolated = !data.SatisfiedFlags[i];

        sb.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\">");
        // A rule not yet evaluated since the state was created shows as violated, because the
        // flags start out false.
        if (bViolated) {
          sb.Append("<span class=\"cnstCross\"></span>");
        }
        else {
          sb.Append("<span class=\"cnstTick\"></span>");
        }
        sb.Append("</td>");

        // 2. Write the conditional

        sb.Append("<td class=\"ptrnTblCell\">");
        if (null != cond.Label && "" != cond.Label) {
          sb.Append("<i>" + cond.Label + "</i><br/>");
        }
        sb.AppendLine("<span style=\"line-height: 1.1; \" class=\"var\">" + cond.ToString() + "</span>");
        if (cond.IsHard == true) {
          sb.Append("<br/>[Hard constraint].");
        }
        else {
          sb.Append("<br/>[Soft constraint, weight=" + Calendar.Format(cond.Weight) + "].<br/>");
        }

        sb.Append("</td>");

        // 3. Write the variable bindings, only in the first row

        if (0 == i) {
          // The single bindings cell spans every rule row, so three rules give rowspan="3"; with
          // one rule no rowspan is written.
          int numConds = cst.ConstraintCount;
          string sRowSpan = "";
          if (numConds > 1) {
            sRowSpan = " rowspan=\"" + numConds.ToString() + "\" ";
          }

          sb.Append("<td " + sRowSpan + " style=\"text-align : left; vertical-align:top;\" class=\"ptrnTblCell\">");

          // Each variable is shown with its current value from schedule.RuleFlags at its bound
          // index.
          foreach (KeyValuePair<string, int> kp in cst.VariableIndex) {
            string varName = kp.Key;
            int varVal = kp.Value;
            sb.Append("<nobr><span class=\"var\">" +
                      varName + " =</span> <i>" +
                      schedule.RuleFlags[varVal].ToString() + "</i></nobr><br/>");
          }

          sb.Append("</td>");
        }

        sb.Append("</tr>");
      }

      sb.Append("</table>");

      return sb.ToString();
    }

    internal override double Penalty(EmployeeSchedule schedule)
    {
      return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount-1, true);
    }

    internal override double PenaltyForRange(EmployeeSchedule schedule,
                                    int iFromDI, int iToDI,
                                    bool bSet)
    {
      return this.PenaltyUpTo(schedule, iFromDI, iToDI, bSet, false, 0);
    }

    /// <summary>
    /// The day range and bSet are ignored: every rule is evaluated on the whole RuleFlags array,
    /// and each failed rule adds its weight whether it is hard or soft. With bThreshold set, the
    /// sum returns as soon as it reaches fThreshold. For example, failed weights 2 and 3 with a
    /// threshold of 4 return 5 without evaluating later rules.
    /// </summary>
    internal override double PenaltyUpTo(EmployeeSchedule schedule,
                                    int iFromDI, int iToDI,
                                    bool bSet, bool bThreshold, double fThreshold)
    {
      double fCost = 0.0;
      for (int j = 0; j < this.model.ConstraintCount; j++) {
        ConditionalRule cond = this.model.GetConstraint(j);
        bool b = cond.Evaluate(schedule.RuleFlags);
        if (b == false) {
          fCost += cond.Weight;
          if (bThreshold == true && Dbl.GE(fCost, fThreshold)) {
            return fCost;
          }
        }
      }

      return fCost;
    }

    /// <summary>
    /// Recomputes HardViolationCount and SatisfiedFlags from scratch for every rule. It returns the
    /// concatenated violation XML when bVerbose is true, and null otherwise.
    /// </summary>
    internal override string CollectViolations(EmployeeSchedule schedule, bool bVerbose)
    {
      EvaluationState data = schedule.TimeOffCosts;

      data.HardViolationCount = 0;

      StringBuilder sb = null;
      if (bVerbose == true) {
        sb = new StringBuilder();
      }

      for (int j = 0; j < this.model.ConstraintCount; j++) {
        ConditionalRule cond = this.model.GetConstraint(j);
        bool b = cond.Evaluate(schedule.RuleFlags);
        data.SatisfiedFlags[j] = b;
        // Only hard rules add to the count; soft failures appear only in SatisfiedFlags and the
        // verbose output.
        if (b == false && cond.IsHard == true) {
          data.HardViolationCount++;
        }

        if (bVerbose == true && false == b) {
          sb.Append("<Violation>" +
                    "<Label>" + cond.Label + "</Label>" +
                    "<Penalty>" + Calendar.Format(cond.Weight) + "</Penalty>" +
                    "</Violation>");
        }
      }

      if (bVerbose == true) {
        return sb.ToString();
      }
      
      return null;
    }

    #endregion Constraint Method
  }
}
