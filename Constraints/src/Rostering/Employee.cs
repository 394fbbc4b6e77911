/*
 * Describes one employee: calendar, skills, requested shift weights, cover resources, per-day and
 * per-slot fixed flags, and the profile in Constraints that BuildRules turns into ordered scoring
 * and validation rule arrays. Slot arrays such as FixedShifts are flat, indexed day *
 * ShiftTypeCount() + shift. The CanWork methods let every value through while the profile's filter
 * is off and otherwise ask the profile's IsAllowed. Constraints must be set before
 * HasCombinationRules or the CanWork methods are used, since they read it without a null check.
 */
using System;
using System.Collections.Generic;

namespace Rostering {
  public class Employee {
    internal Calendar Calendar;
    public readonly string Id = "";
    public string Name = "";
    internal List<string> SkillNames = new List<string>();
    internal ScheduleModel Constraints;
    /// <summary>
    /// Starts as an empty array; AddShift grows it, and a nonzero length makes BuildRules add the
    /// goal term.
    /// </summary>
    internal ShiftWeight[] Shifts = new ShiftWeight[0];
    internal Rostering2.ConstraintBase[] ScoringRules = new Rostering2.ConstraintBase[0];
    internal Rostering2.ConstraintBase[] ValidationRules = new Rostering2.ConstraintBase[0];
    public bool[] FixedDays;
    internal bool[] FixedUnassigned;
    internal bool[] FixedShifts;
    internal double[] TargetTotals;
    internal double[] MinTotals;
    internal double[] TargetDays;
    internal double[] MinDays;
    /// <summary>
    /// Same ShiftWeight objects as Shifts, grouped by shift.Slot; created on the first AddShift
    /// with one row per calendar day, and a row stays null until that day gets a shift.
    /// </summary>
    internal ShiftWeight[][] ShiftsByDay;
    internal Rostering2.OnOffRequestRule GoalTerm;
    internal Objective[][] RequiredRows;
    internal Objective[][] OptionalRows;
    internal Dictionary<string, CoverResource> CoverResources;
    internal CoverWeightMatrix[] CoverWeights;
    /// <summary>
    /// Rows are indexed by day and columns by shift index; GetCoverValue reads a null row as zero
    /// for every shift.
    /// </summary>
    internal double[][] CoverValues;
    internal int EmployeeIndex;
    internal Employee(string id, Calendar calendar) {
      Id = id;
      Calendar = calendar;
      // Flat per-slot layout: with 7 days and 3 shift types this holds 21 flags, and day 2, shift
      // 1 sits at 2 * 3 + 1 = 7.
      FixedShifts = new bool[calendar.DayCount * calendar.ShiftTypeCount()];
      for (int i = 0; i < FixedShifts.Length; i++) {
        FixedShifts[i] = false;
      }
      FixedDays = new bool[calendar.DayCount];
      FixedUnassigned = new bool[calendar.DayCount];
    }
    public override string ToString() {
      return Name;
    }

    /// <summary>
    /// Taken straight from the profile's NeedsRebuild flag; EmployeeSchedule uses it to choose
    /// between the per-slot AssignedFlags (several shifts a day) and the single Assignments value
    /// per day.
    /// </summary>
    internal bool HasCombinationRules {
      get {
        return Constraints.NeedsRebuild;
      }
    }

    /// <summary>
    /// Empty string when no profile is attached.
    /// </summary>
    public string ProfileName {
      get {
        if (Constraints == null) {
          return "";
        }
        return Constraints.DisplayName;
      }
    }

    /// <summary>
    /// Joins skills in insertion order with ", ", using the calendar's skill name when found and
    /// the raw id otherwise; ids A and B with only A known as Nurse give "Nurse, B", and no skills
    /// give "".
    /// </summary>
    public string SkillList {
      get {
        string s = "";
        int i = 0;
        foreach (string skillId in SkillNames) {
          Skill skill = Calendar.FindSkill(skillId);
          if (skill == null) {
            s += skillId;
          }
          else {
            s += skill.Name;
          }
          if (i + 1 < SkillNames.Count) {
            s += ", ";
          }
          i++;
        }
        return s;
      }
    }
    /// <summary>
    /// Ordinal, case-sensitive duplicate check; a repeat is logged and rejected with false, leaving
    /// the list unchanged.
    /// </summary>
    internal bool AddSkill(string s) {
      foreach (string s_0 in SkillNames) {
        if (s_0.Equals(s, StringComparison.Ordinal)) {
          Rostering2.Logger.Log("Warning: Unable to add Skill : " + s + " to Employee : " + Name + " as already has this skill.");
          return false;
        }
      }
      SkillNames.Add(s);
      return true;
    }
    /// <summary>
    /// Ordinal match against each stored id; s must not be null, as Equals is called on it.
    /// </summary>
    internal bool HasSkill(string s) {
      foreach (string s_0 in SkillNames) {
        if (s.Equals(s_0, StringComparison.Ordinal)) {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Keeps both views in step: the flat Shifts array and the per-day ShiftsByDay row at
    /// shift.Slot, which must be a valid day index. The weight is also registered with the
    /// calendar.
    /// </summary>
    internal void AddShift(ShiftWeight shift) {
      Rostering2.ArrayHelper<ShiftWeight>.AppendItem(ref Shifts, shift);
      if (ShiftsByDay == null) {
        ShiftsByDay = new ShiftWeight[Calendar.DayCount][];
      }
      int di = shift.Slot;
      if (ShiftsByDay[di] == null) {
        ShiftsByDay[di] = new ShiftWeight[] { shift };
      }
      else {
        // Grows the day's row by one element per added shift, keeping insertion order.
        Array.Resize(ref ShiftsByDay[di], ShiftsByDay[di].Length + 1);
        ShiftsByDay[di][ShiftsByDay[di].Length - 1] = shift;
      }
      Calendar.RegisterWeight(shift.Weight);
    }
    /// <summary>
    /// Does nothing without a profile, so ScoringRules and ValidationRules keep their previous
    /// arrays (empty at construction).
    /// </summary>
    internal void BuildRules() {
      if (Constraints == null) {
        return;
      }
      List<Rostering2.ConstraintBase> cns = new List<Rostering2.ConstraintBase>(8);

      // The goal term comes first and is created only when there are total or day targets or
      // minimums, or requested shifts; otherwise GoalTerm keeps its previous value.
      if ((TargetTotals != null) || (MinTotals != null) || (TargetDays != null) || (MinDays != null) || ((Shifts != null) && (Shifts.Length != 0))) {
        GoalTerm = new Rostering2.OnOffRequestRule(this);
        cns.Add(GoalTerm);
      }
      // Profile sections follow in a fixed order, each only if present; EmployeeSchedule sums
      // penalties over ScoringRules in this order.
      if (Constraints.Shifts != null) {
        cns.Add(Constraints.Shifts);
      }
      if (Constraints.Variables != null) {
        cns.Add(Constraints.Variables);
      }
      if (Constraints.ConstraintSection != null) {
        cns.Add(Constraints.ConstraintSection);
      }
      if (Constraints.RuleSection != null) {
        cns.Add(Constraints.RuleSection);
      }
      if (Constraints.GoalSection != null) {
        cns.Add(Constraints.GoalSection);
      }
      ScoringRules = cns.ToArray();
      // Validation uses the same rules with MultipleShiftsConstraint and ValidShiftsRule appended
      // last; the capacity leaves room for those two.
      List<Rostering2.ConstraintBase> cns_0 = new List<Rostering2.ConstraintBase>(ScoringRules.Length + 2);
      cns_0.AddRange(cns);
      cns_0.Add(new Rostering2.MultipleShiftsConstraint());
      cns_0.Add(new Rostering2.ValidShiftsRule());
      ValidationRules = cns_0.ToArray();
    }
    /// <summary>
    /// Culture-sensitive ordering by Id via String.Compare.
    /// </summary>
    internal static int CompareById(Employee x, Employee y) {
      return String.Compare(x.Id, y.Id);
    }
    /// <summary>
    /// Rejects a null resource, one with no weights, or one with a null id, returning false without
    /// logging.
    /// </summary>
    internal bool AddCoverResource(CoverResource resource) {
      if (resource == null || resource.Weights.Count == 0 || resource.ResourceId == null) {
        return false;
      }

      if (CoverResources == null) {
        CoverResources = new Dictionary<string, CoverResource>();
      }
      // The first resource with an id wins; a later one with the same id is logged and dropped.
      if (CoverResources.ContainsKey(resource.ResourceId)) {
        Rostering2.Logger.Log("Warning: Unable to add CoverResource : " + resource.ResourceId + " to Employee : " + Name + " because resource with ID already exists.");
        return false;
      }
      CoverResources.Add(resource.ResourceId, resource);
      return true;
    }
    /// <summary>
    /// Returns null for a null id, when no resource was ever added, or when the id is unknown;
    /// CoverWeightMatrix skips days for which this is null.
    /// </summary>
    internal CoverResource FindCoverResource(string s) {
      if (s == null) {
        return null;
      }

      if (CoverResources == null) {
        return null;
      }
      CoverResource r;
      if (CoverResources.TryGetValue(s, out r)) {
        return r;
      }
      return null;
    }
    /// <summary>
    /// While the profile filter is off every value passes; otherwise the argument goes to IsAllowed
    /// unchanged, and EmployeeSchedule.CanAssign passes a shift index here.
    /// </summary>
    internal bool CanWorkDay(int s) {
      if (!Constraints.FilterActive) {
        return true;
      }
      return Constraints.IsAllowed(s);
    }
    /// <summary>
    /// Every entry must pass; an empty array passes.
    /// </summary>
    internal bool CanWorkDays(int[] s) {
      if (!Constraints.FilterActive) {
        return true;
      }
      for (int i = 0; i < s.Length; i++) {
        if (!Constraints.IsAllowed(s[i])) {
          return false;
        }
      }
      return true;
    }
    /// <summary>
    /// s[i] lists the shift indexes proposed for day di + i, and null entries are skipped. A shift
    /// the filter disallows is still accepted when that day's slot is fixed for this employee.
    /// </summary>
    internal bool CanWorkPattern(List<int>[] s, int di) {
      if (!Constraints.FilterActive) {
        return true;
      }
      for (int i = 0; i < s.Length; i++) {
        List<int> di_0 = s[i];
        if (di_0 != null) {
          // Start of day di + i in FixedShifts: with 3 shift types, di = 4 and i = 1 give t = 15,
          // so shift 2 checks FixedShifts[17].
          int t = (di + i) * Calendar.ShiftTypeCount();
          for (int f = 0; f < di_0.Count; f++) {
            int s_1 = di_0[f];
            if (!Constraints.IsAllowed(s_1) && !FixedShifts[t + s_1]) {
              return false;
            }
          }
        }
      }
      return true;
    }
    /// <summary>
    /// CoverValues must be set and di in range; a day without a row yields 0.
    /// </summary>
    internal double GetCoverValue(int di, int s) {
      double[] d = CoverValues[di];
      if (d == null) {
        return 0;
      }
      return d[s];
    }
  }
}
