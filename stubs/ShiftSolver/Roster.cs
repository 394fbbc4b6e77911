// Stand-in for the ShiftSolver engine: a roster
// (solution) over a problem: one line per employee holding the task of every slot and the shifts of
// every day, the cover counts, and the penalty.
namespace ShiftSolver
{
    /// <summary>A roster over a problem: the employees' lines, the cover lines and the penalty.</summary>
    public class RosterDataSet
    {
        private readonly RosterDays days;
        /// <summary>One line per employee.</summary>
        public RuleSet[] RuleSets;
        /// <summary>One line per cover line (a task or task group with a skill filter).</summary>
        public RosterRow[] rows = new RosterRow[0];
        /// <summary>Required staff per cover requirement (indexed by CellReference.index).</summary>
        public HourSet[] hourSets = new HourSet[0];
        /// <summary>The total penalty, kept up to date by callers adding the changes the methods return.</summary>
        public double Penalty;
        private double scored;

        public RosterDataSet(RosterDays days)
        {
            this.days = days;
            RuleSets = new RuleSet[days.NurseCount];
            for (int i = 0; i < RuleSets.Length; i++)
                RuleSets[i] = new RuleSet(this, days.GetEmployee(i));
        }

        public RosterDays GetDays() => days;

        /// <summary>Index of the unassigned pseudo-task in ColumnActivities.</summary>
        public int UnassignedIndex => days.Unassigned.Index;

        /// <summary>Builds the cover lines and hour sets of the problem.</summary>
        public void PrepareData()
        {
            Dictionary<(CellReference.CellKind, int, CellReference.FilterKind, string), List<CellReference>> lines = new();
            foreach (CellReference requirement in days.Requirements)
            {
                var key = (requirement.LineKind, requirement.LineIndex, requirement.Filter, requirement.SkillIds);
                if (!lines.TryGetValue(key, out List<CellReference> list))
                    lines.Add(key, list = new List<CellReference>());
                list.Add(requirement);
            }
            rows = lines.Select((line, i) => new RosterRow(line.Key.Item1, line.Key.Item2, line.Key.Item3, line.Key.Item4, line.Value.ToArray(), days.ColumnCount, i)).ToArray();
            hourSets = days.Requirements.Select(r => new HourSet(days, r)).ToArray();
            foreach (RuleSet ruleSet in RuleSets)
                ruleSet.LinkRows(rows);
        }

        /// <summary>Counts the cover and scores the roster from scratch.</summary>
        public void Initialise()
        {
            foreach (RuleSet ruleSet in RuleSets)
                ruleSet.UpdateRange(0, days.DayCount - 1, false);
            UpdateCounts();
            scored = Score();
            Penalty = scored;
        }

        /// <summary>Recounts how many employees do each cover line in each slot.</summary>
        public void UpdateCounts()
        {
            foreach (RosterRow row in rows)
                Array.Clear(row.SlotCounts);
            foreach (RuleSet ruleSet in RuleSets)
                for (int column = 0; column < days.ColumnCount; column++)
                {
                    int activity = ruleSet.ColumnActivities[column];
                    if (activity == UnassignedIndex)
                        continue;
                    foreach (RosterRow row in ruleSet.ActivityRows[activity])
                        row.SlotCounts[column]++;
                }
        }

        /// <summary>Recomputes every line's hours and the total penalty.</summary>
        public void UpdateTotals()
        {
            foreach (RuleSet ruleSet in RuleSets)
                ruleSet.UpdateRange(0, days.DayCount - 1, false);
            scored = Score();
            Penalty = scored;
        }

        /// <summary>
        /// Penalty change after a line's slots were set or cleared: recounts the cover and returns
        /// the new total minus the total last scored.
        /// </summary>
        public double ApplyAssignment(int[] taskCodes, int startColumn, RuleSet ruleSet, int day, bool recount) => Rescore(recount);

        public double ApplyAssignment(List<ActivityStretch> stretches, int startColumn, RuleSet ruleSet, int day, bool recount) => Rescore(recount);

        /// <summary>Takes the given slots of a line's day out of its work (they become unassigned).</summary>
        public void ClearSlots(RuleSet ruleSet, int day, ShiftSet[] slotSets)
        {
            foreach (ShiftSet slots in slotSets)
                foreach (int column in slots.Slots)
                    ruleSet.ClearColumns(column, 1, day);
        }

        /// <summary>Writes the tasks of the line's shift on a day into the given slots.</summary>
        public void WriteSlots(RuleSet ruleSet, ShiftSet[] slotSets, int day)
        {
            Assignment assignment = ruleSet.DayAssignments[day];
            if (assignment == null)
                return;
            foreach (ShiftSet slots in slotSets)
                foreach (ShiftRequirements part in assignment.Shifts)
                {
                    int[] codes = part.ToCodes();
                    for (int i = 0; i < codes.Length; i++)
                        if (slots.Contains(part.StartColumn + i))
                            ruleSet.SetColumns(new[] { codes[i] }, part.StartColumn + i, day);
                }
        }

        /// <summary>
        /// Drops a line's worked slots of a day that no shift of that day holds any more, then
        /// recounts; returns the penalty change.
        /// </summary>
        public double Reschedule(RuleSet ruleSet, int day, int recount)
        {
            Assignment assignment = ruleSet.DayAssignments[day];
            foreach (int column in ruleSet.DayRequests[day].ToArray())
                if (assignment == null || !assignment.Slots.Contains(column))
                    ruleSet.ClearColumns(column, 1, day);
            return Rescore(recount > 0);
        }

        /// <summary>Penalty change after outside changes: recounts the cover when asked and returns the new total minus the total last scored.</summary>
        public double Rescore(bool recount)
        {
            if (recount)
                UpdateCounts();
            double total = Score();
            double change = total - scored;
            scored = total;
            return change;
        }

        /// <summary>The roster's total penalty: cover penalties plus every line's rule penalties.</summary>
        internal double Score()
        {
            double total = 0;
            foreach (Violation violation in Violations.Cover(this))
                total += violation.Penalty;
            foreach (RuleSet ruleSet in RuleSets)
                foreach (Violation violation in Violations.Employee(ruleSet))
                    total += violation.Penalty;
            return total;
        }

        /// <summary>A copy of the roster with its own lines, shifts and counts.</summary>
        public RosterDataSet Clone()
        {
            RosterDataSet copy = new RosterDataSet(days);
            copy.PrepareData();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>Takes over every line's slots and shifts from another roster of the same problem, then rescores.</summary>
        public void CopyFrom(RosterDataSet other)
        {
            for (int i = 0; i < RuleSets.Length; i++)
                RuleSets[i].CopyFrom(other.RuleSets[i]);
            Initialise();
        }

        /// <summary>The roster as solution XML (with the problem file it belongs to when asked).</summary>
        public string ToXml(bool withProblemFile)
        {
            StringWriter writer = new StringWriter();
            ShiftSolution.Write(this, writer, withProblemFile ? days.FileName : null);
            return writer.ToString();
        }
    }

    /// <summary>One employee's line: the task of every slot and the shift of every day.</summary>
    public class RuleSet
    {
        private readonly RosterDataSet dataSet;
        public RowFlagSet Flags;
        /// <summary>Task index per slot (UnassignedIndex: not working).</summary>
        public int[] ColumnActivities;
        /// <summary>The shift of every day (null: none).</summary>
        public Assignment[] DayAssignments;
        /// <summary>Per day, the slots the line works on that day.</summary>
        public List<int>[] DayRequests;
        /// <summary>Per task index, the cover lines the task counts for when this employee does it.</summary>
        public RosterRow[][] ActivityRows;
        /// <summary>Hours worked on tasks.</summary>
        public double WorkedHours;
        /// <summary>Hours of unassigned slots (breaks) inside shifts.</summary>
        public double BreakHours;

        internal RuleSet(RosterDataSet dataSet, RowFlagSet employee)
        {
            this.dataSet = dataSet;
            Flags = employee;
            RosterDays days = employee.Days;
            ColumnActivities = Enumerable.Repeat(days.Unassigned.Index, days.ColumnCount).ToArray();
            DayAssignments = new Assignment[days.DayCount];
            DayRequests = Enumerable.Range(0, days.DayCount).Select(_ => new List<int>()).ToArray();
            ActivityRows = new RosterRow[days.GetActivityCount() + 1][];
            for (int i = 0; i < ActivityRows.Length; i++)
                ActivityRows[i] = new RosterRow[0];
        }

        public RosterDataSet GetDataSet() => dataSet;

        /// <summary>Called by PrepareData: which cover lines each task counts for on this line.</summary>
        internal void LinkRows(RosterRow[] rows)
        {
            for (int task = 0; task < ActivityRows.Length; task++)
                ActivityRows[task] = task == dataSet.UnassignedIndex ? new RosterRow[0] : rows.Where(r => r.Counts(task, Flags)).ToArray();
        }

        /// <summary>Writes task codes into slots from a start slot, recording the worked slots of the day.</summary>
        public void SetColumns(int[] taskCodes, int startColumn, int day)
        {
            for (int i = 0; i < taskCodes.Length; i++)
                SetColumn(startColumn + i, taskCodes[i] < 0 ? dataSet.UnassignedIndex : taskCodes[i], day);
        }

        /// <summary>Writes stretches of tasks into slots from a start slot.</summary>
        public void SetColumns(List<ActivityStretch> stretches, int startColumn, int day)
        {
            int column = startColumn;
            foreach (ActivityStretch stretch in stretches)
                for (int i = 0; i < stretch.Length; i++)
                    SetColumn(column++, stretch.ActivityIndex, day);
        }

        /// <summary>Sets a run of slots to unassigned.</summary>
        public void ClearColumns(int startColumn, int length, int day)
        {
            for (int i = 0; i < length; i++)
                SetColumn(startColumn + i, dataSet.UnassignedIndex, day);
        }

        private void SetColumn(int column, int activity, int day)
        {
            ColumnActivities[column] = activity;
            DayRequests[day].Remove(column);
            if (activity != dataSet.UnassignedIndex)
                DayRequests[day].Add(column);
        }

        /// <summary>
        /// Brings the days' shifts in line after edits: parts sorted by start, empty shifts
        /// dropped; then the line's hours. With rescore, the roster's penalty takes the change.
        /// </summary>
        public void UpdateRange(int fromDay, int toDay, bool rescore)
        {
            RosterDays days = Flags.Days;
            for (int day = Math.Max(0, fromDay); day <= toDay && day < DayAssignments.Length; day++)
            {
                Assignment assignment = DayAssignments[day];
                if (assignment == null)
                    continue;
                assignment.Shifts.RemoveAll(s => s == null || s.Length == 0);
                assignment.Shifts.Sort((x, y) => x.StartColumn.CompareTo(y.StartColumn));
                if (assignment.Shifts.Count == 0)
                    DayAssignments[day] = null;
            }
            double worked = 0, idle = 0;
            foreach (Assignment assignment in DayAssignments)
                if (assignment != null)
                    foreach (ShiftRequirements part in assignment.Shifts)
                        foreach (ActivityStretch stretch in part.Stretches)
                            if (stretch.ActivityIndex == dataSet.UnassignedIndex)
                                idle += stretch.Length;
                            else
                                worked += stretch.Length;
            WorkedHours = worked * days.SlotMinutes / 60.0;
            BreakHours = idle * days.SlotMinutes / 60.0;
            if (rescore)
                dataSet.Penalty += dataSet.ApplyAssignment((int[])null, 0, this, fromDay, true);
        }

        /// <summary>True when the rest before and after the day's shift is at least the contract's minimum.</summary>
        public bool HasValidRest(int day, Assignment assignment)
        {
            RosterDays days = Flags.Days;
            int rest = Flags.Contract.MinRestMinutes;
            if (rest <= 0 || assignment == null || assignment.Shifts.Count == 0)
                return true;
            DateTime start = days.GetColumnTime(assignment.GetStartColumn());
            DateTime end = days.GetColumnEnd(assignment.GetEndColumn());
            for (int other = 0; other < DayAssignments.Length; other++)
            {
                Assignment neighbour = DayAssignments[other];
                if (other == day || neighbour == null || neighbour.Shifts.Count == 0)
                    continue;
                DateTime otherStart = days.GetColumnTime(neighbour.GetStartColumn());
                DateTime otherEnd = days.GetColumnEnd(neighbour.GetEndColumn());
                if (other < day && (start - otherEnd).TotalMinutes < rest)
                    return false;
                if (other > day && (otherStart - end).TotalMinutes < rest)
                    return false;
            }
            return true;
        }

        internal void CopyFrom(RuleSet other)
        {
            Array.Copy(other.ColumnActivities, ColumnActivities, ColumnActivities.Length);
            for (int day = 0; day < DayAssignments.Length; day++)
            {
                DayAssignments[day] = other.DayAssignments[day]?.Clone();
                DayRequests[day] = new List<int>(other.DayRequests[day]);
            }
        }

        /// <summary>Puts a shift on a day: its slots take its tasks and the day holds it.</summary>
        internal void Place(Assignment assignment)
        {
            Assignment old = DayAssignments[assignment.DayIndex];
            if (old != null)
                foreach (ShiftRequirements part in old.Shifts)
                    ClearColumns(part.StartColumn, part.Length, assignment.DayIndex);
            foreach (ShiftRequirements part in assignment.Shifts)
                SetColumns(part.Stretches, part.StartColumn, assignment.DayIndex);
            DayAssignments[assignment.DayIndex] = assignment;
        }
    }

    public enum AssignmentState { Open, Assigned, Unassigned, Locked, Fixed }

    /// <summary>A day's shift of one employee: one part, or several for a split shift.</summary>
    public class Assignment
    {
        public int DayIndex;
        public List<ShiftRequirements> Shifts = new List<ShiftRequirements>();
        public AssignmentState State = AssignmentState.Open;
        /// <summary>True while the shift is left to the solver (not fixed by the user).</summary>
        public bool LeftToSolver = true;
        /// <summary>The shift types whose bounds the shift meets.</summary>
        public ShiftTypeMatch Info;

        public static Assignment Create(List<ShiftRequirements> parts, int day, RosterDays days)
        {
            Assignment assignment = new Assignment { DayIndex = day, Shifts = parts.OrderBy(p => p.StartColumn).ToList() };
            assignment.Info = new ShiftTypeMatch(days, assignment);
            return assignment;
        }

        public int GetStartColumn() => Shifts.Count == 0 ? 0 : Shifts[0].StartColumn;

        /// <summary>Last slot of the shift.</summary>
        public int GetEndColumn() => Shifts.Count == 0 ? -1 : Shifts[Shifts.Count - 1].GetLastColumn();

        /// <summary>Slots from the first to the last of the shift.</summary>
        public int GetColumnCount() => GetEndColumn() - GetStartColumn() + 1;

        /// <summary>The set of slots the shift works.</summary>
        public ShiftSet Slots => new ShiftSet(Shifts.SelectMany(p => Enumerable.Range(p.StartColumn, p.Length)).ToList());

        /// <summary>Paid minutes: the shift's slots times the slot length, less its breaks (unassigned slots) on a contract with a break rule.</summary>
        public double PaidMinutes(int slotMinutes, RowFlagSet employee)
        {
            int slots = 0;
            foreach (ShiftRequirements part in Shifts)
                foreach (ActivityStretch stretch in part.Stretches)
                    if (stretch.ActivityIndex != employee.Days.Unassigned.Index || employee.Contract.BreakAfter <= 0)
                        slots += stretch.Length;
            return slots * slotMinutes;
        }

        internal Assignment Clone()
        {
            Assignment copy = Create(Shifts.Select(p => p.MovedBy(0)).ToList(), DayIndex, null);
            copy.State = State;
            copy.LeftToSolver = LeftToSolver;
            copy.Info = Info;
            return copy;
        }
    }

    /// <summary>The shift types a shift fits; ShiftTypeIndex is the first.</summary>
    public class ShiftTypeMatch
    {
        private readonly List<int> matches = new List<int>();

        internal ShiftTypeMatch(RosterDays days, Assignment assignment)
        {
            if (days == null || assignment.Shifts.Count == 0)
                return;
            DateTime start = days.GetColumnTime(assignment.GetStartColumn());
            DateTime end = days.GetColumnEnd(assignment.GetEndColumn());
            for (int i = 0; i < days.ShiftTypeCount; i++)
                if (days.GetShiftType(i).Matches(start, end))
                    matches.Add(i);
        }

        public int Count => matches.Count;

        public int ShiftTypeIndex => matches.Count > 0 ? matches[0] : -1;
    }

    /// <summary>A part of a shift: its start slot, its length, and its run of task stretches.</summary>
    public class ShiftRequirements
    {
        public int StartColumn;
        public List<ActivityStretch> Stretches = new List<ActivityStretch>();

        /// <summary>A part of a given length that does one task throughout.</summary>
        public ShiftRequirements(int startColumn, int length, int activityIndex)
        {
            StartColumn = startColumn;
            if (length > 0)
                Stretches.Add(new ActivityStretch(activityIndex, length));
        }

        public int Length => Stretches.Sum(s => s.Length);

        public int GetLastColumn() => StartColumn + Length - 1;

        /// <summary>Replaces the stretches by the runs of equal task codes codes[offset .. offset + count - 1]; negative codes mean unassigned.</summary>
        public void Fill(int[] taskCodes, int offset, int count, int unassignedIndex)
        {
            Stretches = new List<ActivityStretch>();
            for (int i = offset; i < offset + count; i++)
            {
                int code = taskCodes[i] < 0 ? unassignedIndex : taskCodes[i];
                if (Stretches.Count > 0 && Stretches[Stretches.Count - 1].ActivityIndex == code)
                    Stretches[Stretches.Count - 1].Length++;
                else
                    Stretches.Add(new ActivityStretch(code, 1));
            }
        }

        /// <summary>Task of the first stretch (-1: none).</summary>
        public static int First(List<ActivityStretch> stretches) => stretches.Count == 0 ? -1 : stretches[0].ActivityIndex;

        /// <summary>Task of the last stretch (-1: none).</summary>
        public static int Last(List<ActivityStretch> stretches) => stretches.Count == 0 ? -1 : stretches[stretches.Count - 1].ActivityIndex;

        internal int[] ToCodes() => Stretches.SelectMany(s => Enumerable.Repeat(s.ActivityIndex, s.Length)).ToArray();

        internal ShiftRequirements MovedBy(int columns)
        {
            ShiftRequirements copy = new ShiftRequirements(StartColumn + columns, 0, 0);
            copy.Stretches = Stretches.Select(s => new ActivityStretch(s.ActivityIndex, s.Length)).ToList();
            return copy;
        }
    }

    /// <summary>A run of slots doing one task.</summary>
    public class ActivityStretch
    {
        public int ActivityIndex;
        public int Length;

        internal ActivityStretch(int activityIndex, int length)
        {
            ActivityIndex = activityIndex;
            Length = length;
        }
    }

    /// <summary>A set of slot indexes.</summary>
    public class ShiftSet
    {
        private readonly HashSet<int> slots;

        public ShiftSet(List<int> slots) => this.slots = new HashSet<int>(slots);

        /// <summary>The empty set.</summary>
        public static ShiftSet Empty => new ShiftSet(new List<int>());

        /// <summary>Number of slots.</summary>
        public int Count => slots.Count;

        internal bool Contains(int slot) => slots.Contains(slot);

        internal IEnumerable<int> Slots => slots;

        /// <summary>True when both sets hold the same slots.</summary>
        public static bool SameSlots(ShiftSet first, ShiftSet second) => first.slots.SetEquals(second.slots);
    }
}
