/*
 * Searches for a low-penalty roster by assigning a period's tasks to employees, restarting from an
 * emptied roster until a stop request, the time limit, an iteration cap or the target ends the
 * run. Each pass of RunIteration runs a deep scan that joins back-to-back task intervals into
 * whole shifts, then greedy construction, then local search over five move operators and, unless
 * the pass is limited, late acceptance with perturbation. Candidate moves are tried by changing
 * the shared ScheduleSolution, reading a penalty delta and a constraint check, and then undoing
 * the change and restoring the saved employee and solution totals. Only moves that win under
 * IsImprovement are committed. Solutions are ranked by violation count first and penalty second,
 * the best one is kept as a clone, and both progress reports and full re-evaluations are
 * throttled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NORRELIX.ScheduleSolver.Core;

using App.Rules;
using Scheduling;

namespace Candidates
{
    /// <summary>
    /// Keeps one run's state in instance fields: counters, deadline, random generator and best
    /// solution. SolveWithBudget resets them when a run starts, so two runs on the same instance at
    /// once would share that state.
    /// </summary>
    public class RosterSolver
    {
        /// <summary>
        /// Outcome of Perturb: how many changes took effect and how many attempts were spent.
        /// Attempts equals the attempt limit when fewer successes than wanted were reached.
        /// </summary>
        private class ShiftResult
        {
			internal int Successes;
			internal int Attempts;
			internal ShiftResult( int successes, int attempts )
			{
				Successes = successes;
				Attempts = attempts;
			}
        }

        /// <summary>
        /// Binds one local-search operator to the id shown as N&lt;id&gt; in stage text. Score
        /// grows by the move count the operator returns, but only on calls that left the roster
        /// better under IsImprovement.
        /// </summary>
        internal class HeuristicEntry
        {
            internal RosterSolver.MoveOperator Operator;
            internal int Score;
			internal int OperatorId;
			internal HeuristicEntry( RosterSolver.MoveOperator op, int operatorId )
			{
				Operator = op;
				OperatorId = operatorId;
			}
        }

        /// <summary>
        /// Per-operator totals kept in statsByOperator: milliseconds spent across all calls, and
        /// improving moves counted the same way as HeuristicEntry.Score.
        /// </summary>
        internal class HeuristicStats
        {
            internal long ElapsedMilliseconds;
            internal int ImprovingMoves;

            internal HeuristicStats()
            {
            }
        }

        /// <summary>
        /// Shared signature of the five operators that RunLocalSearch calls. The return value is
        /// the number of improving moves committed. An operator sets changed[i] for each employee i
        /// whose roster it altered.
        /// </summary>
        internal delegate int MoveOperator(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId);

        // windows longer than 16 hours are not scanned
        private const long MaxWindowTicks = 576000000000L;

		/// <summary>
		/// Number of tested moves between full Evaluate calls in Recalculate. It halves when a full
		/// evaluation changes the score and doubles when it does not. Every run starts it again
		/// from 100000.
		/// </summary>
		internal long checkInterval = 100000L;

		/// <summary>
		/// Number of perturb-and-search repeats in RunLateAcceptance. A new best sets the repeat
		/// counter back to 0, so the limit counts repeats from the last new best rather than from
		/// the start of the phase.
		/// </summary>
		internal int lahcRepeats = 5;

		/// <summary>
		/// Seeds the Random built in SolveWithBudget. Every random choice in a run draws from that
		/// one generator: shuffles, picks and perturbations.
		/// </summary>
		private int seed = 1;

        /// <summary>
        /// Run length, read once when a run starts to fix the deadline. Changing it during a run
        /// does not affect that run.
        /// </summary>
        private TimeSpan timeLimit = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Multicast progress callback, replaced as a whole by the compare-exchange loops below.
        /// While it is null, ReportProgress does nothing.
        /// </summary>
        private EventHandler<ChangeEventArgs> progressHandler = null;

        /// <summary>
        /// Polled by every search loop during a run. Once it is true, each phase returns at its
        /// next check and the run ends with the best solution found so far.
        /// </summary>
        private bool stopRequested = true;

        /// <summary>
        /// Cap on outer iterations, with the first RunIteration counting as iteration 1. A value of
        /// 0 or less means no cap; with 1, only that first pass runs.
        /// </summary>
        private int maxIterations = 0;

        /// <summary>
        /// View mode exposed through GetState; it is set to Default when a run starts and again on
        /// each way out of it.
        /// </summary>
        private ViewMode state;

        /// <summary>
        /// Logging level, compared as an integer. At 1 or more, phase summaries are printed; at 2
        /// or more, per-window, per-depth and per-operator detail is added.
        /// </summary>
        internal Phase verbosity;

        /// <summary>
        /// Final report text, built by BuildFinalReport when a run ends.
        /// </summary>
        private string label = null;

        /// <summary>
        /// Set through SetSinglePass. It makes RunIteration return after local search, which skips
        /// late acceptance.
        /// </summary>
        private bool singlePass = false;

        /// <summary>
        /// When true, RunIteration returns right after the deep scan, with no construction or
        /// search.
        /// </summary>
        internal bool skipPostPhases = false;

        /// <summary>
        /// Run start time, used for elapsed time and the solutions-per-second rate.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Absolute end time: the start plus the time limit. IsTimeUp compares against it.
        /// </summary>
        private DateTime deadline;

        /// <summary>
        /// Time of the last delivered progress report, used for the 100 ms throttle.
        /// </summary>
        private DateTime lastProgressReport;

        /// <summary>
        /// Rebuilt from the seed at the start of each run.
        /// </summary>
        private Random random;

        /// <summary>
        /// Best solution seen so far, ranked by IsBetter. The outer loop updates it, and so does
        /// ReportProgress when a phase passes in a better roster with real penalties.
        /// </summary>
        private ScheduleSolution bestSolution;

        /// <summary>
        /// Count of candidate evaluations, including the Offset each evaluation reports. It drives
        /// the Recalculate schedule and the reported rate.
        /// </summary>
        internal long movesTested = 0;

        /// <summary>
        /// Number of RunIteration calls in this run, shown as i= in stage text.
        /// </summary>
        private int iterationCount = 0;

		/// <summary>
		/// Operator statistics keyed by the delegate's method name. The names must be distinct,
		/// because Dictionary.Add throws on a repeated key.
		/// </summary>
		internal Dictionary<string, RosterSolver.HeuristicStats> statsByOperator = new Dictionary<string, HeuristicStats>();

        /// <summary>
        /// Shown as d= in stage text. The outer loop sets it to -1 before each restart's
        /// RunIteration and adjusts it afterwards.
        /// </summary>
        private int sinceImprovement = 0;

        /// <summary>
        /// Restart count, shown as l= in stage text.
        /// </summary>
        private int restarts = 0;

        /// <summary>
        /// Value of movesTested at the last full evaluation, so Recalculate can measure how many
        /// moves have passed since then.
        /// </summary>
        internal long lastMovesTested = 0;

        /// <summary>
        /// Number of RunLocalSearch calls in this run.
        /// </summary>
        private int localSearchRuns = 0;

		/// <summary>
		/// Operator table, rebuilt for each run. RunLocalSearch calls the entries in array order.
		/// </summary>
		internal HeuristicEntry[] operators;

		/// <summary>
		/// Built from the starting roster once per run. Its HasViolation flag gates DeepScan,
		/// RunMoveSearch and RunSwapSearch.
		/// </summary>
		private ValidityCheck validity = null;

        public RosterSolver()
        {
            verbosity = Phase.Start;
            skipPostPhases = false;
        }

        public bool GetStopRequested()
        {
            return stopRequested;
        }

        /// <summary>
        /// Also called from the cancellation callback registered in SolveAsyncWithTimeout, so it
        /// can run on another thread while a search is in progress. The search loops see the new
        /// value at their next check.
        /// </summary>
        public void SetStopRequested(bool value)
        {
            stopRequested = value;
        }

        public int GetSeed()
        {
            return seed;
        }

        public void SetSeed(int value)
        {
            seed = value;
        }

        /// <summary>
        /// Adds a handler without a lock. Each pass combines the handler with the delegate it read,
        /// and CompareExchange stores the result only if the field still holds that delegate. If
        /// another thread changed the field in the meantime, the returned value differs and the
        /// loop retries from it, so no concurrent add or remove is lost.
        /// </summary>
        public void AddProgressHandler(EventHandler<ChangeEventArgs> handler)
        {
            EventHandler<ChangeEventArgs> current = progressHandler;
            EventHandler<ChangeEventArgs> original;
            do
            {
                original = current;
                EventHandler<ChangeEventArgs> combined = (EventHandler<ChangeEventArgs>)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref progressHandler, combined, original);
            } while (!ReferenceEquals(current, original));
        }

        /// <summary>
        /// Same retry loop, using Delegate.Remove. Removing a handler that is not in the list
        /// leaves the delegate as it was. Removing the last handler stores null, after which
        /// ReportProgress returns at once.
        /// </summary>
        public void RemoveProgressHandler(EventHandler<ChangeEventArgs> handler)
        {
            EventHandler<ChangeEventArgs> current = progressHandler;
            EventHandler<ChangeEventArgs> original;
            do
            {
                original = current;
                EventHandler<ChangeEventArgs> reduced = (EventHandler<ChangeEventArgs>)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref progressHandler, reduced, original);
            } while (!ReferenceEquals(current, original));
        }

        public TimeSpan GetTimeLimit()
        {
            return timeLimit;
        }

        /// <summary>
        /// Takes effect from the next run, since the deadline is computed when a run starts.
        /// </summary>
        public void SetTimeLimit(TimeSpan value)
        {
            timeLimit = value;
        }

        public int GetMaxIterations()
        {
            return maxIterations;
        }

        /// <summary>
        /// A value of 0 or less removes the cap.
        /// </summary>
        public void SetMaxIterations(int value)
        {
            maxIterations = value;
        }

        /// <summary>
        /// Read after a run for statistics; it is reset to 0 when the next run starts.
        /// </summary>
        public long GetMovesTested()
        {
            return movesTested;
        }

        public ViewMode GetState()
        {
            return state;
        }

        internal void SetState(ViewMode value)
        {
            state = value;
        }

        internal string GetLabel()
        {
            return label;
        }

        private void SetLabel(string value)
        {
            label = value;
        }

        /// <summary>
        /// Passing true caps the outer loop at one iteration and makes RunIteration stop after
        /// local search. Passing false removes both the cap and the early stop.
        /// </summary>
        internal void SetSinglePass(bool value)
        {
            if (value)
            {
                SetMaxIterations(1);
                singlePass = true;
                return;
            }
            SetMaxIterations(0);
            singlePass = false;
        }

        /// <summary>
        /// Runs with target 0, so the search can end early only on a feasible roster with a penalty
        /// of at most 0.
        /// </summary>
        internal Task<Solution> SolveAsync(Solution solution, CancellationToken cancellationToken)
        {
            return SolveAsyncWithTimeout(solution, 0d, cancellationToken);
        }

        /// <summary>
        /// A stop is requested when the token is cancelled, also before the task body runs. The
        /// registration is never disposed.
        /// </summary>
        internal Task<Solution> SolveAsyncWithTimeout(Solution solution, double target, CancellationToken cancellationToken)
        {
            cancellationToken.Register(() => SetStopRequested(true));
            // The token is passed to SolveWithBudget but not to Task.Run, so the task starts even
            // when the token is already cancelled. In that case SolveWithBudget begins with
            // stopRequested set.
            return Task.Run(() => SolveWithBudget(solution, target, cancellationToken));
        }

        /// <summary>
        /// Starts from a new ScheduleSolution built for the problem instead of from an existing
        /// roster.
        /// </summary>
        internal Solution SolveProblem(SchedulingPeriod problem)
        {
            Solution solution = new Solution(new ScheduleSolution(problem));
            return Solve(solution);
        }

        /// <summary>
        /// Blocking form of the run, with target 0.
        /// </summary>
        public Solution Solve(Solution solution)
        {
            return SolveWithBudget(solution, 0d);
        }

        internal Solution SolveWithBudget(Solution input, double target, CancellationToken cancellationToken = default)
        {
            // The run works on a clone of the input's schedule. A normal run returns a new
            // Solution that wraps the result.
            ScheduleSolution current = input.Solver.Clone();
            startTime = DateTime.UtcNow;
            // The deadline is fixed here; later SetTimeLimit calls do not move it.
            deadline = DateTime.UtcNow.Add(GetTimeLimit());
            // Set one second in the past so the first ReportProgress call is not held back by the
            // 100 ms throttle.
            lastProgressReport = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 1));
            random = new Random(GetSeed());
            // stopRequested starts true in the field and is cleared only here, unless the token is
            // already cancelled.
            stopRequested = cancellationToken.IsCancellationRequested;
            // Counters are reset so that statistics and the Recalculate schedule describe this run
            // only.
            movesTested = 0L;
            iterationCount = 0;
            lastMovesTested = 0L;
            checkInterval = 100000L;
            localSearchRuns = 0;
            SetState(ViewMode.Default);
            // Operators run in this order in RunLocalSearch. The second argument is the id shown
            // as N<id> in stage text, and it need not match the array position.
            operators = new HeuristicEntry[]
            {
                new HeuristicEntry(new MoveOperator(RunAddMoves), 0),
                new HeuristicEntry(new MoveOperator(RunMoveSearch), 1),
                new HeuristicEntry(new MoveOperator(RunSwapSearch), 2),
                new HeuristicEntry(new MoveOperator(RunBlockSwapNew), 6),
                new HeuristicEntry(new MoveOperator(RunBlockSwap), 7)
            };
            // Stats are recreated for each run, one entry per operator method name.
            statsByOperator.Clear();
            foreach (HeuristicEntry entry in operators)
            {
                statsByOperator.Add(entry.Operator.Method.Name, new HeuristicStats());
            }
            // With no employees, no tasks or no days there is nothing to search. The best is
            // recorded, the report marks it optimal, and the input object itself is returned.
            if (current.Employees.Length == 0 || current.Problem.Tasks.Length == 0 || current.Problem.DayCount == 0)
            {
                bestSolution = current.Clone();
                SetLabel(BuildFinalReport(true));
                SetState(ViewMode.Default);
                return input;
            }
            // Built after the empty check, so DeepScan and the move operators can rely on it being
            // set.
            validity = new ValidityCheck(current);
            current.Clone();
            // A positive Summarize().Number is treated as an infeasible start. RepairSolution
            // strips violating tasks and chains. If that is not enough, every assignment is
            // cleared and only fixed assignments are put back. Evaluate runs after each of those
            // two steps so the scores match the roster.
            if (current.Summarize().Number > 0)
            {
                RepairSolution(current);
                if (current.Summarize().Number > 0)
                {
                    current.ClearAssignments();
                    current.Evaluate();
                    current.ApplyFixedAssignments();
                    current.Evaluate();
                }
                else
                {
                    Console.WriteLine("Repaired infeasible solution.");
                }
            }
            // The overall best and the iteration best both start from the repaired roster, so the
            // first pass is measured against it.
            bestSolution = current.Clone();
            ScheduleSolution iterationBest = current.Clone();
            // The first pass keeps the starting roster, scans without shuffling and uses best-fit
            // construction. The restarts below begin from an emptied roster instead.
            RunIteration(current, target, true, false, true);
            if (IsBetter(current, bestSolution))
                bestSolution = current.Clone();
            if (IsBetter(current, iterationBest))
                iterationBest = current.Clone();
            // The first pass counts as iteration 1 for the maxIterations cap.
            int iteration = 1;
            restarts = 0;
            sinceImprovement = 0;
            bool bestFit = true;
            // The loop ends on a stop request, the iteration cap or the deadline. It also ends
            // when the best roster is feasible with a penalty at or below target.
            while (!stopRequested && (GetMaxIterations() <= 0 || iteration < GetMaxIterations()) && !IsTimeUp() && !ReachedTarget(bestSolution, target))
            {
                // Each restart empties the roster except for fixed assignments, evaluating before
                // and after applying them, and then builds again from there.
                current.ClearAssignments();
                current.Evaluate();
                current.ApplyFixedAssignments();
                current.Evaluate();
                // The iteration best is reset to the emptied roster, so the restart counts as
                // improving only if it ends better than that.
                iterationBest = current.Clone();
                sinceImprovement = -1;
                restarts++;
                // Restarts shuffle the deep-scan order. bestFit alternates between best-fit and
                // first-fit construction, starting with best-fit on the first restart.
                RunIteration(current, target, true, true, bestFit);
                bestFit = !bestFit;
                iteration++;
                if ((int)verbosity >= 1)
                    Log.Write("\nIteration finished. Total moves tested=" + movesTested.ToString());
                // May run a full Evaluate, depending on how many moves were tested since the last
                // one.
                CheckpointRoster(current);
                // A better restart result updates the iteration best and, when it also beats the
                // overall best, the overall best too. Otherwise the no-improvement count grows.
                if (IsBetter(current, iterationBest))
                {
                    iterationBest = current.Clone();
                    sinceImprovement = 0;
                    if (IsBetter(iterationBest, bestSolution))
                        bestSolution = iterationBest.Clone();
                }
                else
                {
                    sinceImprovement++;
                }
            }
            // The returned roster is the overall best whenever that ranks above the last restart's
            // result.
            if (IsBetter(bestSolution, current))
                current = bestSolution.Clone();
            if ((int)verbosity >= 1)
                Console.WriteLine("Search finished. Total moves tested = " + movesTested.ToString() + " solution.Penalty = " + current.Score.ToString());
            // Optimal means the best penalty equals target, as judged by FloatComparer.AreEqual,
            // and no violations remain. With the default target 0, that is a zero-penalty roster
            // with no violations.
            bool optimal = FloatComparer.AreEqual(bestSolution.Score, target) && bestSolution.ViolationCount == 0;
            SetLabel(BuildFinalReport(optimal));
            SetState(ViewMode.Default);
            return new Solution(current);
        }

        /// <summary>
        /// One pass: repeated deep scans, then greedy construction and local search, then late
        /// acceptance unless the pass is cut short. realPenalty is passed on to the phases and to
        /// progress reports. shuffle affects only the deep scan, and bestFit affects only
        /// construction.
        /// </summary>
        private void RunIteration(ScheduleSolution solution, double target, bool realPenalty, bool shuffle, bool bestFit)
        {
            iterationCount++;
            bool shuffleScan = shuffle;
            // The deep scan repeats until a scan finishes without hitting any cap, or places no
            // chain. From the second scan on, sequences are shuffled so that a repeat tries them
            // in a new order.
            while (true)
            {
                ValueTuple<bool, int> scan = DeepScan(solution, true, true, target, shuffleScan);
                if (scan.Item1 || scan.Item2 == 0)
                    break;
                shuffleScan = true;
            }
            if (skipPostPhases)
                return;
            ConstructAssignments(solution, realPenalty, true, target, bestFit);
            RunLocalSearch(solution, realPenalty, true, target);
            if (singlePass)
                return;
            // Late acceptance is skipped when the run must stop or the target is already met.
            if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                return;
            if ((int)verbosity >= 1)
                Console.WriteLine("After LS : " + Summary(solution) + "\n");
            RunLateAcceptance(solution, target, realPenalty);
            if ((int)verbosity >= 1)
                Console.WriteLine("  POST LAHC : " + Summary(solution));
            AddToUnusedResources(solution, realPenalty, target);
            if ((int)verbosity >= 1)
                Console.WriteLine("  POST AddToUnusedResources : " + Summary(solution));
        }

        private void AddToUnusedResources(ScheduleSolution solution, bool realPenalty, double target)
        {
        }

        /// <summary>
        /// Places whole shifts at once. It builds candidate time windows, groups unlocked tasks
        /// into intervals, grows runs of back-to-back intervals inside each window, and assigns one
        /// task per interval as a single chain to one employee. It returns whether the scan ran to
        /// the end without a cap (complete) and how many chains it placed.
        /// </summary>
        private ValueTuple<bool, int> DeepScan(ScheduleSolution solution, bool realPenalty, bool allowIdle, double target, bool shuffle)
        {
            // Without a violation flag there is nothing to scan. The result (true, 0) also ends
            // RunIteration's scan loop at once.
            if (!validity.HasViolation)
                return new ValueTuple<bool, int>(true, 0);

            // Candidate windows, each kept only once when all four of its times match. Employee
            // windows are collected first.
            List<ShiftInterval> windows = new List<ShiftInterval>();
            for (int k = 0; k < solution.Employees.Length; k++)
            {
                ModelContext context = solution.Employees[k].Definition;
                if (context.GetShiftWindows() != null)
                {
                    foreach (ShiftInterval[] dayWindows in context.GetShiftWindows().ByDay)
                    {
                        if (dayWindows == null)
                            continue;
                        for (int w = 0; w < dayWindows.Length; w++)
                        {
                            ShiftInterval window = dayWindows[w];
                            // The span runs from the earliest start to the latest end; windows
                            // longer than MaxWindowTicks are left out.
                            if (window.LatestEnd.Ticks - window.EarliestStart.Ticks <= MaxWindowTicks)
                            {
                                ShiftInterval copy = new ShiftInterval(window.EarliestStart, window.LatestStart, window.EarliestEnd, window.LatestEnd);
                                if (!ContainsWindow(windows, copy))
                                    windows.Add(copy);
                            }
                        }
                    }
                }
            }
            // Each shift type that has time limits adds one window per day, offset from that day's
            // date.
            for (int t = 0; t < solution.Problem.ShiftTypeCount; t++)
            {
                ShiftTimeLimits limits = solution.Problem.ShiftTypeAt(t).TimeLimits;
                // The limits are read as an offset range from the start of the day. The window
                // starts between MinStart and MaxStart after midnight and ends between MinEnd
                // and MaxEnd. Its span is measured from MinStart to MaxEnd.
                if (limits != null && limits.MaxEndTicks - limits.MinStartTicks <= MaxWindowTicks)
                {
                    for (int day = 0; day < solution.Problem.DayCount; day++)
                    {
                        DateTime date = solution.Problem.GetDate(day);
                        // Example: limits of 6h, 8h, 14h and 16h on a date give a window that
                        // starts between 06:00 and 08:00 and ends between 14:00 and 16:00. Its
                        // 10-hour span is under 16 hours, so it is kept.
                        ShiftInterval window = new ShiftInterval(date.AddTicks(limits.MinStartTicks), date.AddTicks(limits.MaxStartTicks), date.AddTicks(limits.MinEndTicks), date.AddTicks(limits.MaxEndTicks));
                        if (!ContainsWindow(windows, window))
                            windows.Add(window);
                    }
                }
            }
            for (int k = 0; k < solution.Employees.Length; k++)
            {
                _ = solution.Employees[k].Definition;
            }
            if ((int)verbosity >= 2)
                ConsoleLog.LogSuccess("Number of possible shifts = " + windows.Count.ToString());

            // Unlocked tasks with the same start ticks and duration share one Interval, so a chain
            // step can pick any of them.
            Interval[] intervals = new Interval[0];
            for (int t = 0; t < solution.Problem.Tasks.Length; t++)
            {
                TimeBlock task = solution.Problem.Tasks[t];
                if (task.IsLocked)
                    continue;
                bool merged = false;
                for (int k = 0; k < intervals.Length; k++)
                {
                    Interval interval = intervals[k];
                    if (interval.StartTicks == task.startTicks && interval.LengthTicks == task.durationTicks)
                    {
                        interval.AddShift(task);
                        merged = true;
                        break;
                    }
                }
                if (!merged)
                    ArrayHelper.Append(ref intervals, new Interval(task));
            }
            // firstIndex below searches forward from the previous day's position for the first
            // interval whose Index is at least the day. It therefore relies on this sort keeping
            // intervals in ascending day order.
            Array.Sort(intervals, (x, y) => Interval.Compare(x, y));

            // Start intervals for a window come only from the window's own day.
            Interval[][] intervalsByDay = new Interval[solution.Problem.DayCount][];
            for (int day = 0; day < intervalsByDay.Length; day++)
            {
                List<Interval> dayIntervals = new List<Interval>();
                for (int k = 0; k < intervals.Length; k++)
                {
                    if (intervals[k].Index == day)
                        dayIntervals.Add(intervals[k]);
                }
                intervalsByDay[day] = dayIntervals.ToArray();
            }
            // Example: interval days [0, 0, 1, 3] give firstIndex [0, 2, 3, 3] for four days. A
            // day with no interval at or after it keeps 0. DayCount is at least 1 here because
            // SolveWithBudget returns early on zero days.
            int[] firstIndex = new int[solution.Problem.DayCount];
            firstIndex[0] = 0;
            for (int day = 1; day < firstIndex.Length; day++)
            {
                for (int k = firstIndex[day - 1]; k < intervals.Length; k++)
                {
                    if (intervals[k].Index >= day)
                    {
                        firstIndex[day] = k;
                        break;
                    }
                }
            }
            // Every employee may receive deep-scan chains.
            bool[] allowed = new bool[solution.Employees.Length];
            for (int k = 0; k < allowed.Length; k++)
                allowed[k] = true;
            int placed = 0;
            // Set to false whenever a stack, sequence, depth or attempt cap cuts the search short.
            bool complete = true;
            for (int w = 0; w < windows.Count; w++)
            {
                // Stop checks happen once per window.
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                ReportProgress("Stage : DSC (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                ShiftInterval window = windows[w];
                // The window's day is taken from its earliest start.
                int day = solution.Problem.GetDayIndex(window.EarliestStart);
                Interval[] dayIntervals = intervalsByDay[day];
                // A start node holds one interval that has an unassigned task, starts inside the
                // window's start range and ends no later than the window's latest end. Span is the
                // end tick of the last interval in the set.
                List<IntervalSet> starts = new List<IntervalSet>();
                for (int k = 0; k < dayIntervals.Length; k++)
                {
                    Interval interval = dayIntervals[k];
                    if (HasUnassignedTask(interval, solution) && interval.StartTicks >= window.EarliestStart.Ticks && interval.StartTicks <= window.LatestStart.Ticks && interval.EndTicks <= window.LatestEnd.Ticks)
                    {
                        IntervalSet set = new IntervalSet();
                        set.Intervals.Add(interval);
                        set.Span = interval.EndTicks;
                        set.Total = interval.Index;
                        starts.Add(set);
                    }
                }
                if ((int)verbosity >= 2)
                    Console.WriteLine(" Shift=" + w.ToString() + " start nodes = " + starts.Count.ToString());
                // Breadth-first growth: each level extends every set with an interval that starts
                // exactly at the set's Span. Sets ending at or after the window's earliest end
                // become candidate sequences, so a single start interval on its own is never a
                // candidate.
                List<Interval[]> sequences = new List<Interval[]>();
                List<IntervalSet> stack = starts;
                int depth = 1;
                while (true)
                {
                    List<IntervalSet> nextStack = new List<IntervalSet>();
                    bool stackFull = false;
                    bool sequencesFull = false;
                    foreach (IntervalSet set in stack)
                    {
                        // The scan starts at the first interval of the window's day and stops at
                        // the first interval ending after the latest end, relying on the sort
                        // order.
                        for (int k = firstIndex[day]; k < intervals.Length; k++)
                        {
                            Interval next = intervals[k];
                            if (!HasUnassignedTask(next, solution))
                                continue;
                            if (next.EndTicks > window.LatestEnd.Ticks)
                                break;
                            // Only a gap of 0 counts: the next interval must begin at the tick
                            // where the set ends. Example: a set ending at 10:00 takes an interval
                            // starting at 10:00 but not one starting at 10:15.
                            long gap = next.StartTicks - set.Span;
                            if (gap == 0L)
                            {
                                movesTested++;
                                IntervalSet extended = set.Clone();
                                extended.Intervals.Add(next);
                                extended.Span = next.EndTicks;
                                if (extended.Span >= window.EarliestEnd.Ticks)
                                    sequences.Add(extended.Intervals.ToArray());
                                nextStack.Add(extended);
                                // Above 10000 sets the current level ends early, but the sets
                                // gathered so far still form the next level.
                                if (nextStack.Count > 10000)
                                {
                                    complete = false;
                                    stackFull = true;
                                    break;
                                }
                                // Above 10000 sequences, growth for this window stops outright.
                                if (sequences.Count > 10000)
                                {
                                    complete = false;
                                    sequencesFull = true;
                                    break;
                                }
                            }
                        }
                        if (stackFull || sequencesFull)
                            break;
                    }
                    // A full sequence list ends growth, and so does an empty next level, which
                    // means no set could be extended.
                    if (sequencesFull)
                        break;
                    if (nextStack.Count == 0)
                        break;
                    stack = nextStack;
                    if ((int)verbosity >= 2)
                        Console.WriteLine("  Depth=" + depth.ToString() + " nextStack=" + nextStack.Count.ToString() + " shifts=" + sequences.Count.ToString());
                    // Growth stops after 16 levels, so a sequence holds at most 17 intervals.
                    if (depth >= 16)
                    {
                        complete = false;
                        if ((int)verbosity >= 2)
                            Console.WriteLine("Max depth reached. Exiting search.");
                        break;
                    }
                    depth++;
                }
                if (shuffle)
                    Shuffle(sequences, random);
                // Each sequence is used again and again while ExtendChain keeps placing a chain
                // along it. Each placement uses only one task per interval, so other open tasks
                // may remain.
                for (int s = 0; s < sequences.Count; s++)
                {
                    Interval[] sequence = sequences[s];
                    while (true)
                    {
                        int attempts = 0;
                        // A fresh chain is used each time; ExtendChain sets its day from the first
                        // task.
                        bool done = ExtendChain(new TaskChain(0, (string)null), 0, sequence, solution, realPenalty, allowIdle, target, allowed, ref attempts);
                        // Reaching 1000 attempts on one call marks the scan incomplete. That call
                        // returns false, and the next sequence is tried.
                        if (attempts >= 1000)
                            complete = false;
                        if (!done)
                            break;
                        placed++;
                    }
                }
            }
            return new ValueTuple<bool, int>(complete, placed);
        }

        /// <summary>
        /// True if any task grouped in the interval is still unassigned. An interval with no tasks
        /// gives false.
        /// </summary>
        private bool HasUnassignedTask(Interval interval, ScheduleSolution solution)
        {
            for (int k = 0; k < interval.Shifts.Length; k++)
            {
                TimeBlock task = interval.Shifts[k];
                if (!solution.IsAssigned(task.Rank))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Depth-first choice of one unassigned task per interval of the sequence. Each choice is
        /// appended to the chain. At the last interval the full chain goes to TryPlaceChain; on
        /// failure the appended node is cut off again so the next choice can be tried. attempts is
        /// shared by reference across the recursion, counts full chains tried and stops the search
        /// at 1000. Example: intervals with 3 and 2 open tasks allow up to 6 full chains.
        /// </summary>
        private bool ExtendChain(TaskChain chain, int position, Interval[] sequence, ScheduleSolution solution, bool realPenalty, bool allowIdle, double target, bool[] allowed, ref int attempts)
        {
            Interval interval = sequence[position];
            for (int k = 0; k < interval.Shifts.Length; k++)
            {
                if (attempts >= 1000)
                    return false;
                TimeBlock task = interval.Shifts[k];
                if (solution.IsAssigned(task.Rank))
                    continue;
                Node<TimeBlock> previous;
                // At position 0 the chain takes its day from the first task and has no node before
                // it, so the undo below removes from the head.
                if (position == 0)
                {
                    chain.Index = task.Index;
                    previous = null;
                }
                else
                {
                    previous = chain.Tasks.LastItem;
                }
                chain.Tasks.InsertAtEnd(task);
                if (position == sequence.Length - 1)
                {
                    attempts++;
                    if (TryPlaceChain(solution, chain, realPenalty, allowIdle, target, allowed))
                        return true;
                    // Undo: drop the node appended after previous before trying the next task.
                    chain.Tasks.RemoveAfter(previous);
                }
                else
                {
                    if (ExtendChain(chain, position + 1, sequence, solution, realPenalty, allowIdle, target, allowed, ref attempts))
                        return true;
                    chain.Tasks.RemoveAfter(previous);
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects the chain if any of its tasks was assigned in the meantime. It then picks the
        /// allowed employee whose insertion ranks best, and commits that insertion only if it beats
        /// the current penalty and violation count.
        /// </summary>
        private bool TryPlaceChain(ScheduleSolution solution, TaskChain chain, bool realPenalty, bool allowIdle, double target, bool[] allowed)
        {
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                if (solution.IsAssigned(node.Item.Rank))
                    return false;
            }
            double penalty = solution.Score;
            int violations = solution.ViolationCount;
            Allocation allocation = FindBestAllocation(solution, chain, allowed, allowIdle, false, 0d, 0);
            if (allocation.IsActive && IsImprovement(allocation.Weight, allocation.Priority, penalty, violations))
            {
                CommitSingle(allocation, allocation.Weight, allocation.Priority);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear match on all four times; used to keep the window list free of duplicates.
        /// </summary>
        private bool ContainsWindow(List<ShiftInterval> windows, ShiftInterval window)
        {
            for (int k = 0; k < windows.Count; k++)
            {
                ShiftInterval existing = windows[k];
                if (existing.EarliestStart.Ticks == window.EarliestStart.Ticks && existing.LatestStart.Ticks == window.LatestStart.Ticks && existing.EarliestEnd.Ticks == window.EarliestEnd.Ticks && existing.LatestEnd.Ticks == window.LatestEnd.Ticks)
                    return true;
            }
            return false;
        }

        private static string Summary(ScheduleSolution solution)
        {
            return "emp:" + solution.CountInactiveEmployees.ToString() + " una:" + solution.UnassignedCount.ToString() + " vio:" + solution.ViolationCount.ToString() + " pen=" + solution.Score.ToString("0.00");
        }

        /// <summary>
        /// In-place Fisher-Yates shuffle. random.Next(n--) draws k below the current n and then
        /// lowers n, so list[n] is the last slot not yet shuffled. Example with 3 items: k in 0..2
        /// swaps with index 2, then k in 0..1 swaps with index 1.
        /// </summary>
        internal static void Shuffle<T>(IList<T> list, Random random)
        {
            int n = list.Count;
            while (n > 1)
            {
                int k = random.Next(n--);
                T value = list[n];
                list[n] = list[k];
                list[k] = value;
            }
        }

        /// <summary>
        /// Returns a random element, or null for an empty list.
        /// </summary>
        internal T PickRandom<T>(IList<T> list) where T : class
        {
            return PickRandomOther(list, null);
        }

        /// <summary>
        /// Returns a random element other than exclude, compared by reference. It returns null for
        /// an empty list or when every element is exclude. Otherwise HasOther guarantees that the
        /// redraw loop has something to find.
        /// </summary>
        internal T PickRandomOther<T>(IList<T> list, T exclude) where T : class
        {
            if (list.Count == 0)
                return null;
            if (exclude == null)
                return list[random.Next(list.Count)];
            if (!HasOther(list, exclude))
                return null;
            T pick;
            do
            {
                pick = list[random.Next(list.Count)];
            } while (pick == exclude);
            return pick;
        }

        private bool HasOther<T>(IList<T> list, T exclude) where T : class
        {
            foreach (T item in list)
            {
                if (item != exclude)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Employees that are not idle, in roster order; used as the pool for perturbation.
        /// </summary>
        private List<Employee> GetWorkingEmployees(ScheduleSolution solution)
        {
            Employee[] employees = solution.Employees;
            List<Employee> working = new List<Employee>(employees.Length);
            for (int k = 0; k < employees.Length; k++)
            {
                Employee employee = employees[k];
                if (!employee.IsIdle())
                    working.Add(employee);
            }
            return working;
        }

        /// <summary>
        /// Multi-line status used in progress and final reports. Numbers are formatted with the
        /// invariant culture, and '(artificial)' marks a penalty that is not real.
        /// </summary>
        private string Describe(ScheduleSolution solution, bool realPenalty)
        {
            return "\n       " + solution.CountInactiveEmployees.ToString() + " staff used\n       " + solution.UnassignedCount.ToString() + " task" + (solution.UnassignedCount != 1 ? "s" : "") + " not assigned\n       " + solution.ViolationCount.ToString() + " violations\n       " + solution.Score.ToString("0.00", CultureInfo.InvariantCulture) + " penalty" + (realPenalty ? "" : " (artificial)");
        }

        /// <summary>
        /// Builds the closing text. A stop request is named before the time limit when both apply.
        /// </summary>
        private string BuildFinalReport(bool optimal)
        {
            StringBuilder report = new StringBuilder("Solver finished");
            if (stopRequested)
                report.AppendLine(" (stopped by user)");
            else if (IsTimeUp())
                report.AppendLine(" (time limit reached)");
            else
                report.AppendLine();
            if (optimal)
                report.AppendLine("Optimal solution found");
            report.AppendLine("-----------------------------" + Environment.NewLine + "Best solution : " + Describe(bestSolution, true) + Environment.NewLine + "-----------------------------");
            double rate = 0d;
            TimeSpan elapsed = DateTime.UtcNow - startTime;
            double seconds = elapsed.TotalSeconds;
            // The rate stays 0 when no time has elapsed, which avoids a division by zero.
            if (seconds > 0d)
                rate = movesTested / seconds;
            report.Append("Solutions created : ");
            // The '#,#' format groups thousands, so 1234567 prints as 1,234,567; a value of 0
            // prints as an empty string.
            report.AppendLine(movesTested.ToString("#,#", CultureInfo.InvariantCulture));
            report.Append("Time elapsed : ");
            // Days, hours and minutes appear only when nonzero, while seconds always appear.
            // Example: 1 hour, 0 minutes and 5 seconds prints as '1 hours, 5 seconds'.
            if (elapsed.Days != 0)
                report.Append(elapsed.Days.ToString() + " days, ");
            if (elapsed.Hours != 0)
                report.Append(elapsed.Hours.ToString() + " hours, ");
            if (elapsed.Minutes != 0)
                report.Append(elapsed.Minutes.ToString() + " minutes, ");
            report.Append(elapsed.Seconds.ToString() + " seconds" + Environment.NewLine);
            report.Append("Solutions/sec : ");
            report.AppendLine(rate.ToString("#,#", CultureInfo.InvariantCulture));
            report.AppendLine();
            report.Append("ViolationCount : ");
            report.AppendLine(bestSolution.ViolationCount.ToString());
            report.Append("Penalty : ");
            report.AppendLine(bestSolution.Score.ToString("G", CultureInfo.InvariantCulture));
            return report.ToString();
        }

        /// <summary>
        /// True only strictly after the deadline.
        /// </summary>
        internal bool IsTimeUp()
        {
            return DateTime.UtcNow > deadline;
        }

        /// <summary>
        /// The target is met when the penalty is at or below target, as judged by FloatComparer,
        /// and the roster is feasible.
        /// </summary>
        internal bool ReachedTarget(ScheduleSolution solution, double target)
        {
            return FloatComparer.IsLessOrEqual(solution.Score, target) && solution.IsFeasible();
        }

        /// <summary>
        /// Makes an infeasible start usable in two steps per employee. First, tasks that report
        /// violations and may be removed are taken out of their chains. Then removable chains are
        /// taken off the days covered by any constraint item coded 'Constraint'.
        /// </summary>
        private void RepairSolution(ScheduleSolution solution)
        {
            for (int k = 0; k < solution.Employees.Length; k++)
            {
                Employee employee = solution.Employees[k];
                for (int day = 0; day < employee.DayChains.Length; day++)
                {
                    List<TaskChain> dayChains = employee.DayChains[day];
                    // The day's chains are copied first, so removals during the loop do not shift
                    // the list being walked.
                    TaskChain[] chains = new TaskChain[dayChains.Count];
                    for (int c = 0; c < chains.Length; c++)
                        chains[c] = dayChains[c];
                    for (int c = 0; c < chains.Length; c++)
                    {
                        TaskChain chain = chains[c];
                        Node<TimeBlock> node = chain.FirstNode;
                        while (node != null)
                        {
                            TimeBlock task = node.Item;
                            bool remove = employee.GetViolations(chain, task).Length > 0 && employee.CanRemove(chain, task);
                            // The next node is read before the removal, so the walk continues past
                            // the removed task.
                            node = node.Next;
                            // ApplyInsertionAt with requireValid false removes the task with no
                            // rollback.
                            if (remove)
                                ApplyInsertionAt(employee, chain, c, task, false);
                        }
                    }
                }
                // Constraints are built after the task removals, from the employee as it now
                // stands.
                ConstraintSet constraints = new ConstraintSet(employee);
                constraints.Build();
                for (int c = 0; c < constraints.GetConstraints().Length; c++)
                {
                    Constraint constraint = constraints.GetConstraints()[c];
                    for (int r = 0; r < constraint.GetItems().Length; r++)
                    {
                        SessionRecord item = constraint.GetItems()[r];
                        // Only items coded 'Constraint', compared case-insensitively, take part.
                        if (item.GetCode().Equals("Constraint", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The day range runs from GetIndex up to but not including
                            // GetSequence, clamped to 0 and to the employee's day count. Example:
                            // index -2 and sequence 4 on a 3-day roster cover days 0 to 2.
                            for (int end = Math.Min(employee.DayChains.Length, item.GetSequence()), day = Math.Max(0, item.GetIndex()); day < end; day++)
                            {
                                List<TaskChain> chains = employee.DayChains[day];
                                for (int m = 0; m < chains.Count; m++)
                                {
                                    TaskChain chain = chains[m];
                                    if (employee.IsRemovable(chain))
                                    {
                                        // TryMoveChain with requireValid false takes the chain off
                                        // the employee. m is stepped back so that the chain moving
                                        // into slot m after the removal is examined next.
                                        TryMoveChain(employee, chain, m, false);
                                        m--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes assigned tasks out of the per-day, per-shift pool of open tasks. List.Remove drops
        /// the first match and ignores a task that is not present.
        /// </summary>
        private void RemoveFromPool(ScheduleSolution solution, List<TimeBlock> tasks, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            foreach (TimeBlock task in tasks)
            {
                Shift shift = solution.GetTaskShift(task);
                pool[task.Index][shift].Remove(task);
            }
        }

        /// <summary>
        /// Same as above for every task of one chain, used once that chain has been assigned.
        /// </summary>
        private void RemoveFromPool(ScheduleSolution solution, TaskChain chain, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                TimeBlock task = node.Item;
                Shift shift = solution.GetTaskShift(task);
                pool[task.Index][shift].Remove(task);
            }
        }

        private void RemoveFromPool(ScheduleSolution solution, List<TaskChain> chains, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            foreach (TaskChain chain in chains)
            {
                RemoveFromPool(solution, chain, pool);
            }
        }

        /// <summary>
        /// Puts the tasks of chains that left a roster back into the pool; Add does not check for
        /// duplicates.
        /// </summary>
        private void ReturnToPool(ScheduleSolution solution, List<TaskChain> chains, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            foreach (TaskChain chain in chains)
            {
                ReturnToPool(solution, chain, pool);
            }
        }

        private void ReturnToPool(ScheduleSolution solution, TaskChain chain, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
            {
                TimeBlock task = node.Item;
                Shift shift = solution.GetTaskShift(task);
                pool[task.Index][shift].Add(task);
            }
        }

        /// <summary>
        /// Random shake-up. Each attempt picks an employee and, with even odds, either relocates
        /// one of its tasks or exchanges one task with another employee. It stops at the wanted
        /// number of successes or after maxAttempts. Example from RunLateAcceptance: wanted 2,
        /// maxAttempts 16.
        /// </summary>
        private ShiftResult Perturb(ScheduleSolution solution, int wanted, int maxAttempts, IList<Employee> employees)
        {
            int successes = 0;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                // PickRandom returns null for an empty list, and both move methods reject a null
                // employee.
                Employee first = PickRandom(employees);
                if (random.NextDouble() < 0.5)
                {
                    if (TryRelocate(solution, first, employees))
                    {
                        if (++successes == wanted)
                            return new ShiftResult(successes, attempt);
                    }
                }
                else
                {
                    Employee second = PickRandomOther(employees, first);
                    if (TryExchange(solution, first, second))
                    {
                        if (++successes == wanted)
                            return new ShiftResult(successes, attempt);
                    }
                }
            }
            return new ShiftResult(successes, maxAttempts);
        }

        /// <summary>
        /// Moves one random task from employee to another random employee. The removal must keep
        /// the chain valid and must not add violations. The move is kept only if the receiver's
        /// best insertion ends with no more violations than at the start, even if the penalty
        /// rises; otherwise the task goes back to the employee.
        /// </summary>
        private bool TryRelocate(ScheduleSolution solution, Employee employee, IList<Employee> employees)
        {
            if (employee == null || employee.IsIdle())
                return false;
            Employee receiver = PickRandomOther(employees, employee);
            if (receiver == null)
                return false;
            ValueTuple<TaskChain, TimeBlock, int> picked = employee.GetTaskAt(random.Next(employee.TaskCount));
            TaskChain chain = picked.Item1;
            TimeBlock task = picked.Item2;
            int position = picked.Item3;
            if (task == null)
                return false;
            // Tasks that may not be removed, and days with a fixed chain, are left alone.
            if (!employee.CanRemove(chain, task))
                return false;
            if (employee.FixedChains != null && employee.FixedChains[chain.Index] != null)
                return false;
            double penalty = solution.Score;
            int violations = solution.ViolationCount;
            // A removal with requireValid true is rolled back inside RemoveTaskAt when the chain
            // becomes invalid.
            if (!ApplyInsertionAt(employee, chain, position, task, true))
                return false;
            // More violations after the removal means the task is appended back, with its chain
            // reinserted first if it had become empty, and the day is re-evaluated.
            if (solution.ViolationCount > violations)
            {
                if (chain.Count == 0)
                    employee.DayChains[chain.Index].Insert(position, chain);
                solution.AppendTask(employee, chain, task);
                solution.EvaluateDelta(employee, chain.Index, chain.Index, true);
                employee.RefreshDays(chain.Index, chain.Index, true);
                return false;
            }
            _ = solution.Score;
            // The receiver evaluation is unbounded, so any valid position counts.
            Assignment candidate = EvaluateInsertion(receiver, task, false, 0d, 0, false);
            movesTested += candidate.Offset;
            if (candidate.IsActive && candidate.Priority <= violations)
            {
                CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                return true;
            }
            // An emptied chain is replaced by a new one on the task's day, at the old position,
            // before the task is put back.
            if (chain.Count == 0)
            {
                chain = new TaskChain(task.Index, (string)null);
                employee.DayChains[chain.Index].Insert(position, chain);
            }
            CommitPlacement(employee, chain, task, penalty, violations);
            return false;
        }

        /// <summary>
        /// Swaps one random task between two distinct, non-idle employees. Both tasks are removed
        /// first, and the second's task is placed with the first employee at any cost. The first's
        /// task must then fit with the second employee with no more violations than at the start.
        /// On failure every step is undone in reverse order.
        /// </summary>
        private bool TryExchange(ScheduleSolution solution, Employee first, Employee second)
        {
            if (first == null || second == null || ReferenceEquals(first, second) || first.IsIdle() || second.IsIdle())
                return false;
            ValueTuple<TaskChain, TimeBlock, int> pickedFirst = first.GetTaskAt(random.Next(first.TaskCount));
            TaskChain firstChain = pickedFirst.Item1;
            TimeBlock firstTask = pickedFirst.Item2;
            int firstPosition = pickedFirst.Item3;
            ValueTuple<TaskChain, TimeBlock, int> pickedSecond = second.GetTaskAt(random.Next(second.TaskCount));
            TaskChain secondChain = pickedSecond.Item1;
            TimeBlock secondTask = pickedSecond.Item2;
            int secondPosition = pickedSecond.Item3;
            if (firstTask == null || secondTask == null)
                return false;
            if (!first.CanRemove(firstChain, firstTask) || !second.CanRemove(secondChain, secondTask))
                return false;
            if (first.FixedChains != null && first.FixedChains[firstChain.Index] != null)
                return false;
            if (second.FixedChains != null && second.FixedChains[secondChain.Index] != null)
                return false;
            double penalty = solution.Score;
            int violations = solution.ViolationCount;
            // These removals use requireValid false, so they go through whether or not the chain
            // stays valid. Penalty and violations are saved before each removal for the restore
            // calls below.
            ApplyInsertionAt(first, firstChain, firstPosition, firstTask, false);
            double midPenalty = solution.Score;
            int midViolations = solution.ViolationCount;
            ApplyInsertionAt(second, secondChain, secondPosition, secondTask, false);
            Assignment toFirst = EvaluateInsertion(first, secondTask, false, 0d, 0, false);
            movesTested += toFirst.Offset;
            if (toFirst.IsActive)
            {
                TaskChain placed = CommitCandidate(toFirst, toFirst.Weight, toFirst.Priority);
                Assignment toSecond = EvaluateInsertion(second, firstTask, false, 0d, 0, false);
                movesTested += toSecond.Offset;
                if (toSecond.IsActive && toSecond.Priority <= violations)
                {
                    CommitCandidate(toSecond, toSecond.Weight, toSecond.Priority);
                    return true;
                }
                // Takes secondTask back off the first employee. The position -1 is read only on
                // RemoveTaskAt's rollback path, which requireValid false skips.
                ApplyInsertionAt(first, placed, -1, secondTask, false);
            }
            // Each task is returned to its own employee, with its chain recreated at the old
            // position if the removal emptied it.
            if (secondChain.Count == 0)
            {
                secondChain = new TaskChain(secondTask.Index, (string)null);
                second.DayChains[secondChain.Index].Insert(secondPosition, secondChain);
            }
            CommitPlacement(second, secondChain, secondTask, midPenalty, midViolations);
            if (firstChain.Count == 0)
            {
                firstChain = new TaskChain(firstTask.Index, (string)null);
                first.DayChains[firstChain.Index].Insert(firstPosition, firstChain);
            }
            CommitPlacement(first, firstChain, firstTask, penalty, violations);
            return false;
        }

        /// <summary>
        /// Ranks by violations first, then by penalty. Example: 2 violations with penalty 10 beat 3
        /// violations with penalty 1.
        /// </summary>
        private static bool IsBetter(ScheduleSolution candidate, ScheduleSolution reference)
        {
            return candidate.ViolationCount < reference.ViolationCount || (candidate.ViolationCount == reference.ViolationCount && FloatComparer.IsLessThan(candidate.Score, reference.Score));
        }

        /// <summary>
        /// True for fewer violations at any penalty, or for a lower penalty without more
        /// violations. Example against (6.0, 1): (5.0, 1) and (9.0, 0) pass, while (5.0, 2) and
        /// (6.0, 1) do not.
        /// </summary>
        private static bool IsImprovement(double penalty, int violations, double referencePenalty, int referenceViolations)
        {
            return (FloatComparer.IsLessThan(penalty, referencePenalty) && violations <= referenceViolations) || violations < referenceViolations;
        }

        /// <summary>
        /// Returns the chain with the latest LastEnd, with the first one winning ties. The list
        /// must not be empty; the caller checks that.
        /// </summary>
        private static TaskChain LatestChain(List<TaskChain> chains)
        {
            TaskChain latest = chains[0];
            for (int k = 1; k < chains.Count; k++)
            {
                TaskChain chain = chains[k];
                if (chain.LastEnd > latest.LastEnd)
                    latest = chain;
            }
            return latest;
        }

        /// <summary>
        /// True when every chain on days firstDay to firstDay + size - 1 may be removed. Days
        /// without chains pass.
        /// </summary>
        private static bool CanLiftDays(Employee employee, int firstDay, int size)
        {
            for (int k = 0; k < size; k++)
            {
                List<TaskChain> chains = employee.DayChains[firstDay + k];
                for (int c = 0; c < chains.Count; c++)
                {
                    if (!employee.IsRemovable(chains[c]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Greedy construction visits the open tasks in random order. A task is open if it is
        /// unlocked, or locked at link position 0, and unassigned. Unlocked tasks go to the best or
        /// the first fitting employee. Locked ones are placed as a whole crew block through their
        /// group. A placement is committed only if it improves the current penalty and violations.
        /// </summary>
        private void ConstructAssignments(ScheduleSolution solution, bool realPenalty, bool allowIdle, double target, bool bestFit)
        {
            SchedulingPeriod problem = solution.Problem;
            List<TimeBlock> open = new List<TimeBlock>(problem.Tasks.Length);
            for (int t = 0; t < problem.Tasks.Length; t++)
            {
                TimeBlock task = problem.Tasks[t];
                if ((!task.IsLocked || task.LinkPosition == 0) && !solution.IsAssigned(task.Rank))
                    open.Add(task);
            }
            // A random task order gives each pass a different construction.
            Shuffle(open, random);
            Employee[] employees = new Employee[solution.Employees.Length];
            for (int k = 0; k < solution.Employees.Length; k++)
                employees[k] = solution.Employees[k];
            // First-fit also shuffles the employees, so the first employee that fits differs
            // between restarts.
            if (!bestFit)
                Shuffle(employees, random);
            // next is the employee position where each search starts. With first-fit it carries
            // over between tasks, so each search begins after the employee last examined. Best-fit
            // resets it to 0 and scans everyone.
            int next = 0;
            for (int t = 0; t < open.Count; t++)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    return;
                ReportProgress("Stage : C (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                TimeBlock task = open[t];
                // The current totals are the bar a placement must beat.
                double penalty = solution.Score;
                int violations = solution.ViolationCount;
                if (bestFit)
                    next = 0;
                if (!task.IsLocked)
                {
                    // stopAtFirst is true in first-fit mode, which takes the first employee with
                    // any valid placement.
                    Assignment best = FindBestEmployee(solution, task, employees, allowIdle, !bestFit, ref next);
                    if (best.IsActive && IsImprovement(best.Weight, best.Priority, penalty, violations))
                        CommitCandidate(best, best.Weight, best.Priority);
                }
                else
                {
                    TaskLink block = task.GetCrew;
                    Grouping best = FindBestEmployeeForBlock(solution, block, employees, allowIdle, !bestFit, ref next);
                    if (best.IsActive && IsImprovement(best.Weight, best.Priority, penalty, violations))
                        CommitBlock(best, best.Weight, best.Priority);
                }
            }
        }

        /// <summary>
        /// Visits each employee once, in ring order starting from next. Once a candidate is found,
        /// its penalty and violations become the bound passed to later evaluations. next ends one
        /// past the last employee visited. Example: with 4 employees and next 2, the order is 2, 3,
        /// 0, 1.
        /// </summary>
        private Assignment FindBestEmployee(ScheduleSolution solution, TimeBlock task, Employee[] employees, bool allowIdle, bool stopAtFirst, ref int next)
        {
            bool bounded = false;
            double bestPenalty = 0d;
            int bestViolations = 0;
            _ = solution.Score;
            Assignment best = new Assignment { IsActive = false };
            int tried = 0;
            while (tried < employees.Length)
            {
                tried++;
                Employee employee = employees[next];
                next++;
                if (next == employees.Length)
                    next = 0;
                // Idle employees are skipped unless allowIdle is set.
                if (allowIdle || !employee.IsIdle())
                {
                    Assignment candidate = EvaluateInsertion(employee, task, bounded, bestPenalty, bestViolations, false);
                    movesTested += candidate.Offset;
                    if (candidate.IsActive && (!best.IsActive || IsImprovement(candidate.Weight, candidate.Priority, best.Weight, best.Priority)))
                    {
                        best = candidate;
                        bestPenalty = best.Weight;
                        bestViolations = best.Priority;
                        bounded = true;
                        if (stopAtFirst)
                            break;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Same ring search as FindBestEmployee, but for a linked block of tasks scored with
        /// EvaluateBlock.
        /// </summary>
        private Grouping FindBestEmployeeForBlock(ScheduleSolution solution, TaskLink block, Employee[] employees, bool allowIdle, bool stopAtFirst, ref int next)
        {
            bool bounded = false;
            double bestPenalty = 0d;
            int bestViolations = 0;
            _ = solution.Score;
            Grouping best = new Grouping { IsActive = false };
            int tried = 0;
            while (tried < employees.Length)
            {
                tried++;
                Employee employee = employees[next];
                next++;
                if (next == employees.Length)
                    next = 0;
                if (allowIdle || !employee.IsIdle())
                {
                    Grouping candidate = EvaluateBlock(employee, block, bounded, bestPenalty, bestViolations);
                    movesTested += candidate.Offset;
                    if (candidate.IsActive && (!best.IsActive || IsImprovement(candidate.Weight, candidate.Priority, best.Weight, best.Priority)))
                    {
                        best = candidate;
                        bestPenalty = best.Weight;
                        bestViolations = best.Priority;
                        bounded = true;
                        if (stopAtFirst)
                            break;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Scans all employees in order, skipping those not allowed and, without allowIdle, idle
        /// ones. The best chain insertion found so far bounds the rest.
        /// </summary>
        private Allocation FindBestAllocation(ScheduleSolution solution, TaskChain chain, bool[] allowed, bool allowIdle, bool bounded, double bestPenalty, int bestViolations)
        {
            _ = solution.Score;
            Allocation best = new Allocation { IsActive = false };
            for (int k = 0; k < solution.Employees.Length; k++)
            {
                Employee employee = solution.Employees[k];
                if (allowed != null && !allowed[k])
                    continue;
                if (!allowIdle && employee.IsIdle())
                    continue;
                Allocation candidate = EvaluateSingle(employee, chain, bounded, bestPenalty, bestViolations);
                movesTested += candidate.Offset;
                if (candidate.IsActive && (!best.IsActive || IsImprovement(candidate.Weight, candidate.Priority, best.Weight, best.Priority)))
                {
                    best = candidate;
                    bestPenalty = best.Weight;
                    bestViolations = best.Priority;
                    bounded = true;
                }
            }
            return best;
        }

        /// <summary>
        /// Removes task from chain, as the node after previous, and re-evaluates that day. With
        /// requireValid set and an invalid result, it reinserts the chain at position if it became
        /// empty, appends the task back, re-evaluates the day and returns false.
        /// </summary>
        private static bool RemoveTaskAt(Employee employee, TaskChain chain, int position, Node<TimeBlock> previous, TimeBlock task, bool requireValid)
        {
            int day = chain.Index;
            employee.Solution.RemoveTaskAfter(employee, chain, previous, task);
            employee.Solution.EvaluateDelta(employee, day, day, true);
            employee.RefreshDays(day, day, true);
            if (requireValid && !employee.IsChainValid(chain))
            {
                if (chain.Count == 0)
                    employee.DayChains[chain.Index].Insert(position, chain);
                employee.Solution.AppendTask(employee, chain, task);
                employee.Solution.EvaluateDelta(employee, day, day, true);
                employee.RefreshDays(day, day, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the node before task and removes task through RemoveTaskAt; position is used
        /// only for a rollback.
        /// </summary>
        internal static bool ApplyInsertionAt(Employee employee, TaskChain chain, int position, TimeBlock task, bool requireValid)
        {
            Node<TimeBlock> previous = chain.Tasks.GetPreviousNode(task);
            return RemoveTaskAt(employee, chain, position, previous, task, requireValid);
        }

        /// <summary>
        /// Appends task to chain and re-evaluates from the chain's day through the task's day when
        /// the task falls later. Example: a chain on day 3 with a task on day 4 re-evaluates days 3
        /// to 4.
        /// </summary>
        internal static void CommitPlacement(Employee employee, TaskChain chain, TimeBlock task, double penalty, int violations)
        {
            employee.Solution.AppendTask(employee, chain, task);
            int lastDay = chain.Index;
            if (task.Index > chain.Index)
                lastDay = task.Index;
            employee.Solution.EvaluateDelta(employee, chain.Index, lastDay, true);
            employee.RefreshDays(chain.Index, lastDay, true);
        }

        /// <summary>
        /// A null Worker means EvaluateInsertion chose a new chain, so one is created on the task's
        /// day and added to that day's list for the employee. The chain used is returned so callers
        /// can undo the placement.
        /// </summary>
        internal static TaskChain CommitCandidate(Assignment candidate, double penalty, int violations)
        {
            TaskChain chain;
            if (candidate.Worker == null)
            {
                chain = new TaskChain(candidate.Shift.Index, (string)null);
                candidate.Calendar.DayChains[chain.Index].Add(chain);
            }
            else
            {
                chain = candidate.Worker;
            }
            CommitPlacement(candidate.Calendar, chain, candidate.Shift, penalty, violations);
            return chain;
        }

        /// <summary>
        /// Finds the best place for task in employee's roster and leaves the roster as it was. It
        /// tries the previous day's latest chain, a new chain on the task's day, and each existing
        /// chain of that day. Each trial appends the task, reads the penalty delta and checks
        /// constraints against the budget. A trial is recorded if the check is not exceeded and the
        /// chain stays valid, and then the task is removed and the saved totals restored. Offset
        /// holds the number of trials.
        /// </summary>
        internal static Assignment EvaluateInsertion(Employee employee, TimeBlock task, bool bounded, double budget, int budgetViolations, bool spanNextDay)
        {
            if (!employee.CanTakeTask(task))
                return new Assignment { IsActive = false };
            ScheduleSolution solution = employee.Solution;
            double bestPenalty = 0d;
            int bestViolations = 0;
            bool found = false;
            _ = solution.Score;
            double savedPenalty = employee.Penalty;
            int savedViolations = employee.Violations;
            double savedCost = solution.EmployeeCost;
            int savedSolutionViolations = solution.ViolationCount;
            TaskChain bestChain = null;
            double limit = budget;
            int limitViolations = budgetViolations;
            int evaluated = 0;
            // Previous-day trial: the task continues the latest chain of the day before, unless
            // that day has a fixed chain.
            if (task.Index >= 1)
            {
                List<TaskChain> previousDay = employee.DayChains[task.Index - 1];
                if (previousDay.Count > 0)
                {
                    if (employee.FixedChains == null || employee.FixedChains[task.Index - 1] == null)
                    {
                        TaskChain chain = LatestChain(previousDay);
                        if (employee.CanAssignTask(chain, task, null))
                        {
                            solution.AppendTask(employee, chain, task);
                            // spanNextDay widens the constraint range one day past the chain's
                            // day.
                            int lastDay = spanNextDay ? chain.Index + 1 : chain.Index;
                            double delta = solution.EvaluateDelta(employee, chain.Index, chain.Index + 1, false);
                            // The budget passed in is the remaining limit after this trial's
                            // delta.
                            ComputeResult check = employee.CheckConstraints(bounded, limit - delta, limitViolations, chain.Index, lastDay, false);
                            evaluated++;
                            if (!check.IsExceeded() && employee.IsChainValid(chain))
                            {
                                bestPenalty = solution.Score + delta;
                                bestViolations = solution.ViolationCount;
                                found = true;
                                bestChain = chain;
                                // A trial that passes becomes the new bound, so later trials must
                                // beat it.
                                limit = bestPenalty;
                                limitViolations = bestViolations;
                                bounded = true;
                            }
                            // Undo: remove the task and put back the saved employee and solution
                            // totals.
                            solution.RemoveTask(employee, chain, task);
                            employee.Penalty = savedPenalty;
                            employee.Violations = savedViolations;
                            solution.EmployeeCost = savedCost;
                            solution.ViolationCount = savedSolutionViolations;
                        }
                    }
                }
            }
            // Same-day trials require the task's day to be free of a fixed chain.
            if (employee.FixedChains == null || employee.FixedChains[task.Index] == null)
            {
                List<TaskChain> chains = employee.DayChains[task.Index];
                // A new chain is tried when the day has none or the employee allows several chains
                // per day.
                if (chains.Count == 0 || employee.AllowsMultipleChains())
                {
                    if (employee.CanAssignTask(null, task, null))
                    {
                        TaskChain chain = new TaskChain(task.Index, (string)null);
                        employee.DayChains[task.Index].Add(chain);
                        solution.AppendTask(employee, chain, task);
                        double delta = solution.EvaluateDelta(employee, task.Index, task.Index, false);
                        ComputeResult check = employee.CheckConstraints(bounded, limit - delta, limitViolations, task.Index, task.Index, false);
                        evaluated++;
                        if (!check.IsExceeded() && employee.IsChainValid(chain))
                        {
                            double penalty = solution.Score + delta;
                            if (!found || IsImprovement(penalty, solution.ViolationCount, bestPenalty, bestViolations))
                            {
                                bestPenalty = penalty;
                                bestViolations = solution.ViolationCount;
                                // A null bestChain marks the new-chain choice for CommitCandidate.
                                bestChain = null;
                                found = true;
                                limit = bestPenalty;
                                limitViolations = bestViolations;
                                bounded = true;
                            }
                        }
                        solution.RemoveTask(employee, chain, task);
                        employee.Penalty = savedPenalty;
                        employee.Violations = savedViolations;
                        solution.EmployeeCost = savedCost;
                        solution.ViolationCount = savedSolutionViolations;
                    }
                }
                for (int c = 0; c < chains.Count; c++)
                {
                    TaskChain chain = chains[c];
                    if (employee.CanAssignTask(chain, task, null))
                    {
                        solution.AppendTask(employee, chain, task);
                        double delta = solution.EvaluateDelta(employee, task.Index, task.Index, false);
                        ComputeResult check = employee.CheckConstraints(bounded, limit - delta, limitViolations, task.Index, task.Index, false);
                        evaluated++;
                        if (!check.IsExceeded() && employee.IsChainValid(chain))
                        {
                            double penalty = solution.Score + delta;
                            if (!found || IsImprovement(penalty, solution.ViolationCount, bestPenalty, bestViolations))
                            {
                                bestPenalty = penalty;
                                bestViolations = solution.ViolationCount;
                                bestChain = chain;
                                found = true;
                                limit = bestPenalty;
                                limitViolations = bestViolations;
                                bounded = true;
                            }
                        }
                        solution.RemoveTask(employee, chain, task);
                        employee.Penalty = savedPenalty;
                        employee.Violations = savedViolations;
                        solution.EmployeeCost = savedCost;
                        solution.ViolationCount = savedSolutionViolations;
                    }
                }
            }
            return new Assignment { Calendar = employee, Weight = bestPenalty, Priority = bestViolations, Shift = task, IsActive = found, Worker = bestChain, Offset = evaluated };
        }

        /// <summary>
        /// Scores placing a linked block on employee. Every day from StartPeriod to EndPeriod must
        /// be unfixed and empty. One new chain per block task is inserted with per-chain checks. If
        /// all fit, the delta over the block's days is checked against the budget, and then the
        /// chains are removed and the totals restored. The final result carries Offset 1.
        /// </summary>
        internal static Grouping EvaluateBlock(Employee employee, TaskLink block, bool bounded, double budget, int budgetViolations)
        {
            ScheduleSolution solution = employee.Solution;
            int firstDay = block.StartPeriod;
            // Example: periods 2 to 4 give firstDay 2 and length 3.
            int length = block.EndPeriod - block.StartPeriod + 1;
            for (int day = block.StartPeriod; day <= block.EndPeriod; day++)
            {
                if ((employee.FixedChains != null && employee.FixedChains[day] != null) || employee.DayChains[day].Count > 0)
                    return new Grouping { Calendar = employee, IsActive = false };
            }
            List<TimeBlock> blocks = block.Blocks;
            List<TaskChain> chains = new List<TaskChain>(blocks.Count);
            for (int k = 0; k < blocks.Count; k++)
            {
                TimeBlock task = blocks[k];
                TaskChain chain = new TaskChain(task.Index, (string)null, task);
                chains.Add(chain);
            }
            bool added = TryMoveChains(employee, chains, true);
            double bestPenalty = 0d;
            int bestViolations = 0;
            bool found = false;
            List<TaskChain> placed = null;
            if (added)
            {
                double savedPenalty = employee.Penalty;
                int savedViolations = employee.Violations;
                double savedCost = solution.EmployeeCost;
                int savedSolutionViolations = solution.ViolationCount;
                double delta = solution.EvaluateDelta(employee, firstDay, firstDay + length - 1, false);
                if (!employee.CheckConstraints(bounded, budget - delta, budgetViolations, firstDay, firstDay + length - 1, false).IsExceeded())
                {
                    bestPenalty = solution.Score + delta;
                    bestViolations = solution.ViolationCount;
                    placed = chains;
                    found = true;
                }
                RemoveChains(employee, chains);
                employee.Penalty = savedPenalty;
                employee.Violations = savedViolations;
                solution.EmployeeCost = savedCost;
                solution.ViolationCount = savedSolutionViolations;
            }
            return new Grouping { Calendar = employee, Weight = bestPenalty, Priority = bestViolations, IsActive = found, Employees = placed, Offset = 1L };
        }

        /// <summary>
        /// Scores inserting an already built chain at the employee's insert index for its day.
        /// Validity comes from IsChainValid after the insertion. Slot is returned so CommitSingle
        /// reinserts the chain at the same index.
        /// </summary>
        internal static Allocation EvaluateSingle(Employee employee, TaskChain chain, bool bounded, double budget, int budgetViolations)
        {
            if (!employee.CanAssignShift(chain, null))
                return new Allocation { IsActive = false };
            int day = chain.Index;
            if (employee.FixedChains != null && employee.FixedChains[day] != null)
                return new Allocation { IsActive = false };
            ScheduleSolution solution = employee.Solution;
            _ = solution.Score;
            double savedPenalty = employee.Penalty;
            int savedViolations = employee.Violations;
            double savedCost = solution.EmployeeCost;
            int savedSolutionViolations = solution.ViolationCount;
            int slot = employee.GetInsertIndex(chain.Index);
            solution.InsertShiftAt(employee, chain, slot);
            double delta = solution.EvaluateDelta(employee, day, day, false);
            employee.CheckConstraints(bounded, budget - delta, budgetViolations, day, day, false);
            bool valid = employee.IsChainValid(chain);
            double penalty = solution.Score + delta;
            int violations = solution.ViolationCount;
            solution.RemoveShift(employee, chain);
            employee.Penalty = savedPenalty;
            employee.Violations = savedViolations;
            solution.EmployeeCost = savedCost;
            solution.ViolationCount = savedSolutionViolations;
            return new Allocation { Calendar = employee, Weight = penalty, Owner = chain, Slot = slot, IsActive = valid, Priority = violations, Offset = 1L };
        }

        /// <summary>
        /// Takes chain off the employee and re-evaluates its day. With requireValid set and an
        /// invalid chain, it puts the chain back at position and returns false.
        /// </summary>
        internal bool TryMoveChain(Employee employee, TaskChain chain, int position, bool requireValid)
        {
            ScheduleSolution solution = employee.Solution;
            int day = chain.Index;
            solution.RemoveShift(employee, chain);
            solution.EvaluateDelta(employee, day, day, true);
            employee.RefreshDays(day, day, true);
            if (requireValid && !employee.IsChainValid(chain))
            {
                solution.InsertShiftAt(employee, chain, position);
                solution.EvaluateDelta(employee, day, day, true);
                employee.RefreshDays(day, day, true);
                return false;
            }
            return true;
        }

        internal static void RemoveChains(Employee employee, List<TaskChain> chains)
        {
            foreach (TaskChain chain in chains)
            {
                employee.Solution.RemoveShift(employee, chain);
            }
        }

        /// <summary>
        /// Inserts every chain of the block and then re-evaluates from the earliest to the latest
        /// chain day. Example: chains on days 4, 5 and 6 re-evaluate days 4 to 6.
        /// </summary>
        internal static void CommitBlock(Grouping block, double penalty, int violations)
        {
            Employee employee = block.Calendar;
            ScheduleSolution solution = employee.Solution;
            int firstDay = int.MaxValue;
            int lastDay = 0;
            foreach (TaskChain chain in block.Employees)
            {
                if (chain.Index < firstDay)
                    firstDay = chain.Index;
                if (chain.Index > lastDay)
                    lastDay = chain.Index;
                solution.InsertShiftAt(employee, chain, employee.GetInsertIndex(chain.Index));
            }
            solution.EvaluateDelta(employee, firstDay, lastDay, true);
            employee.RefreshDays(firstDay, lastDay, true);
        }

        /// <summary>
        /// Inserts chains into employee. With checkEach, it stops at the first chain the employee
        /// cannot take or that is invalid once inserted, removes every chain it inserted (including
        /// the invalid one) and returns false. Without checkEach, every chain is inserted and true
        /// is returned; callers use that form to put chains back. An empty list returns true.
        /// </summary>
        internal static bool TryMoveChains(Employee employee, List<TaskChain> chains, bool checkEach)
        {
            ScheduleSolution solution = employee.Solution;
            List<TaskChain> inserted = null;
            if (checkEach)
                inserted = new List<TaskChain>(chains.Count);
            bool failed = false;
            foreach (TaskChain chain in chains)
            {
                if (checkEach && !employee.CanAssignShift(chain, null))
                {
                    failed = true;
                    break;
                }
                solution.InsertShiftAt(employee, chain, employee.GetInsertIndex(chain.Index));
                if (checkEach)
                {
                    inserted.Add(chain);
                    if (!employee.IsChainValid(chain))
                    {
                        failed = true;
                        break;
                    }
                }
            }
            if (!failed)
                return true;
            foreach (TaskChain chain in inserted)
            {
                solution.RemoveShift(employee, chain);
            }
            return false;
        }

        /// <summary>
        /// Commits an allocation from EvaluateSingle at its recorded slot.
        /// </summary>
        internal static void CommitSingle(Allocation allocation, double penalty, int violations)
        {
            MoveChain(allocation.Calendar, allocation.Owner, allocation.Slot, penalty, violations);
        }

        /// <summary>
        /// Inserts chain at slot and re-evaluates its day.
        /// </summary>
        internal static void MoveChain(Employee employee, TaskChain chain, int slot, double penalty, int violations)
        {
            ScheduleSolution solution = employee.Solution;
            int day = chain.Index;
            solution.InsertShiftAt(employee, chain, slot);
            solution.EvaluateDelta(employee, day, day, true);
            employee.RefreshDays(day, day, true);
        }

        /// <summary>
        /// Late-acceptance search. A move is accepted if it beats the entry stored in a rotating
        /// 500-slot history of past (penalty, violations) values, and that entry is then replaced.
        /// Each repeat starts from the best roster if that ranks above the current one, perturbs
        /// it, and runs rounds of three neighborhoods: swapping day blocks between employees,
        /// refilling a block with pooled tasks, and inserting single pooled tasks. Rounds go on
        /// while any move is accepted, and the roster ends as the best found.
        /// </summary>
        private void RunLateAcceptance(ScheduleSolution solution, double target, bool realPenalty)
        {
            SchedulingPeriod problem = solution.Problem;
            // Block sizes run from 1 to at most 5 days, fewer for short periods; a 3-day period
            // allows sizes 1 to 3.
            int maxBlock = Math.Min(5, problem.DayCount);
            int improvingMoves = 0;
            int[] movesBySize = new int[maxBlock];
            // Pool of open tasks by day and shift type, kept in step with every committed move.
            Dictionary<Shift, List<TimeBlock>>[] pool = new Dictionary<Shift, List<TimeBlock>>[problem.DayCount];
            BuildTaskPool(solution, pool);
            ScheduleSolution best = solution.Clone();
            bool stopped = false;
            for (int repeat = 0; repeat < lahcRepeats; repeat++)
            {
                ValueTuple<double, int>[] history = new ValueTuple<double, int>[500];
                // Restarting from the best roster requires a fresh pool, since the set of open
                // tasks has changed.
                if (IsBetter(best, solution))
                {
                    solution.CopyFrom(best);
                    BuildTaskPool(solution, pool);
                }
                List<Employee> working = GetWorkingEmployees(solution);
                // Two successful perturbations are wanted, with up to 16 attempts.
                int perturbCount = 2;
                int perturbAttempts = perturbCount * 8;
                Perturb(solution, perturbCount, perturbAttempts, working);
                // The history starts filled with the perturbed roster's totals, so early moves
                // only need to beat those.
                for (int h = 0; h < history.Length; h++)
                {
                    history[h] = new ValueTuple<double, int>(solution.Score, solution.ViolationCount);
                }
                int historyIndex = 0;
                List<TaskChain> removed = new List<TaskChain>(maxBlock * 2);
                List<TaskChain> incoming = new List<TaskChain>(maxBlock * 2);
                Employee[] employees = solution.Employees;
                int round = 0;
                bool improved = true;
                // A round repeats while any neighborhood accepted a move.
                while (improved)
                {
                    if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    {
                        stopped = true;
                        break;
                    }
                    round++;
                    improved = false;
                    int moves;
                    for (int size = 1; size <= maxBlock; size++)
                    {
                        ReportProgress("Stage : LA  (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ", y=" + repeat.ToString() + ", z=" + round.ToString() + ")", solution, best, realPenalty, -1d, false);
                        moves = 0;
                        for (int a = 0; a < employees.Length; a++)
                        {
                            Employee first = employees[a];
                            // Blocks must end inside the period. Example: 7 days and size 3 give
                            // start days 0 to 4.
                            for (int day = 0; day < solution.Problem.DayCount - size + 1; day++)
                            {
                                // Lets Recalculate run a full evaluation when one is due.
                                CheckpointRoster(solution);
                                if (!CanLiftDays(first, day, size))
                                    continue;
                                // Days on the edge of a link-bound period are not touched. day
                                // - 1 can be -1 here, so IsLinkBound is expected to handle
                                // days outside the range.
                                if (problem.TaskLinks.Length != 0 && (first.IsLinkBound(day - 1) || first.IsLinkBound(day + size - 1)))
                                    continue;
                                removed.Clear();
                                for (int k = 0; k < size; k++)
                                    removed.AddRange(first.DayChains[day + k]);
                                // Recorded before removal: a partner whose first (or last) block
                                // day is also empty is skipped.
                                bool startEmpty = first.DayChains[day].Count == 0;
                                bool endEmpty = first.DayChains[day + size - 1].Count == 0;
                                RemoveChains(first, removed);
                                bool committed = false;
                                for (int b = 0; b < employees.Length; b++)
                                {
                                    if (a == b)
                                        continue;
                                    Employee second = employees[b];
                                    if (!CanLiftDays(second, day, size))
                                        continue;
                                    if (problem.TaskLinks.Length != 0 && (second.IsLinkBound(day - 1) || second.IsLinkBound(day + size - 1)))
                                        continue;
                                    incoming.Clear();
                                    for (int k = 0; k < size; k++)
                                        incoming.AddRange(second.DayChains[day + k]);
                                    if (startEmpty && second.DayChains[day].Count == 0)
                                        continue;
                                    if (endEmpty && second.DayChains[day + size - 1].Count == 0)
                                        continue;
                                    // The partner's chains come off, first's chains go to the
                                    // partner, and then the partner's chains go to first. If that
                                    // second insertion fails, first's chains are taken back from
                                    // the partner.
                                    RemoveChains(second, incoming);
                                    bool swapped = TryMoveChains(second, removed, true);
                                    if (swapped && !TryMoveChains(first, incoming, true))
                                    {
                                        swapped = false;
                                        RemoveChains(second, removed);
                                    }
                                    movesTested++;
                                    if (swapped)
                                    {
                                        // Each tested swap uses the next history slot, wrapping at
                                        // 500.
                                        int slot = historyIndex % history.Length;
                                        historyIndex++;
                                        double historyPenalty = history[slot].Item1;
                                        int historyViolations = history[slot].Item2;
                                        double firstPenalty = first.Penalty;
                                        double secondPenalty = second.Penalty;
                                        double cost = solution.EmployeeCost;
                                        int firstViolations = first.Violations;
                                        int secondViolations = second.Violations;
                                        int solutionViolations = solution.ViolationCount;
                                        // Trial delta for both employees over the block.
                                        // CheckConstraints gets budgets built from the history
                                        // entry.
                                        double delta = solution.ComputeDelta(first, second, day, day + size - 1, false);
                                        first.CheckConstraints(historyPenalty - delta + second.Penalty, historyViolations + second.Violations, day, day + size - 1, false);
                                        second.CheckConstraints(historyPenalty - delta, historyViolations, day, day + size - 1, false);
                                        double penalty = solution.Score + delta;
                                        int violations = solution.ViolationCount;
                                        if (IsImprovement(penalty, violations, historyPenalty, historyViolations))
                                        {
                                            // Accepted: the delta is applied, both employees are
                                            // refreshed, and the history slot records the new
                                            // totals. A new overall best is copied and resets the
                                            // repeat counter.
                                            solution.ComputeDelta(first, second, day, day + size - 1, true);
                                            first.RefreshDays(day, day + size - 1, true);
                                            second.RefreshDays(day, day + size - 1, true);
                                            history[slot] = new ValueTuple<double, int>(penalty, violations);
                                            if (IsImprovement(penalty, violations, best.Score, best.ViolationCount))
                                            {
                                                best.CopyFrom(solution);
                                                repeat = 0;
                                            }
                                            moves++;
                                            improved = true;
                                            movesBySize[size - 1]++;
                                            committed = true;
                                            break;
                                        }
                                        // Rejected: both swapped sets come off, the saved totals
                                        // are restored, and the partner gets its chains back.
                                        // first's chains stay lifted for the next partner.
                                        RemoveChains(second, removed);
                                        RemoveChains(first, incoming);
                                        first.Penalty = firstPenalty;
                                        first.Violations = firstViolations;
                                        second.Penalty = secondPenalty;
                                        second.Violations = secondViolations;
                                        solution.EmployeeCost = cost;
                                        solution.ViolationCount = solutionViolations;
                                        TryMoveChains(second, incoming, false);
                                    }
                                    else
                                    {
                                        TryMoveChains(second, incoming, false);
                                    }
                                }
                                // After a commit, first's chains belong to the partner; otherwise
                                // they go back to first here.
                                if (committed)
                                    continue;
                                TryMoveChains(first, removed, false);
                                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                {
                                    stopped = true;
                                    break;
                                }
                            }
                            if (stopped)
                                break;
                        }
                        if (stopped)
                            break;
                        improvingMoves += moves;

                        ReportProgress("Stage : LA  (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ", y=" + repeat.ToString() + ", z=" + round.ToString() + ")", solution, best, realPenalty, -1d, false);
                        moves = 0;
                        for (int a = 0; a < employees.Length; a++)
                        {
                            Employee employee = employees[a];
                            for (int day = 0; day < solution.Problem.DayCount - size + 1; day++)
                            {
                                CheckpointRoster(solution);
                                if (!CanLiftDays(employee, day, size))
                                    continue;
                                if (problem.TaskLinks.Length != 0 && (employee.IsLinkBound(day - 1) || employee.IsLinkBound(day + size - 1)))
                                    continue;
                                removed.Clear();
                                for (int k = 0; k < size; k++)
                                    removed.AddRange(employee.DayChains[day + k]);
                                bool startEmpty = employee.DayChains[day].Count == 0;
                                bool endEmpty = employee.DayChains[day + size - 1].Count == 0;
                                RemoveChains(employee, removed);
                                bool committed = false;
                                // t runs one past the last shift type; that extra value leaves the
                                // block empty, which tries plain removal.
                                for (int t = 0; t <= problem.ShiftTypeCount; t++)
                                {
                                    incoming.Clear();
                                    bool noStart = true;
                                    bool noEnd = true;
                                    if (t != problem.ShiftTypeCount)
                                    {
                                        Shift shift = problem.ShiftTypeAt(t);
                                        for (int k = 0; k < size; k++)
                                        {
                                            // One random open task of shift t is taken for each
                                            // block day where the pool has one; days without one
                                            // stay empty.
                                            TimeBlock task = PickPooledTask(pool, day + k, shift);
                                            if (task != null)
                                            {
                                                incoming.Add(new TaskChain(task.Index, (string)null, task));
                                                if (k == 0)
                                                    noStart = false;
                                                if (k == size - 1)
                                                    noEnd = false;
                                            }
                                        }
                                    }
                                    // A trial that would leave an originally empty first or last
                                    // day empty again is skipped.
                                    if ((startEmpty && noStart) || (endEmpty && noEnd))
                                        continue;
                                    // An empty incoming list inserts nothing and counts as added.
                                    bool added = TryMoveChains(employee, incoming, true);
                                    movesTested++;
                                    if (!added)
                                        continue;
                                    int slot = historyIndex % history.Length;
                                    historyIndex++;
                                    double historyPenalty = history[slot].Item1;
                                    int historyViolations = history[slot].Item2;
                                    double savedPenalty = employee.Penalty;
                                    int savedViolations = employee.Violations;
                                    double cost = solution.EmployeeCost;
                                    int solutionViolations = solution.ViolationCount;
                                    double delta = solution.EvaluateDelta(employee, day, day + size - 1, false);
                                    employee.CheckConstraints(historyPenalty - delta, historyViolations, day, day + size - 1, false);
                                    double penalty = solution.Score + delta;
                                    int violations = solution.ViolationCount;
                                    if (IsImprovement(penalty, violations, historyPenalty, historyViolations))
                                    {
                                        solution.EvaluateDelta(employee, day, day + size - 1, true);
                                        employee.RefreshDays(day, day + size - 1, true);
                                        history[slot] = new ValueTuple<double, int>(penalty, violations);
                                        if (IsImprovement(penalty, violations, best.Score, best.ViolationCount))
                                        {
                                            best.CopyFrom(solution);
                                            repeat = 0;
                                        }
                                        moves++;
                                        improved = true;
                                        movesBySize[size - 1]++;
                                        // The pool follows the roster: incoming tasks leave it,
                                        // and the tasks of the removed chains return to it.
                                        RemoveFromPool(solution, incoming, pool);
                                        ReturnToPool(solution, removed, pool);
                                        committed = true;
                                        break;
                                    }
                                    // Rejected: the pooled chains come off and the totals are
                                    // restored. The original chains go back after all shift types
                                    // have been tried.
                                    RemoveChains(employee, incoming);
                                    employee.Penalty = savedPenalty;
                                    employee.Violations = savedViolations;
                                    solution.EmployeeCost = cost;
                                    solution.ViolationCount = solutionViolations;
                                }
                                if (committed)
                                    continue;
                                TryMoveChains(employee, removed, false);
                                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                {
                                    stopped = true;
                                    break;
                                }
                            }
                            if (stopped)
                                break;
                        }
                        if (stopped)
                            break;
                        improvingMoves += moves;
                    }
                    if (stopped)
                        break;

                    ReportProgress("Stage : LA  (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ", y=" + repeat.ToString() + ", z=" + round.ToString() + ")", solution, best, realPenalty, -1d, false);
                    moves = 0;
                    for (int a = 0; a < employees.Length; a++)
                    {
                        Employee employee = employees[a];
                        for (int day = 0; day < solution.Problem.DayCount; day++)
                        {
                            Recalculate(solution, false);
                            bool committed = false;
                            for (int t = 0; t < problem.ShiftTypeCount; t++)
                            {
                                // The list is read straight from the pool, and each commit breaks
                                // out at once, so the loop does not continue over a list that a
                                // commit just changed.
                                List<TimeBlock> tasks = pool[day][problem.ShiftTypeAt(t)];
                                for (int k = 0; k < tasks.Count; k++)
                                {
                                    int slot = historyIndex % history.Length;
                                    double historyPenalty = history[slot].Item1;
                                    int historyViolations = history[slot].Item2;
                                    TimeBlock task = tasks[k];
                                    // Insertion is bounded by the current history entry.
                                    Assignment candidate = EvaluateInsertion(employee, task, true, historyPenalty, historyViolations, false);
                                    movesTested += candidate.Offset;
                                    if (candidate.IsActive)
                                    {
                                        double penalty = candidate.Weight;
                                        int violations = candidate.Priority;
                                        // The history slot advances only when an insertion was
                                        // found.
                                        historyIndex++;
                                        if (IsImprovement(penalty, violations, historyPenalty, historyViolations))
                                        {
                                            CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                                            history[slot] = new ValueTuple<double, int>(penalty, violations);
                                            if (IsImprovement(penalty, violations, best.Score, best.ViolationCount))
                                            {
                                                best.CopyFrom(solution);
                                                repeat = 0;
                                            }
                                            moves++;
                                            improved = true;
                                            RemoveFromPool(solution, new List<TimeBlock>() { task }, pool);
                                            committed = true;
                                            break;
                                        }
                                    }
                                    // Second chance: if the day has chains, they may all be
                                    // lifted, and neither IsLinkBound(day - 1) nor
                                    // IsLinkBound(day) holds, the day is cleared. The task is then
                                    // tried alone, with the constraint check reaching into the
                                    // next day.
                                    if (employee.DayChains[day].Count != 0 && CanLiftDays(employee, day, 1)
                                        && (problem.TaskLinks.Length == 0 || (!employee.IsLinkBound(day - 1) && !employee.IsLinkBound(day))))
                                    {
                                        removed.Clear();
                                        removed.AddRange(employee.DayChains[day]);
                                        RemoveChains(employee, removed);
                                        slot = historyIndex % history.Length;
                                        historyPenalty = history[slot].Item1;
                                        historyViolations = history[slot].Item2;
                                        candidate = EvaluateInsertion(employee, task, true, historyPenalty, historyViolations, true);
                                        movesTested += candidate.Offset;
                                        if (candidate.IsActive)
                                        {
                                            double penalty = candidate.Weight;
                                            int violations = candidate.Priority;
                                            historyIndex++;
                                            if (IsImprovement(penalty, violations, historyPenalty, historyViolations))
                                            {
                                                CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                                                history[slot] = new ValueTuple<double, int>(penalty, violations);
                                                if (IsImprovement(penalty, violations, best.Score, best.ViolationCount))
                                                {
                                                    best.CopyFrom(solution);
                                                    repeat = 0;
                                                }
                                                moves++;
                                                improved = true;
                                                RemoveFromPool(solution, new List<TimeBlock>() { task }, pool);
                                                ReturnToPool(solution, removed, pool);
                                                committed = true;
                                                break;
                                            }
                                        }
                                        // On failure, the lifted chains are put back.
                                        TryMoveChains(employee, removed, false);
                                    }
                                    if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                    {
                                        stopped = true;
                                        break;
                                    }
                                }
                                if (committed || stopped)
                                    break;
                            }
                            if (stopped)
                                break;
                        }
                        if (stopped)
                            break;
                    }
                    if (stopped)
                        break;
                    improvingMoves += moves;
                }
                if (stopped)
                    break;
            }
            if ((int)verbosity >= 1)
                Log.Write("LAHC finished. Total moves tested=" + GetMovesTested().ToString() + ", totalImprovingMoves=" + improvingMoves.ToString() + " best pen= " + best.Score.ToString() + " vios=" + best.ViolationCount.ToString());
            // The caller's roster ends as the best found in this phase.
            solution.CopyFrom(best);
        }

        /// <summary>
        /// Rebuilds the pool from scratch: an empty list for every day and shift type, then each
        /// unassigned unlocked task under its day and shift. GetTaskShift must return one of the
        /// ShiftTypeAt keys, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void BuildTaskPool(ScheduleSolution solution, Dictionary<Shift, List<TimeBlock>>[] pool)
        {
            SchedulingPeriod problem = solution.Problem;
            for (int day = 0; day < pool.Length; day++)
            {
                Dictionary<Shift, List<TimeBlock>> byShift = new Dictionary<Shift, List<TimeBlock>>(problem.ShiftTypeCount);
                for (int t = 0; t < problem.ShiftTypeCount; t++)
                    byShift.Add(problem.ShiftTypeAt(t), new List<TimeBlock>());
                pool[day] = byShift;
            }
            for (int t = 0; t < problem.Tasks.Length; t++)
            {
                TimeBlock task = problem.Tasks[t];
                if (!solution.IsAssigned(task.Rank) && !task.IsLocked)
                {
                    Shift shift = solution.GetTaskShift(task);
                    pool[task.Index][shift].Add(task);
                }
            }
        }

        /// <summary>
        /// Returns a random open task of the given day and shift, or null if there is none. The
        /// task stays in the pool until a commit removes it.
        /// </summary>
        private TimeBlock PickPooledTask(Dictionary<Shift, List<TimeBlock>>[] pool, int day, Shift shift)
        {
            List<TimeBlock> tasks = pool[day][shift];
            if (tasks.Count == 0)
                return null;
            return tasks[random.Next(tasks.Count)];
        }

        /// <summary>
        /// Cycles through the operators in order until enough consecutive calls fail to improve the
        /// roster, or until the run must stop. After each call the roster may be re-evaluated, the
        /// before and after totals decide whether it improved, and the operator's time and move
        /// count are added to its stats.
        /// </summary>
        private void RunLocalSearch(ScheduleSolution solution, bool realPenalty, bool allowIdle, double target)
        {
            int failures = 0;
            bool[] changed = new bool[solution.Employees.Length];
            int[] staleness = new int[solution.Employees.Length];
            for (int k = 0; k < changed.Length; k++)
                changed[k] = true;
            Stopwatch watch = new Stopwatch();
            Recalculate(solution, false);
            localSearchRuns++;
            if ((int)verbosity >= 2)
                Console.WriteLine("L...");
            bool done = false;
            // failures counts calls without improvement. An improving call sets it to 1, so with 5
            // operators the search ends after the next 4 non-improving calls; at the very start, 5
            // are needed.
            while (!done)
            {
                for (int o = 0; o < operators.Length; o++)
                {
                    watch.Start();
                    double before = solution.Score;
                    int beforeViolations = solution.ViolationCount;
                    HeuristicEntry entry = operators[o];
                    if ((int)verbosity >= 2)
                        Console.WriteLine(" N" + entry.OperatorId.ToString() + "...");
                    // Operators commit moves directly and return how many improving moves they
                    // made.
                    int found = entry.Operator(solution, changed, realPenalty, allowIdle, target, entry.OperatorId);
                    Recalculate(solution, false);
                    double after = solution.Score;
                    int afterViolations = solution.ViolationCount;
                    if ((int)verbosity >= 2)
                        Console.WriteLine(" Finished N" + entry.OperatorId.ToString() + " initialpen=" + before.ToString() + " finalpen=" + after.ToString() + " initialVios=" + beforeViolations.ToString() + " finalVios=" + afterViolations.ToString());
                    bool improved = IsImprovement(after, afterViolations, before, beforeViolations);
                    HeuristicStats stats = statsByOperator[entry.Operator.Method.Name];
                    // Time is added per call and the stopwatch is reset, so each stats entry holds
                    // that operator's total.
                    stats.ElapsedMilliseconds = stats.ElapsedMilliseconds + watch.ElapsedMilliseconds;
                    stats.ImprovingMoves = stats.ImprovingMoves + (improved ? found : 0);
                    entry.Score += improved ? found : 0;
                    watch.Reset();
                    if (improved)
                    {
                        failures = 1;
                    }
                    else if (++failures == operators.Length)
                    {
                        done = true;
                        break;
                    }
                    if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    {
                        done = true;
                        break;
                    }
                    for (int k = 0; k < changed.Length; k++)
                    {
                        if (changed[k])
                        {
                            staleness[k] = 1;
                        }
                        else
                        {
                            staleness[k]++;
                            changed[k] = staleness[k] < operators.Length;
                        }
                    }
                }
            }
            if ((int)verbosity >= 2)
                Console.WriteLine("Finished LS");
        }

        /// <summary>
        /// Adds open pooled tasks to each employee and day. The first insertion that beats the
        /// current totals is committed. Otherwise the day's chains are lifted, if that is allowed,
        /// and the task is tried alone. Rounds repeat while any move is made, and the number of
        /// committed moves is returned.
        /// </summary>
        internal int RunAddMoves(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId)
        {
            SchedulingPeriod problem = solution.Problem;
            int tested = 0;
            int totalMoves = 0;
            int round = 0;
            int[] lastChanged = new int[solution.Employees.Length];
            Dictionary<Shift, List<TimeBlock>>[] pool = new Dictionary<Shift, List<TimeBlock>>[problem.DayCount];
            BuildTaskPool(solution, pool);
            bool improved = true;
            bool stopped = false;
            while (improved)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                round++;
                int moves = 0;
                List<TaskChain> removed = new List<TaskChain>(4);
                improved = false;
                for (int a = 0; a < solution.Employees.Length; a++)
                {
                    Employee employee = solution.Employees[a];
                    for (int day = 0; day < solution.Problem.DayCount; day++)
                    {
                        Recalculate(solution, false);
                        // The current totals are read once per employee and day. The loop breaks
                        // after a commit, so the next day reads fresh totals.
                        double penalty = solution.Score;
                        int violations = solution.ViolationCount;
                        bool committed = false;
                        for (int t = 0; t < problem.ShiftTypeCount; t++)
                        {
                            List<TimeBlock> tasks = pool[day][problem.ShiftTypeAt(t)];
                            for (int k = 0; k < tasks.Count; k++)
                            {
                                TimeBlock task = tasks[k];
                                Assignment candidate = EvaluateInsertion(employee, task, true, penalty, violations, false);
                                movesTested += candidate.Offset;
                                if (candidate.IsActive && IsImprovement(candidate.Weight, candidate.Priority, penalty, violations))
                                {
                                    CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                                    moves++;
                                    lastChanged[employee.Index] = round;
                                    changed[employee.Index] = true;
                                    RemoveFromPool(solution, new List<TimeBlock>() { task }, pool);
                                    improved = true;
                                    committed = true;
                                    break;
                                }
                                // The day can be cleared only if it has chains, all of them
                                // removable, and, when task links exist, neither IsLinkBound(day -
                                // 1) nor IsLinkBound(day) holds.
                                if (employee.DayChains[day].Count != 0 && CanLiftDays(employee, day, 1)
                                    && (problem.TaskLinks.Length == 0 || (!employee.IsLinkBound(day - 1) && !employee.IsLinkBound(day))))
                                {
                                    removed.Clear();
                                    removed.AddRange(employee.DayChains[day]);
                                    RemoveChains(employee, removed);
                                    candidate = EvaluateInsertion(employee, task, true, penalty, violations, true);
                                    movesTested += candidate.Offset;
                                    if (candidate.IsActive && IsImprovement(candidate.Weight, candidate.Priority, penalty, violations))
                                    {
                                        CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                                        moves++;
                                        lastChanged[employee.Index] = round;
                                        changed[employee.Index] = true;
                                        RemoveFromPool(solution, new List<TimeBlock>() { task }, pool);
                                        ReturnToPool(solution, removed, pool);
                                        improved = true;
                                        committed = true;
                                        break;
                                    }
                                    TryMoveChains(employee, removed, false);
                                }
                                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                {
                                    stopped = true;
                                    break;
                                }
                            }
                            if (committed || stopped)
                                break;
                        }
                        if (stopped)
                            break;
                    }
                    if (stopped)
                        break;
                }
                if (stopped)
                    break;
                if ((int)verbosity >= 1)
                    Log.Write("After AddS (" + moves.ToString() + " moves), roster.Penalty = " + solution.Score.ToString());
                totalMoves += moves;
                if ((int)verbosity >= 1)
                    Log.Write("AddT Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("AddT. Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            CheckpointRoster(solution);
            if ((int)verbosity >= 1)
                Log.Write("Roster.Penalty = " + solution.Score.ToString() + " (real=" + realPenalty.ToString() + ") Roster.Violations=" + solution.ViolationCount.ToString());
            return totalMoves;
        }

        /// <summary>
        /// Moves single tasks. Removing each removable task must keep its chain valid. If the
        /// removal alone beats the totals it is kept. Otherwise the task is offered to every other
        /// employee where at least one side is flexible, and the first improving insertion is
        /// committed. If neither works, the task goes back to its old place. After a commit, the
        /// employee's next day is examined.
        /// </summary>
        internal int RunMoveSearch(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId)
        {
            if (!validity.HasViolation)
                return 0;
            _ = solution.Problem;
            int tested = 0;
            int totalMoves = 0;
            int round = 0;
            int[] lastChanged = new int[solution.Employees.Length];
            bool improved = true;
            bool stopped = false;
            while (improved)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                round++;
                int moves = 0;
                improved = false;
                for (int a = 0; a < solution.Employees.Length; a++)
                {
                    ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                    Employee employee = solution.Employees[a];
                    for (int day = 0; day < solution.Problem.DayCount; day++)
                    {
                        if (employee.FixedChains != null && employee.FixedChains[day] != null)
                            continue;
                        Recalculate(solution, false);
                        double penalty = solution.Score;
                        int violations = solution.ViolationCount;
                        List<TaskChain> chains = employee.DayChains[day];
                        bool committed = false;
                        for (int c = 0; c < chains.Count; c++)
                        {
                            TaskChain chain = chains[c];
                            Node<TimeBlock> previous = null;
                            Node<TimeBlock> node = chain.FirstNode;
                            while (node != null)
                            {
                                TimeBlock task = node.Item;
                                if (!employee.CanRemove(chain, task))
                                {
                                    previous = node;
                                    node = node.Next;
                                    continue;
                                }
                                movesTested++;
                                // requireValid true rolls the removal back when the chain becomes
                                // invalid, and the task is then skipped.
                                if (!RemoveTaskAt(employee, chain, c, previous, node.Item, true))
                                {
                                    previous = node;
                                    node = node.Next;
                                    continue;
                                }
                                if (IsImprovement(solution.Score, solution.ViolationCount, penalty, violations))
                                {
                                    moves++;
                                    lastChanged[employee.Index] = round;
                                    changed[employee.Index] = true;
                                    improved = true;
                                    committed = true;
                                    break;
                                }
                                for (int b = 0; b < solution.Employees.Length; b++)
                                {
                                    if (a == b)
                                        continue;
                                    Employee other = solution.Employees[b];
                                    if (!employee.IsFlexible() && !other.IsFlexible())
                                        continue;
                                    Assignment candidate = EvaluateInsertion(other, task, true, penalty, violations, false);
                                    movesTested += candidate.Offset;
                                    if (candidate.IsActive && IsImprovement(candidate.Weight, candidate.Priority, penalty, violations))
                                    {
                                        CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                                        moves++;
                                        lastChanged[employee.Index] = round;
                                        changed[employee.Index] = true;
                                        lastChanged[other.Index] = round;
                                        changed[other.Index] = true;
                                        improved = true;
                                        committed = true;
                                        break;
                                    }
                                    if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                        break;
                                }
                                if (committed)
                                    break;
                                // Undo: if the removal emptied the chain, the chain goes back at
                                // index c first, and then the task is reinserted after previous,
                                // in its old position.
                                if (chain.Count == 0)
                                    chains.Insert(c, chain);
                                solution.InsertTaskAfter(employee, chain, previous, node);
                                solution.EvaluateDelta(employee, day, day, true);
                                employee.RefreshDays(day, day, true);
                                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                {
                                    totalMoves += moves;
                                    stopped = true;
                                    break;
                                }
                                previous = node;
                                node = node.Next;
                            }
                            if (committed || stopped)
                                break;
                        }
                        if (stopped)
                            break;
                    }
                    if (stopped)
                        break;
                }
                if (stopped)
                    break;
                if ((int)verbosity >= 1)
                    Log.Write("After MveT (" + moves.ToString() + " moves), roster.Penalty = " + solution.Score.ToString() + " roster.Vios = " + solution.ViolationCount.ToString());
                totalMoves += moves;
                if ((int)verbosity >= 1)
                    Log.Write("MveT Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("MveT. Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            CheckpointRoster(solution);
            if ((int)verbosity >= 1)
                Log.Write("Roster.Penalty = " + solution.Score.ToString() + " (real=" + realPenalty.ToString() + ") roster.Vios = " + solution.ViolationCount.ToString());
            return totalMoves;
        }

        /// <summary>
        /// Exchanges single tasks between an employee and each later employee on the same day, so
        /// each pair is visited once per round. A removal alone is kept if the chain stays valid
        /// and the totals improve. Otherwise the partner's task is placed with the employee at any
        /// cost, and the employee's task must fit with the partner within the current totals. A
        /// failed exchange is undone step by step.
        /// </summary>
        internal int RunSwapSearch(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId)
        {
            if (!validity.HasViolation)
                return 0;
            _ = solution.Problem;
            int tested = 0;
            int totalMoves = 0;
            int round = 0;
            int[] lastChanged = new int[solution.Employees.Length];
            bool improved = true;
            bool stopped = false;
            while (improved)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                round++;
                int moves = 0;
                improved = false;
                for (int a = 0; a < solution.Employees.Length; a++)
                {
                    ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                    Employee employee = solution.Employees[a];
                    for (int day = 0; day < solution.Problem.DayCount; day++)
                    {
                        if (employee.FixedChains != null && employee.FixedChains[day] != null)
                            continue;
                        Recalculate(solution, false);
                        double penalty = solution.Score;
                        int violations = solution.ViolationCount;
                        List<TaskChain> chains = employee.DayChains[day];
                        bool committed = false;
                        for (int c = 0; c < chains.Count; c++)
                        {
                            TaskChain chain = chains[c];
                            Node<TimeBlock> previous = null;
                            Node<TimeBlock> node = chain.FirstNode;
                            while (node != null)
                            {
                                TimeBlock task = node.Item;
                                if (!employee.CanRemove(chain, task))
                                {
                                    previous = node;
                                    node = node.Next;
                                    continue;
                                }
                                // This removal is unchecked; chain validity is tested only when
                                // deciding whether to keep the removal on its own.
                                RemoveTaskAt(employee, chain, c, previous, node.Item, false);
                                movesTested++;
                                if (employee.IsChainValid(chain) && IsImprovement(solution.Score, solution.ViolationCount, penalty, violations))
                                {
                                    moves++;
                                    lastChanged[employee.Index] = round;
                                    changed[employee.Index] = true;
                                    improved = true;
                                    committed = true;
                                    break;
                                }
                                for (int b = a + 1; b < solution.Employees.Length; b++)
                                {
                                    Employee other = solution.Employees[b];
                                    if (other.FixedChains != null && other.FixedChains[day] != null)
                                        continue;
                                    if (!employee.IsFlexible() && !other.IsFlexible())
                                        continue;
                                    List<TaskChain> otherChains = other.DayChains[day];
                                    for (int oc = 0; oc < otherChains.Count; oc++)
                                    {
                                        TaskChain otherChain = otherChains[oc];
                                        Node<TimeBlock> otherPrevious = null;
                                        Node<TimeBlock> otherNode = otherChain.FirstNode;
                                        while (otherNode != null)
                                        {
                                            TimeBlock otherTask = otherNode.Item;
                                            if (!other.CanRemove(otherChain, otherTask))
                                            {
                                                otherPrevious = otherNode;
                                                otherNode = otherNode.Next;
                                                continue;
                                            }
                                            RemoveTaskAt(other, otherChain, oc, otherPrevious, otherNode.Item, false);
                                            movesTested++;
                                            Assignment toEmployee = EvaluateInsertion(employee, otherTask, false, 0d, 0, false);
                                            movesTested += toEmployee.Offset;
                                            if (toEmployee.IsActive)
                                            {
                                                TaskChain placed = CommitCandidate(toEmployee, toEmployee.Weight, toEmployee.Priority);
                                                // The budget is the totals from before the
                                                // employee's task was removed.
                                                Assignment toOther = EvaluateInsertion(other, task, true, penalty, violations, false);
                                                movesTested += toOther.Offset;
                                                if (toOther.IsActive && IsImprovement(toOther.Weight, toOther.Priority, penalty, violations))
                                                {
                                                    CommitCandidate(toOther, toOther.Weight, toOther.Priority);
                                                    moves++;
                                                    lastChanged[employee.Index] = round;
                                                    changed[employee.Index] = true;
                                                    lastChanged[other.Index] = round;
                                                    changed[other.Index] = true;
                                                    improved = true;
                                                    committed = true;
                                                    break;
                                                }
                                                // Undo: take the partner's task back off the
                                                // employee. The position -1 matters only for a
                                                // rollback, which requireValid false skips.
                                                ApplyInsertionAt(employee, placed, -1, otherTask, false);
                                            }
                                            // Restore the partner's task at its old place,
                                            // recreating its chain at index oc if it had been
                                            // emptied.
                                            if (otherChain.Count == 0)
                                                otherChains.Insert(oc, otherChain);
                                            solution.InsertTaskAfter(other, otherChain, otherPrevious, otherNode);
                                            solution.EvaluateDelta(other, day, day, true);
                                            other.RefreshDays(day, day, true);
                                            otherPrevious = otherNode;
                                            otherNode = otherNode.Next;
                                        }
                                        if (committed)
                                            break;
                                    }
                                    if (committed)
                                        break;
                                    if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                        break;
                                }
                                if (committed)
                                    break;
                                if (chain.Count == 0)
                                    chains.Insert(c, chain);
                                solution.InsertTaskAfter(employee, chain, previous, node);
                                solution.EvaluateDelta(employee, day, day, true);
                                employee.RefreshDays(day, day, true);
                                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                                {
                                    totalMoves += moves;
                                    stopped = true;
                                    break;
                                }
                                previous = node;
                                node = node.Next;
                            }
                            if (committed || stopped)
                                break;
                        }
                        if (stopped)
                            break;
                    }
                    if (stopped)
                        break;
                }
                if (stopped)
                    break;
                if ((int)verbosity >= 1)
                    Log.Write("After SwpT (" + moves.ToString() + " moves), roster.Penalty = " + solution.Score.ToString() + " roster.Vios = " + solution.ViolationCount.ToString());
                totalMoves += moves;
                if ((int)verbosity >= 1)
                    Log.Write("SwpT Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("SwpT. Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            CheckpointRoster(solution);
            if ((int)verbosity >= 1)
                Log.Write("Roster.Penalty = " + solution.Score.ToString() + " (real=" + realPenalty.ToString() + ") roster.Vios = " + solution.ViolationCount.ToString());
            return totalMoves;
        }

        /// <summary>
        /// Replaces an employee's block of 1 to 5 days with random pooled tasks of one shift type,
        /// or with nothing. A block is tried only if one of its days or the employee changed within
        /// the last maxBlock rounds. The operator ends when the search returns to the last
        /// improving block without improving it, when maxBlock block sizes in a row fail to lower
        /// the penalty, or on a stop.
        /// </summary>
        internal int RunBlockSwapNew(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId)
        {
            SchedulingPeriod problem = solution.Problem;
            int maxBlock = Math.Min(5, problem.DayCount);
            int tested = 0;
            int lastEmployee = -1;
            int lastDay = -1;
            int lastSize = -1;
            int totalMoves = 0;
            int failures = 0;
            int round = 0;
            // Round stamps of the last change per employee and per day. They start at 0, so every
            // block qualifies in the first maxBlock rounds. Example with maxBlock 5: rounds 1 to 5
            // try every block, and from round 6 only recently changed areas are tried.
            int[] employeeRound = new int[solution.Employees.Length];
            int[] dayRound = new int[problem.DayCount];
            int[] movesBySize = new int[maxBlock];
            Dictionary<Shift, List<TimeBlock>>[] pool = new Dictionary<Shift, List<TimeBlock>>[problem.DayCount];
            BuildTaskPool(solution, pool);
            bool finished = false;
            while (!finished)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                for (int size = 1; size <= maxBlock; size++)
                {
                    ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                    // round grows once per block size, not once per sweep.
                    round++;
                    double startPenalty = solution.Score;
                    int moves = 0;
                    List<TaskChain> removed = new List<TaskChain>(size * 2);
                    List<TaskChain> incoming = new List<TaskChain>(size * 2);
                    for (int a = 0; a < solution.Employees.Length; a++)
                    {
                        Employee employee = solution.Employees[a];
                        for (int day = 0; day < solution.Problem.DayCount - size + 1; day++)
                        {
                            CheckpointRoster(solution);
                            if (!CanLiftDays(employee, day, size))
                                continue;
                            if (problem.TaskLinks.Length != 0 && (employee.IsLinkBound(day - 1) || employee.IsLinkBound(day + size - 1)))
                                continue;
                            // The totals from before the block is lifted are the bar for this
                            // block.
                            double penalty = solution.Score;
                            int violations = solution.ViolationCount;
                            bool recent = false;
                            removed.Clear();
                            for (int k = 0; k < size; k++)
                            {
                                removed.AddRange(employee.DayChains[day + k]);
                                if (round - dayRound[day + k] <= maxBlock)
                                    recent = true;
                            }
                            if (!recent && round - employeeRound[employee.Index] > maxBlock)
                                continue;
                            bool startEmpty = employee.DayChains[day].Count == 0;
                            bool endEmpty = employee.DayChains[day + size - 1].Count == 0;
                            RemoveChains(employee, removed);
                            bool committed = false;
                            for (int t = 0; t <= problem.ShiftTypeCount; t++)
                            {
                                incoming.Clear();
                                bool noStart = true;
                                bool noEnd = true;
                                if (t != problem.ShiftTypeCount)
                                {
                                    Shift shift = problem.ShiftTypeAt(t);
                                    for (int k = 0; k < size; k++)
                                    {
                                        TimeBlock task = PickPooledTask(pool, day + k, shift);
                                        if (task != null)
                                        {
                                            incoming.Add(new TaskChain(task.Index, (string)null, task));
                                            if (k == 0)
                                                noStart = false;
                                            if (k == size - 1)
                                                noEnd = false;
                                        }
                                    }
                                }
                                if ((startEmpty && noStart) || (endEmpty && noEnd))
                                    continue;
                                bool added = TryMoveChains(employee, incoming, true);
                                tested++;
                                movesTested++;
                                if (!added)
                                    continue;
                                double savedPenalty = employee.Penalty;
                                int savedViolations = employee.Violations;
                                double cost = solution.EmployeeCost;
                                int solutionViolations = solution.ViolationCount;
                                double delta = solution.EvaluateDelta(employee, day, day + size - 1, false);
                                employee.CheckConstraints(penalty - delta, violations, day, day + size - 1, false);
                                // Accepted: the employee and days are stamped, the delta is
                                // applied and the pool is updated.
                                if (IsImprovement(solution.Score + delta, solution.ViolationCount, penalty, violations))
                                {
                                    moves++;
                                    movesBySize[size - 1]++;
                                    lastEmployee = employee.Index;
                                    lastSize = size;
                                    lastDay = day;
                                    employeeRound[employee.Index] = round;
                                    for (int k = 0; k < size; k++)
                                        dayRound[day + k] = round;
                                    solution.EvaluateDelta(employee, day, day + size - 1, true);
                                    employee.RefreshDays(day, day + size - 1, true);
                                    changed[employee.Index] = true;
                                    RemoveFromPool(solution, incoming, pool);
                                    ReturnToPool(solution, removed, pool);
                                    committed = true;
                                    break;
                                }
                                RemoveChains(employee, incoming);
                                employee.Penalty = savedPenalty;
                                employee.Violations = savedViolations;
                                solution.EmployeeCost = cost;
                                solution.ViolationCount = solutionViolations;
                            }
                            if (committed)
                                continue;
                            TryMoveChains(employee, removed, false);
                            // Coming back to the block that last improved, without improving it,
                            // means a full cycle passed with no move.
                            if ((lastEmployee == employee.Index && lastDay == day && lastSize == size) || stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                            {
                                finished = true;
                                break;
                            }
                        }
                        if (finished)
                            break;
                    }
                    if (finished)
                        break;
                    if ((int)verbosity >= 1)
                        Log.Write("After BlkSwpN (blockSize=" + size.ToString() + ") (" + moves.ToString() + " moves), roster.Penalty = " + solution.Score.ToString() + " roster.Vios = " + solution.ViolationCount.ToString());
                    Recalculate(solution, false);
                    // Only the penalty is compared here, so a size that lowered violations but not
                    // the penalty counts as a failure.
                    if (!FloatComparer.IsLessThan(solution.Score, startPenalty))
                    {
                        if (++failures != maxBlock)
                            continue;
                        finished = true;
                        break;
                    }
                    failures = 0;
                    totalMoves += moves;
                }
                if (finished)
                    break;
                if ((int)verbosity >= 1)
                    Log.Write("BlkNewN Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("BlkNewN. Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            CheckpointRoster(solution);
            if ((int)verbosity >= 1)
            {
                for (int k = 0; k < movesBySize.Length; k++)
                    Log.Write("BlkNewN : BlockSize=" + (k + 1).ToString() + " Moves=" + movesBySize[k].ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("Roster.Penalty = " + solution.Score.ToString() + " (real=" + realPenalty.ToString() + ")");
            return totalMoves;
        }

        /// <summary>
        /// Swaps blocks of 1 to 5 days between two employees, keeping a swap that beats the totals
        /// from before the block was lifted. The same recency rule as in RunBlockSwapNew limits
        /// which pairs are tried. The operator ends on returning to the last improving combination,
        /// after maxBlock non-improving sizes in a row, or on a stop.
        /// </summary>
        internal int RunBlockSwap(ScheduleSolution solution, bool[] changed, bool realPenalty, bool allowIdle, double target, int operatorId)
        {
            SchedulingPeriod problem = solution.Problem;
            int maxBlock = Math.Min(5, problem.DayCount);
            int tested = 0;
            int lastFirst = -1;
            int lastSecond = -1;
            int lastDay = -1;
            int lastSize = -1;
            int totalMoves = 0;
            int failures = 0;
            int round = 0;
            int[] employeeRound = new int[solution.Employees.Length];
            int[] dayRound = new int[problem.DayCount];
            int[] movesBySize = new int[maxBlock];
            bool finished = false;
            while (!finished)
            {
                if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                    break;
                for (int size = 1; size <= maxBlock; size++)
                {
                    ReportProgress("Stage : N" + operatorId.ToString() + " (i=" + iterationCount.ToString() + ", d=" + sinceImprovement.ToString() + ", l=" + restarts.ToString() + ")", solution, solution, realPenalty, -1d, false);
                    round++;
                    double startPenalty = solution.Score;
                    int moves = 0;
                    List<TaskChain> removed = new List<TaskChain>(size * 2);
                    List<TaskChain> incoming = new List<TaskChain>(size * 2);
                    bool interrupted = false;
                    for (int a = 0; a < solution.Employees.Length; a++)
                    {
                        Employee first = solution.Employees[a];
                        for (int day = 0; day < solution.Problem.DayCount - size + 1; day++)
                        {
                            CheckpointRoster(solution);
                            if (!CanLiftDays(first, day, size))
                                continue;
                            if (problem.TaskLinks.Length != 0 && (first.IsLinkBound(day - 1) || first.IsLinkBound(day + size - 1)))
                                continue;
                            double penalty = solution.Score;
                            int violations = solution.ViolationCount;
                            double savedPenalty = first.Penalty;
                            int savedViolations = first.Violations;
                            double savedCost = solution.EmployeeCost;
                            int savedSolutionViolations = solution.ViolationCount;
                            bool recent = false;
                            removed.Clear();
                            for (int k = 0; k < size; k++)
                            {
                                removed.AddRange(first.DayChains[day + k]);
                                if (round - dayRound[day + k] <= maxBlock)
                                    recent = true;
                            }
                            bool startEmpty = first.DayChains[day].Count == 0;
                            bool endEmpty = first.DayChains[day + size - 1].Count == 0;
                            RemoveChains(first, removed);
                            bool committed = false;
                            for (int b = 0; b < solution.Employees.Length; b++)
                            {
                                if (a == b)
                                    continue;
                                Employee second = solution.Employees[b];
                                // A pair is skipped only when no block day and neither employee
                                // changed within the last maxBlock rounds.
                                if (!recent && round - employeeRound[first.Index] > maxBlock && round - employeeRound[second.Index] > maxBlock)
                                    continue;
                                if (!CanLiftDays(second, day, size))
                                    continue;
                                if (problem.TaskLinks.Length != 0 && (second.IsLinkBound(day - 1) || second.IsLinkBound(day + size - 1)))
                                    continue;
                                incoming.Clear();
                                for (int k = 0; k < size; k++)
                                    incoming.AddRange(second.DayChains[day + k]);
                                if (startEmpty && second.DayChains[day].Count == 0)
                                    continue;
                                if (endEmpty && second.DayChains[day + size - 1].Count == 0)
                                    continue;
                                RemoveChains(second, incoming);
                                bool swapped = TryMoveChains(second, removed, true);
                                if (swapped && !TryMoveChains(first, incoming, true))
                                {
                                    swapped = false;
                                    RemoveChains(second, removed);
                                }
                                tested++;
                                movesTested++;
                                if (swapped)
                                {
                                    double firstPenalty = first.Penalty;
                                    int firstViolations = first.Violations;
                                    double secondPenalty = second.Penalty;
                                    int secondViolations = second.Violations;
                                    double cost = solution.EmployeeCost;
                                    int solutionViolations = solution.ViolationCount;
                                    double delta = solution.ComputeDelta(first, second, day, day + size - 1, false);
                                    // Both checks take budgets from the totals before the lift.
                                    // The first employee's budget also includes the partner's
                                    // current penalty and violations.
                                    first.CheckConstraints(penalty - delta + second.Penalty, violations + second.Violations, day, day + size - 1, false);
                                    second.CheckConstraints(penalty - delta, violations, day, day + size - 1, false);
                                    if (IsImprovement(solution.Score + delta, solution.ViolationCount, penalty, violations))
                                    {
                                        moves++;
                                        movesBySize[size - 1]++;
                                        lastFirst = first.Index;
                                        lastSecond = second.Index;
                                        lastSize = size;
                                        lastDay = day;
                                        employeeRound[first.Index] = round;
                                        employeeRound[second.Index] = round;
                                        for (int k = 0; k < size; k++)
                                            dayRound[day + k] = round;
                                        solution.ComputeDelta(first, second, day, day + size - 1, true);
                                        first.RefreshDays(day, day + size - 1, true);
                                        second.RefreshDays(day, day + size - 1, true);
                                        changed[first.Index] = true;
                                        changed[second.Index] = true;
                                        committed = true;
                                        break;
                                    }
                                    RemoveChains(second, removed);
                                    RemoveChains(first, incoming);
                                    first.Penalty = firstPenalty;
                                    first.Violations = firstViolations;
                                    second.Penalty = secondPenalty;
                                    second.Violations = secondViolations;
                                    solution.EmployeeCost = cost;
                                    solution.ViolationCount = solutionViolations;
                                    TryMoveChains(second, incoming, false);
                                }
                                else
                                {
                                    TryMoveChains(second, incoming, false);
                                }
                                // Reaching the last improving combination again without
                                // improvement ends the operator; first's chains are put back
                                // before leaving.
                                if (lastFirst == first.Index && lastSecond == second.Index && lastDay == day && lastSize == size)
                                {
                                    TryMoveChains(first, removed, false);
                                    finished = true;
                                    break;
                                }
                            }
                            if (committed)
                                continue;
                            if (finished)
                                break;
                            // No partner accepted the swap, so first's chains and the saved totals
                            // are restored.
                            TryMoveChains(first, removed, false);
                            first.Penalty = savedPenalty;
                            first.Violations = savedViolations;
                            solution.EmployeeCost = savedCost;
                            solution.ViolationCount = savedSolutionViolations;
                            if (stopRequested || IsTimeUp() || ReachedTarget(solution, target))
                            {
                                interrupted = true;
                                break;
                            }
                        }
                        if (finished || interrupted)
                            break;
                    }
                    if (finished)
                        break;
                    if ((int)verbosity >= 1)
                        Log.Write("After BlkSwpN (blockSize=" + size.ToString() + ") (" + moves.ToString() + " moves), roster.Penalty = " + solution.Score.ToString() + " roster.Vios = " + solution.ViolationCount.ToString());
                    Recalculate(solution, false);
                    if (!FloatComparer.IsLessThan(solution.Score, startPenalty))
                    {
                        if (++failures != maxBlock)
                            continue;
                        finished = true;
                        break;
                    }
                    failures = 0;
                    totalMoves += moves;
                }
                if (finished)
                    break;
                if ((int)verbosity >= 1)
                    Log.Write("BlkSwpN Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("BlkSwpN. Total moves tested=" + tested.ToString() + ", totalImprovingMoves=" + totalMoves.ToString());
            CheckpointRoster(solution);
            if ((int)verbosity >= 1)
            {
                for (int k = 0; k < movesBySize.Length; k++)
                    Log.Write("BlkSwpN : BlockSize=" + (k + 1).ToString() + " Moves=" + movesBySize[k].ToString());
            }
            if ((int)verbosity >= 1)
                Log.Write("Roster.Penalty = " + solution.Score.ToString() + " (real=" + realPenalty.ToString() + ") roster.Vios = " + solution.ViolationCount.ToString());
            return totalMoves;
        }

        /// <summary>
        /// Sends a progress event at most every 100 ms unless force is set, and not at all when
        /// there is no handler. With real penalties it first folds best into bestSolution, so
        /// phases that track their own best, such as late acceptance, feed the overall best here.
        /// The handler runs on the solver's thread and receives views of the best and current
        /// rosters.
        /// </summary>
        internal void ReportProgress(string stage, ScheduleSolution current, ScheduleSolution best, bool realPenalty, double target = -1d, bool force = false)
        {
            if (progressHandler == null)
                return;
            TimeSpan sinceLast = DateTime.UtcNow.Subtract(lastProgressReport);
            if (!force && sinceLast.TotalMilliseconds < 100d)
                return;
            lastProgressReport = DateTime.UtcNow;
            if (realPenalty)
            {
                if (bestSolution == null)
                    bestSolution = best.Clone();
                else if (IsBetter(best, bestSolution))
                    bestSolution.CopyFrom(best);
            }
            double rate = 0d;
            TimeSpan elapsed = DateTime.UtcNow - startTime;
            double seconds = elapsed.TotalSeconds;
            if (seconds > 0d)
                rate = movesTested / seconds;
            // Counts here use ScheduleXmlReader.Culture, while the final report uses the invariant
            // culture.
            string message = "Best so far : " + Describe(bestSolution, true) + Environment.NewLine + Environment.NewLine + "Current iteration : " + Describe(current, realPenalty) + Environment.NewLine + Environment.NewLine + stage + Environment.NewLine + "Solutions generated : " + movesTested.ToString("#,#", ScheduleXmlReader.Culture) + Environment.NewLine + "Solutions/sec : " + rate.ToString("#,#", ScheduleXmlReader.Culture) + Environment.NewLine;
            Solution bestView = new Solution(bestSolution);
            Solution currentView = new Solution(current);
            // The views report only when the penalty is real.
            bestView.ReportEnabled = currentView.ReportEnabled = realPenalty;
            progressHandler(this, new ChangeEventArgs(this, message, bestView, currentView, elapsed, movesTested));
        }

        /// <summary>
        /// Used at checkpoints inside the search; it evaluates fully only when Recalculate's
        /// interval has passed.
        /// </summary>
        internal void CheckpointRoster(ScheduleSolution solution)
        {
            Recalculate(solution, false);
        }

        /// <summary>
        /// Runs a full Evaluate once checkInterval moves have passed since the last one, or at once
        /// when forced. After an unforced evaluation, a changed score halves the interval and an
        /// unchanged score doubles it. Example: at an interval of 100000, a changed score gives
        /// 50000, and the next unchanged check gives 100000 again.
        /// </summary>
        private void Recalculate(ScheduleSolution solution, bool force)
        {
            if (!force && movesTested - lastMovesTested < checkInterval)
                return;
            lastMovesTested = movesTested;
            double before = solution.Score;
            solution.Evaluate();
            double after = solution.Score;
            if (!force)
            {
                if (FloatComparer.AreNotEqual(after, before))
                {
                    checkInterval /= 2L;
                    // Halving 1 gives 0, so the interval is held at 1 to keep the checks running.
                    if (checkInterval == 0L)
                    {
                        checkInterval = 1L;
                        return;
                    }
                }
                else
                {
                    checkInterval *= 2L;
                }
            }
        }
    }
}
