/*
 * Holds one employee's working state inside a Roster, plus the scoring and feasibility checks that
 * read it. Assignments keeps one shift index per day (Roster.unassignedShift when empty);
 * AssignedFlags keeps per-slot flags at day * ShiftTypeCount() + shift for employees with
 * combination rules. Score methods run each of Person.ScoringRules over a day range and keep Cost
 * and the roster's totalPenalty in step. WriteXml emits violations by rule category and recounts
 * hard violations; ParseViolations reads that XML back into violation objects and per-day notes.
 * SetFixed copies fixed state into the Employee, which UnassignInvalidCombos respects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Core = ELTERO.NRP.Core;

namespace Rostering {
  public class EmployeeSchedule : IComparable<EmployeeSchedule> {
    internal List<ConstraintEvaluator> ScheduleNotes = new List<ConstraintEvaluator>();
    internal int[] Assignments;
    internal bool[] AssignedFlags;
    /// <summary>
    /// Count of hard violations, recomputed at the end of each WriteXml call.
    /// </summary>
    internal int PenaltyTotal;
    /// <summary>
    /// Per-day note text and violation marks filled by ParseViolations, AppendNote and
    /// MarkViolated; both are allocated lazily, so null means nothing recorded yet.
    /// </summary>
    StringBuilder[] dayNotes;
    bool[] violatedDays;
    internal Roster Context;
    public Employee Person;
    internal int Order;
    internal readonly int BaseOrder;
    internal double Cost;
    internal bool[] RuleFlags;
    internal Rostering2.ScoreTracker SpanTracker;
    internal Rostering2.CoverageState PatternCosts;
    internal Rostering2.WorkloadCostTracker WorkloadCosts;
    internal Rostering2.EvaluationState TimeOffCosts;
    internal Rostering2.ConstraintResults CoverCosts;
    internal Rostering2.RestState OtherCosts;
    internal ObjectiveTerm[][] Requirements;
    internal ObjectiveTerm[][] Limits;
    internal bool[] LockedDays;
    internal bool[] PinnedDays;
    /// <summary>
    /// Starts with every day unassigned and no slot flags set. Each tracker is created only if the
    /// matching goal term or profile section exists, so the others stay null and later code checks
    /// them before use. Person.Constraints must be non-null.
    /// </summary>
    internal EmployeeSchedule(Roster roster, Employee employee, int order) {
      Context = roster;
      Person = employee;
      BaseOrder = order;
      Order = order;
      Assignments = new int[roster.problem.DayCount];
      for (int i = 0; i < Assignments.Length; i++) {
        Assignments[i] = roster.unassignedShift;
      }
      AssignedFlags = new bool[roster.problem.DayCount * roster.problem.ShiftTypeCount()];
      // One flag per entry of the profile's VariableIndex.
      RuleFlags = new bool[employee.Constraints.VariableIndex.Count];
      if (employee.GoalTerm != null) {
        SpanTracker = new Rostering2.ScoreTracker(roster.problem);
      }
      if (employee.Constraints.Shifts != null) {
        PatternCosts = new Rostering2.CoverageState(employee.Constraints.Shifts);
      }
      if (employee.Constraints.Variables != null) {
        WorkloadCosts = new Rostering2.WorkloadCostTracker(employee.Constraints.Variables);
      }
      if (employee.Constraints.ConstraintSection != null) {
        TimeOffCosts = new Rostering2.EvaluationState(employee.Constraints);
      }
      if (employee.Constraints.RuleSection != null) {
        CoverCosts = new Rostering2.ConstraintResults(employee.Constraints);
      }
      if (employee.Constraints.GoalSection != null) {
        OtherCosts = new Rostering2.RestState(employee.Constraints);
      }
      // These flags hold one entry per block requirement, not per day, and exist only when the
      // problem has block cover.
      if (roster.problem.HasBlockCover) {
        LockedDays = new bool[roster.problem.BlockRequirements.Length];
        PinnedDays = new bool[roster.problem.BlockRequirements.Length];
      }
    }
    /// <summary>
    /// Sorts by descending Cost: this schedule with Cost 5 against one with Cost 3 returns -1,
    /// placing it first. Costs equal within Core.Dbl tolerance fall back to descending Person.Id,
    /// so Id "B" comes before "A".
    /// </summary>
    public int CompareTo(EmployeeSchedule other) {
      if (Core.Dbl.EQ(other.Cost, Cost)) {
        return other.Person.Id.CompareTo(Person.Id);
      }
      if (other.Cost > Cost) {
        return 1;
      }
      return -1;
    }
    public override string ToString() {
      return Person.Name;
    }
    /// <summary>
    /// Resets only the goal-term, rule-section and goal-section trackers before rescoring every day
    /// with commit on; the other trackers keep their state.
    /// </summary>
    internal double RefreshAndScore() {
      if (SpanTracker != null) {
        SpanTracker.Reset();
      }
      if (CoverCosts != null) {
        CoverCosts.Reset();
      }
      if (OtherCosts != null) {
        OtherCosts.Reset();
      }
      return ScoreAll();
    }
    internal double ScoreAll() {
      // The whole schedule is days 0 to DayCount - 1 inclusive, with commit on.
      return ScoreRange(0, Context.problem.DayCount - 1, true);
    }
    /// <summary>
    /// Sums each scoring rule's penalty for the inclusive day range, passing commit through to the
    /// rules; Cost and the roster total are left untouched.
    /// </summary>
    internal double ScoreRange(int firstDay, int lastDay, bool commit) {
      double weight = 0;
      for (int k = 0; k < Person.ScoringRules.Length; k++) {
        double weight_func = Person.ScoringRules[k].PenaltyForRange(this, firstDay, lastDay, commit);
        weight += weight_func;
      }
      return weight;
    }
    internal void RescoreAll() {
      ApplyScore(0, Context.problem.DayCount - 1, true);
    }
    /// <summary>
    /// Swaps this schedule's old contribution for the new one in the roster total: total 100, Cost
    /// 10 and a new score of 7 leave total 97 and Cost 7.
    /// </summary>
    internal void ApplyScore(int firstDay, int lastDay, bool commit) {
      double old_weight = Cost;
      double new_weight = 0;
      for (int k = 0; k < Person.ScoringRules.Length; k++) {
        new_weight += Person.ScoringRules[k].PenaltyForRange(this, firstDay, lastDay, commit);
      }
      Context.totalPenalty = (Context.totalPenalty - old_weight) + new_weight;
      Cost = new_weight;
    }
    /// <summary>
    /// fixed_weight is the room left for this schedule once everyone else's penalty is taken out of
    /// budget: budget 50, total 60 and Cost 15 give 50 - 45 = 5. Each rule gets the remaining room
    /// as max_extra, and scoring stops once the sum reaches the room, so the stored Cost can then
    /// be a partial sum at or above it.
    /// </summary>
    internal void ApplyWithBudget(double budget, int firstDay, int lastDay, bool commit) {
      double old_weight = Cost;
      double fixed_weight = budget - (Context.GetTotalPenalty() - old_weight);
      double new_weight = 0;
      if (Core.Dbl.GT(fixed_weight, 0)) {
        for (int k = 0; k < Person.ScoringRules.Length; k++) {
          double max_extra = fixed_weight - new_weight;
          new_weight += Person.ScoringRules[k].PenaltyUpTo(this, firstDay, lastDay, commit, true, max_extra);
          if (Core.Dbl.GE(new_weight, fixed_weight)) {
            break;
          }
        }
      }
      Context.totalPenalty = (Context.totalPenalty - old_weight) + new_weight;
      Cost = new_weight;
    }
    /// <summary>
    /// Runs every rule with commit on for its effect on rule state, discarding the penalties; Cost
    /// and totalPenalty are not updated.
    /// </summary>
    internal void ApplyRange(int firstDay, int lastDay) {
      for (int k = 0; k < Person.ScoringRules.Length; k++) {
        Person.ScoringRules[k].PenaltyForRange(this, firstDay, lastDay, true);
      }
    }
    /// <summary>
    /// With a writer, emits an Employee element holding one element per category that has
    /// violations, with rules of category Other gathered into a single Other element written last.
    /// With a null writer the rules still collect violations, without text output. Either way
    /// PenaltyTotal is rebuilt from the trackers' hard-violation counts.
    /// </summary>
    internal void WriteXml(TextWriter tw) {
      StringBuilder ignored_combos = null;
      if (tw != null) {
        ignored_combos = new StringBuilder();
        tw.Write("<Employee ID=\"" + Person.Id + "\">");
      }
      for (int k = 0; k < Person.ScoringRules.Length; k++) {
        Rostering2.ConstraintBase constraint = Person.ScoringRules[k];
        if (tw != null) {
          string l = constraint.CollectViolations(this, true);
          // Rules returning an empty string add no element.
          if (l != String.Empty) {
            if (constraint.Category().Equals("Other", StringComparison.InvariantCulture)) {
              ignored_combos.Append(l);
            }
            else {
              tw.Write("<" + constraint.Category() + ">" + l + "</" + constraint.Category() + ">");
            }
          }
        }
        else {
          constraint.CollectViolations(this, false);
        }
      }
      if (tw != null) {
        if (ignored_combos.Length > 0) {
          tw.Write("<Other>" + ignored_combos.ToString() + "</Other>");
        }
        tw.Write("</Employee>");
      }
      // Sum of hard violations over whichever trackers exist; the rule-section count is taken
      // against the profile's RuleList.
      PenaltyTotal = 0;
      if (PatternCosts != null) {
        PenaltyTotal += PatternCosts.ViolationCount;
      }
      if (WorkloadCosts != null) {
        PenaltyTotal += WorkloadCosts.HardViolations;
      }
      if (TimeOffCosts != null) {
        PenaltyTotal += TimeOffCosts.HardViolationCount;
      }
      if (CoverCosts != null) {
        PenaltyTotal += CoverCosts.CountHardViolations(Person.Constraints.RuleList);
      }
      if (OtherCosts != null) {
        PenaltyTotal += OtherCosts.HardViolationCount;
      }
    }
    /// <summary>
    /// Culture-sensitive ordering by employee name.
    /// </summary>
    internal static int CompareByName(EmployeeSchedule x, EmployeeSchedule y) {
      return String.Compare(x.Person.Name, y.Person.Name);
    }
    /// <summary>
    /// Returns an empty string when no notes exist, the day is out of range, or that day's note is
    /// empty.
    /// </summary>
    internal string GetNote(int day) {
      if (dayNotes == null) {
        return "";
      }
      if (day < 0 || day >= dayNotes.Length) {
        return "";
      }
      if (!Rostering2.TextHelper.IsEmpty(dayNotes[day])) {
        return dayNotes[day].ToString();
      }
      return "";
    }
    internal bool IsViolated(int day) {
      if (violatedDays == null) {
        return false;
      }
      if (day < 0 || day >= violatedDays.Length) {
        return false;
      }
      return violatedDays[day];
    }
    /// <summary>
    /// Reads the XML WriteXml produces for one employee. With annotate, day notes and violation
    /// marks are cleared (or allocated) first, then refilled from each violation's Cell values;
    /// with collect, one typed violation object is added per Violation element. Null or empty xml
    /// returns an empty list after that reset.
    /// </summary>
    internal List<Rostering2.Violation> ParseViolations(string xml, bool annotate, bool collect) {
      if (annotate) {
        if (violatedDays == null) {
          violatedDays = new bool[Context.problem.DayCount];
        }
        else {
          Array.Clear(violatedDays, 0, violatedDays.Length);
        }
        if (dayNotes == null) {
          dayNotes = new StringBuilder[Context.problem.DayCount];
        }
        for (int k = 0; k < dayNotes.Length; k++) {
          if (dayNotes[k] == null) {
            dayNotes[k] = new StringBuilder();
          }
          else {
            dayNotes[k].Length = 0;
          }
        }
      }
      List<Rostering2.Violation> list = new List<Rostering2.Violation>();
      if (String.IsNullOrEmpty(xml)) {
        return list;
      }
      // Fragment conformance lets the reader take a lone Employee element; whitespace and comments
      // are skipped so the element-by-element reads below land on the expected names.
      System.Xml.XmlReaderSettings xml_reader_settings = new System.Xml.XmlReaderSettings();
      xml_reader_settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
      xml_reader_settings.IgnoreWhitespace = true;
      xml_reader_settings.IgnoreComments = true;
      System.Xml.XmlReader xml_reader = System.Xml.XmlReader.Create(new StringReader(xml), xml_reader_settings);
      xml_reader.MoveToContent();
      // Read from the root before moving on; it tags every collected violation.
      string string_emp_id = xml_reader.GetAttribute("ID");
      // An empty Employee element holds no violations, so nothing else is read.
      if (xml_reader.IsEmptyElement) {
        xml_reader.Read();
      }
      else {
        xml_reader.ReadStartElement("Employee");
        // Each pass handles one category element, and the loop ends at the Employee end tag.
        // Within a category, inner loops read Violation elements until the category's end tag.
        while (!xml_reader.Name.Equals("Employee", StringComparison.Ordinal)) {
          if (xml_reader.Name.Equals("Requests", StringComparison.Ordinal)) {
            xml_reader.ReadStartElement("Requests");
            while (!xml_reader.Name.Equals("Requests", StringComparison.Ordinal)) {
              // Child elements must appear in exactly this order (ID, Label, Penalty, Cell), since
              // each ReadElementContentAsString expects the named element next.
              xml_reader.ReadStartElement("Violation");
              string id1 = xml_reader.ReadElementContentAsString("ID", "");
              string label1 = xml_reader.ReadElementContentAsString("Label", "");
              string sPenalty1 = xml_reader.ReadElementContentAsString("Penalty", "");
              // Cell is the day index; int.Parse uses the current culture, while penalties are
              // parsed with RosterParser.Culture.
              int day1 = int.Parse(xml_reader.ReadElementContentAsString("Cell", ""));
              xml_reader.ReadEndElement();
              if (annotate) {
                string errorMessage = "Requested " + label1 + " (" + id1 + ") day=" + day1.ToString() + " not granted (penalty=" + sPenalty1 + ")." + Environment.NewLine;
                // Each note gets an extra blank line, so several violations on one day stay
                // separated.
                AppendNote(errorMessage + Environment.NewLine, day1);
                MarkViolated(day1);
              }
              if (collect) {
                double dPenalty1 = double.Parse(sPenalty1, Rostering2.RosterParser.Culture);
                list.Add(new Rostering2.RequestViolation(string_emp_id, id1, label1, dPenalty1, day1));
              }
            }
            xml_reader.ReadEndElement();
          }
          else if (xml_reader.Name.Equals("Patterns", StringComparison.Ordinal)) {
            xml_reader.ReadStartElement("Patterns");
            while (!xml_reader.Name.Equals("Patterns", StringComparison.Ordinal)) {
              xml_reader.ReadStartElement("Violation");
              List<int> days = collect ? new List<int>() : null;
              string label2 = xml_reader.ReadElementContentAsString("Label", "");
              // minmax and tgt are attributes of the Count element, read while the reader sits on
              // it; weight is read from WeightFunction the same way.
              string sMinMax = xml_reader.GetAttribute("minmax");
              string sTgt = xml_reader.GetAttribute("tgt");
              string sCount = xml_reader.ReadElementContentAsString("Count", "");
              string sWeight = xml_reader.GetAttribute("weight");
              string weight_function = xml_reader.ReadElementContentAsString("WeightFunction", "");
              string sPenalty2 = xml_reader.ReadElementContentAsString("Penalty", "");
              string errorMessage = null;
              if (annotate) {
                errorMessage = "Pattern constraint: '" + label2 + "'. Matched " + sCount + " (penalty=" + sPenalty2 + ", function=" + weight_function + ")." + Environment.NewLine;
              }
              // Matches contains one Cells group per match; each Cell is a day index, and collect
              // keeps each day once even if several matches share it.
              xml_reader.ReadStartElement("Matches");
              while (!xml_reader.Name.Equals("Matches", StringComparison.Ordinal)) {
                xml_reader.ReadStartElement("Cells");
                while (!xml_reader.Name.Equals("Cells", StringComparison.Ordinal)) {
                  int day2 = int.Parse(xml_reader.ReadElementContentAsString("Cell", ""));
                  if (annotate) {
                    AppendNote(errorMessage + Environment.NewLine, day2);
                    MarkViolated(day2);
                  }
                  if (collect && !days.Contains(day2)) {
                    days.Add(day2);
                  }
                }
                xml_reader.ReadEndElement();
              }
              // Closes Matches, then the Violation element.
              xml_reader.ReadEndElement();
              xml_reader.ReadEndElement();
              if (collect) {
                double dPenalty2 = double.Parse(sPenalty2, Rostering2.RosterParser.Culture);
                list.Add(new Rostering2.PatternViolation(string_emp_id, label2, int.Parse(sCount), weight_function, dPenalty2, days, sWeight, sTgt, sMinMax));
              }
            }
            xml_reader.ReadEndElement();
          }
          else if (xml_reader.Name.Equals("Workload", StringComparison.Ordinal)) {
            xml_reader.ReadStartElement("Workload");
            while (!xml_reader.Name.Equals("Workload", StringComparison.Ordinal)) {
              xml_reader.ReadStartElement("Violation");
              string label3 = xml_reader.ReadElementContentAsString("Label", "");
              // Workload and Other counts are doubles parsed with RosterParser.Culture, unlike the
              // integer pattern count.
              double count = double.Parse(xml_reader.ReadElementContentAsString("Count", ""), Rostering2.RosterParser.Culture);
              string weight_function = xml_reader.ReadElementContentAsString("WeightFunction", "");
              string sPenalty3 = xml_reader.ReadElementContentAsString("Penalty", "");
              string errorMessage = null;
              if (annotate) {
                errorMessage = "Workload constraint: '" + label3 + "'. Assigned " + count.ToString() + " (penalty=" + sPenalty3 + ", function=" + weight_function + ")." + Environment.NewLine;
              }
              xml_reader.ReadStartElement("Cells");
              while (!xml_reader.Name.Equals("Cells", StringComparison.Ordinal)) {
                int day3 = int.Parse(xml_reader.ReadElementContentAsString("Cell", ""));
                if (annotate) {
                  AppendNote(errorMessage + Environment.NewLine, day3);
                  MarkViolated(day3);
                }
              }
              xml_reader.ReadEndElement();
              xml_reader.ReadEndElement();
              if (collect) {
                double dPenalty3 = double.Parse(sPenalty3, Rostering2.RosterParser.Culture);
                list.Add(new Rostering2.WorkloadViolation(string_emp_id, label3, count, weight_function, dPenalty3));
              }
            }
            xml_reader.ReadEndElement();
          }
          else if (xml_reader.Name.Equals("Other", StringComparison.Ordinal)) {
            xml_reader.ReadStartElement("Other");
            while (!xml_reader.Name.Equals("Other", StringComparison.Ordinal)) {
              xml_reader.ReadStartElement("Violation");
              // Other violations carry their constraint name first, which also heads the note
              // text.
              string constraint_name = xml_reader.ReadElementContentAsString("Constraint", "");
              string label4 = xml_reader.ReadElementContentAsString("Label", "");
              double count = double.Parse(xml_reader.ReadElementContentAsString("Count", ""), Rostering2.RosterParser.Culture);
              string weight_function = xml_reader.ReadElementContentAsString("WeightFunction", "");
              string sPenalty4 = xml_reader.ReadElementContentAsString("Penalty", "");
              string errorMessage = null;
              if (annotate) {
                errorMessage = constraint_name + " constraint: '" + label4 + "'. Count " + count.ToString() + " (penalty=" + sPenalty4 + ", function=" + weight_function + ")." + Environment.NewLine;
              }
              xml_reader.ReadStartElement("Cells");
              while (!xml_reader.Name.Equals("Cells", StringComparison.Ordinal)) {
                int day = int.Parse(xml_reader.ReadElementContentAsString("Cell", ""));
                if (annotate) {
                  AppendNote(errorMessage + Environment.NewLine, day);
                  MarkViolated(day);
                }
              }
              xml_reader.ReadEndElement();
              xml_reader.ReadEndElement();
              if (collect) {
                double dPenalty4 = double.Parse(sPenalty4, Rostering2.RosterParser.Culture);
                list.Add(new Rostering2.EmployeeViolation(constraint_name, string_emp_id, label4, count, weight_function, dPenalty4));
              }
            }
            xml_reader.ReadEndElement();
          }
          else if (xml_reader.Name.Equals("Conditionals", StringComparison.Ordinal)) {
            // Conditional violations carry no cells, so they add no notes or marks, only list
            // entries under collect.
            xml_reader.ReadStartElement("Conditionals");
            while (!xml_reader.Name.Equals("Conditionals", StringComparison.Ordinal)) {
              xml_reader.ReadStartElement("Violation");
              string label = xml_reader.ReadElementContentAsString("Label", "");
              string sPenalty = xml_reader.ReadElementContentAsString("Penalty", "");
              xml_reader.ReadEndElement();
              if (collect) {
                double dPenalty = double.Parse(sPenalty, Rostering2.RosterParser.Culture);
                list.Add(new Rostering2.ConditionalViolation(string_emp_id, label, dPenalty));
              }
            }
            xml_reader.ReadEndElement();
          }
          else {
            Rostering2.ConsoleWriter.WriteLine("Warning: Unexpected element '" + xml_reader.Name + "'.");
            return list;
          }
        }
        xml_reader.ReadEndElement();
      }
      return list;
    }
    /// <summary>
    /// Out-of-range days are ignored; notes accumulate per day through TextHelper.AppendTruncated
    /// with a limit of 2048.
    /// </summary>
    internal void AppendNote(string text, int day) {
      if (dayNotes == null) {
        dayNotes = new StringBuilder[Context.problem.DayCount];
      }
      if (day < 0 || day >= dayNotes.Length) {
        return;
      }
      if (dayNotes[day] == null) {
        dayNotes[day] = new StringBuilder();
      }
      Rostering2.TextHelper.AppendTruncated(dayNotes[day], text, 2048);
    }
    /// <summary>
    /// Allocates lazily; out-of-range days are ignored.
    /// </summary>
    internal void MarkViolated(int day) {
      if (violatedDays == null) {
        violatedDays = new bool[Context.problem.DayCount];
      }
      if (day < 0 || day >= violatedDays.Length) {
        return;
      }
      violatedDays[day] = true;
    }
    /// <summary>
    /// With combination rules counts occupied slots for the day (flags at 6 and 8 on day 2 with 3
    /// shift types give 2); otherwise a day holds 0 or 1 shift, read from Assignments.
    /// </summary>
    internal int CountShiftsOnDay(int day) {
      if (Person.HasCombinationRules) {
        int count = 0;
        int qty_shifts = Context.problem.ShiftTypeCount();
        int x = day * qty_shifts;
        for (int i = x; i < x + qty_shifts; i++) {
          if (AssignedFlags[i]) {
            count++;
          }
        }
        return count;
      }
      if (Assignments[day] == Context.unassignedShift) {
        return 0;
      }
      return 1;
    }
    /// <summary>
    /// Returns true when the shift is blocked and false when it can go in: blocked if the day
    /// already has an assignment (no combination rules), if the slot is taken or CanAddShift
    /// refuses (combination rules), or if the employee's filter disallows the shift. The unassigned
    /// marker returns false.
    /// </summary>
    internal bool CanAssign(int day, int shift) {
      if (shift == Context.unassignedShift) {
        return false;
      }
      if (!Person.HasCombinationRules) {
        if (Assignments[day] != Context.unassignedShift) {
          return true;
        }
      }
      else {
        if (AssignedFlags[day * Context.problem.ShiftTypeCount() + shift]) {
          return true;
        }
        if (!CanAddShift(day, shift)) {
          return true;
        }
      }
      if (!Person.CanWorkDay(shift)) {
        return true;
      }
      return false;
    }
    /// <summary>
    /// shifts[i] is proposed for day startDay + i. As with CanAssign, true means some day blocks
    /// the pattern: a taken slot, a shift CanAddShift refuses, or, for an unassigned entry, a day
    /// whose present combination fails DayComboValid.
    /// </summary>
    internal bool CanAssignAll(int startDay, int[] shifts) {
      int qty_shifts = Context.problem.ShiftTypeCount();
      for (int i_1 = 0; i_1 < shifts.Length; i_1++) {
        int _s = shifts[i_1];
        int day = startDay + i_1;
        if (_s != Context.unassignedShift) {
          if (AssignedFlags[day * qty_shifts + _s]) {
            return true;
          }
          if (!CanAddShift(day, _s)) {
            return true;
          }
        }
        else if (!DayComboValid(day)) {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Decides whether shift can join the day's present shifts. An empty day or an enabled profile
    /// accepts outright. Otherwise an entry in Exclusions[shift] whose shifts are exactly the
    /// occupied slots (same count, all occupied) accepts; failing that, a ready compatibility table
    /// accepts only if shift is compatible with every occupied slot, and with neither table the
    /// answer is false.
    /// </summary>
    bool CanAddShift(int day, int shift) {
      if (Assignments[day] == Context.unassignedShift) {
        return true;
      }
      if (Person.Constraints.IsEnabled) {
        return true;
      }
      int qty_shifts = Context.problem.ShiftTypeCount();
      int t = day * qty_shifts;
      if (Person.Constraints.Exclusions != null) {
        int count = 0;
        for (int i_2 = t; i_2 < t + qty_shifts; i_2++) {
          if (AssignedFlags[i_2]) {
            count++;
          }
        }
        // With 3 shift types on day 2 and slots 6 and 8 occupied, count is 2, so entry {0, 2}
        // matches and accepts, while {0} is skipped for its length.
        foreach (int[] array_0 in Person.Constraints.Exclusions[shift]) {
          if (array_0.Length == count) {
            bool matched = true;
            for (int i_4 = 0; i_4 < array_0.Length; i_4++) {
              if (!AssignedFlags[t + array_0[i_4]]) {
                matched = false;
                break;
              }
            }
            if (matched) {
              return true;
            }
          }
        }
      }
      if (Person.Constraints.CompatibilityReady) {
        bool[] compatible = Person.Constraints.Compatibility[shift];
        for (int end = t + qty_shifts, j = t; j < end; j++) {
          if (AssignedFlags[j] && !compatible[j - t]) {
            return false;
          }
        }
        return true;
      }
      return false;
    }
    /// <summary>
    /// Checks the day's present set of shifts. Enabled profiles, empty days and single-shift days
    /// pass. Exclusions are looked up by Assignments[day], and an entry matches when its length
    /// plus one equals the shift count and all its shifts are occupied; otherwise a ready
    /// compatibility table must allow every occupied pair, and with neither table the day fails.
    /// </summary>
    internal bool DayComboValid(int day) {
      if (Person.Constraints.IsEnabled) {
        return true;
      }
      if (Assignments[day] == Context.unassignedShift) {
        return true;
      }
      int count = CountShiftsOnDay(day);
      if (count <= 1) {
        return true;
      }
      if (Person.Constraints.Exclusions != null) {
        int qty_shifts = Context.problem.ShiftTypeCount();
        int x = day * qty_shifts;
        int key = Assignments[day];
        foreach (int[] array_0 in Person.Constraints.Exclusions[key]) {
          // The + 1 counts the Assignments[day] shift itself: with Assignments[2] = 0 and slots 6
          // and 8 set (3 shift types), count is 2 and entry {2} matches.
          if (array_0.Length + 1 == count) {
            bool matched = true;
            for (int i_5 = 0; i_5 < array_0.Length; i_5++) {
              if (!AssignedFlags[x + array_0[i_5]]) {
                matched = false;
                break;
              }
            }
            if (matched) {
              return true;
            }
          }
        }
      }
      if (Person.Constraints.CompatibilityReady) {
        int qty_shifts = Context.problem.ShiftTypeCount();
        int t = day * qty_shifts;
        // Each occupied slot is checked only against later occupied slots, so each pair is tested
        // once using the earlier shift's compatibility row.
        for (int end = t + qty_shifts, x = t; x < end; x++) {
          if (AssignedFlags[x]) {
            int shift = x - t;
            bool[] compatible = Person.Constraints.Compatibility[shift];
            for (int i = x + 1; i < end; i++) {
              if (AssignedFlags[i] && !compatible[i - t]) {
                return false;
              }
            }
          }
        }
        return true;
      }
      return false;
    }
    /// <summary>
    /// Runs only for profiles that need rebuild and are not enabled. For each day failing
    /// DayComboValid it logs and releases every occupied, non-fixed slot one at a time through
    /// Roster.ReleaseAssignments; fixed slots stay, so the day can remain invalid.
    /// </summary>
    internal void UnassignInvalidCombos() {
      if (!Person.Constraints.NeedsRebuild) {
        return;
      }
      if (Person.Constraints.IsEnabled) {
        return;
      }
      for (int i = 0; i < Context.problem.DayCount; i++) {
        if (!DayComboValid(i)) {
          Rostering2.Logger.Log("Warning: Shift combo on day '" + i.ToString() + "' for employee '" + Person.Id + "' is not valid. Unassigning non-fixed shifts...");
          int qty_shifts = Context.problem.ShiftTypeCount();
          // One-element array reused for each release call.
          int[] sid = new int[1];
          for (int s = 0; s < qty_shifts; s++) {
            if (AssignedFlags[i * qty_shifts + s] && !Person.FixedShifts[i * qty_shifts + s]) {
              sid[0] = s;
              Context.ReleaseAssignments(this, i, sid);
            }
          }
        }
      }
    }
    /// <summary>
    /// Mirrors fixing into the Employee. Fixing records in FixedUnassigned whether the day is
    /// empty, marks the day's occupied slots (or its single assignment) in FixedShifts, and sets
    /// the problem's HasFixedAssignments, which this method never clears. Unfixing clears
    /// FixedUnassigned and every slot of the day.
    /// </summary>
    internal void SetFixed(int dayIndex, bool isFixed) {
      Person.FixedDays[dayIndex] = isFixed;
      int qty_shifts = Context.problem.ShiftTypeCount();
      if (isFixed) {
        if (Assignments[dayIndex] == Context.unassignedShift) {
          Person.FixedUnassigned[dayIndex] = true;
        }
        else {
          Person.FixedUnassigned[dayIndex] = false;
        }
        if (Person.HasCombinationRules) {
          for (int i = 0; i < qty_shifts; i++) {
            if (AssignedFlags[dayIndex * qty_shifts + i]) {
              Person.FixedShifts[dayIndex * qty_shifts + i] = true;
            }
          }
        }
        else {
          int shiftIndex = Assignments[dayIndex];
          if (shiftIndex != Context.unassignedShift) {
            Person.FixedShifts[dayIndex * qty_shifts + shiftIndex] = true;
          }
        }
        Context.problem.HasFixedAssignments = true;
      }
      else {
        Person.FixedUnassigned[dayIndex] = false;
        for (int i = 0; i < qty_shifts; i++) {
          Person.FixedShifts[dayIndex * qty_shifts + i] = false;
        }
      }
    }
    /// <summary>
    /// Unfixes every day first. Unless keepUnfixed, replays each day's current assignment through
    /// Roster.SetDay (every occupied slot with combination rules, otherwise the Assignments value,
    /// including the unassigned marker) and then fixes every day from the resulting state.
    /// </summary>
    internal void ResetAssignments(bool keepUnfixed) {
      for (int i = 0; i < Context.problem.DayCount; i++) {
        SetFixed(i, false);
      }
      if (!keepUnfixed) {
        int qty_shifts = Context.problem.ShiftTypeCount();
        for (int i = 0; i < Context.problem.DayCount; i++) {
          if (!Person.HasCombinationRules) {
            int _si = Assignments[i];
            Context.SetDay(Person.Id, i, _si);
          }
          else {
            int j = i * qty_shifts;
            for (int k = 0; k < qty_shifts; k++) {
              if (AssignedFlags[j + k]) {
                Context.SetDay(Person.Id, i, k);
              }
            }
          }
        }
        for (int i = 0; i < Context.problem.DayCount; i++) {
          SetFixed(i, true);
        }
      }
    }
    /// <summary>
    /// Checks whether the block's per-day shift lists match the schedule starting at day, where a
    /// null entry means the day must be off; day plus the block length must stay within the
    /// schedule.
    /// </summary>
    internal bool MatchesPattern(int day, ShiftBlock block) {
      ShiftType[][] array = block.ShiftsByDay;
      if (!Person.HasCombinationRules) {
        for (int j = 0; j < array.Length; j++) {
          ShiftType[] array_0 = array[j];
          // Without combination rules a day holds at most one shift, so a block day listing
          // several never matches, and a single entry must equal Assignments exactly.
          if (array_0.Length > 1) {
            return false;
          }
          int s = (array_0[0] == null) ? Context.unassignedShift : array_0[0].Index;
          if (Assignments[day] != s) {
            return false;
          }
          day++;
        }
      }
      else {
        int qty_shifts = Context.problem.ShiftTypeCount();
        for (int j = 0; j < array.Length; j++) {
          ShiftType[] array_0 = array[j];
          int x = day * qty_shifts;
          // With combination rules an off day requires no assignment, and a working day needs
          // every listed shift occupied; extra shifts on that day do not prevent a match.
          if (array_0.Length == 1 && array_0[0] == null) {
            if (Assignments[day] != Context.unassignedShift) {
              return false;
            }
          }
          else {
            for (int k = 0; k < array_0.Length; k++) {
              if (!AssignedFlags[x + array_0[k].Index]) {
                return false;
              }
            }
          }
          day++;
        }
      }
      return true;
    }
  }
}
