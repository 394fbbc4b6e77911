// Stand-in for the ShiftSolver engine: the penalty
// rules, the violation lists, a greedy solver, and the comparison of two rosters.
using System.Text;

namespace ShiftSolver
{
    /// <summary>One broken rule: which rule, when, how far off, and its penalty.</summary>
    internal record Violation
    {
        internal string ConstraintId;
        internal int FirstDay, LastDay;
        internal DateTime Start, End;
        internal string MinMax = "";
        internal double Target, Provided;
        internal string Unit = "";
        internal double Weight;
        internal CostFunction Function;
        internal string Label = "";
        internal string Task = "", Skill = "";
        internal double Penalty;
    }

    internal static class Violations
    {
        /// <summary>Cover violations: every slot where a requirement's min or max is missed.</summary>
        internal static List<Violation> Cover(RosterDataSet roster)
        {
            RosterDays days = roster.GetDays();
            List<Violation> list = new List<Violation>();
            foreach (RosterRow row in roster.rows)
                foreach (CellReference requirement in row.cells)
                    for (int column = requirement.FromColumn; column <= requirement.ToColumn; column++)
                        foreach (ShiftCell cell in requirement.Conditions[column])
                        {
                            double penalty = cell.Penalty(row.SlotCounts[column]);
                            if (penalty <= 0)
                                continue;
                            list.Add(new Violation
                            {
                                ConstraintId = "Cover" + requirement.index,
                                Start = days.GetColumnTime(column),
                                End = days.GetColumnEnd(column),
                                MinMax = cell.Kind.ToString(),
                                Target = cell.Value,
                                Provided = row.SlotCounts[column],
                                Weight = cell.Weight,
                                Function = cell.Function,
                                Label = requirement.Label,
                                Task = days.DescribeLine(row.selectionType, row.refIndex),
                                Skill = row.groupBy == CellReference.FilterKind.All ? "" : days.DescribeFilter(row.groupBy, row.textIdentifier),
                                Penalty = penalty,
                            });
                        }
            return list;
        }

        /// <summary>An employee's violations of the contract rules the stand-in models.</summary>
        internal static List<Violation> Employee(RuleSet ruleSet)
        {
            RowFlagSet employee = ruleSet.Flags;
            ContractRules contract = employee.Contract;
            List<Violation> list = new List<Violation>();
            void Add(string id, int day, string minMax, double target, double provided, string unit)
            {
                list.Add(new Violation
                {
                    ConstraintId = id, FirstDay = day, LastDay = day, MinMax = minMax, Target = target,
                    Provided = provided, Unit = unit, Weight = contract.Weight, Label = id, Penalty = contract.Weight * Math.Abs(target - provided),
                });
            }
            int worked = 0;
            for (int day = 0; day < ruleSet.DayAssignments.Length; day++)
            {
                Assignment assignment = ruleSet.DayAssignments[day];
                if (assignment == null || assignment.Shifts.Count == 0)
                    continue;
                worked++;
                int length = assignment.GetColumnCount();
                if (length < contract.MinShiftLength)
                    Add("MinShiftLength", day, "Min", contract.MinShiftLength, length, "slots");
                if (length > contract.MaxShiftLength)
                    Add("MaxShiftLength", day, "Max", contract.MaxShiftLength, length, "slots");
                if (!employee.IsValidShiftTime(day, assignment.Shifts[0], assignment))
                    Add("ShiftTime", day, "Min", 1, 0, "matching shift types");
                if (!ruleSet.HasValidRest(day, assignment))
                    Add("MinRest", day, "Min", 1, 0, "rest periods");
                if (assignment.Shifts.Count > 1 && !contract.AllowSplit)
                    Add("AllowSplit", day, "Max", 1, assignment.Shifts.Count, "shift parts");
                foreach (ShiftRequirements part in assignment.Shifts)
                {
                    int barred = part.Stretches.Count(s => s.ActivityIndex != employee.Days.Unassigned.Index && !employee.IsActivityAllowed(s.ActivityIndex));
                    if (barred > 0)
                        Add("AllowedTasks", day, "Max", 0, barred, "task stretches");
                    if (!BreakPatterns.BreakPatternMatcher.Matches(ruleSet, day, part, employee.Days.Unassigned.Index, false, false))
                        Add("Break", day, "Min", 1, 0, "breaks");
                }
            }
            if (worked > contract.MaxDays)
                Add("MaxDays", 0, "Max", contract.MaxDays, worked, "days");
            if (list.Count > 0 && list.Exists(v => v.ConstraintId == "MaxDays"))
                list.Find(v => v.ConstraintId == "MaxDays").LastDay = ruleSet.DayAssignments.Length - 1;
            return list;
        }
    }

    /// <summary>A roster handed to the solver, the comparison or the export, with its violation lists.</summary>
    public class SolverInput
    {
        private readonly RosterDataSet dataSet;

        public SolverInput(RosterDataSet dataSet) => this.dataSet = dataSet;

        public RosterDataSet GetDataSet() => dataSet;

        /// <summary>The roster's total penalty.</summary>
        public double GetPenalty() => dataSet.Score();

        /// <summary>Ids of the employees.</summary>
        public string[] GetEmployeeIds() => dataSet.RuleSets.Select(r => r.Flags.Id).ToArray();

        /// <summary>An employee's violations, grouped by rule.</summary>
        public EmployeeViolations GetEmployeeViolations(string employeeId) => GetEmployeeViolations(employeeId, null);

        /// <summary>An employee's violations that the employee of the same id in another roster (null: none) does not have, grouped by rule.</summary>
        internal EmployeeViolations GetEmployeeViolations(string employeeId, SolverInput other)
        {
            RuleSet ruleSet = dataSet.RuleSets.First(r => r.Flags.Id == employeeId), match = other?.dataSet.RuleSets.FirstOrDefault(r => r.Flags.Id == employeeId);
            List<Violation> others = match == null ? new List<Violation>() : Violations.Employee(match);
            RuleViolations[] groups = Violations.Employee(ruleSet).Where(v => !others.Contains(v)).GroupBy(v => v.ConstraintId).Select(g => new RuleViolations(g.Key, g.Select(v => new EmployeeViolation(v)).ToArray())).ToArray();
            return new EmployeeViolations(employeeId, groups);
        }

        /// <summary>The violations that are no one employee's: cover.</summary>
        public CoverViolation[] GetCoverViolations() => GetCoverViolations(null);

        /// <summary>The cover violations that another roster (null: none) does not have.</summary>
        internal CoverViolation[] GetCoverViolations(SolverInput other)
        {
            List<Violation> others = other == null ? new List<Violation>() : Violations.Cover(other.dataSet);
            return Violations.Cover(dataSet).Where(v => !others.Contains(v)).Select(v => new CoverViolation(v)).ToArray();
        }
    }

    /// <summary>An employee's violations.</summary>
    public class EmployeeViolations
    {
        private readonly string employee;
        private readonly RuleViolations[] groups;

        internal EmployeeViolations(string employee, RuleViolations[] groups)
        {
            this.employee = employee;
            this.groups = groups;
        }

        public string EmployeeId() => employee;

        public RuleViolations[] ByRule() => groups;
    }

    /// <summary>An employee's violations of one rule.</summary>
    public class RuleViolations
    {
        private readonly string id;
        private readonly EmployeeViolation[] violations;

        internal RuleViolations(string id, EmployeeViolation[] violations)
        {
            this.id = id;
            this.violations = violations;
        }

        public string ConstraintId() => id;

        /// <summary>Total penalty.</summary>
        public double Penalty() => violations.Sum(v => v.Penalty());

        public EmployeeViolation[] Violations() => violations;
    }

    /// <summary>One violation of an employee rule.</summary>
    public class EmployeeViolation
    {
        private readonly Violation v;

        internal EmployeeViolation(Violation v) => this.v = v;

        /// <summary>First and last day.</summary>
        public int FirstDay() => v.FirstDay;
        public int LastDay() => v.LastDay;
        public double Penalty() => v.Penalty;
        public string MinMax() => v.MinMax;
        public string Target() => v.Target.ToString();
        public string Provided() => v.Provided.ToString();
        public string Unit() => v.Unit;
        public double Weight() => v.Weight;
        public string Function() => v.Function.ToString();
        public string Label() => v.Label;
    }

    /// <summary>One cover violation.</summary>
    public class CoverViolation
    {
        private readonly Violation v;

        internal CoverViolation(Violation v) => this.v = v;

        public string ConstraintId() => v.ConstraintId;
        public double Penalty() => v.Penalty;
        public DateTime Start() => v.Start;
        public DateTime End() => v.End;
        public string MinMax() => v.MinMax;
        public string Target() => v.Target.ToString();
        public string Provided() => v.Provided.ToString();
        public string Task() => v.Task;
        public string Skill() => v.Skill;
        public double Weight() => v.Weight;
        public string Function() => v.Function.ToString();
        public string Label() => v.Label;
    }

    /// <summary>Progress report of a solver run: a status line and the roster as it stands.</summary>
    public class SolverProgressEventArgs : EventArgs
    {
        private readonly string status;
        private readonly SolverInput input;

        internal SolverProgressEventArgs(string status, SolverInput input)
        {
            this.status = status;
            this.input = input;
        }

        public string Status() => status;

        public SolverInput Input() => input;
    }

    /// <summary>
    /// The solver: greedy. It walks the cover requirements in (seeded) random order and, while a
    /// requirement lacks staff, gives a shift covering it to the employee with the most lowered
    /// penalty, until nothing improves, the time limit passes or the run is cancelled.
    /// </summary>
    public class GreedySolver
    {
        /// <summary>Writes a line per placed shift to ShiftSolverLog.Output.</summary>
        public bool LogPlacements;
        /// <summary>Starts from an empty roster (shifts on days not fixed are removed first).</summary>
        public bool StartEmpty;
        /// <summary>Time limit in milliseconds.</summary>
        public int TimeLimitMs = 60000;
        /// <summary>Longest shift the solver places, in minutes.</summary>
        public int MaxShiftMinutes = int.MaxValue;
        private int maxPasses = -1;
        private Random random = new Random(0);
        private EventHandler<SolverProgressEventArgs> progress;

        /// <summary>Most passes over the requirements (negative: no limit).</summary>
        public void SetMaxPasses(int passes) => maxPasses = passes;

        public void SetRandomSeed(int seed) => random = new Random(seed);

        public void AddProgressHandler(EventHandler<SolverProgressEventArgs> handler) => progress += handler;

        public Task<string> SolveAsync(SolverInput input, CancellationToken token) => Task.Run(() => Solve(input, token));

        private string Solve(SolverInput input, CancellationToken token)
        {
            RosterDataSet roster = input.GetDataSet();
            RosterDays days = roster.GetDays();
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeLimitMs);
            if (StartEmpty)
                foreach (RuleSet ruleSet in roster.RuleSets)
                    for (int day = 0; day < days.DayCount; day++)
                        if (ruleSet.Flags.FixedDays[day] == null && ruleSet.DayAssignments[day] != null)
                        {
                            foreach (ShiftRequirements part in ruleSet.DayAssignments[day].Shifts)
                                ruleSet.ClearColumns(part.StartColumn, part.Length, day);
                            ruleSet.DayAssignments[day] = null;
                        }
            roster.Initialise();
            double start = roster.Penalty;
            int placed = 0, passes = 0;
            bool improved = true;
            while (improved && (maxPasses < 0 || passes < maxPasses))
            {
                improved = false;
                passes++;
                CellReference[] order = days.Requirements.OrderBy(_ => random.Next()).ToArray();
                foreach (CellReference requirement in order)
                {
                    if (token.IsCancellationRequested || DateTime.UtcNow > deadline)
                        return Finish(input, start, placed, "stopped");
                    if (TryPlace(roster, requirement))
                    {
                        placed++;
                        improved = true;
                        progress?.Invoke(this, new SolverProgressEventArgs("Placed " + placed + " shifts, penalty " + roster.Penalty.ToString("0.##"), input));
                    }
                }
            }
            return Finish(input, start, placed, "finished");
        }

        private string Finish(SolverInput input, double start, int placed, string how)
        {
            RosterDataSet roster = input.GetDataSet();
            roster.Initialise();
            return "Solver " + how + ": " + placed + " shifts placed, penalty " + start.ToString("0.##") + " -> " + roster.Penalty.ToString("0.##") + Environment.NewLine;
        }

        /// <summary>Gives the requirement's slot run to the free employee whose shift lowers the penalty most.</summary>
        private bool TryPlace(RosterDataSet roster, CellReference requirement)
        {
            RosterDays days = roster.GetDays();
            RosterRow line = roster.rows.First(r => r.cells.Contains(requirement));
            bool short_ = false;
            for (int column = requirement.FromColumn; column <= requirement.ToColumn; column++)
                short_ |= requirement.Min >= 0 && line.SlotCounts[column] < requirement.Min;
            if (!short_)
                return false;
            int task = requirement.LineKind == CellReference.CellKind.Activity ? requirement.LineIndex : -1;
            RuleSet best = null;
            Assignment bestShift = null;
            double bestPenalty = roster.Penalty;
            foreach (RuleSet ruleSet in roster.RuleSets)
            {
                if (ruleSet.DayAssignments[requirement.Day] != null || ruleSet.Flags.FixedDays[requirement.Day] != null)
                    continue;
                int activity = task >= 0 ? task : days.GetShiftList(requirement.LineIndex).els.Select(a => a.Index).FirstOrDefault(a => line.Counts(a, ruleSet.Flags), -1);
                if (activity < 0 || !days.GetActivity(activity).AutoAssign || !line.Counts(activity, ruleSet.Flags) || !ruleSet.Flags.IsActivityAllowed(activity))
                    continue;
                if (ruleSet.Flags.Frozen != null && Enumerable.Range(requirement.FromColumn, requirement.ToColumn - requirement.FromColumn + 1).Any(c => ruleSet.Flags.Frozen[c]))
                    continue;
                Assignment shift = ShiftFor(days, ruleSet, requirement, activity);
                ruleSet.Place(shift);
                roster.UpdateCounts();
                double penalty = roster.Score();
                ruleSet.ClearColumns(shift.GetStartColumn(), shift.GetColumnCount(), requirement.Day);
                ruleSet.DayAssignments[requirement.Day] = null;
                roster.UpdateCounts();
                if (penalty < bestPenalty)
                {
                    bestPenalty = penalty;
                    best = ruleSet;
                    bestShift = shift;
                }
            }
            if (best == null)
                return false;
            best.Place(bestShift);
            best.UpdateRange(requirement.Day, requirement.Day, false);
            roster.Initialise();
            if (LogPlacements)
                ShiftSolverLog.Output.WriteLine("Shift for " + best.Flags.Id + " on day " + requirement.Day + " at slot " + bestShift.GetStartColumn());
            return true;
        }

        /// <summary>A shift on the requirement's slots, stretched or cut to the contract's and the solver's length limits within the day.</summary>
        private Assignment ShiftFor(RosterDays days, RuleSet ruleSet, CellReference requirement, int activity)
        {
            RosterDay day = days.Days[requirement.Day];
            ContractRules contract = ruleSet.Flags.Contract;
            int length = requirement.ToColumn - requirement.FromColumn + 1;
            length = Math.Min(Math.Min(length, contract.MaxShiftLength), MaxShiftMinutes / days.SlotMinutes);
            length = Math.Min(Math.Max(length, contract.MinShiftLength), day.GetColumnCount());
            int start = Math.Min(requirement.FromColumn, day.EndColumn - length);
            ShiftRequirements part = new ShiftRequirements(start, length, activity);
            BreakPatterns.BreakPatternMatcher.Matches(ruleSet, requirement.Day, part, days.Unassigned.Index, true, false);
            return Assignment.Create(new List<ShiftRequirements> { part }, requirement.Day, days);
        }
    }

    /// <summary>Differences between two rosters of one problem.</summary>
    public class ComparisonResult
    {
        /// <summary>Days whose shift differs.</summary>
        public List<DayDifference> ChangedDays = new List<DayDifference>();
        /// <summary>Violations added: those of the second roster that the first does not have (employees, cover).</summary>
        public EmployeeViolations[] AddedEmployeeViolations;
        public CoverViolation[] AddedCoverViolations;
        /// <summary>Violations removed: those of the first roster that the second does not have (employees, cover).</summary>
        public EmployeeViolations[] RemovedEmployeeViolations;
        public CoverViolation[] RemovedCoverViolations;
    }

    /// <summary>A day whose shift differs between two rosters.</summary>
    public class DayDifference
    {
        private readonly string employee;
        private readonly DateTime date;
        private readonly string before, after;

        internal DayDifference(string employee, DateTime date, string before, string after)
        {
            this.employee = employee;
            this.date = date;
            this.before = before;
            this.after = after;
        }

        public string Employee() => employee;
        /// <summary>The day's name.</summary>
        public string DayName() => date.DayOfWeek.ToString();
        public DateTime Date() => date;
        public string Before() => before;
        public string After() => after;
    }

    /// <summary>Compares two rosters, pairing employees by id, over the days both have.</summary>
    public static class RosterComparer
    {
        public static ComparisonResult Compare(SolverInput first, SolverInput second)
        {
            RosterDataSet left = first.GetDataSet(), right = second.GetDataSet();
            RosterDays days = left.GetDays();
            ComparisonResult result = new ComparisonResult();
            foreach (RuleSet ruleSet in left.RuleSets)
            {
                RuleSet match = right.RuleSets.FirstOrDefault(r => r.Flags.Id == ruleSet.Flags.Id);
                for (int day = 0; match != null && day < Math.Min(days.DayCount, right.GetDays().DayCount); day++)
                {
                    string before = ShiftText(days, ruleSet, day), after = ShiftText(right.GetDays(), match, day);
                    if (before != after)
                        result.ChangedDays.Add(new DayDifference(ruleSet.Flags.Id, days.GetDate(day), before, after));
                }
            }
            result.AddedEmployeeViolations = second.GetEmployeeIds().Select(id => second.GetEmployeeViolations(id, first)).ToArray();
            result.AddedCoverViolations = second.GetCoverViolations(first);
            result.RemovedEmployeeViolations = first.GetEmployeeIds().Select(id => first.GetEmployeeViolations(id, second)).ToArray();
            result.RemovedCoverViolations = first.GetCoverViolations(second);
            return result;
        }

        /// <summary>A day's shift as text, e.g. "08:00-12:00 Desk, Phone" (empty: no shift).</summary>
        internal static string ShiftText(RosterDays days, RuleSet ruleSet, int day)
        {
            Assignment assignment = ruleSet.DayAssignments[day];
            if (assignment == null || assignment.Shifts.Count == 0)
                return string.Empty;
            StringBuilder text = new StringBuilder();
            foreach (ShiftRequirements part in assignment.Shifts)
            {
                if (text.Length > 0)
                    text.Append(" / ");
                text.Append(days.GetColumnTime(part.StartColumn).ToString("HH:mm") + "-" + days.GetColumnEnd(part.GetLastColumn()).ToString("HH:mm") + " ");
                text.Append(string.Join(", ", part.Stretches.Select(s => days.GetActivity(s.ActivityIndex).Code)));
            }
            return text.ToString();
        }
    }
}
