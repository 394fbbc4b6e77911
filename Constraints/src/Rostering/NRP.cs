/*
 * Models rostering constraints as clauses of employee assignment conditions and checks them day by
 * day against employee schedules. A Constraint holds Rule clauses. On construction it gathers the
 * distinct employees and the distinct day offsets those clauses refer to. ConstraintEvaluator
 * resolves each condition's employee to a schedule in a Roster once, then asks each
 * AssignmentCondition for a three-valued result per day. Constraints keep a base weight and a
 * current weight, and can be softened and later restored to hard. TimeWindow stores a clock-time
 * range whose end is pushed past 24 hours when the window wraps midnight.
 */
using System.Collections.Generic;
using System.Text;
using TriState = Rostering2.ConditionExpression.TriState;

namespace Rostering {
  /// <summary>
  /// A constraint is a set of clauses joined by "or". In each clause the first condition is the
  /// trigger and the others are the checked conditions.
  /// </summary>
  internal class Constraint {
    internal string Label;
    internal bool IsHard;
    internal bool IsProhibition;
    internal Employee[] Workers;
    internal Rule[] Clauses;
    internal int[] ShiftIndices;
    /// <summary>
    /// Read only by Describe, to decide whether to print the day list.
    /// </summary>
    private bool appliesToAllDays;
    internal int[] Days;
    internal bool[] Availability;
    /// <summary>
    /// Starts equal to isHard and is set by Soften, so RestoreHard can tell which constraints were
    /// once hard.
    /// </summary>
    private bool wasHard;
    private double baseWeight;
    /// <summary>
    /// The current weight can be changed on its own through SetCurrentWeight, and ResetWeight
    /// brings it back to baseWeight.
    /// </summary>
    private double currentWeight;

    internal double Weight {
      get {
        return currentWeight;
      }
      set {
        // Setting Weight overwrites both values, so it also becomes the value that ResetWeight
        // restores.
        currentWeight = value;
        baseWeight = value;
      }
    }

    internal Constraint(string label, Rule[] clauses, double weight, bool isProhibition, bool isHard, bool appliesToAllDays, int[] days, bool[] availability) {
      this.Weight = weight;
      Label = label;
      IsProhibition = isProhibition;
      IsHard = isHard;
      Clauses = clauses;
      wasHard = isHard;
      this.appliesToAllDays = appliesToAllDays;
      Days = days;
      Availability = availability;

      // Distinct subjects are kept in first-seen order, with Contains comparing them by reference.
      List<Employee> workers = new List<Employee>(2);
      foreach (Rule rule in Clauses) {
        foreach (AssignmentCondition condition in rule.Conditions) {
          if (!workers.Contains(condition.Subject)) {
            workers.Add(condition.Subject);
          }
        }
      }
      Workers = workers.ToArray();

      List<int> offsets = new List<int>(Clauses.Length);
      // Offset 0 is always present, so the evaluated day itself is always included. For example,
      // terms with offsets 2 and -1 give ShiftIndices [-1, 0, 2] after sorting.
      offsets.Add(0);
      foreach (Rule rule in Clauses) {
        foreach (AssignmentCondition condition in rule.Conditions) {
          foreach (ShiftTerm term in condition.ShiftTerms) {
            if (!offsets.Contains(term.Offset)) {
              offsets.Add(term.Offset);
            }
          }
          foreach (GroupTerm term in condition.GroupTerms) {
            if (!offsets.Contains(term.Offset)) {
              offsets.Add(term.Offset);
            }
          }
        }
      }
      offsets.Sort();
      ShiftIndices = offsets.ToArray();
    }

    /// <summary>
    /// Builds one sentence per clause from its trigger and its checked conditions, then adds the
    /// day restriction, the hard or soft weight, and the label.
    /// </summary>
    internal string Describe() {
      StringBuilder sb = new StringBuilder(255);
      for (int i = 0; i < Clauses.Length; i++) {
        Rule rule = Clauses[i];
        AssignmentCondition trigger = rule.Conditions[0];
        sb.Append((i > 0 ? " Or if " : "If ") + trigger.Subject.Name + " works");
        AppendTerms(sb, trigger);
        if (IsProhibition) {
          // For a prohibition with only a trigger, matching the trigger is itself the violation,
          // so no "if" part follows.
          sb.Append(rule.Conditions.Count > 1 ? ", a violation occurs if " : ", a violation occurs");
        } else {
          sb.Append(", a violation occurs unless ");
        }
        for (int j = 1; j < rule.Conditions.Count; j++) {
          AssignmentCondition condition = rule.Conditions[j];
          if (j > 1) {
            sb.Append(" and ");
          }
          sb.Append(condition.Subject.Name + " works");
          AppendTerms(sb, condition);
        }
        sb.AppendLine(".");
      }
      // The day list is printed only for day-restricted constraints that actually have days.
      if (!appliesToAllDays && Days != null && Days.Length != 0) {
        sb.Append(" This only applies to days(s): [");
        for (int d = 0; d < Days.Length; d++) {
          sb.Append(Days[d]);
          if (d + 1 < Days.Length) {
            sb.Append(", ");
          }
        }
        sb.Append("]. ");
      }
      if (IsHard) {
        sb.Append(" Hard constraint.");
      } else {
        sb.Append(" Soft constraint, weight=" + Calendar.Format(this.Weight) + ".");
      }
      if (Label != null && Label != "") {
        sb.Append(" (" + Label + ").");
      }
      return sb.ToString();
    }

    /// <summary>
    /// Writes a condition's alternatives joined by " or", with shift terms first and then group
    /// terms. For example, shift A plus shift B at offset 1 gives " Shift A or Shift B (offset=1)".
    /// </summary>
    private static void AppendTerms(StringBuilder sb, AssignmentCondition condition) {
      if (condition.IsAnyShift) {
        sb.Append(" Shift *");
        return;
      }
      for (int k = 0; k < condition.ShiftTerms.Length; k++) {
        if (k > 0) {
          sb.Append(" or");
        }
        ShiftTerm term = condition.ShiftTerms[k];
        sb.Append(" Shift " + term.ShiftType.DisplayName);
        if (term.Offset != 0) {
          sb.Append(" (offset=" + term.Offset.ToString() + ")");
        }
      }
      for (int k = 0; k < condition.GroupTerms.Length; k++) {
        // The first group term still needs " or" when shift terms were written before it.
        if (k > 0 || condition.ShiftTerms.Length != 0) {
          sb.Append(" or");
        }
        GroupTerm term = condition.GroupTerms[k];
        sb.Append(" ShiftGroup [" + term.Group.ToString() + "]");
        if (term.Offset != 0) {
          sb.Append(" (offset=" + term.Offset.ToString() + ")");
        }
      }
    }

    /// <summary>
    /// Turns a hard constraint into a soft one with the given weight, which also becomes the base
    /// weight. Returns false and changes nothing if it is already soft.
    /// </summary>
    internal bool Soften(double weight) {
      if (IsHard) {
        wasHard = true;
        IsHard = false;
        this.Weight = weight;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Has an effect only on constraints that were hard when built or were softened. The weight set
    /// by Soften is kept.
    /// </summary>
    internal void RestoreHard() {
      if (wasHard) {
        IsHard = true;
      }
    }

    internal void SetCurrentWeight(double weight) {
      currentWeight = weight;
    }

    internal void ResetWeight() {
      currentWeight = baseWeight;
    }
  }

  /// <summary>
  /// One condition for one employee. It is met when any of its shift or group terms matches the day
  /// it points at.
  /// </summary>
  internal class AssignmentCondition {
    internal Employee Subject;
    private Calendar calendar;
    /// <summary>
    /// Once set, Evaluate reports Satisfied on every day without looking at the schedule or the
    /// terms.
    /// </summary>
    internal bool IsAnyShift;
    internal ShiftTerm[] ShiftTerms = new ShiftTerm[0];
    internal GroupTerm[] GroupTerms = new GroupTerm[0];

    internal AssignmentCondition(Employee subject) {
      Subject = subject;
      if (subject != null) {
        calendar = subject.Calendar;
      }
    }

    /// <summary>
    /// A null shift type means "any shift". It sets IsAnyShift instead of adding a term, and the
    /// same holds for a null group below.
    /// </summary>
    internal void AddShiftTerm(ShiftType shiftType, int offset) {
      if (shiftType == null) {
        IsAnyShift = true;
        return;
      }
      System.Array.Resize<ShiftTerm>(ref ShiftTerms, ShiftTerms.Length + 1);
      ShiftTerms[ShiftTerms.Length - 1] = new ShiftTerm(shiftType, offset);
    }

    internal void AddGroupTerm(ShiftGroup group, int offset) {
      if (group == null) {
        IsAnyShift = true;
        return;
      }
      System.Array.Resize<GroupTerm>(ref GroupTerms, GroupTerms.Length + 1);
      GroupTerms[GroupTerms.Length - 1] = new GroupTerm(group, offset);
    }

    /// <summary>
    /// Terms are ORed together, and the first match returns Satisfied. If nothing matched, the
    /// result is Undetermined when some term pointed outside the planning horizon, otherwise
    /// Violated. For example, on day 0 a term with offset -1 targets day -1, so it makes the result
    /// Undetermined rather than Violated.
    /// </summary>
    internal TriState Evaluate(EmployeeSchedule schedule, int day) {
      if (IsAnyShift) {
        return TriState.Satisfied;
      }
      bool outOfRange = false;
      int dayCount = schedule.Context.problem.DayCount;
      foreach (ShiftTerm term in ShiftTerms) {
        int target = term.Offset + day;
        if (target < 0 || target >= dayCount) {
          outOfRange = true;
          continue;
        }
        int assigned = schedule.Assignments[target];
        // An unassigned target day can never match, but it is inside the horizon, so it counts
        // toward Violated.
        if (assigned == schedule.Context.unassignedShift) {
          continue;
        }
        // Without combination rules a day holds a single shift index, which is compared directly.
        // With them, AssignedFlags is a flat day-by-shift-type table. For example, with 3 shift
        // types, day 2 and shift 1 give index 7.
        if (!schedule.Person.HasCombinationRules) {
          if (term.ShiftType.Index == assigned) {
            return TriState.Satisfied;
          }
        } else if (schedule.AssignedFlags[target * schedule.Context.problem.ShiftTypeCount() + term.ShiftType.Index]) {
          return TriState.Satisfied;
        }
      }
      foreach (GroupTerm term in GroupTerms) {
        int target = term.Offset + day;
        if (target < 0 || target >= dayCount) {
          outOfRange = true;
          continue;
        }
        int assigned = schedule.Assignments[target];
        if (assigned == schedule.Context.unassignedShift) {
          continue;
        }
        if (!schedule.Person.HasCombinationRules) {
          // Group membership is looked up through the calendar captured from the subject in the
          // constructor.
          if (calendar.IsInGroup(term.Group.Index, assigned)) {
            return TriState.Satisfied;
          }
        } else {
          int shiftCount = schedule.Context.problem.ShiftTypeCount();
          foreach (ShiftType shift in term.Group.ShiftTypes) {
            if (schedule.AssignedFlags[target * shiftCount + shift.Index]) {
              return TriState.Satisfied;
            }
          }
        }
      }
      return outOfRange ? TriState.Undetermined : TriState.Violated;
    }
  }

  /// <summary>
  /// The order of Conditions matters: Describe and ConstraintEvaluator treat index 0 as the
  /// trigger.
  /// </summary>
  internal class Rule {
    internal List<AssignmentCondition> Conditions = new List<AssignmentCondition>(2);

    internal Rule() {
    }

    internal void AddCondition(AssignmentCondition condition) {
      Conditions.Add(condition);
    }
  }

  /// <summary>
  /// Holds one Rule's conditions resolved against a roster, in the same order as the rule.
  /// </summary>
  internal class CheckGroup {
    internal ConditionCheck[] Checks = new ConditionCheck[0];

    internal CheckGroup() {
    }

    internal void AddCheck(ConditionCheck check) {
      System.Array.Resize<ConditionCheck>(ref Checks, Checks.Length + 1);
      Checks[Checks.Length - 1] = check;
    }
  }

  internal class ConditionCheck {
    internal EmployeeSchedule Schedule;
    internal AssignmentCondition Condition;

    internal ConditionCheck(EmployeeSchedule schedule, AssignmentCondition condition) {
      Schedule = schedule;
      Condition = condition;
    }
  }

  /// <summary>
  /// The offset is relative to the day being evaluated, and the same holds for ShiftTerm.
  /// </summary>
  internal class GroupTerm {
    internal ShiftGroup Group;
    internal int Offset;

    internal GroupTerm(ShiftGroup group, int offset) {
      Group = group;
      Offset = offset;
    }
  }

  internal class ShiftTerm {
    internal ShiftType ShiftType;
    internal int Offset;

    internal ShiftTerm(ShiftType shiftType, int offset) {
      ShiftType = shiftType;
      Offset = offset;
    }
  }

  /// <summary>
  /// Evaluates one constraint against the employee schedules of one roster.
  /// </summary>
  internal class ConstraintEvaluator {
    internal Constraint Constraint;
    internal double[] Scores;
    private CheckGroup[] checkGroups;
    internal int CheckedCount;

    internal ConstraintEvaluator(Roster roster, Constraint constraint) {
      Constraint = constraint;
      // Holds one slot per day of the problem.
      Scores = new double[roster.problem.DayCount];
      this.BuildChecks(roster);
    }

    /// <summary>
    /// Builds one CheckGroup per clause, in clause order. Each subject is looked up in the roster
    /// by Id, so conditions are evaluated against that roster's schedules.
    /// </summary>
    private void BuildChecks(Roster roster) {
      checkGroups = new CheckGroup[Constraint.Clauses.Length];
      for (int i = 0; i < Constraint.Clauses.Length; i++) {
        Rule rule = Constraint.Clauses[i];
        checkGroups[i] = new CheckGroup();
        foreach (AssignmentCondition condition in rule.Conditions) {
          checkGroups[i].AddCheck(new ConditionCheck(roster.FindEmployee(condition.Subject.Id), condition));
        }
      }
    }

    /// <summary>
    /// Returns true when some clause matches in the way Describe calls a violation. For
    /// prohibitions, every condition of a clause must be Satisfied. Otherwise the trigger must be
    /// Satisfied and some checked condition definitely Violated.
    /// </summary>
    internal bool IsSatisfiedAt(int day) {
      if (Constraint.IsProhibition) {
        foreach (CheckGroup group in checkGroups) {
          bool allSatisfied = true;
          foreach (ConditionCheck check in group.Checks) {
            // Undetermined counts as not met here, so a pattern cut off at the edge of the horizon
            // does not match.
            if (check.Condition.Evaluate(check.Schedule, day) != TriState.Satisfied) {
              allSatisfied = false;
              break;
            }
          }
          if (allSatisfied) {
            return true;
          }
        }
        return false;
      }
      foreach (CheckGroup group in checkGroups) {
        ConditionCheck trigger = group.Checks[0];
        if (trigger.Condition.Evaluate(trigger.Schedule, day) == TriState.Satisfied) {
          for (int i = 1; i < group.Checks.Length; i++) {
            ConditionCheck check = group.Checks[i];
            // Only a definite Violated counts. An Undetermined result near the horizon edge does
            // not fire the clause.
            if (check.Condition.Evaluate(check.Schedule, day) == TriState.Violated) {
              return true;
            }
          }
        }
      }
      return false;
    }
  }

  internal class Limits {
    internal const int MaxSlots = 2048;

    public Limits() {
    }
  }

  /// <summary>
  /// Ordered by start time, and for the same start the later end comes first.
  /// </summary>
  internal class TimeWindow : System.IComparable<TimeWindow> {
    internal readonly bool CrossesMidnight;
    internal readonly string Display;
    private readonly System.TimeSpan start;
    private readonly System.TimeSpan end;
    internal bool IsEnabled = true;

    internal TimeWindow(System.TimeSpan start, System.TimeSpan end) {
      this.start = start;
      this.end = end;
      // Display is built before the end is adjusted, so it shows the times as they were given.
      Display = this.start.ToString() + " - " + this.end.ToString();
      // An end earlier than the start wraps past midnight. For example, 22:00 to 06:00 stores the
      // end as 30:00.
      if (this.end < this.start) {
        CrossesMidnight = true;
        this.end = this.end.Add(new System.TimeSpan(24, 0, 0));
        return;
      }
      // An end already given beyond 24 hours is kept as it is and also marks the window as
      // crossing midnight.
      if (this.end > new System.TimeSpan(24, 0, 0)) {
        CrossesMidnight = true;
        return;
      }
      CrossesMidnight = false;
    }

    public int CompareTo(TimeWindow other) {
      if (this.Start != other.Start) {
        return System.TimeSpan.Compare(this.Start, other.Start);
      }
      // The arguments are swapped so that, for equal starts, the longer window sorts first.
      return System.TimeSpan.Compare(other.End, this.End);
    }

    internal System.TimeSpan Start {
      get {
        return start;
      }
    }

    internal System.TimeSpan End {
      get {
        return end;
      }
    }

    public override string ToString() {
      return Display;
    }

    public override bool Equals(object obj) {
      if (obj == null || GetType() != obj.GetType()) {
        return false;
      }
      TimeWindow other = (TimeWindow)obj;
      // IsEnabled takes part in equality. The hash uses only the start, which equal windows always
      // share.
      return other.start.Ticks == start.Ticks && other.end.Ticks == end.Ticks && other.IsEnabled == IsEnabled;
    }

    public override int GetHashCode() {
      return start.GetHashCode();
    }

    /// <summary>
    /// Formats a time as zero-padded hh:mm:ss from the Hours component, so whole days are dropped.
    /// For example, a stored end of 30:00 prints as "06:00:00".
    /// </summary>
    internal static string FormatTime(System.TimeSpan time) {
      string text = (time.Hours < 10 ? "0" : "") + time.Hours.ToString() + ":";
      text = text + (time.Minutes < 10 ? "0" : "") + time.Minutes.ToString() + ":";
      text = text + (time.Seconds < 10 ? "0" : "") + time.Seconds.ToString();
      return text;
    }
  }
}
