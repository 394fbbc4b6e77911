// Stand-in for the ShiftSolver engine: the problem
// model that the application reads through its ShiftSolver.* names: days cut into time slots (columns),
// tasks (activities), shift types, skills, employees with their contract rules, cover requirements.
using System.Text;

namespace ShiftSolver
{
    public enum CostFunction { Linear, Quadratic }

    /// <summary>The problem: the planning period, its slots, tasks, shift types, employees and cover.</summary>
    public class RosterDays
    {
        public string FileName { get; set; }
        public DateTime StartDate;
        public DateTime EndDate => StartDate.AddDays(DayCount - 1);
        public RosterDay[] Days = new RosterDay[0];
        public int DayCount => Days.Length;
        /// <summary>Number of slots (grid columns) over all days.</summary>
        public int ColumnCount;
        public int SlotMinutes = 30;
        /// <summary>Label prefix of the penalties summed in the solver's summary (null: no summary).</summary>
        public string PenaltyLabelPrefix;
        /// <summary>The pseudo-activity of an unassigned slot; its index is one past the last task.</summary>
        public Activity Unassigned = new Activity { Code = "-", Name = "Unassigned", ColorText = "White" };
        internal readonly List<Activity> Activities = new List<Activity>();
        internal readonly List<ShiftInfo> ShiftTypes = new List<ShiftInfo>();
        internal readonly List<RowFlagSet> Employees = new List<RowFlagSet>();
        internal readonly Dictionary<string, LookupItem> Skills = new Dictionary<string, LookupItem>();
        internal readonly List<ValueList> TaskGroups = new List<ValueList>();
        internal readonly List<TaskDependency> TaskDependencies = new List<TaskDependency>();
        /// <summary>Cover requirements, one line each (min and max terms).</summary>
        public List<SlotCoverTerm> CoverTerms = new List<SlotCoverTerm>();
        /// <summary>Day-range staff cover; the stand-in's file format has none, so this stays empty.</summary>
        public List<StaffCoverTerm> StaffCoverTerms = new List<StaffCoverTerm>();
        /// <summary>Consecutive skill cover; the stand-in's file format has none, so this stays empty.</summary>
        public List<SkillCoverTerm> SkillCoverTerms = new List<SkillCoverTerm>();
        /// <summary>The cover requirements as per-slot conditions.</summary>
        public CoverPeriods CoverPeriods = new CoverPeriods();

        public Activity GetActivity(int index)
        {
            if (index == Unassigned.Index)
                return Unassigned;
            return index >= 0 && index < Activities.Count ? Activities[index] : null;
        }

        public int GetActivityCount() => Activities.Count;

        public int ShiftTypeCount => ShiftTypes.Count;

        public ShiftInfo GetShiftType(int index) => ShiftTypes[index];

        public int NurseCount => Employees.Count;

        /// <summary>The employee at an index.</summary>
        public RowFlagSet GetEmployee(int employeeIndex) => Employees[employeeIndex];

        public LookupItem FindItem(string skillId) => skillId != null && Skills.TryGetValue(skillId, out LookupItem item) ? item : null;

        public RoleSet GetRoleSet(string skillIds) => new RoleSet(this, skillIds);

        public ValueList GetShiftList(int groupIndex) => TaskGroups[groupIndex];

        /// <summary>Start time of a slot; the slot count gives the end of the last slot.</summary>
        public DateTime GetColumnTime(int column)
        {
            if (column >= ColumnCount && DayCount > 0)
            {
                RosterDay last = Days[DayCount - 1];
                return last.GetStart().AddMinutes(last.GetColumnCount() * SlotMinutes);
            }
            int day = GetDayIndexOfColumn(column);
            return Days[day].GetStart().AddMinutes((column - Days[day].FirstColumn) * SlotMinutes);
        }

        /// <summary>End time of a slot.</summary>
        internal DateTime GetColumnEnd(int column) => GetColumnTime(column).AddMinutes(SlotMinutes);

        public int GetDayIndexOfColumn(int column)
        {
            for (int i = 0; i < Days.Length; i++)
                if (column >= Days[i].FirstColumn && column < Days[i].EndColumn)
                    return i;
            return -1;
        }

        /// <summary>The date of a day.</summary>
        public DateTime GetDate(int day) => StartDate.AddDays(day);

        /// <summary>The slot starting at a time.</summary>
        public ShiftResult FindSlot(DateTime time)
        {
            for (int column = 0; column < ColumnCount; column++)
                if (GetColumnTime(column) == time)
                    return new ShiftResult(ShiftResult.ResultCode.Success, column);
            return new ShiftResult(ShiftResult.ResultCode.NotFound, -1);
        }

        /// <summary>Text of a skill filter.</summary>
        public string DescribeFilter(CellReference.FilterKind kind, string skillIds)
        {
            if (kind == CellReference.FilterKind.Group)
                return FindItem(skillIds)?.caption ?? skillIds;
            if (kind == CellReference.FilterKind.RoleSet)
                return GetRoleSet(skillIds).Describe();
            return "All";
        }

        /// <summary>Text of a cover line: a task's label or a task group's labels.</summary>
        public string DescribeLine(CellReference.CellKind kind, int index)
        {
            if (kind == CellReference.CellKind.Activity)
                return GetActivity(index)?.Name ?? "";
            return GetShiftList(index).Names();
        }

        public static string FunctionName(CostFunction function) => function.ToString();

        /// <summary>True when every slot of the stretch lies in the shift's day and the employee may do its task.</summary>
        public static bool CanAssignStretch(ActivityStretch stretch, Assignment shift, RowFlagSet employee, int shiftIndex, int column)
        {
            RosterDay day = employee.Days.Days[shift.DayIndex];
            return employee.IsActivityAllowed(stretch.ActivityIndex) && column >= day.FirstColumn && column + stretch.Length <= day.EndColumn;
        }

        /// <summary>
        /// The shift moved onto the target employee's day so that it starts at a slot: null when
        /// that slot is not in the day or the shift would run past the day's window.
        /// </summary>
        public static Assignment GetNextShiftStart(Assignment shift, int targetDay, RuleSet target, int startColumn)
        {
            RosterDays days = target.Flags.Days;
            if (startColumn < 0 || days.GetDayIndexOfColumn(startColumn) != targetDay || startColumn + shift.GetColumnCount() > days.Days[targetDay].EndColumn)
                return null;
            int offset = startColumn - shift.GetStartColumn();
            List<ShiftRequirements> moved = new List<ShiftRequirements>();
            foreach (ShiftRequirements part in shift.Shifts)
                moved.Add(part.MovedBy(offset));
            return Assignment.Create(moved, targetDay, days);
        }

        /// <summary>True when the employee's contract names no required task or the shift holds it.</summary>
        public bool HasRequiredFixedTasks(RowFlagSet employee, Assignment shift)
        {
            int required = employee.Contract.RequiredTask;
            if (required < 0)
                return true;
            foreach (ShiftRequirements part in shift.Shifts)
                foreach (ActivityStretch stretch in part.Stretches)
                    if (stretch.ActivityIndex == required)
                        return true;
            return false;
        }

        /// <summary>Builds the per-slot cover structures once the requirements are read.</summary>
        internal void Complete()
        {
            Unassigned.Index = Activities.Count;
            CoverPeriods.Requirements = Requirements.ToArray();
            for (int i = 0; i < Requirements.Count; i++)
                Requirements[i].index = i;
        }

        internal readonly List<CellReference> Requirements = new List<CellReference>();
    }

    /// <summary>One day of the period: its slots are the columns FirstColumn .. EndColumn - 1.</summary>
    public class RosterDay
    {
        internal DateTime start;
        internal int count;
        public int FirstColumn;
        /// <summary>First slot of the next day (the slot count after the last day).</summary>
        public int NextFirstSlot;
        public int EndColumn => FirstColumn + count;
        public int GetColumnCount() => count;
        public DateTime GetStart() => start;
    }

    /// <summary>A task; shifts are cut into stretches of tasks.</summary>
    public class Activity
    {
        public int Index;
        public string Code;
        public string Name;
        public string ColorText;
        /// <summary>Whether the solver may assign this task.</summary>
        public bool AutoAssign = true;
        /// <summary>Skill an employee needs for the task (null: none).</summary>
        internal string Skill;
    }

    /// <summary>A shift type: name, label and colour.</summary>
    public class ShiftInfo
    {
        public string Name;
        public string Label;
        public string Color;

        internal virtual bool Matches(DateTime start, DateTime end) => true;
    }

    /// <summary>A shift type with start/end/length bounds.</summary>
    public class BoundedShiftType : ShiftInfo
    {
        public ShiftBounds Bounds = new ShiftBounds();

        internal override bool Matches(DateTime start, DateTime end)
        {
            long s = start.TimeOfDay.Ticks, e = end.TimeOfDay.Ticks, length = (end - start).Ticks;
            if (e <= s && end > start)
                e += TimeSpan.TicksPerDay;
            return s >= Bounds.MinStart && s <= Bounds.MaxStart && e >= Bounds.MinEnd && e <= Bounds.MaxEnd && length >= Bounds.MinLength && length <= Bounds.MaxLength;
        }
    }

    /// <summary>Bounds of a shift type, in ticks: min/max start, min/max end (time of day), min/max length.</summary>
    public class ShiftBounds
    {
        public long MinStart, MaxStart = TimeSpan.TicksPerDay, MinEnd, MaxEnd = 2 * TimeSpan.TicksPerDay, MinLength, MaxLength = TimeSpan.TicksPerDay;
    }

    /// <summary>A skill.</summary>
    public class LookupItem
    {
        public string caption;
    }

    /// <summary>A set of skills named by a space-separated list.</summary>
    public class RoleSet
    {
        private readonly RosterDays days;
        private readonly string[] ids;

        internal RoleSet(RosterDays days, string skillIds)
        {
            this.days = days;
            ids = (skillIds ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        }

        public string Describe() => string.Join(", ", ids.Select(id => days.FindItem(id)?.caption ?? id));
    }

    /// <summary>A group of tasks counted together by a cover line.</summary>
    public class ValueList
    {
        internal string Id;
        public Activity[] els = new Activity[0];

        public string Names() => string.Join(", ", els.Select(e => e.Name));
    }

    /// <summary>Result of looking up the slot at a time.</summary>
    public class ShiftResult
    {
        public enum ResultCode { Success, NotFound }

        public ResultCode Code;
        public int Column;

        internal ShiftResult(ResultCode code, int column)
        {
            Code = code;
            Column = column;
        }
    }
}
