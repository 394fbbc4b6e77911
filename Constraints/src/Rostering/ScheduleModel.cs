/*
 * Collects one contract's rules: pattern requirements, resource limits, conditional rules, rest
 * rules between dates and daily rest rules, along with shift-type groups, a pairwise compatibility
 * matrix and an allow filter. The Add methods append to the lists, report soft weights and each
 * constraint to the shared Calendar, and number every ConditionalVar in VariableIndex, which
 * conditional rules bind to. BuildSections works from the lists as they stand: it drops
 * ConditionalVars that no conditional rule uses, renumbers the rest, rebinds the rules and builds
 * one section object per non-empty list. GenerateRosterVariables turns per-shift-type minimum-rest
 * assignments into pattern requirements added through AddVariable.
 */
using System;
using System.Collections.Generic;
using Constraints;
using Rostering2;
namespace Rostering {
    public class ScheduleModel {
        internal readonly Calendar Calendar;
        internal PatternCache Variables;
        internal CoverageConstraint Shifts;
        internal ConditionalConstraint ConstraintSection;
        internal RestBetweenDatesRule RuleSection;
        internal DailyRestConstraint GoalSection;
        internal bool NeedsRebuild;
        /// <summary>
        /// Indexed by shift type, each row holds one array of the other members for every group
        /// that shift type was added with through AddGroup.
        /// </summary>
        internal int[][][] Exclusions;
        internal int[][] GroupSets;
        internal bool CompatibilityReady;
        /// <summary>
        /// A symmetric shift type by shift type matrix filled by ComputeCompatibility; true means
        /// the gap between the two shift types passed the minimum-gap test.
        /// </summary>
        internal bool[][] Compatibility;
        internal bool FilterActive;
        /// <summary>
        /// Holds one entry per shift type plus a final extra entry, read through IsAllowed.
        /// </summary>
        internal bool[] Allowed;
        public int Revision;
        internal readonly string[] Labels;
        /// <summary>
        /// Maps each ConditionalVar name, from either the variables or the bound variables, to a
        /// number shared across both lists. Conditional rules bind to these numbers.
        /// </summary>
        internal System.Collections.Generic.Dictionary<string, int> VariableIndex = new System.Collections.Generic.Dictionary<string, int>();
        internal RestConstraint[] RuleList = new RestConstraint[0];
        internal DailyRestRule[] GoalList = new DailyRestRule[0];
        internal bool IsEnabled = true;
        public string DisplayName = "";
        internal int BoundVariableCount {
            get {
                return boundVariables.Length;
            }
        }
        internal int VariableCount {
            get {
                return variables.Length;
            }
        }
        internal int ConstraintCount {
            get {
                return constraints.Length;
            }
        }
        private ResourceLimit[] boundVariables = new ResourceLimit[0];
        private PatternRequirement[] variables = new PatternRequirement[0];
        private ConditionalRule[] constraints = new ConditionalRule[0];
        internal ScheduleModel(string[] labels, Calendar calendar) {
            Labels = labels;
            Calendar = calendar;
            // Allowed entries stay false until SetFilter runs, so before then IsAllowed returns
            // false for every index.
            Allowed = new bool[calendar.ShiftTypeCount() + 1];
        }
        internal void AddVariable(PatternRequirement variable) {
            // Soft kinds report their weight to the calendar. A ConditionalVar instead gets the
            // next number in VariableIndex, and other kinds get neither.
            if (variable.Function == RosterConstraint.ConstraintKind.Linear || variable.Function == RosterConstraint.ConstraintKind.Quadratic || variable.Function == RosterConstraint.ConstraintKind.Constant) {
                Calendar.RegisterWeight(variable.Weight);
            } else if (variable.Function == RosterConstraint.ConstraintKind.ConditionalVar) {
                // A name already used by a variable or a bound variable is logged, and the item is
                // dropped before it is stored or registered with the calendar.
                if (VariableIndex.ContainsKey(variable.Notes)) {
                    Logger.Log("Warning: Unable to add variable '" + variable.Notes + "' because a variable with the same name already exists.");
                    return;
                }
                // Numbers come from the current count, so they are dense and in insertion order
                // until pruning renumbers them.
                int index = VariableIndex.Count;
                VariableIndex.Add(variable.Notes, index);
            }
            ArrayHelper<PatternRequirement>.AppendItem(ref variables, variable);
            Calendar.RegisterConstraint(variable);
        }
        internal PatternRequirement GetVariable(int index) {
            return variables[index];
        }
        internal void AddBoundVariable(ResourceLimit variable) {
            if (variable.Kind == RosterConstraint.ConstraintKind.Linear || variable.Kind == RosterConstraint.ConstraintKind.Quadratic || variable.Kind == RosterConstraint.ConstraintKind.Constant) {
                Calendar.RegisterWeight(variable.Weight);
            } else if (variable.Kind == RosterConstraint.ConstraintKind.ConditionalVar) {
                // This shares VariableIndex with AddVariable, so a bound variable cannot reuse a
                // pattern variable's name either.
                if (VariableIndex.ContainsKey(variable.VariableId)) {
                    Logger.Log("Warning: Unable to add variable '" + variable.VariableId + "' because a variable with the same name already exists.");
                    return;
                }
                int index = VariableIndex.Count;
                VariableIndex.Add(variable.VariableId, index);
            }
            ArrayHelper<ResourceLimit>.AppendItem(ref boundVariables, variable);
            Calendar.RegisterConstraint(variable);
        }
        internal ResourceLimit GetBoundVariable(int index) {
            return boundVariables[index];
        }
        internal void AddConstraint(ConditionalRule constraint) {
            // Only soft rules register a weight; every rule is registered as a constraint.
            if (!constraint.IsHard) {
                Calendar.RegisterWeight(constraint.Weight);
            }
            ArrayHelper<ConditionalRule>.AppendItem(ref constraints, constraint);
            Calendar.RegisterConstraint(constraint);
        }
        internal ConditionalRule GetConstraint(int index) {
            return constraints[index];
        }
        internal bool ValidateConstraints() {
            bool removed = false;
            int index = 0;
            while (index < constraints.Length) {
                // Each rule binds against the current VariableIndex. A rule that fails is removed,
                // and index is not advanced because the next rule has moved into the same slot.
                if (!constraints[index].Bind(VariableIndex)) {
                    this.RemoveConstraintAt(index);
                    removed = true;
                } else {
                    index++;
                }
            }
            // Returns true only when every rule bound.
            return !removed;
        }
        private void RemoveConstraintAt(int position) {
            // position must be a valid index; callers pass the loop index of an existing rule.
            ConditionalRule[] remaining = new ConditionalRule[constraints.Length - 1];
            int index = 0;
            int target = 0;
            for (; index < constraints.Length; index++) {
                if (index != position) {
                    remaining[target] = constraints[index];
                    target++;
                }
            }
            constraints = remaining;
        }
        private void RemoveVariableAt(int position) {
            // An out-of-range position leaves the list unchanged.
            if (position < 0 || position >= variables.Length) {
                return;
            }
            PatternRequirement[] remaining = new PatternRequirement[variables.Length - 1];
            int index = 0;
            int target = 0;
            for (; index < variables.Length; index++) {
                if (index != position) {
                    remaining[target] = variables[index];
                    target++;
                } else {
                    PatternRequirement removed = variables[index];
                    if (removed.Function == RosterConstraint.ConstraintKind.ConditionalVar && VariableIndex.ContainsKey(removed.Notes)) {
                        // Only the removed name leaves VariableIndex. The other numbers keep their
                        // values until PruneUnusedVariables renumbers them.
                        VariableIndex.Remove(removed.Notes);
                    }
                }
            }
            variables = remaining;
        }
        private void RemoveBoundVariableAt(int position) {
            ResourceLimit[] remaining = new ResourceLimit[boundVariables.Length - 1];
            int index = 0;
            int target = 0;
            for (; index < boundVariables.Length; index++) {
                if (index != position) {
                    remaining[target] = boundVariables[index];
                    target++;
                } else {
                    ResourceLimit removed = boundVariables[index];
                    // As in RemoveVariableAt, only the removed name is dropped from VariableIndex.
                    if (removed.Kind == RosterConstraint.ConstraintKind.ConditionalVar && VariableIndex.ContainsKey(removed.VariableId)) {
                        VariableIndex.Remove(removed.VariableId);
                    }
                }
            }
            boundVariables = remaining;
        }
        public override string ToString() {
            return DisplayName;
        }
        internal void AddGroup(List<int> group) {
            if (GroupSets == null) {
                GroupSets = new int[][] {
group.ToArray()
                };
            } else {
                int count = GroupSets.Length;
                Array.Resize<int[]>(
ref GroupSets, count + 1);
                GroupSets[count] = group.ToArray();
            }
            // Exclusions is created on first use with one empty row per shift type, so group
            // members must be shift type indexes below ShiftTypeCount.
            if (Exclusions == null) {
                Exclusions = new int[Calendar.ShiftTypeCount()][][];
                for (int index = 0; index < Calendar.ShiftTypeCount(); index++) {
                    Exclusions[index] = new int[0][];
                }
            }
            // Example: adding group [1, 4, 7] hands [4, 7] to row 1, [1, 7] to row 4 and [1, 4] to
            // row 7.
            for (int position = 0; position < group.Count; position++) {
                int member = group[position];
                int[] others = new int[group.Count - 1];
                int target = 0;
                for (int index = 0; index < group.Count; index++) {
                    int other = group[index];
                    if (other != member) {
                        others[target] = other;
                        target++;
                    }
                }
                ArrayHelper<int[]>.AddToJaggedRow(Exclusions, member, others);
            }
        }
        internal void BuildSections() {
            // Pruning runs first so that the sections are built from the final lists and the
            // renumbered VariableIndex.
            this.PruneUnusedVariables();
            // A section is built only for a non-empty list. Otherwise its field is left as it was,
            // which is null on a fresh model.
            if (boundVariables.Length != 0) {
                Shifts = new CoverageConstraint(this);
            }
            if (variables.Length != 0) {
                Variables = new PatternCache(this);
            }
            if (constraints.Length != 0) {
                ConstraintSection = new ConditionalConstraint(this);
            }
            if (RuleList.Length != 0) {
                // Rest rules are put in ascending FromDay order before their section is built.
                Array.Sort<RestConstraint>(
RuleList, new Comparison<RestConstraint>(ScheduleModel.CompareRules));
                RuleSection = new RestBetweenDatesRule(this);
            }
            if (GoalList.Length != 0) {
                GoalSection = new DailyRestConstraint(this);
            }
        }
        internal static int CompareRules(
RestConstraint first, RestConstraint second) {
            return first.FromDay - second.FromDay;
        }
        private void PruneUnusedVariables() {
            bool variablesRemoved = false;
            bool boundVariablesRemoved = false;
            int index = 0;
            // Only ConditionalVar entries are candidates for removal. A removed entry does not
            // advance index, because the next entry shifts into its place.
            while (index < variables.Length) {
                PatternRequirement variable = variables[index];
                if (variable.Function != RosterConstraint.ConstraintKind.ConditionalVar) {
                    index++;
                } else {
                    bool used = false;
                    int variableIndex = this.FindVariableIndex(variable.Notes);
                    // A name missing from VariableIndex yields -1, and that -1 is still checked
                    // against the rules below.
                    if (variableIndex < 0) {
                        ConsoleWriter.WriteLine("Warning: Cannot find var '" + variable.Notes + "' in contract vars dictionary. Removing var...");
                    }
                    // A variable is kept if at least one conditional rule uses its number.
                    for (int position = 0; position < constraints.Length; position++) {
                        if (constraints[position].UsesVariable(variableIndex)) {
                            used = true;
                            break;
                        }
                    }
                    if (!used) {
                        this.RemoveVariableAt(index);
                        variablesRemoved = true;
                    } else {
                        index++;
                    }
                }
            }
            index = 0;
            // Bound variables get the same treatment, checked against the same rules.
            while (index < boundVariables.Length) {
                ResourceLimit boundVariable = boundVariables[index];
                if (boundVariable.Kind != RosterConstraint.ConstraintKind.ConditionalVar) {
                    index++;
                } else {
                    bool used = false;
                    int variableIndex = this.FindVariableIndex(boundVariable.VariableId);
                    if (variableIndex < 0) {
                        ConsoleWriter.WriteLine("Warning: Cannot find var '" + boundVariable.VariableId + "' in contract vars dictionary. Removing var...");
                    }
                    for (int position = 0; position < constraints.Length; position++) {
                        if (constraints[position].UsesVariable(variableIndex)) {
                            used = true;
                            break;
                        }
                    }
                    if (!used) {
                        this.RemoveBoundVariableAt(index);
                        boundVariablesRemoved = true;
                    } else {
                        index++;
                    }
                }
            }
            // After any removal the survivors are renumbered from zero, with all pattern variables
            // first and then all bound variables, so the order can differ from insertion order.
            // Example: bound c = 0, pattern a = 1, and pattern b = 2 with b unused become a = 0
            // and c = 1.
            if (variablesRemoved | boundVariablesRemoved) {
                int next = 0;
                for (int position = 0; position < variables.Length; position++) {
                    PatternRequirement variable = variables[position];
                    if (variable.Function == RosterConstraint.ConstraintKind.ConditionalVar) {
                        VariableIndex[variable.Notes] = next;
                        next++;
                    }
                }
                for (int position = 0; position < boundVariables.Length; position++) {
                    ResourceLimit boundVariable = boundVariables[position];
                    if (boundVariable.Kind == RosterConstraint.ConstraintKind.ConditionalVar) {
                        VariableIndex[boundVariable.VariableId] = next;
                        next++;
                    }
                }
                // Rules are rebound to the new numbers, and any rule that no longer binds is
                // dropped. The return value is not used here.
                this.ValidateConstraints();
            }
        }
        internal int FindVariableIndex(string name) {
            int index = -1;
            // TryGetValue leaves index at 0 when the name is absent, so it is set back to -1 to
            // mean not found.
            if (!VariableIndex.TryGetValue(name, out index)) {
                index = -1;
            }
            return index;
        }
        internal void ComputeCompatibility(
ResourceAssignment[] assignments) {
            // The flag is set before the work starts, while Compatibility is replaced only at the
            // end.
            CompatibilityReady = true;
            int count = Calendar.ShiftTypeCount();
            bool[][] matrix = new bool[count][];
            for (int index = 0; index < count; index++) {
                matrix[index] = new bool[count];
            }
            for (int first = 0; first < count; first++) {
                // assignments is indexed by shift type and needs at least ShiftTypeCount entries.
                // A null entry means no pairs are tested with that shift type as the lower index.
                ResourceAssignment assignment = assignments[first];
                if (assignment != null) {
                    ShiftType firstEmployee = Calendar.GetShiftType(first);
                    double minimumGap = assignment.Cost;
                    // Only pairs with second above first are tested, using the lower index's Cost
                    // as the minimum gap in minutes. The result is mirrored into both cells.
                    for (int second = first + 1; second < count; second++) {
                        ShiftType secondEmployee = Calendar.GetShiftType(second);
                        if (HasEnoughGap(firstEmployee, secondEmployee, minimumGap)) {
                            matrix[first][second] = true;
                            matrix[second][first] = true;
                        }
                    }
                }
            }
            Compatibility = matrix;
        }
        internal void GenerateRosterVariables(
ResourceAssignment[] assignments) {
            // Start times are pushed one day forward so that a next shift on the following day is
            // measured against this shift's last end.
            TimeSpan oneDay = new TimeSpan(24, 0, 0);
            for (int index = 0; index < Calendar.ShiftTypeCount(); index++) {
                ResourceAssignment assignment = assignments[index];
                if (assignment != null) {
                    ShiftType employee = Calendar.GetShiftType(index);
                    TimeSpan lastEnd = employee.GetLastEnd();
                    // The requirement spans the whole horizon and defaults to a hard constraint
                    // with weight 10000.
                    PatternRequirement variable = new PatternRequirement(0, Calendar.DayCount - 1);
                    variable.Weight = 10000d;
                    variable.Function = RosterConstraint.ConstraintKind.Constraint;
                    variable.MatchMode = RosterConstraint.OptimizationSense.Maximize;
                    variable.MatchCount = 0;
                    // Notes stays null, which AddVariable accepts because only ConditionalVar
                    // entries are keyed by Notes.
                    variable.Notes = null;
                    if (assignment.Title != null) {
                        // A Title makes the requirement soft: its text is parsed with
                        // RosterParser.Culture to give the weight. double.Parse throws
                        // FormatException on text it cannot read.
                        variable.Weight = double.Parse(
assignment.Title, RosterParser.Culture);
                        variable.Function = RosterConstraint.ConstraintKind.Linear;
                    }
                    if (assignment.Key != null) {
                        variable.Description = assignment.Key;
                    }
                    List<DayPattern> patterns = new List<DayPattern>();
                    for (int next = 0; next < Calendar.ShiftTypeCount(); next++) {
                        ShiftType nextEmployee = Calendar.GetShiftType(next);
                        TimeSpan start;
                        TimeSpan firstStart = nextEmployee.GetFirstStart();
                        start = firstStart.Add(oneDay);
                        // Each pass puts one more day between the two shifts, up to DayCount - 2
                        // days, and stops once the rest reaches Cost minutes. Example: a last end
                        // of 23:00 and a next first start of 07:00 give a start of 31:00 and a
                        // rest of 480 minutes. With Cost 660 a two-day pattern is added; the next
                        // start of 55:00 gives 1920 minutes and the loop stops.
                        for (int gap = 0; gap < Calendar.DayCount - 1; gap++) {
                            TimeSpan rest = start.Subtract(lastEnd);
                            if (
ELTERO.NRP.Core.Dbl
.GE(rest.TotalMinutes, assignment.Cost)) {
                                break;
                            }
                            // The pattern is this shift on its first day, gap days marked Either
                            // in between, and the next shift on its last day. The group array
                            // stays all null.
                            int length = 2 + gap;
                            DayPattern.DayState[] states = new DayPattern.DayState[length];
                            ShiftType[] employees = new ShiftType[length];
                            ShiftGroup[] groups = new ShiftGroup[length];
                            states[0] = DayPattern.DayState.Single;
                            states[states.Length - 1] = DayPattern.DayState.Single;
                            for (int offset = 0; offset < gap; offset++) {
                                states[1 + offset] = DayPattern.DayState.Either;
                            }
                            employees[0] = employee;
                            employees[employees.Length - 1] = nextEmployee;
                            DayPattern pattern = new DayPattern(0,

DayPattern.StartDayType.AnyDay,
states,
DayOfWeek.Sunday,
employees,
groups);
                            patterns.Add(pattern);
                            start = start.Add(oneDay);
                        }
                    }
                    // A requirement with no patterns is not added.
                    if (patterns.Count > 0) {
                        variable.Patterns = patterns;
                        variable.IsRelaxed();
                        this.AddVariable(variable);
                    }
                }
            }
        }
        private static bool HasEnoughGap(ShiftType first, ShiftType second, double minimumGap) {
            // The gap runs from the first shift's last end to the second shift's first start, both
            // as TimeSpans, so the minutes can be negative.
            TimeSpan gap = second.GetFirstStart().Subtract(first.GetLastEnd());
            if (
ELTERO.NRP.Core.Dbl
.GE(gap.TotalMinutes, minimumGap)) {
                return true;
            }
            return false;
        }
        internal void SetFilter(bool includeOnly, List<ShiftType> included, bool exclude, List<ShiftType> excluded) {
            // The include list wins when both flags are set, because exclusion is checked only in
            // the else branch.
            FilterActive = includeOnly | exclude;
            if (includeOnly) {
                for (int index = 0; index < Allowed.Length; index++) {
                    Allowed[index] = false;
                }
                // The extra last entry is always allowed while a filter is active, and every entry
                // is allowed when no filter is active.
                Allowed[Calendar.ShiftTypeCount()] = true;
                foreach (ShiftType employee in included) {
                    Allowed[employee.Index] = true;
                }
            } else if (exclude) {
                for (int index = 0; index < Allowed.Length; index++) {
                    Allowed[index] = true;
                }
                Allowed[Calendar.ShiftTypeCount()] = true;
                foreach (ShiftType employee in excluded) {
                    Allowed[employee.Index] = false;
                }
            } else {
                for (int index = 0; index < Allowed.Length; index++) {
                    Allowed[index] = true;
                }
            }
        }
        internal bool IsAllowed(int index) {
            // index runs from 0 to ShiftTypeCount, the last value being the extra entry.
            return Allowed[index];
        }
        internal void AddRule(RestConstraint rule) {
            // Soft rest rules register their weight; hard ones register only the constraint.
            if (!rule.IsHard) {
                Calendar.RegisterWeight(rule.Weight);
            }
            ArrayHelper<RestConstraint>.AppendItem(ref RuleList, rule);
            Calendar.RegisterConstraint(rule);
        }
        internal void AddGoal(DailyRestRule goal) {
            if (!goal.IsHard) {
                Calendar.RegisterWeight(goal.Weight);
            }
            ArrayHelper<DailyRestRule>.AppendItem(ref GoalList, goal);
            Calendar.RegisterConstraint(goal);
        }
    }
}
