// Stand-in for the ShiftSolver engine: an employee,
// the contract rules the stand-in models, and the rule checks the application's shift editor asks.
namespace ShiftSolver
{
    /// <summary>An employee: id, skills, group, contract, and the slots/days fixed on the roster.</summary>
    public class RowFlagSet
    {
        public string Id;
        internal string[] Skills = new string[0];
        public EmployeeGroup Group;
        internal ContractRules Contract;
        public RosterDays Days;
        /// <summary>Slots the solver must leave as they are (null: none).</summary>
        public bool[] Frozen;
        /// <summary>Per day, the assignment fixed on that day (null: not fixed).</summary>
        public Assignment[] FixedDays;
        /// <summary>Per day, the assignment the employee asked for; cleared once a day is fixed.</summary>
        public Assignment[] Requests;
        /// <summary>The employee's rules, as the constraints browser lists them.</summary>
        public RuleItem[] Rules = new RuleItem[0];
        /// <summary>Task dependencies of the problem (null: none).</summary>
        public TaskDependencies Dependencies;
        public TransferRules TransferRules;

        internal RowFlagSet(RosterDays days, string id)
        {
            Days = days;
            Id = id;
        }

        internal void Complete()
        {
            FixedDays = new Assignment[Days.DayCount];
            Requests = new Assignment[Days.DayCount];
            Dependencies = Days.TaskDependencies.Count == 0 ? null : new TaskDependencies(Days.TaskDependencies);
            TransferRules = Contract.MaxTaskChanges < 0 ? null : new TransferRules(Contract.MaxTaskChanges);
            Rules = Contract.Rules();
        }

        /// <summary>The employee's skills, comma separated.</summary>
        public string SkillsText() => string.Join(", ", Skills.Select(s => Days.FindItem(s)?.caption ?? s));

        /// <summary>The employee's contract id.</summary>
        public string ContractId() => Contract.Id;

        /// <summary>The employee's contract.</summary>
        public ContractRules GetContract() => Contract;

        /// <summary>True when the task needs no skill or the employee has it.</summary>
        public bool HasActivity(int activityIndex)
        {
            Activity activity = Days.GetActivity(activityIndex);
            return activity != null && (activity.Skill == null || Skills.Contains(activity.Skill));
        }

        /// <summary>True when the employee may do the task: it needs a skill they have and the contract does not bar it.</summary>
        public bool IsActivityAllowed(int activityIndex) => HasActivity(activityIndex) && !Contract.BarredTasks.Contains(activityIndex);

        /// <summary>True when the problem defines no shift types or the shift's start, end and length fit one of them.</summary>
        public bool IsValidShiftTime(int day, ShiftRequirements shift, Assignment assignment) => Days.ShiftTypeCount == 0 || new ShiftTypeMatch(Days, assignment).Count > 0;

        public FixedDependencies GetFixedDependencies() => Contract.FixedDependent.Count == 0 ? null : new FixedDependencies(Contract.FixedDependent);

        public ContractRules GetSplitRules() => Contract;

        public long GetStartTicks(ShiftRequirements shift, bool useState) => Days.GetColumnTime(shift.StartColumn).Ticks;

        public long GetEndTicks(ShiftRequirements shift, bool useState) => Days.GetColumnEnd(shift.GetLastColumn()).Ticks;
    }

    /// <summary>An employee group.</summary>
    public class EmployeeGroup
    {
        public string Name;
    }

    /// <summary>A contract's limits (lengths in slots, times in minutes) and its penalty weight.</summary>
    public class ContractRules
    {
        internal string Id;
        public int MinShiftLength = 1;
        public int MaxShiftLength = int.MaxValue;
        internal int MinRestMinutes;
        internal int MaxDays = int.MaxValue;
        public bool AllowSplit;
        internal int MinSplitMinutes;
        internal int MaxSplitMinutes = int.MaxValue;
        /// <summary>Slots after which a shift needs a break, and the break's length in slots (0: no rule).</summary>
        internal int BreakAfter;
        internal int BreakLength;
        internal double Weight = 1;
        internal int RequiredTask = -1;
        internal int MaxTaskChanges = -1;
        internal readonly List<int> BarredTasks = new List<int>();
        internal readonly List<(int task, int next)> FixedDependent = new List<(int, int)>();

        /// <summary>True when the gap between two parts of a split shift is within the split limits.</summary>
        public bool IsValidSplit(ShiftRequirements first, ShiftRequirements second, RuleSet ruleSet, bool useState)
        {
            double gap = (ruleSet.Flags.GetStartTicks(second, useState) - ruleSet.Flags.GetEndTicks(first, useState)) / (double)TimeSpan.TicksPerMinute;
            return gap >= MinSplitMinutes && gap <= MaxSplitMinutes;
        }

        internal RuleItem[] Rules() => new RuleItem[]
        {
            new RuleExpression("MaxDays", rs => rs.DayAssignments.Count(a => a != null), MaxDays),
            new RuleExpression("MaxShiftLength", rs => rs.DayAssignments.Where(a => a != null).Select(a => a.GetColumnCount()).DefaultIfEmpty(0).Max(), MaxShiftLength),
        };
    }

    /// <summary>A limit on how often a shift may change task.</summary>
    public class TransferRules
    {
        private readonly int maxChanges;

        internal TransferRules(int maxChanges) => this.maxChanges = maxChanges;

        public bool IsValid(RowFlagSet employee, ShiftRequirements shift, int unassignedIndex)
        {
            int changes = 0, last = -1;
            foreach (ActivityStretch stretch in shift.Stretches)
            {
                if (stretch.ActivityIndex == unassignedIndex)
                    continue;
                if (last >= 0 && stretch.ActivityIndex != last)
                    changes++;
                last = stretch.ActivityIndex;
            }
            return changes <= maxChanges;
        }
    }

    /// <summary>Tasks that must be followed directly by a given task within a shift.</summary>
    public class FixedDependencies
    {
        private readonly List<(int task, int next)> pairs;

        internal FixedDependencies(List<(int task, int next)> pairs) => this.pairs = pairs;

        public bool IsSatisfiedBy(ShiftRequirements shift)
        {
            List<ActivityStretch> stretches = shift.Stretches;
            for (int i = 0; i < stretches.Count; i++)
                foreach ((int task, int next) in pairs)
                    if (stretches[i].ActivityIndex == task && (i + 1 >= stretches.Count || stretches[i + 1].ActivityIndex != next))
                        return false;
            return true;
        }
    }

    /// <summary>A task that needs time on another task before it starts or after it ends.</summary>
    public class TaskDependency
    {
        public Activity Activity;
        public string LeadActivity;
        public double LeadMinutes;
        public string TrailActivity;
        public double TrailMinutes;
    }

    public class TaskDependencies
    {
        private readonly List<TaskDependency> items;

        internal TaskDependencies(List<TaskDependency> items) => this.items = items;

        public TaskDependency Find(int activityIndex) => items.Find(d => d.Activity.Index == activityIndex);
    }

    /// <summary>A rule of an employee, as the constraints browser lists it.</summary>
    public abstract class RuleItem
    {
        /// <summary>The rule's name.</summary>
        public abstract string Name();

        /// <summary>The rule's state on a roster line, as text.</summary>
        public abstract string Describe(RuleSet ruleSet);
    }

    /// <summary>A rule whose value is a number compared with a limit.</summary>
    public class RuleExpression : RuleItem
    {
        private readonly string name;
        private readonly Func<RuleSet, double> value;
        private readonly double limit;

        internal RuleExpression(string name, Func<RuleSet, double> value, double limit)
        {
            this.name = name;
            this.value = value;
            this.limit = limit;
        }

        public override string Name() => name;

        /// <summary>The rule's value on a roster line.</summary>
        public double Value(RuleSet ruleSet) => value(ruleSet);

        public override string Describe(RuleSet ruleSet) => name + ": " + Value(ruleSet) + (limit == int.MaxValue ? "" : " (limit " + limit + ")");
    }
}

namespace BreakPatterns
{
    using ShiftSolver;

    /// <summary>The contract's break rule: a shift longer than BreakAfter slots holds a break of BreakLength slots.</summary>
    public static class BreakPatternMatcher
    {
        /// <summary>
        /// True when the shift meets the rule. With insert set, a shift that lacks its break gets
        /// one in its middle (its tasks there become unassigned) and the rule is met.
        /// </summary>
        public static bool Matches(RuleSet ruleSet, int day, ShiftRequirements shift, int unassignedIndex, bool insert, bool useState)
        {
            ContractRules contract = ruleSet.Flags.Contract;
            if (contract.BreakAfter <= 0 || shift.Length <= contract.BreakAfter)
                return true;
            int run = 0;
            foreach (ActivityStretch stretch in shift.Stretches)
            {
                if (stretch.ActivityIndex == unassignedIndex)
                    run = Math.Max(run, stretch.Length);
            }
            if (run >= contract.BreakLength)
                return true;
            if (!insert || shift.Length < contract.BreakLength + 2)
                return false;
            int[] codes = shift.ToCodes();
            int from = (shift.Length - contract.BreakLength) / 2;
            for (int i = 0; i < contract.BreakLength; i++)
                codes[from + i] = unassignedIndex;
            shift.Fill(codes, 0, codes.Length, unassignedIndex);
            return true;
        }
    }
}
