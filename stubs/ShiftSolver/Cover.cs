// Stand-in for the ShiftSolver engine: cover
// requirements (min/max number of employees on a task or task group, optionally of a skill, over
// a run of slots of a day) and the cover lines that count them.
namespace ShiftSolver
{
    public enum TermKind { Min, Max }

    /// <summary>A cover requirement and its per-slot min/max conditions.</summary>
    public class CellReference
    {
        /// <summary>What a cover line counts: one task, or a task group.</summary>
        public enum CellKind { Activity, Shift }

        /// <summary>Which employees a cover line counts: all, those with a skill, those with any skill of a set.</summary>
        public enum FilterKind { All, Group, RoleSet }

        /// <summary>Index of the requirement (and of its hour set).</summary>
        public int index;
        /// <summary>Per slot, the conditions of the requirement on it (null: none).</summary>
        public ShiftCell[][] Conditions;
        /// <summary>Cover line of the min term: index and kind.</summary>
        public int MinLine;
        public CellKind MinLineKind;
        /// <summary>Cover line of the max term: index and kind.</summary>
        public int MaxLine;
        public CellKind MaxLineKind;

        internal CellKind LineKind;
        internal int LineIndex;
        internal FilterKind Filter;
        internal string SkillIds;
        internal int Day;
        internal int FromColumn;
        internal int ToColumn;
        internal double Min = -1;
        internal double Max = -1;
        internal double Weight = 1;
        internal CostFunction Function;
        internal string Label = "";

        /// <summary>Builds the per-slot conditions once the requirement is read.</summary>
        internal void Complete(int columnCount)
        {
            MinLine = MaxLine = LineIndex;
            MinLineKind = MaxLineKind = LineKind;
            Conditions = new ShiftCell[columnCount][];
            for (int column = FromColumn; column <= ToColumn; column++)
                Conditions[column] = new[] { new ShiftCell(TermKind.Min, Min, Weight, Function), new ShiftCell(TermKind.Max, Max, Weight, Function) };
        }

        /// <summary>Name of a term kind.</summary>
        public static string KindName(TermKind kind) => kind.ToString();
    }

    /// <summary>A min or max condition on one slot (value -1: none).</summary>
    public class ShiftCell
    {
        public TermKind Kind;
        public double Value;
        public double Weight;
        public CostFunction Function;

        internal ShiftCell(TermKind kind, double value, double weight, CostFunction function)
        {
            Kind = kind;
            Value = value;
            Weight = weight;
            Function = function;
        }

        /// <summary>Penalty of a count against the condition.</summary>
        internal double Penalty(double count)
        {
            if (Value < 0)
                return 0;
            double deviation = Kind == TermKind.Min ? Value - count : count - Value;
            if (deviation <= 0)
                return 0;
            return Weight * (Function == CostFunction.Quadratic ? deviation * deviation : deviation);
        }
    }

    /// <summary>A cover line: a task or task group, a skill filter, its requirements and its count per slot.</summary>
    public class RosterRow
    {
        public CellReference.CellKind selectionType;
        public int refIndex;
        public CellReference.FilterKind groupBy;
        public string textIdentifier;
        public CellReference[] cells;
        /// <summary>Employees counted per slot.</summary>
        public double[] SlotCounts;
        public int RowIndex;

        internal RosterRow(CellReference.CellKind kind, int index, CellReference.FilterKind filter, string skillIds, CellReference[] requirements, int columnCount, int rowIndex)
        {
            selectionType = kind;
            refIndex = index;
            groupBy = filter;
            textIdentifier = skillIds;
            cells = requirements;
            SlotCounts = new double[columnCount];
            RowIndex = rowIndex;
        }

        /// <summary>True when an employee doing a task counts for this line.</summary>
        internal bool Counts(int activityIndex, RowFlagSet employee)
        {
            RosterDays days = employee.Days;
            bool task = selectionType == CellReference.CellKind.Activity ? activityIndex == refIndex : days.GetShiftList(refIndex).els.Any(a => a.Index == activityIndex);
            if (!task)
                return false;
            if (groupBy == CellReference.FilterKind.Group)
                return employee.Skills.Contains(textIdentifier);
            if (groupBy == CellReference.FilterKind.RoleSet)
                return textIdentifier.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(employee.Skills.Contains);
            return true;
        }
    }

    /// <summary>Required staff of a requirement per day and slot of the day.</summary>
    public class HourSet
    {
        public double[][] ReqStaff;

        internal HourSet(RosterDays days, CellReference requirement)
        {
            ReqStaff = new double[days.DayCount][];
            RosterDay day = days.Days[requirement.Day];
            double[] staff = new double[day.GetColumnCount()];
            for (int column = requirement.FromColumn; column <= requirement.ToColumn; column++)
                staff[column - day.FirstColumn] = Math.Max(0, requirement.Min);
            ReqStaff[requirement.Day] = staff;
        }
    }

    /// <summary>The cover requirements of the problem.</summary>
    public class CoverPeriods
    {
        public CellReference[] Requirements = new CellReference[0];
    }

    /// <summary>Weight and cost function of a listed cover constraint.</summary>
    public abstract class CoverTerm
    {
        public double Weight;
        public CostFunction Function;
    }

    /// <summary>A cover constraint term over a slot range: slots, skill filter, line, min/max, value, label.</summary>
    public class SlotCoverTerm : CoverTerm
    {
        public int FromSlot, ToSlot;
        public CellReference.FilterKind Filter;
        public string SkillIds;
        public CellReference.CellKind LineKind;
        public int LineIndex;
        public TermKind Kind;
        public double Value;
        public string Label;
    }

    /// <summary>A staff cover term over a range of days.</summary>
    public class StaffCoverTerm : CoverTerm
    {
        public int FromDay, ToDay;
        public CellReference.FilterKind Filter;
        public string SkillIds;
        public CellReference.CellKind LineKind;
        public int LineIndex;
        public TermKind Kind;
        public double Value;
        public string Label;
        public bool ByShiftEnd;
    }

    /// <summary>A consecutive skill cover term over a slot range.</summary>
    public class SkillCoverTerm : CoverTerm
    {
        public int FromSlot, ToSlot;
        public CellReference.FilterKind Filter;
        public string SkillIds;
        public CellReference.CellKind LineKind;
        public int LineIndex;
        public TermKind Kind;
        public double Value;
        public string Label;
    }
}
