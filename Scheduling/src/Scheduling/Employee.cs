namespace Scheduling
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using App.Rules;
    using NORRELIX.ScheduleSolver.Core;

    /// <summary>
    /// One employee's schedule inside a ScheduleSolution: the task chains of each day, the shift
    /// types they map to, the running penalty and hard-violation count, and the state each scored
    /// constraint keeps for this employee.
    /// </summary>
    internal class Employee
    {
        internal readonly ScheduleSolution Solution;
        internal readonly ModelContext Definition;
        internal readonly int Index;

        /// <summary>
        /// The chains of each day, by day index.
        /// </summary>
        internal List<TaskChain>[] DayChains;

        /// <summary>
        /// The shift type index of each chain of a day, kept in step by the solution.
        /// </summary>
        internal List<int>[] ShiftTypesByDay;

        /// <summary>
        /// The crew of a locked task that holds the day, or null.
        /// </summary>
        internal TaskLink[] FixedChains;

        internal double Penalty;
        internal int Violations;
        internal int TaskCount;

        internal CostAccumulator OnOffCosts;
        internal ConstraintResults RestResults;
        internal ViolationState RestViolations;
        internal ConstraintState WeekendState;
        internal GroupTable WorkloadTable;
        internal ScoreState WorkTimeState;
        internal CostAccumulator SkillCosts;
        internal ScoreCounters Counters;
        internal StateBufferSet StateBuffers;
        internal Tally Totals;
        internal Tally StartTotals;
        internal Tally LengthTotals;
        internal Tally RestTotals;
        internal Tally WindowTotals;

        private readonly ConstraintBase[] constraints;

        internal Employee(ScheduleSolution solution, ModelContext definition, int index)
        {
            Solution = solution;
            Definition = definition;
            Index = index;
            SchedulingPeriod period = solution.Problem;
            int days = period.DayCount;
            DayChains = new List<TaskChain>[days];
            ShiftTypesByDay = new List<int>[days];
            for (int day = 0; day < days; day++)
            {
                DayChains[day] = new List<TaskChain>();
                ShiftTypesByDay[day] = new List<int>();
            }
            FixedChains = new TaskLink[days];
            List<ConstraintBase> scored = new List<ConstraintBase>();
            foreach (ConstraintDefinitionBase item in definition.Constraints)
            {
                ConstraintBase constraint = item as ConstraintBase;
                if (constraint != null) { scored.Add(constraint); }
            }
            constraints = scored.ToArray();
            ScheduleContext c = definition.Context;
            if (c != null)
            {
                if (c.Groups != null) { WorkloadTable = new GroupTable(c.Groups.rules); }
                if (c.Rooms != null) { WeekendState = new ConstraintState(c.Rooms); }
                if (c.Courses != null) { RestResults = new ConstraintResults(c.Courses.RestPeriods); }
                if (c.Periods != null) { RestViolations = new ViolationState(period, c.Periods.MinRestPeriods); }
                if (c.Sections != null) { WorkTimeState = new ScoreState(c.Sections.ConstraintsByDay); }
                if (c.Campuses != null) { StateBuffers = new StateBufferSet(period, c.Campuses); }
            }
            OnOffCosts = new CostAccumulator(period);
            SkillCosts = new CostAccumulator(period);
            Counters = new ScoreCounters(period);
            Totals = new Tally(period);
            StartTotals = new Tally(period);
            LengthTotals = new Tally(period);
            RestTotals = new Tally(period);
            WindowTotals = new Tally(period);
        }

        internal bool IsIdle()
        {
            return TaskCount == 0;
        }

        /// <summary>
        /// True while the employee carries a penalty or a hard violation.
        /// </summary>
        internal bool IsViolated()
        {
            return Violations > 0 || FloatComparer.IsGreaterThan(Penalty, 0);
        }

        /// <summary>
        /// True when no day is held by a locked crew.
        /// </summary>
        internal bool IsFlexible()
        {
            for (int day = 0; day < FixedChains.Length; day++)
            {
                if (FixedChains[day] != null) { return false; }
            }
            return true;
        }

        /// <summary>
        /// False for days outside the period.
        /// </summary>
        internal bool IsLinkBound(int day)
        {
            return day >= 0 && day < FixedChains.Length && FixedChains[day] != null;
        }

        internal bool AllowsMultipleChains()
        {
            return Definition.Context != null && Definition.Context.IsLocked;
        }

        private bool AllowsMultipleTasks()
        {
            return Definition.Context != null && Definition.Context.IsValid;
        }

        internal int GetInsertIndex(int day)
        {
            return DayChains[day].Count;
        }

        internal TaskChain FindShift(string label)
        {
            for (int day = 0; day < DayChains.Length; day++)
            {
                foreach (TaskChain chain in DayChains[day])
                {
                    if (chain.Label == label) { return chain; }
                }
            }
            return null;
        }

        /// <summary>
        /// The task at position k counting over days and chains in order, its chain and the
        /// chain's place in its day; nulls when k is out of range.
        /// </summary>
        internal ValueTuple<TaskChain, TimeBlock, int> GetTaskAt(int k)
        {
            for (int day = 0; day < DayChains.Length; day++)
            {
                List<TaskChain> chains = DayChains[day];
                for (int c = 0; c < chains.Count; c++)
                {
                    for (Node<TimeBlock> node = chains[c].FirstNode; node != null; node = node.Next)
                    {
                        if (k-- == 0) { return new ValueTuple<TaskChain, TimeBlock, int>(chains[c], node.Item, c); }
                    }
                }
            }
            return new ValueTuple<TaskChain, TimeBlock, int>(null, null, -1);
        }

        /// <summary>
        /// Scores every constraint from scratch and stores the results.
        /// </summary>
        internal ComputeResult Evaluate()
        {
            double penalty = 0;
            int hard = 0;
            foreach (ConstraintBase constraint in constraints)
            {
                ComputeResult result = constraint.Evaluate(this);
                penalty += result.GetPenalty();
                hard += result.GetHardCount();
            }
            Penalty = penalty;
            Violations = hard;
            return new ComputeResult(penalty, hard, false);
        }

        /// <summary>
        /// Re-scores the days firstDay to lastDay and moves the employee's and the solution's
        /// totals to the new values. With bounded set and no commit, scoring stops as soon as the
        /// solution can no longer get below bound (or below boundViolations hard violations); the
        /// result then says it was exceeded.
        /// </summary>
        internal ComputeResult CheckConstraints(bool bounded, double bound, int boundViolations, int firstDay, int lastDay, bool commit)
        {
            if (firstDay < 0) { firstDay = 0; }
            if (lastDay > DayChains.Length - 1) { lastDay = DayChains.Length - 1; }
            double others = Solution.Score - Penalty;
            int otherViolations = Solution.ViolationCount - Violations;
            bool stopEarly = bounded && !commit;
            double penalty = 0;
            int hard = 0;
            bool exceeded = false;
            if (firstDay <= lastDay)
            {
                foreach (ConstraintBase constraint in constraints)
                {
                    ComputeResult result = constraint.EvaluateRange(this, firstDay, lastDay, commit, stopEarly, bound - others - penalty, boundViolations - otherViolations - hard);
                    penalty += result.GetPenalty();
                    hard += result.GetHardCount();
                    if (stopEarly && (result.IsExceeded() || otherViolations + hard > boundViolations || (otherViolations + hard == boundViolations && FloatComparer.IsGreaterOrEqual(others + penalty, bound))))
                    {
                        exceeded = true;
                        break;
                    }
                }
            }
            else
            {
                penalty = Penalty;
                hard = Violations;
            }
            Solution.EmployeeCost += penalty - Penalty;
            Solution.ViolationCount += hard - Violations;
            Penalty = penalty;
            Violations = hard;
            return new ComputeResult(penalty, hard, exceeded);
        }

        internal ComputeResult CheckConstraints(double bound, int boundViolations, int firstDay, int lastDay, bool commit)
        {
            return CheckConstraints(true, bound, boundViolations, firstDay, lastDay, commit);
        }

        internal void RefreshDays(int firstDay, int lastDay, bool commit)
        {
            CheckConstraints(false, 0, 0, firstDay, lastDay, commit);
        }

        /// <summary>
        /// False for a task the employee is excluded from or blocked from (NoShift window, missing
        /// skill).
        /// </summary>
        internal bool CanTakeTask(TimeBlock task)
        {
            return !Definition.Exclusions.Contains(task) && !Definition.BlockedTasks.Contains(task);
        }

        internal bool CanRemove(TaskChain chain, TimeBlock task)
        {
            return !Definition.FixedAssignments.ContainsKey(task) && !task.IsLocked;
        }

        internal bool IsRemovable(TaskChain chain)
        {
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                if (!CanRemove(chain, node.Item)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Whether the task can join chain (or a new chain on its day when chain is null) without
        /// breaking a hard rule; the reasons are appended when a builder is given.
        /// </summary>
        internal bool CanAssignTask(TaskChain chain, TimeBlock task, StringBuilder reasons)
        {
            List<string> problems = new List<string>();
            if (!CanTakeTask(task)) { problems.Add("NotTask"); }
            long start = task.startTicks;
            long end = task.endTicks;
            int day = task.Index;
            if (chain == null)
            {
                if (DayChains[day].Count > 0 && !AllowsMultipleChains()) { problems.Add("MultipleShiftsPerDay"); }
            }
            else
            {
                day = chain.Index;
                if (chain.Count > 0 && !AllowsMultipleTasks()) { problems.Add("MultipleTasksPerShift"); }
                if (chain.Count > 0)
                {
                    start = Math.Min(start, chain.FirstStart);
                    end = Math.Max(end, chain.LastEnd);
                }
            }
            CheckAgainstOthers(chain, task, day, start, end, problems);
            return Report(problems, reasons);
        }

        /// <summary>
        /// Whether the chain can be added as a new shift on its day.
        /// </summary>
        internal bool CanAssignShift(TaskChain chain, StringBuilder reasons)
        {
            List<string> problems = new List<string>();
            int day = chain.Index;
            if (DayChains[day].Count > 0 && !AllowsMultipleChains()) { problems.Add("MultipleShiftsPerDay"); }
            if (chain.Count > 1 && !AllowsMultipleTasks()) { problems.Add("MultipleTasksPerShift"); }
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                if (!CanTakeTask(node.Item)) { problems.Add("NotTask"); }
                CheckAgainstOthers(chain, node.Item, day, chain.FirstStart, chain.LastEnd, problems);
            }
            return Report(problems, reasons);
        }

        /// <summary>
        /// The hard rules the task breaks where it stands in chain; empty when none.
        /// </summary>
        internal string[] GetViolations(TaskChain chain, TimeBlock task)
        {
            List<string> problems = new List<string>();
            if (!CanTakeTask(task)) { problems.Add("NotTask"); }
            int day = chain.Index;
            if (DayChains[day].Count > 1 && !AllowsMultipleChains()) { problems.Add("MultipleShiftsPerDay"); }
            if (chain.Count > 1 && !AllowsMultipleTasks()) { problems.Add("MultipleTasksPerShift"); }
            CheckAgainstOthers(chain, task, day, chain.FirstStart, chain.LastEnd, problems);
            return problems.ToArray();
        }

        internal string[] GetDayViolations(int day)
        {
            List<string> problems = new List<string>();
            foreach (TaskChain chain in DayChains[day])
            {
                for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
                {
                    problems.AddRange(GetViolations(chain, node.Item));
                }
            }
            return problems.ToArray();
        }

        /// <summary>
        /// The chain holding the task: one of the task's day, or of the day before when a chain
        /// runs past midnight; null when the employee does not hold it.
        /// </summary>
        internal TaskChain FindChain(TimeBlock task)
        {
            for (int day = Math.Max(0, task.Index - 1); day <= Math.Min(DayChains.Length - 1, task.Index); day++)
            {
                foreach (TaskChain chain in DayChains[day])
                {
                    for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
                    {
                        if (node.Item == task) { return chain; }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The chain of this employee holding the same tasks as other (a chain of another copy of
        /// the solution), looked up on other's day; null when there is none.
        /// </summary>
        internal TaskChain FindMatchingChain(TaskChain other)
        {
            foreach (TaskChain chain in DayChains[other.Index])
            {
                if (TaskChain.ChainsEqual(chain, other)) { return chain; }
            }
            return null;
        }

        /// <summary>
        /// The hard rules the chain's tasks break, one line each; empty when none.
        /// </summary>
        internal StringBuilder DescribeViolations(TaskChain chain)
        {
            StringBuilder text = new StringBuilder();
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                text.Append(DescribeViolations(chain, node.Item));
            }
            return text;
        }

        /// <summary>
        /// The hard rules the task breaks where it stands in chain, one line each; empty when none.
        /// </summary>
        internal StringBuilder DescribeViolations(TaskChain chain, TimeBlock task)
        {
            StringBuilder text = new StringBuilder();
            foreach (string problem in GetViolations(chain, task))
            {
                text.AppendLine(task.Name + " : " + problem);
            }
            return text;
        }

        internal bool IsChainValid(TaskChain chain)
        {
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                if (GetViolations(chain, node.Item).Length > 0) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The task must not overlap another task of the employee, and the shift spanning start to
        /// end must keep the contract's minimum rest to every other shift.
        /// </summary>
        private void CheckAgainstOthers(TaskChain chain, TimeBlock task, int day, long start, long end, List<string> problems)
        {
            long minRest = Definition.Context != null && Definition.Context.Teachers != null ? Definition.Context.Teachers.MinRestTicks : 0;
            bool overlap = false;
            bool rest = false;
            for (int d = Math.Max(0, day - 2); d <= Math.Min(DayChains.Length - 1, day + 2); d++)
            {
                foreach (TaskChain other in DayChains[d])
                {
                    for (Node<TimeBlock> node = other.FirstNode; node != null; node = node.Next)
                    {
                        if (node.Item != task && node.Item.OverlapsWith(task)) { overlap = true; }
                    }
                    if (other == chain || other.Count == 0) { continue; }
                    if (other.FirstStart < end + minRest && start < other.LastEnd + minRest) { rest = true; }
                }
            }
            if (overlap) { problems.Add("Overlap"); }
            if (rest && minRest > 0) { problems.Add("MinRestTime"); }
        }

        private static bool Report(List<string> problems, StringBuilder reasons)
        {
            if (reasons != null)
            {
                foreach (string problem in problems)
                {
                    if (reasons.Length > 0) { reasons.Append(", "); }
                    reasons.Append(problem);
                }
            }
            return problems.Count == 0;
        }

        internal bool IsRest(TaskChain chain, int[] restShiftTypes)
        {
            return restShiftTypes != null && Array.IndexOf(restShiftTypes, Solution.ResolveShift(chain).Index) >= 0;
        }

        /// <summary>
        /// True when the day holds a chain whose shift type is not a rest type.
        /// </summary>
        internal bool HasWorkOn(int day, int[] restShiftTypes)
        {
            foreach (TaskChain chain in DayChains[day])
            {
                if (!IsRest(chain, restShiftTypes)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// The latest end of work (not of rest shift types) on the days before day; 0 when there
        /// is none.
        /// </summary>
        internal long GetLastWorkEnd(int day, int[] restShiftTypes)
        {
            long end = 0;
            for (int d = Math.Min(day, DayChains.Length) - 1; d >= 0; d--)
            {
                foreach (TaskChain chain in DayChains[d])
                {
                    if (!IsRest(chain, restShiftTypes) && chain.LastEnd > end) { end = chain.LastEnd; }
                }
            }
            return end;
        }

        /// <summary>
        /// The first start and the last end of the day's work, leaving out rest shift types and,
        /// when appliesTo is given, shift types not in it; (-1, -1) when there is none.
        /// </summary>
        internal ValueTuple<long, long> GetRestWindow(int day, int[] restShiftTypes, int[] appliesTo)
        {
            long start = -1;
            long end = -1;
            foreach (TaskChain chain in DayChains[day])
            {
                if (IsRest(chain, restShiftTypes)) { continue; }
                if (appliesTo != null && appliesTo.Length > 0 && Array.IndexOf(appliesTo, Solution.ResolveShift(chain).Index) < 0) { continue; }
                if (start < 0 || chain.FirstStart < start) { start = chain.FirstStart; }
                if (chain.LastEnd > end) { end = chain.LastEnd; }
            }
            return new ValueTuple<long, long>(start, end);
        }

        internal long GetStartTicks(int day)
        {
            long start = long.MaxValue;
            foreach (TaskChain chain in DayChains[day])
            {
                if (chain.FirstStart < start) { start = chain.FirstStart; }
            }
            return start;
        }

        internal long GetEndTicks(int day)
        {
            long end = 0;
            foreach (TaskChain chain in DayChains[day])
            {
                if (chain.LastEnd > end) { end = chain.LastEnd; }
            }
            return end;
        }

        /// <summary>
        /// Minutes worked on the day, each task counted with its work time for the employee's
        /// contracts.
        /// </summary>
        internal double GetWorkedTime(int day)
        {
            double total = 0;
            foreach (TaskChain chain in DayChains[day])
            {
                for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
                {
                    total += node.Item.GetScoreFor(Definition.Context);
                }
            }
            return total;
        }

        /// <summary>
        /// The sum of the given resource over the day's tasks.
        /// </summary>
        internal double GetWorkload(int day, int resource)
        {
            double total = 0;
            foreach (TaskChain chain in DayChains[day])
            {
                for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
                {
                    double value;
                    if (node.Item.TryGetValueAt(resource, out value)) { total += value; }
                }
            }
            return total;
        }
    }
}
