/*
 * Records one roster objective: its scope, min or max direction, per-day weights with optional
 * per-day labels and tags, a function kind and a value. Value writes both a current and a base
 * value, SetCurrentValue changes only the current one, and ResetValue copies the base back.
 * Activate turns a hard constraint into a linear one carrying the given weight, and Deactivate
 * restores the hard kind; an isActive flag makes a repeated call of either one do nothing.
 * CompareTo sorts by scope priority, then name, then contract index, and DescribeArguments names
 * the shift type or shift group an objective refers to.
 */
using System;
namespace Rostering {
    internal class Objective: IComparable<Objective> {
        internal Sense Direction;
        internal enum Sense {
            Minimum,
            Maximum
        }
        internal double[] Weights;
        internal int Index;
        private string[] labels;
        private string[] tags;
        internal int ContractIndex;
        internal Scope ScopeLevel;
        internal enum Scope {
            Daily,
            Global,
            Personal
        }
        internal ArgumentSource Source;
        internal enum ArgumentSource {
            None,
            Variable,
            VariableList
        }
        internal int SourceIndex;
        internal string Name;
        internal Coupling Mode;
        internal enum Coupling {
            Independent,
            Shared,
            Exclusive
        }
        internal bool HasAnnotations;
        /// <summary>
        /// New objectives start as hard constraints until a caller assigns another kind.
        /// </summary>
        internal FunctionKind Function = FunctionKind.Constraint;
        internal enum FunctionKind {
            Linear,
            Constraint,
            Quadratic
        }
        private bool isActive;
        private bool wasHard;
        private int dayCount;
        private double baseValue;
        private double currentValue;
        internal Objective(Scope scope, Calendar calendar, Sense direction, int contractIndex) {
            ScopeLevel = scope;
            Direction = direction;
            ContractIndex = contractIndex;
            dayCount = calendar.DayCount;
            Weights = new double[dayCount];
            for (int day = 0; day < dayCount; day++) {
                // -1 marks a day with no weight set. ObjectiveBuilder reuses an objective for a
                // day only while that day is still negative, unless it is told to overwrite.
                Weights[day] = -1;
            }
        }
        internal void SetLabel(int day, string label) {
            // Labels are allocated on first use with one slot per calendar day, so day must be
            // below the calendar's day count.
            if (labels == null) {
                labels = new string[dayCount];
            }
            labels[day] = label;
        }
        internal string GetLabel(int day) {
            if (labels == null) {
                return null;
            }
            return labels[day];
        }
        internal void SetTag(int day, string tag) {
            // A null tag is ignored, so HasAnnotations turns true only after a real tag is stored,
            // and it never turns back to false.
            if (tag == null) {
                return;
            }
            if (tags == null) {
                tags = new string[dayCount];
            }
            tags[day] = tag;
            HasAnnotations = true;
        }
        internal string GetTag(int day) {
            if (tags == null) {
                return null;
            }
            return tags[day];
        }
        public int CompareTo(Objective other) {
            // Subtracting this objective's scope priority from the other's puts higher priorities
            // first: Global (3), then Daily (2), then Personal (1). For this Global and other
            // Daily the result is 2 - 3 = -1.
            int byScope = ScopePriority(other.ScopeLevel) - ScopePriority(ScopeLevel);
            if (byScope != 0) {
                return byScope;
            }
            // Ties fall to string.Compare on Name, where a null name sorts before any other name,
            // and then to ascending contract index.
            int byName = string.Compare(Name, other.Name);
            if (byName != 0) {
                return byName;
            }
            return ContractIndex - other.ContractIndex;
        }
        /// <summary>
        /// Returns 1 when a hard constraint is turned into a linear one with the given weight, and
        /// 0 otherwise, so ObjectiveBuilder.CountActive can count the conversions. A second call
        /// before Deactivate does nothing.
        /// </summary>
        internal int Activate(double weight) {
            if (isActive) {
                return 0;
            }
            int count = 0;
            wasHard = false;
            if (Function == FunctionKind.Constraint) {
                wasHard = true;
                Function = FunctionKind.Linear;
                // Setting Value here also overwrites the base value, and Deactivate does not put
                // the earlier value back.
                this.Value = weight;
                count++;
            }
            isActive = true;
            return count;
        }
        internal void Deactivate() {
            if (!isActive) {
                return;
            }
            // Only objectives that Activate converted get their Constraint kind back.
            if (wasHard) {
                Function = FunctionKind.Constraint;
            }
            isActive = false;
        }
        internal void SetCurrentValue(double value) {
            currentValue = value;
        }
        internal void ResetValue() {
            currentValue = baseValue;
        }
        internal double Value {
            get {
                return currentValue;
            }
            set {
                // Writing Value moves both the current and the base value. ResetValue therefore
                // returns to the last value written here, not to one set through SetCurrentValue.
                currentValue = value;
                baseValue = value;
            }
        }
        internal double BaseValue {
            get {
                return baseValue;
            }
        }
        internal string Description {
            get {
                string text, sense;
                if (Direction == Sense.Minimum) {
                    sense = "Min";
                } else {
                    sense = "Max";
                }
                if (Function == FunctionKind.Constraint) {
                    text = sense + "=Hard constraint. ";
                } else {
                    // A hard objective reads "Min=Hard constraint. " or "Max=Hard constraint. ". A
                    // soft one adds its current value and its function name in brackets.
                    text = sense + "=Soft constraint [weight=" + Calendar.Format(this.Value) + ", function=" + FunctionName(Function) + "]. ";
                }
                return text;
            }
        }
        internal static string FunctionName(FunctionKind kind) {
            switch (kind) {
                case FunctionKind.Linear:
                    return "Linear";
                case FunctionKind.Constraint:
                    return "Constraint";
                case FunctionKind.Quadratic:
                    return "Quadratic";
                default:
                    // An unknown kind gives an empty string.
                    return "";
            }
        }
        internal static string SenseName(Sense sense) {
            switch (sense) {
                case Sense.Minimum:
                    return "Minimum";
                case Sense.Maximum:
                    return "Maximum";
                default:
                    return "";
            }
        }
        internal static int ScopePriority(Scope scope) {
            switch (scope) {
                case Scope.Global:
                    return 3;
                case Scope.Daily:
                    return 2;
                case Scope.Personal:
                    return 1;
                default:
                    return 0;
            }
        }
        internal string DescribeArguments(Calendar calendar) {
            if (Source == ArgumentSource.None) {
                return "";
            }
            if (Source == ArgumentSource.Variable) {
                return calendar.GetShiftType(SourceIndex).DisplayName;
            }
            if (Source == ArgumentSource.VariableList) {
                ShiftGroup group = calendar.GetShiftGroup(SourceIndex);
                // The group must hold at least one shift type. Names are joined with ", ", so
                // members A, B and C give "A, B, C".
                string text = group.ShiftTypes[0].DisplayName;
                for (int index = 1; index < group.ShiftTypes.Length; index++) {
                    text = text + ", " + group.ShiftTypes[index].DisplayName;
                }
                return text;
            }
            return "";
        }
    }
}
