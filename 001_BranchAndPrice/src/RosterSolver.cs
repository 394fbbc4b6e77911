using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using A;
using a;

namespace BranchAndPrice
{
    /// <summary>
    /// Local search builds the initial roster, then branch-and-price over day windows tightens it.
    /// Within one B&amp;P run UpperBound only decreases and RelaxationBound only rises.
    /// </summary>
    public class RosterSolver : SolverBase, ISolver, IProgressListener
    {
        internal bool UseRounding = true;
        internal bool UseLocalSearch = true;
        internal bool UseInitialHeuristic = true;
        internal bool UseDiving = true;
        internal bool ImproveBest = true;
        public bool UseTimeLimit = true;
        public int TimeLimitMs = 30000;
        public double Granularity = 1000.0;
        internal int LocalImprovements;
        internal CoverMode solveMode;
        private DateTime deadline;
        private PatternModel workingRoster;
        private int seed = 1;
        private bool stopped = true;
        public bool UseClockSeed;
        internal double LowerBound;
        private DateTime startTime;
        private PatternModel bestRoster;
        private string stageText = "";
        private string statusText = "";
        internal int ColumnLimit = 10;
        private LocalSearchEngine localSearch;
        private TimeLimit improvementTimer;
        internal int PivotLimit = 4;
        private IProgressListener listener;
        private double improvementInterval = 2.0;
        private ManualResetEvent pauseEvent;
        public event EventHandler<ProgressEventArgs> ProgressChanged;
        internal VerbosityLevel Verbosity;
        private ColumnGenerationSolver columnGeneration;
        private DateTime lastReportTime;
        internal const string Version = "0.5";
        private double lastImprovedPenalty = double.MaxValue;
        private bool multipleShiftsPerDay;
        internal double RelaxationBound;
        internal double UpperBound;

        public RosterSolver()
        {
        }

        /// <summary>
        /// Setting true selects Low, so a higher level set through Verbosity is lost.
        /// </summary>
        public bool Verbose
        {
            get { return Verbosity != VerbosityLevel.None; }
            set { Verbosity = value ? VerbosityLevel.Low : VerbosityLevel.None; }
        }

        public bool Stopped
        {
            get { return stopped; }
            // Forwarded to the local search engine, so a running local search sees it too.
            set
            {
                stopped = value;
                if (localSearch != null)
                {
                    localSearch.A(value);
                }
            }
        }

        public bool IsStopped
        {
            get { return stopped; }
        }

        public string Summary
        {
            get
            {
                StringBuilder summary = new StringBuilder(Version + ", P4=" + Granularity);
                if (UseTimeLimit)
                {
                    summary.Append(", P0=On ");
                }
                return summary.ToString();
            }
        }

        public long Steps
        {
            get { return 0L; }
        }

        public int Seed
        {
            get { return seed; }
            set { seed = value; }
        }

        public IProgressListener Listener
        {
            get { return listener; }
            set { listener = value; }
        }

        public ManualResetEvent PauseEvent
        {
            get { return pauseEvent; }
            set { pauseEvent = value; }
        }

        public Task<string> SolveAsync(PatternModel roster, CancellationToken token)
        {
            return this.SolveAsync(roster, 0.0, token);
        }

        public Task<string> SolveAsync(PatternModel roster, double bound, CancellationToken token)
        {
            // Cancellation goes through the Stopped property, so the local search engine is told
            // as well.
            token.Register(() => { Stopped = true; });
            return Task.Run(() => { return Solve(roster, bound); });
        }

        public string Solve(PatternModel roster)
        {
            return Solve(roster, 0.0);
        }

        public string Solve(PatternModel roster, double bound)
        {
            startTime = DateTime.UtcNow;
            if (UseTimeLimit)
            {
                deadline = DateTime.UtcNow.AddMilliseconds(TimeLimitMs);
            }
            // Set one second in the past, so the first throttled report passes the 100 ms gate.
            lastReportTime = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 1));
            improvementTimer = new TimeLimit();
            LowerBound = 0.0;
            Problem problem = roster.Dw;
            RelaxationBound = 0.0;
            stopped = false;
            stageText = "Current stage: Building initial solution";
            LocalImprovements = 0;
            bestRoster = null;
            multipleShiftsPerDay = false;
            for (int k = 0; k < problem.a(); k++)
            {
                if (problem.A(k).A())
                {
                    multipleShiftsPerDay = true;
                    break;
                }
            }
            // An empty employee list, or a zero from Dw.A(), returns before any mode, seed or
            // engine is set up.
            if (roster.DX.Length == 0 || roster.Dw.A() == 0)
            {
                OnFinished();
                return "Optimal solution found.";
            }
            // The mode decides how bounds are used. With None, the relaxation value never becomes
            // the lower bound, ImproveUpperBound leaves UpperBound alone, and no lower bound is
            // printed.
            if (ColumnGenerationSolver2.FindMultipleShiftViolations(problem).Count > 0)
            {
                solveMode = CoverMode.None;
            }
            else if (ColumnGenerationSolver2.FindUnsupportedConstraints(problem).Count > 0)
            {
                solveMode = CoverMode.Partial;
            }
            else
            {
                solveMode = CoverMode.Full;
            }
            if (UseClockSeed)
            {
                // In the default unchecked context the cast keeps the low 32 bits of the tick
                // count, so the seed can be negative.
                seed = (int)DateTime.UtcNow.Ticks;
            }
            localSearch = new LocalSearchEngine();
            localSearch.GD = true;
            localSearch.Gf = true;
            localSearch.GI = SolverMode.ac;
            localSearch.GG = 300;
            localSearch.GH = 2;
            localSearch.Gg = 5;
            localSearch.GE = false;
            localSearch.A(seed);
            localSearch.Gd = Verbosity;
            localSearch.Ge = UseTimeLimit;
            localSearch.Gh = Granularity;
            if (UseTimeLimit)
            {
                localSearch.GF = (int)(deadline.Subtract(DateTime.UtcNow).TotalMilliseconds);
            }
            localSearch.A(this);
            if (UseInitialHeuristic)
            {
                localSearch.A(roster, bound);
            }
            if (UseLocalSearch)
            {
                RunLocalSearch(roster, bound);
            }
            // Captured before the search. A positive count makes the summary re-check feasibility
            // at the end.
            int relaxedConstraints = roster.Dw.D(Granularity);
            roster.c();
            // B&P runs only while the penalty is still above bound. Reaching bound means nothing
            // better is sought.
            if (!stopped && !IsTimeUp() && !ELTERO.NRP.Core.Dbl.LE(roster.b(), bound))
            {
                workingRoster = new PatternModel(roster.Dw);
                // bestRoster must be set here, because the window search and the cell building
                // read the problem and assignments from it.
                bestRoster = roster.a();
                Report("Starting B&P...", roster, false, true);
                stageText = "Current stage: B&P";
                RunBranchAndPrice(roster);
                if (solveMode != CoverMode.None)
                {
                    // Raising bound to the relaxation value lets the check below skip the final
                    // improvement once the penalty reaches it. It also lets the summary call such
                    // a roster optimal.
                    LowerBound = RelaxationBound;
                    if (LowerBound > bound)
                    {
                        bound = LowerBound;
                    }
                }
                if (!stopped && !IsTimeUp() && !ELTERO.NRP.Core.Dbl.LE(roster.b(), bound))
                {
                    stageText = "Current stage: Attempting to improve best found";
                    if (ImproveBest)
                    {
                        localSearch.GD = false;
                        localSearch.Gf = false;
                        if (UseTimeLimit)
                        {
                            // The local search gets only the time left before the deadline.
                            localSearch.GF = (int)(deadline.Subtract(DateTime.UtcNow).TotalMilliseconds);
                        }
                        // The final local search starts from whichever of roster and bestRoster
                        // has the lower penalty.
                        if (roster.b() > bestRoster.b())
                        {
                            roster.A(bestRoster);
                        }
                        localSearch.A(roster, bound);
                    }
                }
            }
            if (Verbosity >= VerbosityLevel.Low)
            {
                Console.WriteLine("Search finished. Roster.Penalty = " + roster.b());
            }
            StringBuilder result = new StringBuilder("Solver finished");
            if (stopped)
            {
                result.AppendLine(" (stopped by user)");
            }
            else if (IsTimeUp())
            {
                result.AppendLine(" (time limit reached)");
            }
            else
            {
                result.AppendLine();
            }
            result.AppendLine("-----------------------------");
            if (solveMode != CoverMode.None && LowerBound > 0.0)
            {
                result.AppendLine("Lower bound: " + LowerBound);
            }
            // bound is either the caller's value or the raised lower bound, so an equal penalty is
            // reported as optimal.
            if (ELTERO.NRP.Core.Dbl.EQ(roster.b(), bound))
            {
                result.AppendLine("Solution is optimal");
            }
            else
            {
                result.AppendLine("Relaxed total penalty : " + Problem.a(roster.b()));
            }
            TimeSpan elapsed = DateTime.UtcNow - startTime;
            result.Append("Time elapsed : ");
            if (elapsed.Days != 0)
            {
                result.Append(elapsed.Days + " days, ");
            }
            if (elapsed.Hours != 0)
            {
                result.Append(elapsed.Hours + " hours, ");
            }
            if (elapsed.Minutes != 0)
            {
                result.Append(elapsed.Minutes + " minutes, ");
            }
            // Seconds are always printed, larger units only when non-zero. Example: 1 h 0 min 5 s
            // prints "1 hours, 5 seconds".
            result.Append(elapsed.Seconds + " seconds" + Environment.NewLine);
            result.AppendLine();
            if (relaxedConstraints > 0)
            {
                roster.Dw.I();
                roster.A(false);
                if (roster.F())
                {
                    result.AppendLine("Solution feasible");
                }
                else
                {
                    result.AppendLine("Solution not feasible");
                }
            }
            else
            {
                result.AppendLine("Solution feasible");
            }
            result.Append("Total penalty : ");
            result.AppendLine(Problem.a(roster.b()));
            OnFinished();
            return result.ToString();
        }

        private string RunBranchAndPrice(PatternModel roster)
        {
            // The repair runs first, so UpperBound and lastImprovedPenalty start from the repaired
            // penalty.
            if (multipleShiftsPerDay)
            {
                RepairMultipleShifts(roster);
            }
            UpperBound = roster.b();
            RelaxationBound = 0.0;
            // Because it matches the start penalty, ImproveUpperBound acts only on strictly better
            // rosters.
            lastImprovedPenalty = roster.b();
            columnGeneration = new ColumnGenerationSolver(roster, this, null, false, false);
            // Starts the periodic rounding and improvement driven from IsSearchComplete.
            improvementTimer.Start(improvementInterval);
            if (UseDiving)
            {
                SolveWindows();
            }
            else
            {
                SolveFullHorizon();
            }
            // The best roster is copied back only when its penalty is strictly lower.
            if (ELTERO.NRP.Core.Dbl.LT(bestRoster.b(), roster.b()))
            {
                roster.A(bestRoster);
            }
            if (columnGeneration != null)
            {
                columnGeneration.Dispose();
            }
            return "Best solution =" + bestRoster.b();
        }

        internal void RunLocalSearch(PatternModel roster, double bound = 0.0)
        {
            roster.e();
            localSearch.A(roster, bound, true);
        }

        private void OnFinished()
        {
        }

        /// <summary>
        /// Always false when UseTimeLimit is off.
        /// </summary>
        private bool IsTimeUp()
        {
            return UseTimeLimit && DateTime.UtcNow > deadline;
        }

        /// <summary>
        /// Polled throughout the search. Returns true on stop or timeout. Otherwise, each time the
        /// improvement timer expires, it rounds the current LP solution into workingRoster and
        /// tries to improve the upper bound. It reports completion once the upper bound meets
        /// RelaxationBound.
        /// </summary>
        public bool IsSearchComplete()
        {
            ReportStatus();
            if (stopped || IsTimeUp())
            {
                return true;
            }
            if (improvementTimer == null || !improvementTimer.IsExpired())
            {
                return false;
            }
            if (UseLocalSearch)
            {
                RoundSolution(workingRoster);
            }
            ImproveUpperBound(workingRoster);
            if (ELTERO.NRP.Core.Dbl.EQ(UpperBound, RelaxationBound))
            {
                return true;
            }
            return IsTimeUp();
        }

        internal void WaitIfPaused()
        {
            if (pauseEvent != null)
            {
                pauseEvent.WaitOne();
            }
        }

        public void Report(string message, PatternModel roster)
        {
            Report(message, roster, true, false);
        }

        private void ReportStatus()
        {
            Report(statusText, bestRoster, false, false);
        }

        /// <summary>
        /// Does nothing when there is no listener and no event subscriber. Unless force is set,
        /// calls within 100 ms of the last one are dropped. This method also keeps bestRoster at
        /// the lowest penalty seen, so that update happens only for reports that get through.
        /// </summary>
        private void Report(string message, PatternModel roster, bool stageFirst, bool force)
        {
            if (listener == null && ProgressChanged == null)
            {
                return;
            }
            if (!force)
            {
                TimeSpan sinceLast = DateTime.UtcNow.Subtract(lastReportTime);
                if (sinceLast.TotalMilliseconds < 100.0)
                {
                    return;
                }
            }
            lastReportTime = DateTime.UtcNow;
            if (bestRoster == null)
            {
                bestRoster = roster.a();
            }
            else if (ELTERO.NRP.Core.Dbl.LT(roster.b(), bestRoster.b()))
            {
                bestRoster.A(roster);
            }
            string boundText = solveMode != CoverMode.None && LowerBound > 0.0 ? "Lower bound: " + LowerBound + Environment.NewLine : "";
            string text;
            if (!stageFirst)
            {
                text = "Best so far: " + bestRoster.b().ToString("G", NumberFormats.Fx) + Environment.NewLine + Environment.NewLine + boundText + stageText + Environment.NewLine + message + Environment.NewLine;
            }
            else
            {
                text = stageText + Environment.NewLine + boundText + Environment.NewLine + message + Environment.NewLine;
            }
            if (listener != null)
            {
                listener.Report(text, bestRoster);
            }
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressEventArgs(text, bestRoster));
            }
        }

        private void ImproveUpperBound(PatternModel roster)
        {
            // While the timer is stopped, IsExpired is false, so a nested IsSearchComplete returns
            // early instead of re-entering here. The timer is restarted at the end.
            improvementTimer.Stop();
            if (Verbosity >= VerbosityLevel.Medium)
            {
                Console.WriteLine("Attempting to improve UB=" + roster.b() + " (bestRoster.Penalty=" + bestRoster.b() + ")");
            }
            // Only a roster strictly better than the last one handled here is processed. Otherwise
            // the interval grows.
            if (ELTERO.NRP.Core.Dbl.LT(roster.b(), lastImprovedPenalty))
            {
                lastImprovedPenalty = roster.b();
                if (UseLocalSearch)
                {
                    RunLocalSearch(roster, 0.0);
                    if (ELTERO.NRP.Core.Dbl.LT(roster.b(), lastImprovedPenalty))
                    {
                        // lastImprovedPenalty was just set to the rounded penalty, so this counts
                        // only gains made by the local search itself.
                        LocalImprovements++;
                    }
                }
                if (Verbosity >= VerbosityLevel.Medium)
                {
                    Console.WriteLine("After local search, pen = " + roster.b());
                }
                // With CoverMode.None the upper bound is left unchanged.
                if (solveMode != CoverMode.None && ELTERO.NRP.Core.Dbl.LT(roster.b(), UpperBound))
                {
                    UpperBound = roster.b();
                }
                if (ELTERO.NRP.Core.Dbl.LT(roster.b(), bestRoster.b()))
                {
                    bestRoster.A(roster);
                    ReportStatus();
                    if (multipleShiftsPerDay)
                    {
                        RepairMultipleShifts(roster);
                        if (ELTERO.NRP.Core.Dbl.LT(roster.b(), UpperBound))
                        {
                            UpperBound = roster.b();
                        }
                    }
                    // The patterns of the new best roster are offered to the master problem as
                    // columns.
                    columnGeneration.AddPatternColumns(roster);
                }
                // The interval, in seconds, stays within 2 to 10. Each improvement shortens it by
                // 1 and each miss lengthens it by 1. Example: 2, then two misses give 4, then one
                // improvement gives 3.
                improvementInterval = Math.Max(improvementInterval - 1.0, 2.0);
            }
            else
            {
                improvementInterval = Math.Min(improvementInterval + 1.0, 10.0);
            }
            improvementTimer.Start(improvementInterval);
        }

        /// <summary>
        /// Builds an integer roster from the LP. For each employee row the column with the largest
        /// positive value wins, and ties go to the lower cost.
        /// </summary>
        private void RoundSolution(PatternModel roster)
        {
            roster.C();
            if (multipleShiftsPerDay)
            {
                roster.A();
            }
            Column column = columnGeneration.listHead.Next;
            // LP values are read from artificialColumnStart onward, in the same order as the
            // column list.
            int index = columnGeneration.artificialColumnStart;
            double[] values = columnGeneration.A();
            RoundingCandidate[] best = new RoundingCandidate[roster.Dx.Length];
            for (; column != null; column = column.Next)
            {
                double value = values[index];
                if (ELTERO.NRP.Core.Dbl.GT(value, 0.0))
                {
                    RoundingCandidate current = best[column.ShiftType];
                    if (current == null || ELTERO.NRP.Core.Dbl.GT(value, current.Value) || ELTERO.NRP.Core.Dbl.EQ(value, current.Value) && ELTERO.NRP.Core.Dbl.LT(column.Cost, current.Column.Cost))
                    {
                        best[column.ShiftType] = new RoundingCandidate(column, value);
                    }
                }
                index++;
            }
            int shiftCount = roster.Dw.A();
            // A one-element buffer is reused for every single-shift assignment.
            int[] shifts = new int[1];
            for (int e = 0; e < best.Length; e++)
            {
                RoundingCandidate candidate = best[e];
                if (candidate != null)
                {
                    Employee employee = roster.Dx[e];
                    int[] pattern = candidate.Column.ShiftIndices;
                    for (int day = 0; day < pattern.Length; day++)
                    {
                        int shift = pattern[day];
                        if (!multipleShiftsPerDay || !employee.a(day, shift))
                        {
                            // The off slot (index shiftCount) and any other out-of-range entry
                            // assign nothing.
                            if (shift >= 0 && shift < shiftCount)
                            {
                                shifts[0] = shift;
                                roster.A(employee, shifts, day);
                            }
                        }
                    }
                    if (UseRounding)
                    {
                        bool hasMultiple = false;
                        if (multipleShiftsPerDay)
                        {
                            for (int day = 0; day < roster.Dw.dl; day++)
                            {
                                if (employee.b(day) > 1)
                                {
                                    hasMultiple = true;
                                    break;
                                }
                            }
                        }
                        // The cost check is skipped when the employee holds more than one shift on
                        // some day. Otherwise the recomputed cost should match the column's cost,
                        // and a mismatch is only logged.
                        if (!hasMultiple)
                        {
                            employee.B();
                            if (ELTERO.NRP.Core.Dbl.NE(employee.cd, candidate.Column.Cost))
                            {
                                Console.WriteLine("Warn @RoundHeu() (" + employee.cd + "," + candidate.Column.Cost + ")");
                            }
                        }
                    }
                }
            }
            roster.c();
        }

        /// <summary>
        /// Records the LP value as a new upper bound, writes the solution into workingRoster and
        /// tries to improve it. Returns true when the value equals target, meaning this window
        /// reached its root bound.
        /// </summary>
        private bool OnNewUpperBound(double target)
        {
            double value = columnGeneration.GetObjectiveValue();
            bool optimal = ELTERO.NRP.Core.Dbl.EQ(value, target);
            if (Verbosity >= VerbosityLevel.Low)
            {
                Console.WriteLine("Found new UB : " + value);
            }
            if (ELTERO.NRP.Core.Dbl.LT(value, UpperBound))
            {
                UpperBound = value;
            }
            columnGeneration.ApplySolution(workingRoster, UseRounding && solveMode == CoverMode.Full);
            // In Full mode with rounding, the applied roster's penalty should equal the LP value.
            // A mismatch is only logged.
            if (UseRounding && solveMode == CoverMode.Full && ELTERO.NRP.Core.Dbl.NE(workingRoster.b(), value))
            {
                Console.WriteLine("Warn: @NewUB() 1:");
            }
            if (multipleShiftsPerDay)
            {
                workingRoster.A();
                workingRoster.c();
            }
            ImproveUpperBound(workingRoster);
            return optimal;
        }

        private void SolveFullHorizon()
        {
            CellState[][] cells = BuildCellStates(bestRoster);
            SolveWindow(cells, true);
        }

        private void SolveWindows()
        {
            Problem problem = bestRoster.Dw;
            int days = problem.dl;
            bool[][] fixedDays = new bool[problem.a()][];
            bool[][] offDays = new bool[problem.a()][];
            bool[][] fixedShifts = new bool[problem.a()][];
            // Snapshot of each employee's fixed-day, off-day and fixed-shift flags, keyed by
            // constraint.cU rather than by position in Dx. FixDays overwrites these flags for
            // every window, and they are copied back after each one.
            for (int e = 0; e < bestRoster.Dx.Length; e++)
            {
                Constraint constraint = bestRoster.Dx[e].cC;
                fixedDays[constraint.cU] = new bool[constraint.cl.Length];
                Array.Copy(constraint.cl, fixedDays[constraint.cU], constraint.cl.Length);
                offDays[constraint.cU] = new bool[constraint.cM.Length];
                Array.Copy(constraint.cM, offDays[constraint.cU], constraint.cM.Length);
                fixedShifts[constraint.cU] = new bool[constraint.cm.Length];
                Array.Copy(constraint.cm, fixedShifts[constraint.cU], constraint.cm.Length);
            }
            int initialSize = 3;
            int step = 1;
            int sizeStep = 2;
            int horizon = days;
            int size = initialSize;
            int maxSize = Math.Min(horizon, days);
            if (size > maxSize)
            {
                size = maxSize;
            }
            int lastImproved = -1;
            while (true)
            {
                // Only a window that covers every day may raise RelaxationBound. Smaller windows
                // are solved with the other days fixed to the best roster, so their relaxation
                // value is not a bound for the whole problem.
                bool isFull = size == days;
                bool sweepExhausted = false;
                for (int start = 0; start + size <= days; start += step)
                {
                    // Days outside [start, start + size) are pinned to the best roster's
                    // assignments, so only the window's days stay free in the cell grid.
                    FixDays(0, start, bestRoster);
                    FixDays(start + size, days, bestRoster);
                    double penaltyBefore = bestRoster.b();
                    CellState[][] cells = BuildCellStates(bestRoster);
                    stageText = "Window: start=" + start + " size=" + size + ", UB = " + bestRoster.b();
                    if (Verbosity >= VerbosityLevel.Medium)
                    {
                        Console.WriteLine("Starting window Start=" + start + " window=" + size + " BestUB = " + bestRoster.b());
                    }
                    SolveWindow(cells, isFull);
                    if (Verbosity >= VerbosityLevel.Medium)
                    {
                        Console.WriteLine("Finished window Start=" + start + " window=" + size + " BestUB = " + bestRoster.b());
                    }
                    // The snapshot is restored before any early return, so the flags left behind
                    // always match those taken at entry.
                    for (int e = 0; e < bestRoster.Dx.Length; e++)
                    {
                        Constraint constraint = bestRoster.Dx[e].cC;
                        Array.Copy(fixedDays[constraint.cU], constraint.cl, constraint.cl.Length);
                        Array.Copy(offDays[constraint.cU], constraint.cM, constraint.cM.Length);
                        Array.Copy(fixedShifts[constraint.cU], constraint.cm, constraint.cm.Length);
                    }
                    if (IsStopped || ELTERO.NRP.Core.Dbl.EQ(UpperBound, RelaxationBound) || IsSearchComplete())
                    {
                        return;
                    }
                    // A window counts as improving when the best penalty dropped while it ran.
                    // Coming back to the start of the last improving window without a gain means a
                    // full cycle at this size found nothing, so the sweep ends.
                    if (ELTERO.NRP.Core.Dbl.LT(bestRoster.b(), penaltyBefore))
                    {
                        lastImproved = start;
                    }
                    else if (start == lastImproved)
                    {
                        sweepExhausted = true;
                        break;
                    }
                }
                // A sweep that improved somewhere is repeated at the same size. Only a sweep with
                // no improvement lets the window grow. Example with 7 days: sizes 3, 5 and 7, with
                // 5, 3 and 1 start positions.
                if (!sweepExhausted && lastImproved >= 0)
                {
                    continue;
                }
                if (size == maxSize)
                {
                    break;
                }
                size += sizeStep;
                if (size > maxSize)
                {
                    size = maxSize;
                }
                lastImproved = -1;
            }
        }

        /// <summary>
        /// For days in [from, to), marks each day fixed and flags every shift the employee works in
        /// cm at day * shiftCount + shift. A day with no worked shift is marked off.
        /// </summary>
        private void FixDays(int from, int to, PatternModel roster)
        {
            int shiftCount = roster.Dw.A();
            for (int e = 0; e < roster.Dx.Length; e++)
            {
                Employee employee = roster.Dx[e];
                for (int day = from; day < to; day++)
                {
                    employee.cC.cl[day] = true;
                    int dayStart = day * shiftCount;
                    bool isOff = true;
                    if (!employee.cC.A())
                    {
                        int shift = employee.Cy[day];
                        // A value equal to roster.DO leaves the day off.
                        if (shift != roster.DO)
                        {
                            isOff = false;
                            employee.cC.cm[dayStart + shift] = true;
                        }
                    }
                    else
                    {
                        for (int s = 0; s < shiftCount; s++)
                        {
                            if (employee.CZ[dayStart + s])
                            {
                                isOff = false;
                                employee.cC.cm[dayStart + s] = true;
                            }
                        }
                    }
                    employee.cC.cM[day] = isOff;
                }
            }
        }

        private SearchResult.Status SolveWindow(CellState[][] cells, bool updateBound)
        {
            // The root node has depth 0. The branching routines build their own nodes starting at
            // depth 1.
            ScaledGrid node = new ScaledGrid(RelaxationBound, cells, 0);
            if (Verbosity >= VerbosityLevel.Medium)
            {
                Console.WriteLine("Solving root node... ");
            }
            statusText = "Solving window... ";
            ReportStatus();
            bool solved = columnGeneration.SolveMasterProblem(RelaxationBound, node, ColumnLimit, PivotLimit, true);
            if (!solved)
            {
                return SearchResult.Status.Infeasible;
            }
            if (IsStopped || IsSearchComplete())
            {
                return SearchResult.Status.Stopped;
            }
            if (Verbosity >= VerbosityLevel.Medium)
            {
                Console.WriteLine("Root node solved (LB) (cols gen'd=" + columnGeneration.columnsGenerated + "): ObjValue: " + columnGeneration.GetObjectiveValue());
            }
            double rootValue;
            if (solved)
            {
                rootValue = columnGeneration.GetObjectiveValue();
                node.Scale = rootValue;
                if (updateBound && rootValue > RelaxationBound)
                {
                    RelaxationBound = rootValue;
                }
            }
            else
            {
                rootValue = RelaxationBound;
            }
            if (columnGeneration.IsIntegral() && OnNewUpperBound(rootValue))
            {
                return SearchResult.Status.Completed;
            }
            // Short-circuit: OnNewUpperBound runs only when branching ended integral. It yields
            // Completed only when that value equals the root objective; otherwise the next
            // strategy is tried.
            if (BranchOnCells(rootValue, CopyCells(cells), 1) && OnNewUpperBound(rootValue))
            {
                return SearchResult.Status.Completed;
            }
            if (IsStopped || IsSearchComplete())
            {
                return SearchResult.Status.Stopped;
            }
            if (IsStopped || IsSearchComplete())
            {
                return SearchResult.Status.Stopped;
            }
            if (Verbosity >= VerbosityLevel.Medium)
            {
                Console.WriteLine("Re-solving...(2)");
            }
            statusText = "Re-solving window...";
            ReportStatus();
            // The root grid is solved again, so the next strategy starts from the root's LP
            // solution rather than from the last child solved during branching.
            solved = columnGeneration.SolveMasterProblem(node.Scale, node, ColumnLimit, PivotLimit, false);
            if (!solved)
            {
                return SearchResult.Status.Infeasible;
            }
            if (BranchOnColumns(rootValue, CopyCells(cells), 1) && OnNewUpperBound(rootValue))
            {
                return SearchResult.Status.Completed;
            }
            // Cell branching is retried with wider candidate lists: 2, 4 and then 8 cells per
            // round.
            foreach (int candidateCount in new int[] { 2, 4, 8 })
            {
                if (IsStopped || IsSearchComplete())
                {
                    return SearchResult.Status.Stopped;
                }
                if (Verbosity >= VerbosityLevel.Medium)
                {
                    Console.WriteLine("NodeTestCount=" + candidateCount + " Re-solving...");
                }
                statusText = "Re-solving window...";
                ReportStatus();
                solved = columnGeneration.SolveMasterProblem(node.Scale, node, ColumnLimit, PivotLimit, false);
                if (!solved)
                {
                    return SearchResult.Status.Infeasible;
                }
                if (BranchOnCells(rootValue, CopyCells(cells), candidateCount) && OnNewUpperBound(rootValue))
                {
                    return SearchResult.Status.Completed;
                }
            }
            return SearchResult.Status.Completed;
        }

        /// <summary>
        /// One row per employee, with days * (shiftCount + 1) cells per row.
        /// </summary>
        private CellState[][] BuildCellStates(PatternModel roster)
        {
            int employees = roster.Dx.Length;
            int shiftCount = roster.Dw.A();
            // Each day has one slot per shift plus a last slot meaning no shift. Example: 3 shifts
            // give width 4, so day 2 spans cells 8 to 11 and cell 11 is its off slot. The cm flags
            // use a stride of shiftCount, not width.
            int width = shiftCount + 1;
            int days = roster.Dw.dl;
            int size = days * width;
            CellState[][] cells = new CellState[employees][];
            for (int e = 0; e < employees; e++)
            {
                Constraint constraint = roster.Dx[e].cC;
                cells[e] = new CellState[size];
                for (int day = 0; day < days; day++)
                {
                    int dayStart = day * width;
                    if (constraint.cl[day])
                    {
                        for (int s = 0; s < width; s++)
                        {
                            cells[e][dayStart + s] = CellState.Forbidden;
                        }
                        // On a fixed day only the first flagged shift becomes Required. If no
                        // shift is flagged, the off slot does.
                        int assigned = width - 1;
                        for (int s = 0; s < shiftCount; s++)
                        {
                            if (constraint.cm[day * roster.Dw.A() + s])
                            {
                                assigned = s;
                                break;
                            }
                        }
                        cells[e][dayStart + assigned] = CellState.Required;
                    }
                    else
                    {
                        for (int s = 0; s < shiftCount; s++)
                        {
                            if (roster.Dw.a(s).Et && constraint.A(s))
                            {
                                cells[e][dayStart + s] = CellState.Free;
                            }
                            else
                            {
                                cells[e][dayStart + s] = CellState.Forbidden;
                            }
                        }
                        // The off slot on a free day is never forbidden, so every unfixed day
                        // keeps at least one allowed slot.
                        cells[e][dayStart + (width - 1)] = CellState.Free;
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Deep copy, so a branch never shares a row with its parent grid.
        /// </summary>
        private CellState[][] CopyCells(CellState[][] cells)
        {
            CellState[][] copy = new CellState[cells.Length][];
            for (int r = 0; r < copy.Length; r++)
            {
                int length = cells[r].Length;
                copy[r] = new CellState[length];
                for (int c = 0; c < length; c++)
                {
                    copy[r][c] = cells[r][c];
                }
            }
            return copy;
        }

        private bool BranchOnCells(double target, CellState[][] cells, int candidateLimit)
        {
            Problem problem = bestRoster.Dw;
            int width = problem.A() + 1;
            int size = problem.dl * width;
            int rows = cells.Length;
            double objective = columnGeneration.GetObjectiveValue();
            List<BranchCandidate> candidates = new List<BranchCandidate>(candidateLimit);
            ScaledGrid node = new ScaledGrid(target, cells, 1);
            double[][] coverage = new double[rows][];
            double[][] weightedCost = new double[rows][];
            for (int r = 0; r < coverage.Length; r++)
            {
                coverage[r] = new double[size];
                weightedCost[r] = new double[size];
            }
            do
            {
                int worstIndex = 0;
                BranchCandidate worst = null;
                candidates.Clear();
                Column column = columnGeneration.listHead.Next;
                int index = columnGeneration.artificialColumnStart;
                double[] values = columnGeneration.A();
                for (int r = 0; r < coverage.Length; r++)
                {
                    Array.Clear(coverage[r], 0, coverage[r].Length);
                    Array.Clear(weightedCost[r], 0, weightedCost[r].Length);
                }
                for (; column != null; column = column.Next)
                {
                    double value = values[index];
                    if (ELTERO.NRP.Core.Dbl.GT(value, 0.0))
                    {
                        double[] rowCoverage = coverage[column.ShiftType];
                        double[] rowCost = weightedCost[column.ShiftType];
                        for (int day = 0; day < column.ShiftIndices.Length; day++)
                        {
                            int shift = column.ShiftIndices[day];
                            int cell = day * width + shift;
                            rowCoverage[cell] += value;
                            rowCost[cell] += value * column.Cost;
                        }
                    }
                    index++;
                }
                for (int r = 0; r < cells.Length; r++)
                {
                    CellState[] rowCells = cells[r];
                    double[] rowCoverage = coverage[r];
                    double[] rowCost = weightedCost[r];
                    for (int cell = 0; cell < rowCoverage.Length; cell++)
                    {
                        // Coverage is the summed LP value of every column using this cell. At 1.0
                        // or more the cell is already taken in the relaxation, so it is fixed in
                        // the working grid without a new solve.
                        double fraction = rowCoverage[cell];
                        if (ELTERO.NRP.Core.Dbl.GE(fraction, 1.0))
                        {
                            if (rowCells[cell] != CellState.Required)
                            {
                                int dayStart = cell / width * width;
                                for (int s = 0; s < width; s++)
                                {
                                    rowCells[dayStart + s] = CellState.Forbidden;
                                }
                                rowCells[cell] = CellState.Required;
                            }
                        }
                        else if (!ELTERO.NRP.Core.Dbl.EQ(fraction, 0.0))
                        {
                            // Fractional cells become candidates. Once candidateLimit entries are
                            // held, a new cell replaces the worst only with a higher fraction, or
                            // with an equal fraction and a lower summed cost.
                            double cost = rowCost[cell];
                            if (candidates.Count < candidateLimit)
                            {
                                candidates.Add(new BranchCandidate(r, cell, fraction, cost, null));
                                worstIndex = FindWorstCandidate(candidates);
                                worst = candidates[worstIndex];
                            }
                            else
                            {
                                bool replace = false;
                                if (ELTERO.NRP.Core.Dbl.GT(fraction, worst.Fraction))
                                {
                                    replace = true;
                                }
                                else if (ELTERO.NRP.Core.Dbl.EQ(fraction, worst.Fraction) && cost < worst.Cost)
                                {
                                    replace = true;
                                }
                                if (replace)
                                {
                                    candidates[worstIndex] = new BranchCandidate(r, cell, fraction, cost, null);
                                    worstIndex = FindWorstCandidate(candidates);
                                    worst = candidates[worstIndex];
                                }
                            }
                        }
                    }
                }
                if (candidates.Count == 0)
                {
                    return false;
                }
                // CompareCandidates sorts ascending, so the last entry has the highest fraction,
                // with the lowest cost on ties. The loop below walks from the end to try the
                // strongest candidate first.
                candidates.Sort(new Comparison<BranchCandidate>(CompareCandidates));
                double bestIncrease = -1.0;
                BranchCandidate bestCandidate = null;
                // parentValue stays fixed for all children of this round, while objective is
                // overwritten by each child solve.
                double parentValue = objective;
                node.Scale = parentValue;
                node.Depth++;
                bool fixedWithoutLoss = false;
                for (int c = candidates.Count - 1; c >= 0; c--)
                {
                    BranchCandidate candidate = candidates[c];
                    // Index encodes day * width + shift. Example with width 4: index 9 is day 2,
                    // shift 1.
                    int shift = candidate.Index % width;
                    int day = candidate.Index / width;
                    // The status text is built only when it will be printed or reported.
                    if (Verbosity >= VerbosityLevel.High || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + candidate.Row + " D:" + day + " S:" + shift + ") Score:" + candidate.Cost.ToString("0.0", CultureInfo.InvariantCulture) + ", Pct= " + candidate.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= VerbosityLevel.High)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    // Each candidate is tried on a copy, so a rejected child leaves cells
                    // untouched.
                    CellState[][] branch = CopyCells(cells);
                    int dayStart = day * width;
                    for (int s = 0; s < width; s++)
                    {
                        branch[candidate.Row][dayStart + s] = CellState.Forbidden;
                    }
                    branch[candidate.Row][candidate.Index] = CellState.Required;
                    node.Grid = branch;
                    // A child that cannot be solved abandons the whole branching attempt.
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    if (Verbosity >= VerbosityLevel.High)
                    {
                        Console.WriteLine(statusText);
                    }
                    ReportStatus();
                    // An unchanged objective means fixing this cell costs nothing in the
                    // relaxation. That branch is kept at once and the remaining candidates are
                    // skipped.
                    if (ELTERO.NRP.Core.Dbl.EQ(objective, parentValue))
                    {
                        cells = branch;
                        fixedWithoutLoss = true;
                        break;
                    }
                    // An integral child that reaches target ends the search for this window.
                    if (columnGeneration.IsIntegral() && ELTERO.NRP.Core.Dbl.EQ(objective, target))
                    {
                        return true;
                    }
                    double increase = objective - parentValue;
                    // bestIncrease starts at -1, so the first child tried always sets
                    // bestCandidate. chosen below is therefore non-null whenever the loop runs to
                    // its end.
                    if (bestIncrease < 0.0 || ELTERO.NRP.Core.Dbl.LT(increase, bestIncrease))
                    {
                        bestIncrease = increase;
                        bestCandidate = candidate;
                    }
                    if (IsStopped || IsSearchComplete())
                    {
                        return false;
                    }
                }
                // No cost-free branch was found, so the candidate with the smallest objective
                // increase is committed to the working grid and that node is re-solved before the
                // next round.
                if (!fixedWithoutLoss)
                {
                    BranchCandidate chosen = bestCandidate;
                    int chosenShift = chosen.Index % width;
                    int chosenDay = chosen.Index / width;
                    if (Verbosity >= VerbosityLevel.High || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + chosen.Row + " D:" + chosenDay + " S:" + chosenShift + ") Count:" + candidates.Count + ", Pct= " + chosen.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= VerbosityLevel.High)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    int chosenDayStart = chosenDay * width;
                    for (int s = 0; s < width; s++)
                    {
                        cells[chosen.Row][chosenDayStart + s] = CellState.Forbidden;
                    }
                    cells[chosen.Row][chosen.Index] = CellState.Required;
                    node.Grid = cells;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= VerbosityLevel.Medium)
                    {
                        Console.WriteLine("Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                }
                // Prune once the relaxation is no better than the incumbent upper bound.
                if (ELTERO.NRP.Core.Dbl.GE(objective, UpperBound))
                {
                    return false;
                }
                if (columnGeneration.IsIntegral())
                {
                    return true;
                }
            } while (!IsStopped && !IsSearchComplete());
            return false;
        }

        private bool BranchOnColumns(double target, CellState[][] cells, int candidateLimit)
        {
            Problem problem = bestRoster.Dw;
            int rows = cells.Length;
            int width = problem.A() + 1;
            bool[] settled = new bool[rows];
            int settledCount = 0;
            List<int> integralRows = new List<int>(rows);
            List<Column> integralColumns = new List<Column>(rows);
            double objective = columnGeneration.GetObjectiveValue();
            ScaledGrid node = new ScaledGrid(target, cells, 1);
            if (candidateLimit > rows)
            {
                candidateLimit = rows;
            }
            List<BranchCandidate> candidates = new List<BranchCandidate>(candidateLimit);
            while (settledCount < rows)
            {
                int worstIndex = 0;
                BranchCandidate worst = null;
                candidates.Clear();
                integralRows.Clear();
                integralColumns.Clear();
                Column column = columnGeneration.listHead.Next;
                int index = columnGeneration.artificialColumnStart;
                double[] values = columnGeneration.A();
                for (; column != null; column = column.Next)
                {
                    // Settled rows are skipped, so each employee's pattern is fixed at most once.
                    // The outer loop ends when every row is settled.
                    if (!settled[column.ShiftType])
                    {
                        double value = values[index];
                        // A column at 1.0 or more fixes its employee's whole pattern. Fractional
                        // columns of unsettled rows compete as candidates, ranked like the cells.
                        if (ELTERO.NRP.Core.Dbl.GE(value, 1.0))
                        {
                            integralRows.Add(column.ShiftType);
                            integralColumns.Add(column);
                        }
                        else if (ELTERO.NRP.Core.Dbl.GT(value, 0.0))
                        {
                            double cost = column.Cost;
                            double fraction = value;
                            if (candidates.Count < candidateLimit)
                            {
                                candidates.Add(new BranchCandidate(column.ShiftType, 0, fraction, cost, column));
                                worstIndex = FindWorstCandidate(candidates);
                                worst = candidates[worstIndex];
                            }
                            else
                            {
                                bool replace = false;
                                if (ELTERO.NRP.Core.Dbl.GT(fraction, worst.Fraction))
                                {
                                    replace = true;
                                }
                                else if (ELTERO.NRP.Core.Dbl.EQ(fraction, worst.Fraction) && cost < worst.Cost)
                                {
                                    replace = true;
                                }
                                if (replace)
                                {
                                    candidates[worstIndex] = new BranchCandidate(column.ShiftType, 0, fraction, cost, column);
                                    worstIndex = FindWorstCandidate(candidates);
                                    worst = candidates[worstIndex];
                                }
                            }
                        }
                    }
                    index++;
                }
                if (candidates.Count == 0)
                {
                    return false;
                }
                candidates.Sort(new Comparison<BranchCandidate>(CompareCandidates));
                // Integral rows are fixed in the working grid before candidates are tried, so
                // every child includes them.
                for (int k = 0; k < integralRows.Count; k++)
                {
                    int row = integralRows[k];
                    column = integralColumns[k];
                    CellState[] rowCells = cells[row];
                    for (int day = 0; day < column.ShiftIndices.Length; day++)
                    {
                        int dayStart = day * width;
                        for (int s = 0; s < width; s++)
                        {
                            rowCells[dayStart + s] = CellState.Forbidden;
                        }
                        int shift = column.ShiftIndices[day];
                        rowCells[dayStart + shift] = CellState.Required;
                    }
                    settled[row] = true;
                    settledCount++;
                }
                double bestIncrease = -1.0;
                BranchCandidate bestCandidate = null;
                double parentValue = objective;
                node.Scale = parentValue;
                node.Depth++;
                bool fixedWithoutLoss = false;
                for (int c = candidates.Count - 1; c >= 0; c--)
                {
                    BranchCandidate candidate = candidates[c];
                    int row = candidate.Row;
                    column = candidate.Column;
                    CellState[][] branch = CopyCells(cells);
                    if (Verbosity >= VerbosityLevel.High || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + candidate.Row + ") Count:" + candidates.Count + ", Pct= " + candidate.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= VerbosityLevel.High)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    CellState[] rowCells = branch[row];
                    for (int day = 0; day < column.ShiftIndices.Length; day++)
                    {
                        int dayStart = day * width;
                        for (int s = 0; s < width; s++)
                        {
                            rowCells[dayStart + s] = CellState.Forbidden;
                        }
                        int shift = column.ShiftIndices[day];
                        rowCells[dayStart + shift] = CellState.Required;
                    }
                    node.Grid = branch;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= VerbosityLevel.High)
                    {
                        Console.WriteLine("Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                    // Same rule as cell branching: a cost-free branch is adopted at once and its
                    // row settled.
                    if (ELTERO.NRP.Core.Dbl.EQ(objective, parentValue))
                    {
                        cells = branch;
                        settled[row] = true;
                        settledCount++;
                        fixedWithoutLoss = true;
                        break;
                    }
                    if (columnGeneration.IsIntegral() && ELTERO.NRP.Core.Dbl.EQ(objective, target))
                    {
                        return true;
                    }
                    double increase = objective - parentValue;
                    if (bestIncrease < 0.0 || ELTERO.NRP.Core.Dbl.LT(increase, bestIncrease))
                    {
                        bestIncrease = increase;
                        bestCandidate = candidate;
                    }
                    if (IsStopped || IsSearchComplete())
                    {
                        return false;
                    }
                }
                if (!fixedWithoutLoss)
                {
                    BranchCandidate chosen = bestCandidate;
                    int chosenRow = chosen.Row;
                    column = chosen.Column;
                    if (Verbosity >= VerbosityLevel.High || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + chosen.Row + ") Count:" + candidates.Count + ", Pct= " + chosen.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= VerbosityLevel.High)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    CellState[] chosenCells = cells[chosenRow];
                    for (int day = 0; day < column.ShiftIndices.Length; day++)
                    {
                        int dayStart = day * width;
                        for (int s = 0; s < width; s++)
                        {
                            chosenCells[dayStart + s] = CellState.Forbidden;
                        }
                        int shift = column.ShiftIndices[day];
                        chosenCells[dayStart + shift] = CellState.Required;
                    }
                    settled[chosenRow] = true;
                    settledCount++;
                    node.Grid = cells;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= VerbosityLevel.Medium)
                    {
                        Console.WriteLine("Node re-solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node re-solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                }
                if (ELTERO.NRP.Core.Dbl.GE(objective, UpperBound))
                {
                    return false;
                }
                if (columnGeneration.IsIntegral())
                {
                    return true;
                }
                if (IsStopped || IsSearchComplete())
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Ascending by fraction. On an equal fraction the higher cost sorts first. Nulls sort
        /// before everything.
        /// </summary>
        private static int CompareCandidates(BranchCandidate first, BranchCandidate second)
        {
            if (first == null)
            {
                if (second == null)
                {
                    return 0;
                }
                return -1;
            }
            else if (second == null)
            {
                return 1;
            }
            else if (ELTERO.NRP.Core.Dbl.EQ(first.Fraction, second.Fraction))
            {
                if (first.Cost < second.Cost)
                {
                    return 1;
                }
                else if (first.Cost > second.Cost)
                {
                    return -1;
                }
                return 0;
            }
            else if (first.Fraction < second.Fraction)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Returns the entry that sorts first under CompareCandidates: lowest fraction, then
        /// highest cost. Ties keep the earliest index.
        /// </summary>
        private int FindWorstCandidate(List<BranchCandidate> candidates)
        {
            int worst = 0;
            for (int k = 1; k < candidates.Count; k++)
            {
                BranchCandidate candidate = candidates[k];
                if (ELTERO.NRP.Core.Dbl.LT(candidate.Fraction, candidates[worst].Fraction))
                {
                    worst = k;
                }
                else if (ELTERO.NRP.Core.Dbl.EQ(candidate.Fraction, candidates[worst].Fraction) && candidate.Cost > candidates[worst].Cost)
                {
                    worst = k;
                }
            }
            return worst;
        }

        /// <summary>
        /// For employees where cC.A() holds, each day with more than one shift is reduced to one
        /// shift. That shift is the day's Cy entry, or on a fixed day the first shift flagged in
        /// cm.
        /// </summary>
        private void RepairMultipleShifts(PatternModel roster)
        {
            int shiftCount = roster.Dw.A();
            int days = roster.Dw.dl;
            int[] shifts = new int[1];
            bool changed = false;
            for (int e = 0; e < roster.Dx.Length; e++)
            {
                Employee employee = roster.Dx[e];
                if (employee.cC.A())
                {
                    bool repaired = false;
                    for (int day = 0; day < days; day++)
                    {
                        if (employee.b(day) > 1)
                        {
                            repaired = true;
                            int shift = employee.Cy[day];
                            if (employee.cC.cl[day])
                            {
                                int dayStart = day * shiftCount;
                                for (int s = 0; s < shiftCount; s++)
                                {
                                    if (employee.cC.cm[dayStart + s])
                                    {
                                        shift = s;
                                        break;
                                    }
                                }
                            }
                            roster.a(employee, day, 1);
                            shifts[0] = shift;
                            roster.A(employee, shifts, day);
                        }
                    }
                    if (repaired)
                    {
                        employee.B();
                        changed = true;
                    }
                }
            }
            // The roster-level update runs only when at least one employee changed.
            if (changed)
            {
                roster.A((TextWriter)null);
            }
        }

        /// <summary>
        /// Starts stopped, so IsExpired is false until Start is called. Stop suppresses expiry
        /// without touching the stored expiry time.
        /// </summary>
        private class TimeLimit
        {
            private bool stopped;
            private DateTime expiry;

            internal TimeLimit()
            {
                stopped = true;
            }

            internal bool IsExpired()
            {
                return !stopped && DateTime.UtcNow > expiry;
            }

            internal void Start(double seconds)
            {
                expiry = DateTime.UtcNow.AddSeconds(seconds);
                stopped = false;
            }

            internal void Stop()
            {
                stopped = true;
            }
        }

        private class RoundingCandidate
        {
            internal Column Column;
            internal double Value;

            internal RoundingCandidate(Column column, double value)
            {
                Column = column;
                Value = value;
            }
        }

        private class SearchResult
        {
            internal double Bound;
            internal double Gap;
            internal SearchResult.Status Outcome;

            internal SearchResult(SearchResult.Status outcome, double bound, double gap)
            {
                Outcome = outcome;
                Bound = bound;
                Gap = gap;
            }

            internal enum Status
            {
                Completed,
                Stopped,
                Infeasible
            }
        }

        private class BranchCandidate
        {
            internal double Fraction;
            internal double Cost;
            internal int Row;
            internal int Index;
            internal Column Column;

            internal BranchCandidate(int row, int index, double fraction, double cost, Column column)
            {
                Fraction = fraction;
                Cost = cost;
                Row = row;
                Index = index;
                Column = column;
            }
        }
    }
}
