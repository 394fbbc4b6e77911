using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rostering2;
using TriState = Rostering2.ConditionExpression.TriState;

namespace Rostering
{

    /// <summary>
    /// The VDS solver. An optional construction phase fills the roster, then rounds of the
    /// neighbourhood searches and a variable-depth search run until a round improves nothing, the
    /// penalty reaches the bound, the time limit passes or the run is stopped. Hard constraints are
    /// weighted by HardWeight while it runs. The roster passed in ends holding the best roster
    /// found, never one with a higher penalty than it started with.
    /// </summary>
    public class StandardSolver : LocalSearch, IRosterReport, IFilter
    {
        /// <summary>
        /// Most moves in one chain of the variable-depth search.
        /// </summary>
        public int MaxDepth = 300;
        /// <summary>
        /// Largest block of days the first move of a chain changes.
        /// </summary>
        public int FirstMoveBlockSize = 2;
        /// <summary>
        /// Largest block of days the later moves of a chain, and the neighbourhood searches, change.
        /// </summary>
        public int NextMovesBlockSize = 5;
        /// <summary>
        /// Stack sizes of the pattern search in phase two of the construction; Zero skips it.
        /// </summary>
        public StatusCode PhaseTwoIntensity = StatusCode.Two;
        public bool UseConstructionHeuristics = true;
        /// <summary>
        /// Lets the neighbourhood searches skip employees whose own penalty is zero.
        /// </summary>
        public bool LargeInstance;
        /// <summary>
        /// Sends progress strings to State and Changed.
        /// </summary>
        public bool doLog;
        public bool UseTimeLimit = true;
        public int TimeoutMillisecs = 30000;
        public double HardWeight = 1000000;
        public ConstraintKind ProcessType = ConstraintKind.B1V1;
        internal AccessLevel Verbosity;
        private int seed = 1;
        private bool stopped = true;
        private CancellationToken token;
        private DateTime deadline;
        private DateTime lastReport;
        private string stage = "";
        private SwapFeasibilityChecker checker;
        /// <summary>
        /// Days of each employee, by Order, that the current chain has changed.
        /// </summary>
        private bool[][] tabu;

        public event EventHandler<RosterEventArgs> Changed;

        public string Name
        {
            get { return "VDS " + VersionInfo.Version; }
        }

        public long Version
        {
            get { return EvaluationCount; }
        }

        /// <summary>
        /// The stop flag. Setting it true while a run goes on ends the run at the next check.
        /// </summary>
        public bool IsReady
        {
            get { return stopped; }
            set { stopped = value; }
        }

        public int Count
        {
            get { return seed; }
            set { seed = value; }
        }

        public IHandler State { get; set; }

        /// <summary>
        /// A reset gate pauses the run at its next check.
        /// </summary>
        public ManualResetEvent Gate { get; set; }

        public bool Active
        {
            get { return stopped || token.IsCancellationRequested; }
        }

        public void SetRandomSeed(int value)
        {
            seed = value;
        }

        public bool Matches()
        {
            if (Gate != null)
            {
                Gate.WaitOne();
            }
            return Active || UseTimeLimit && DateTime.UtcNow > deadline;
        }

        public string Build(Roster roster)
        {
            return Build(roster, 0.0);
        }

        /// <summary>
        /// The token is not handed to Task.Run, so a cancelled run still returns its summary.
        /// </summary>
        public Task<string> BuildAsync(Roster roster, CancellationToken token)
        {
            return Task.Run(() => { return Run(roster, 0.0, false, token); });
        }

        /// <summary>
        /// The run ends once the penalty is at or below bound. With improveOnly the construction
        /// phase is skipped.
        /// </summary>
        internal string Build(Roster roster, double bound, bool improveOnly = false)
        {
            return Run(roster, bound, improveOnly, CancellationToken.None);
        }

        private string Run(Roster roster, double bound, bool improveOnly, CancellationToken cancellation)
        {
            DateTime start = DateTime.UtcNow;
            deadline = start.AddMilliseconds(TimeoutMillisecs);
            lastReport = start.AddSeconds(-1);
            token = cancellation;
            stopped = false;
            random = new Random(seed);
            int relaxed = roster.problem.RelaxHardConstraints(HardWeight);
            roster.Recalculate();
            Roster initial = roster.Clone();
            if (roster.employees.Length > 0 && roster.unassignedShift > 0)
            {
                checker = new SwapFeasibilityChecker(roster.problem);
                if (UseConstructionHeuristics && !improveOnly && !Matches())
                {
                    Construct(roster);
                }
                Improve(roster, bound);
            }
            if (ELTERO.NRP.Core.Dbl.LT(initial.GetTotalPenalty(), roster.GetTotalPenalty()))
            {
                roster.CopyAssignmentsFrom(initial);
            }
            // Only a run that relaxed something restores, so a caller's own relaxation stays.
            if (relaxed > 0)
            {
                roster.problem.RestoreHardConstraints();
                roster.Recalculate();
            }
            // Recalculate leaves the hard violation counts IsFeasible reads; this counts them.
            roster.EvaluateWithDetails(false);
            StringBuilder result = new StringBuilder("Solver finished");
            if (Active)
            {
                result.AppendLine(" (stopped by user)");
            }
            else if (UseTimeLimit && DateTime.UtcNow > deadline)
            {
                result.AppendLine(" (time limit reached)");
            }
            else
            {
                result.AppendLine();
            }
            result.AppendLine("-----------------------------");
            result.AppendLine("Algorithm : " + Name);
            result.AppendLine("Time elapsed : " + (int)(DateTime.UtcNow - start).TotalSeconds + " seconds");
            result.AppendLine(roster.IsFeasible() ? "Solution feasible" : "Solution not feasible");
            result.Append("Total penalty : ");
            result.AppendLine(Calendar.Format(roster.GetTotalPenalty()));
            return result.ToString();
        }

        /// <summary>
        /// Phase one places the requested shifts and lays the patterns of unmet cover; phase two
        /// plans each row again with the pattern search.
        /// </summary>
        private void Construct(Roster roster)
        {
            stage = "Construction heuristics";
            ShiftOptimizer requests = new ShiftOptimizer(this, checker, this);
            for (int e = 0; e < roster.employees.Length && !Matches(); e++)
            {
                requests.ImproveSolution(roster.employees[e]);
            }
            // ImproveSolution leaves the employees' costs as they were.
            roster.Recalculate();
            BlockChainSearch chains = new BlockChainSearch(this, checker, this);
            chains.verbose = Verbosity >= AccessLevel.Write;
            chains.RunChain(roster);
            if (PhaseTwoIntensity != StatusCode.Zero)
            {
                RunPhaseTwo(roster);
            }
        }

        /// <summary>
        /// Each single-shift employee's row is emptied and planned again by the pattern search
        /// against the cover cost of every shift on every day, given the other rows. Fixed days and
        /// days holding a locked shift keep their shift. The new row stays only when the total
        /// penalty falls.
        /// </summary>
        private void RunPhaseTwo(Roster roster)
        {
            int days = roster.problem.DayCount;
            int off = roster.unassignedShift;
            int[] single = new int[1];
            for (int e = 0; e < roster.employees.Length && !Matches(); e++)
            {
                EmployeeSchedule schedule = roster.employees[e];
                if (schedule.Person.HasCombinationRules)
                {
                    continue;
                }
                double before = roster.GetTotalPenalty();
                int[] row = Apply(roster, schedule, 0, Fill(off, days));
                double[,] costs = new double[days, off + 1];
                TriState[] slots = new TriState[days * (off + 1)];
                for (int day = 0; day < days; day++)
                {
                    bool keep = schedule.Person.FixedDays[day] || !checker.dayIsEditable[row[day]];
                    for (int shift = 0; shift <= off; shift++)
                    {
                        bool allowed = keep ? shift == row[day] : shift == off || checker.dayIsEditable[shift] && schedule.Person.CanWorkDay(shift);
                        slots[day * (off + 1) + shift] = !allowed ? TriState.Violated : keep ? TriState.Satisfied : TriState.Undetermined;
                        if (allowed && shift != off)
                        {
                            single[0] = shift;
                            roster.ApplyAssignments(schedule, single, day);
                            costs[day, shift] = roster.ComputeDelta(single, day, schedule, false);
                            roster.ReleaseAssignments(schedule, day, single);
                        }
                    }
                }
                PatternSearcher searcher = new PatternSearcher(schedule.Person, this, PhaseTwoIntensity);
                searcher.verbose = Verbosity >= AccessLevel.Write;
                // The row's share of the penalty before it was emptied is the bound to beat.
                Individual found = searcher.Search(before - roster.GetTotalPenalty() + schedule.Cost, costs, slots, true, 1);
                int[] plan = row;
                if (found != null && found.Genes.Length > 0)
                {
                    plan = found.Genes[0].Indices;
                }
                Apply(roster, schedule, 0, plan);
                if (plan != row && !ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), before))
                {
                    Apply(roster, schedule, 0, row);
                }
            }
        }

        private void Improve(Roster roster, double bound)
        {
            bool verbose = Verbosity >= AccessLevel.Write;
            SwapShiftsSearchFiltered shifts = new SwapShiftsSearchFiltered(this, checker, this);
            shifts.maxBlockSize = NextMovesBlockSize;
            shifts.skipZeroPenalty = LargeInstance;
            shifts.verbose = verbose;
            SwapShiftsSearch combinedShifts = new SwapShiftsSearch(this, checker, this);
            combinedShifts.maxBlockSize = NextMovesBlockSize;
            combinedShifts.skipZeroPenalty = LargeInstance;
            combinedShifts.verbose = verbose;
            SwapOptimizer swaps = new SwapOptimizer(this, checker, this);
            swaps.maxBlockSize = NextMovesBlockSize;
            swaps.verboseLogging = verbose;
            CombinedSwapOptimizer combinedSwaps = new CombinedSwapOptimizer(this, checker, this);
            combinedSwaps.maxBlockSize = NextMovesBlockSize;
            combinedSwaps.verboseLogging = verbose;
            BlockSwapSearch blocks = new BlockSwapSearch(this, checker, this);
            blocks.maxBlockSize = NextMovesBlockSize;
            blocks.skipZeroPenaltyShifts = LargeInstance;
            blocks.verbose = verbose;
            ShiftSwapSearch patterns = new ShiftSwapSearch(this, checker, this);
            patterns.skipZeroPenaltyShifts = LargeInstance;
            patterns.verbose = verbose;
            ShiftOptimizer singles = new ShiftOptimizer(this, checker, this);
            bool improved = true;
            while (improved && !Matches() && !ELTERO.NRP.Core.Dbl.LE(roster.GetTotalPenalty(), bound))
            {
                double before = roster.GetTotalPenalty();
                stage = "Local search";
                shifts.RunOnScheduleFiltered(roster, stage, verbose);
                swaps.ImproveSimple(roster, stage, true);
                // Employees working several shifts a day have their own searches.
                if (checker.anyEmployeeFlagged)
                {
                    combinedShifts.RunOnSchedule(roster, stage, verbose);
                    combinedSwaps.Improve(roster, stage, true);
                }
                blocks.RunBlockSearch(roster, stage, verbose);
                patterns.RunHeuristic(roster);
                for (int e = 0; e < roster.employees.Length && !Matches(); e++)
                {
                    singles.OptimizeBlocks(roster.employees[e]);
                }
                stage = "Variable-depth search";
                RunVariableDepthSearch(roster);
                improved = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), before);
            }
        }

        /// <summary>
        /// Every block of 1 to FirstMoveBlockSize days of every single-shift employee is tried
        /// with every other shift, or none, as the first move of a chain.
        /// </summary>
        private void RunVariableDepthSearch(Roster roster)
        {
            int days = roster.problem.DayCount;
            tabu = new bool[roster.employees.Length][];
            for (int e = 0; e < tabu.Length; e++)
            {
                tabu[e] = new bool[days];
            }
            for (int blockSize = 1; blockSize <= FirstMoveBlockSize && blockSize <= days; blockSize++)
            {
                for (int e = 0; e < roster.employees.Length; e++)
                {
                    EmployeeSchedule schedule = roster.employees[e];
                    if (schedule.Person.HasCombinationRules)
                    {
                        continue;
                    }
                    for (int day = 0; day + blockSize <= days; day++)
                    {
                        if (Matches())
                        {
                            return;
                        }
                        Recalculate(stage, roster, false);
                        for (int shift = 0; shift <= roster.unassignedShift; shift++)
                        {
                            if (CanMove(schedule, day, blockSize, shift) && TryChain(roster, new Move(schedule, day, Fill(shift, blockSize))))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first move is kept when it lowers the penalty. When it lowers only the cover and
        /// rule part, or only the employees' part, further moves follow: each the best move of 1 to
        /// NextMovesBlockSize days on the same employee anywhere, or on another employee over the
        /// days the last move changed, leaving alone every day the chain has changed. The chain is
        /// kept as soon as the penalty falls below its start, and undone whole when it reaches
        /// MaxDepth moves or finds no move.
        /// </summary>
        private bool TryChain(Roster roster, Move first)
        {
            double start = roster.GetTotalPenalty();
            double startRules = roster.rulePenalty;
            double startEmployees = roster.totalPenalty;
            List<Move> undo = new List<Move>();
            Move move = first;
            undo.Add(new Move(move.Schedule, move.Day, Apply(roster, move.Schedule, move.Day, move.Shifts)));
            MarkTabu(move, true);
            bool improved = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), start);
            if (!improved && (ELTERO.NRP.Core.Dbl.LT(roster.rulePenalty, startRules) || ELTERO.NRP.Core.Dbl.LT(roster.totalPenalty, startEmployees)))
            {
                while (!improved && undo.Count < MaxDepth && !Matches())
                {
                    move = FindNextMove(roster, move);
                    if (move == null)
                    {
                        break;
                    }
                    undo.Add(new Move(move.Schedule, move.Day, Apply(roster, move.Schedule, move.Day, move.Shifts)));
                    MarkTabu(move, true);
                    improved = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), start);
                }
            }
            for (int k = undo.Count - 1; k >= 0; k--)
            {
                MarkTabu(undo[k], false);
                if (!improved)
                {
                    Apply(roster, undo[k].Schedule, undo[k].Day, undo[k].Shifts);
                }
            }
            return improved;
        }

        private Move FindNextMove(Roster roster, Move last)
        {
            int days = roster.problem.DayCount;
            Move best = null;
            double bestPenalty = double.MaxValue;
            for (int e = 0; e < roster.employees.Length; e++)
            {
                EmployeeSchedule schedule = roster.employees[e];
                if (schedule.Person.HasCombinationRules)
                {
                    continue;
                }
                for (int blockSize = 1; blockSize <= NextMovesBlockSize && blockSize <= days; blockSize++)
                {
                    int first = 0;
                    int end = days - blockSize;
                    if (schedule != last.Schedule)
                    {
                        first = Math.Max(0, last.Day - blockSize + 1);
                        end = Math.Min(end, last.Day + last.Shifts.Length - 1);
                    }
                    for (int day = first; day <= end; day++)
                    {
                        for (int shift = 0; shift <= roster.unassignedShift; shift++)
                        {
                            if (!CanMove(schedule, day, blockSize, shift))
                            {
                                continue;
                            }
                            int[] shifts = Fill(shift, blockSize);
                            int[] old = Apply(roster, schedule, day, shifts);
                            double penalty = roster.GetTotalPenalty();
                            Apply(roster, schedule, day, old);
                            if (ELTERO.NRP.Core.Dbl.LT(penalty, bestPenalty))
                            {
                                bestPenalty = penalty;
                                best = new Move(schedule, day, shifts);
                            }
                        }
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// A block may take the shift when the shift is editable and workable, or is none, no day
        /// of the block is fixed, tabu or holds a locked shift, and its first and last day hold
        /// another shift (otherwise a shorter block makes the same change).
        /// </summary>
        private bool CanMove(EmployeeSchedule schedule, int day, int length, int shift)
        {
            if (!checker.dayIsEditable[shift] || shift != schedule.Context.unassignedShift && !schedule.Person.CanWorkDay(shift))
            {
                return false;
            }
            if (schedule.Assignments[day] == shift || schedule.Assignments[day + length - 1] == shift)
            {
                return false;
            }
            for (int offset = 0; offset < length; offset++)
            {
                if (schedule.Person.FixedDays[day + offset] || tabu[schedule.Order][day + offset] || !checker.dayIsEditable[schedule.Assignments[day + offset]])
                {
                    return false;
                }
            }
            return true;
        }

        private void MarkTabu(Move move, bool value)
        {
            for (int offset = 0; offset < move.Shifts.Length; offset++)
            {
                tabu[move.Schedule.Order][move.Day + offset] = value;
            }
        }

        /// <summary>
        /// Puts shifts on the schedule from day on, with the rule and cover part and the
        /// employee's cost kept up to date, and returns the shifts it replaced.
        /// </summary>
        private int[] Apply(Roster roster, EmployeeSchedule schedule, int day, int[] shifts)
        {
            int[] old = new int[shifts.Length];
            Array.Copy(schedule.Assignments, day, old, 0, old.Length);
            roster.ReleaseAssignments(schedule, day, old);
            roster.rulePenalty += roster.ComputeDelta(old, day, schedule, true);
            roster.ApplyAssignments(schedule, shifts, day);
            roster.rulePenalty += roster.ComputeDelta(shifts, day, schedule, true);
            schedule.ApplyScore(day, day + shifts.Length - 1, true);
            EvaluationCount = EvaluationCount + 1;
            return old;
        }

        private static int[] Fill(int shift, int length)
        {
            int[] shifts = new int[length];
            for (int k = 0; k < length; k++)
            {
                shifts[k] = shift;
            }
            return shifts;
        }

        /// <summary>
        /// Called by the searches before each block size: keeps the penalty in step with a full
        /// recalculation and reports progress.
        /// </summary>
        internal override void Recalculate(string caption, Roster roster, bool verbose, double limit = -1, bool force = false)
        {
            AdaptStep(roster, force);
            if (verbose && Verbosity >= AccessLevel.Read)
            {
                ConsoleWriter.WriteLine(caption + " : roster.Penalty = " + roster.GetTotalPenalty());
            }
            if (!doLog || State == null && Changed == null)
            {
                return;
            }
            // Reports within 100 ms of the last one are dropped unless forced.
            if (!force && (DateTime.UtcNow - lastReport).TotalMilliseconds < 100.0)
            {
                return;
            }
            lastReport = DateTime.UtcNow;
            string text = "Stage : " + caption + Environment.NewLine + "Penalty : " + Calendar.Format(roster.GetTotalPenalty()) + Environment.NewLine + "Moves tested : " + EvaluationCount + Environment.NewLine;
            if (State != null)
            {
                State.Handle(text, roster);
            }
            EventHandler<RosterEventArgs> changed = Changed;
            if (changed != null)
            {
                changed(this, new RosterEventArgs(text, roster));
            }
        }

        /// <summary>
        /// The kind of run the viewer asks for; it sets B1V1.
        /// </summary>
        public enum ConstraintKind
        {
            B1V1
        }

        private class Move
        {
            internal EmployeeSchedule Schedule;
            internal int Day;
            internal int[] Shifts;

            internal Move(EmployeeSchedule schedule, int day, int[] shifts)
            {
                Schedule = schedule;
                Day = day;
                Shifts = shifts;
            }
        }
    }
}
