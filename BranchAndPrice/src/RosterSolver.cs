/*
 * Drives a roster search in three phases: a construction and local-search pass through
 * StandardSolver, a branch-and-price phase on a ColumnGenerationSolver, and an optional last
 * local-search pass that starts from the best roster found. Solve resets the run state kept in
 * instance fields (deadline, bounds, bestRoster, workingRoster, timers) at its start, and
 * SolveAsync runs that same call on the thread pool. During branch and price, IsSearchComplete is
 * the recurring checkpoint: it reports progress, honours stop and deadline, and every few seconds
 * rounds the current master solution into workingRoster and tries to lower the upper bound.
 * Branching works on per-employee grids of CellState values, one slot per shift type plus an off
 * slot per day. Each trial branch gets a copy of its grid, so a rejected branch leaves the parent
 * grid unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rostering;
using Rostering2;
using CellState = Rostering2.ConditionExpression.TriState;

namespace BranchAndPrice
{
    /// <summary>
    /// Implements the filter, report and handler interfaces by forwarding to its own public
    /// members, so a caller can drive it directly or through IRosterReport.
    /// </summary>
    public class RosterSolver : IFilter, IRosterReport, IHandler
    {
        /// <summary>
        /// Switches for the optional phases. UseRounding gates the cost check in RoundSolution and
        /// the rounded apply in OnNewUpperBound. UseLocalSearch gates the opening local search, the
        /// periodic rounding and the search inside ImproveUpperBound. UseInitialHeuristic gates the
        /// first Build. UseDiving picks sliding windows over one full-horizon solve. ImproveBest
        /// gates the last pass.
        /// </summary>
        internal bool UseRounding = true;
        internal bool UseLocalSearch = true;
        internal bool UseInitialHeuristic = true;
        internal bool UseDiving = true;
        internal bool ImproveBest = true;
        /// <summary>
        /// TimeLimitMs is measured from the start of Solve and applies only while UseTimeLimit is
        /// true; before each timed Build, localSearch receives only the time still left.
        /// </summary>
        public bool UseTimeLimit = true;
        public int TimeLimitMs = 30000;
        /// <summary>
        /// Serves both as localSearch.HardWeight and as the weight handed to RelaxHardConstraints,
        /// and Summary prints it.
        /// </summary>
        public double Granularity = 1000.0;
        public StandardSolver.ConstraintKind ProcessType = StandardSolver.ConstraintKind.B1V1;
        /// <summary>
        /// Counts how often the local search inside ImproveUpperBound lowered a penalty that had
        /// just become lastImprovedPenalty; Solve resets it to zero.
        /// </summary>
        internal int LocalImprovements;
        /// <summary>
        /// Chosen once per Solve from the two LowerBoundSolver checks. With CoverMode.None the
        /// relaxation bound is neither copied into LowerBound nor printed, and ImproveUpperBound
        /// does not lower UpperBound from improved rosters.
        /// </summary>
        internal CoverMode solveMode;
        /// <summary>
        /// Assigned only when UseTimeLimit is set, and IsTimeUp reads it only under the same flag.
        /// </summary>
        private DateTime deadline;
        /// <summary>
        /// Scratch roster that receives the rounded or applied master solutions during branch and
        /// price; Solve creates it just before RunBranchAndPrice.
        /// </summary>
        private Roster workingRoster;
        private int seed = 1;
        /// <summary>
        /// Starts true, so an idle solver reports itself as stopped; Solve resets it from the
        /// cancellation token.
        /// </summary>
        private bool stopped = true;
        public bool UseClockSeed;
        internal double LowerBound;
        private DateTime startTime;
        /// <summary>
        /// Best roster seen so far. Report, ImproveUpperBound and RunBranchAndPrice copy into it
        /// only when a roster scores strictly lower.
        /// </summary>
        private Roster bestRoster;
        private string stageText = "";
        private string statusText = "";
        /// <summary>
        /// Passed unchanged to every SolveMasterProblem call, together with PivotLimit.
        /// </summary>
        internal int ColumnLimit = 10;
        private StandardSolver localSearch;
        /// <summary>
        /// Paces the bound-improvement attempts made from IsSearchComplete. It is null until the
        /// first Solve, and IsSearchComplete checks for that.
        /// </summary>
        private TimeLimit improvementTimer;
        internal int PivotLimit = 4;
        private IHandler listener;
        /// <summary>
        /// Seconds between those attempts; ImproveUpperBound moves it by one second per attempt and
        /// keeps it within 2 to 10.
        /// </summary>
        private double improvementInterval = 2.0;
        /// <summary>
        /// Optional gate for WaitIfPaused; null means no pausing.
        /// </summary>
        private ManualResetEvent pauseEvent;
        public event EventHandler<RosterEventArgs> ProgressChanged;
        internal AccessLevel Verbosity;
        private ColumnGenerationSolver columnGeneration;
        /// <summary>
        /// Time of the last report that passed the throttle; reports closer together than 100 ms
        /// are dropped unless forced.
        /// </summary>
        private DateTime lastReportTime;
        internal const string Version = "0.5";
        /// <summary>
        /// Penalty of the last roster that ImproveUpperBound accepted as progress. It starts at
        /// double.MaxValue so the first real roster counts as an improvement, and RunBranchAndPrice
        /// resets it to the incoming penalty.
        /// </summary>
        private double lastImprovedPenalty = double.MaxValue;
        /// <summary>
        /// True when any employee of the problem has combination rules; this turns on the per-day
        /// repair, the flag-based fixing and the multi-shift checks during rounding.
        /// </summary>
        private bool multipleShiftsPerDay;
        /// <summary>
        /// Best root relaxation value, raised only by full-horizon windows. UpperBound is the best
        /// known objective during branch and price, and the search may end once the two meet.
        /// </summary>
        internal double RelaxationBound;
        internal double UpperBound;

        public RosterSolver()
        {
        }

        /// <summary>
        /// IsSearchComplete doubles as the IFilter test, so each call through IFilter also reports
        /// and may run the periodic bound improvement.
        /// </summary>
        bool IFilter.Matches() => IsSearchComplete();
        bool IFilter.Active => IsStopped;
        event EventHandler<RosterEventArgs> IRosterReport.Changed { add { ProgressChanged += value; } remove { ProgressChanged -= value; } }
        string IRosterReport.Name => Summary;
        long IRosterReport.Version => Steps;
        /// <summary>
        /// Goes through the Stopped setter, so setting it from outside also reaches the local
        /// search.
        /// </summary>
        bool IRosterReport.IsReady { get => Stopped; set => Stopped = value; }
        int IRosterReport.Count { get => Seed; set => Seed = value; }
        IHandler IRosterReport.State { get => Listener; set => Listener = value; }
        ManualResetEvent IRosterReport.Gate { get => PauseEvent; set => PauseEvent = value; }
        string IRosterReport.Build(Roster roster) => Solve(roster);
        Task<string> IRosterReport.BuildAsync(Roster roster, CancellationToken token) => SolveAsync(roster, token);
        void IHandler.Handle(string name, Roster roster) => Report(name, roster);

        /// <summary>
        /// Collapses Verbosity to a flag: any level other than None reads as true, and setting true
        /// always selects Read, so the Write and Execute output cannot be turned on through this
        /// property.
        /// </summary>
        public bool Verbose
        {
            get { return Verbosity != AccessLevel.None; }
            set { Verbosity = value ? AccessLevel.Read : AccessLevel.None; }
        }

        public bool Stopped
        {
            get { return stopped; }
            set
            {
                // The flag is mirrored into localSearch.IsReady, so a local search created by
                // Solve sees the same stop request.
                stopped = value;
                if (localSearch != null)
                {
                    localSearch.IsReady = value;
                }
            }
        }

        public bool IsStopped
        {
            get { return stopped; }
        }

        /// <summary>
        /// Example: with Granularity 1000 and the time limit on, the text is "0.5, P4=1000, P0=On "
        /// with a trailing space.
        /// </summary>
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

        /// <summary>
        /// Always zero; IRosterReport.Version exposes this value.
        /// </summary>
        public long Steps
        {
            get { return 0L; }
        }

        public int Seed
        {
            get { return seed; }
            set { seed = value; }
        }

        public IHandler Listener
        {
            get { return listener; }
            set { listener = value; }
        }

        public ManualResetEvent PauseEvent
        {
            get { return pauseEvent; }
            set { pauseEvent = value; }
        }

        /// <summary>
        /// Same as the bounded overload with a target bound of 0.
        /// </summary>
        public Task<string> SolveAsync(Roster roster, CancellationToken token)
        {
            return this.SolveAsync(roster, 0.0, token);
        }

        /// <summary>
        /// The registration sets Stopped when the token is cancelled later. Solve itself only
        /// samples the token once, at entry.
        /// </summary>
        public Task<string> SolveAsync(Roster roster, double bound, CancellationToken token)
        {
            token.Register(() => { Stopped = true; });
            return Task.Run(() => { return Solve(roster, bound, token); });
        }

        public string Solve(Roster roster)
        {
            return Solve(roster, 0.0);
        }

        /// <summary>
        /// Runs the whole pipeline on roster in place and returns a readable summary. The bound
        /// argument is the target penalty: meeting it skips branch and price and the last pass, and
        /// a final penalty equal to it is reported as optimal. On return, roster holds the best
        /// assignment found, re-evaluated against the restored hard constraints when any were
        /// relaxed.
        /// </summary>
        public string Solve(Roster roster, double bound, CancellationToken token = default)
        {
            startTime = DateTime.UtcNow;
            if (UseTimeLimit)
            {
                deadline = DateTime.UtcNow.AddMilliseconds(TimeLimitMs);
            }
            // Backdating by one second lets the first unforced report pass the 100 ms throttle.
            lastReportTime = DateTime.UtcNow.Subtract(new TimeSpan(0, 0, 1));
            improvementTimer = new TimeLimit();
            LowerBound = 0.0;
            Rostering.Calendar problem = roster.problem;
            RelaxationBound = 0.0;
            // A cancellation that happened before the call is picked up here; a later one arrives
            // through the Stopped setter registered by SolveAsync.
            stopped = token.IsCancellationRequested;
            stageText = "Current stage: Building initial solution";
            LocalImprovements = 0;
            bestRoster = null;
            multipleShiftsPerDay = false;
            // One employee with combination rules is enough to switch the whole run into
            // multiple-shift handling.
            for (int k = 0; k < problem.EmployeeCount(); k++)
            {
                if (problem.GetEmployee(k).HasCombinationRules)
                {
                    multipleShiftsPerDay = true;
                    break;
                }
            }
            // With no employees or no shift types there is nothing to search, so Solve returns at
            // once without the usual summary.
            if (roster.employees.Length == 0 || roster.problem.ShiftTypeCount() == 0)
            {
                OnFinished();
                return "Optimal solution found.";
            }
            // Problems with multiple-shift violations get no lower bound (None), problems with
            // constraints the bound does not support get Partial, and all others get Full. Full is
            // the only mode in which OnNewUpperBound asks ApplySolution for the rounded form.
            if (LowerBoundSolver.FindMultipleShiftViolations(problem).Count > 0)
            {
                solveMode = CoverMode.None;
            }
            else if (LowerBoundSolver.FindUnsupportedConstraints(problem).Count > 0)
            {
                solveMode = CoverMode.Partial;
            }
            else
            {
                solveMode = CoverMode.Full;
            }
            if (UseClockSeed)
            {
                // The tick count is narrowed to int, so each run with UseClockSeed gets a
                // different random seed for localSearch.
                seed = (int)DateTime.UtcNow.Ticks;
            }
            // A fresh StandardSolver for each Solve. These settings also hold for the last pass,
            // apart from the two switched off there.
            localSearch = new StandardSolver();
            localSearch.UseConstructionHeuristics = true;
            localSearch.doLog = true;
            localSearch.PhaseTwoIntensity = StatusCode.Two;
            localSearch.MaxDepth = 300;
            localSearch.FirstMoveBlockSize = 2;
            localSearch.NextMovesBlockSize = 5;
            localSearch.LargeInstance = false;
            localSearch.SetRandomSeed(seed);
            localSearch.Verbosity = Verbosity;
            localSearch.UseTimeLimit = UseTimeLimit;
            localSearch.HardWeight = Granularity;
            localSearch.ProcessType = ProcessType;
            if (UseTimeLimit)
            {
                // Only the time left to the deadline is given, because setup has already used part
                // of the limit.
                localSearch.TimeoutMillisecs = (int)(deadline.Subtract(DateTime.UtcNow).TotalMilliseconds);
            }
            // Hands this solver to the local search as its State.
            localSearch.State = this;
            if (UseInitialHeuristic)
            {
                // Both calls change roster in place, so branch and price starts from their result.
                localSearch.Build(roster, bound);
            }
            if (UseLocalSearch)
            {
                RunLocalSearch(roster, bound);
            }
            // Hard constraints are softened with Granularity as their weight before penalties are
            // compared. The returned count decides whether they are restored and feasibility is
            // rechecked at the end.
            int relaxedConstraints = roster.problem.RelaxHardConstraints(Granularity);
            roster.Recalculate();
            // Branch and price runs only while not stopped, within time, and while the penalty
            // test against bound does not pass. bestRoster starts as a clone, so later comparisons
            // always have a reference.
            if (!stopped && !IsTimeUp() && !ELTERO.NRP.Core.Dbl.LE(roster.GetTotalPenalty(), bound))
            {
                workingRoster = new Roster(roster.problem);
                bestRoster = roster.Clone();
                // Forced, so this stage change is shown even inside the 100 ms throttle window.
                Report("Starting B&P...", roster, false, true);
                stageText = "Current stage: B&P";
                RunBranchAndPrice(roster);
                // After branch and price, the best root relaxation becomes LowerBound and can
                // raise bound. Example: caller bound 0 and RelaxationBound 42 give bound 42, so a
                // roster at 42 skips the last pass and is reported as optimal.
                if (solveMode != CoverMode.None)
                {
                    LowerBound = RelaxationBound;
                    if (LowerBound > bound)
                    {
                        bound = LowerBound;
                    }
                }
                if (!stopped && !IsTimeUp() && !ELTERO.NRP.Core.Dbl.LE(roster.GetTotalPenalty(), bound))
                {
                    stageText = "Current stage: Attempting to improve best found";
                    if (ImproveBest)
                    {
                        // The last pass turns off the construction heuristics and logging, so
                        // Build only works on the assignment it is given.
                        localSearch.UseConstructionHeuristics = false;
                        localSearch.doLog = false;
                        if (UseTimeLimit)
                        {
                            localSearch.TimeoutMillisecs = (int)(deadline.Subtract(DateTime.UtcNow).TotalMilliseconds);
                        }
                        // The last pass starts from whichever of roster and bestRoster has the
                        // lower penalty.
                        if (roster.GetTotalPenalty() > bestRoster.GetTotalPenalty())
                        {
                            roster.CopyAssignmentsFrom(bestRoster);
                        }
                        localSearch.Build(roster, bound);
                    }
                }
            }
            if (Verbosity >= AccessLevel.Read)
            {
                Console.WriteLine("Search finished. Roster.Penalty = " + roster.GetTotalPenalty());
            }
            StringBuilder result = new StringBuilder("Solver finished");
            // The reason line checks a user stop before the time limit, so a run that was both
            // stopped and out of time reports the stop.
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
            // The lower bound line appears only when a bound was computed and is positive.
            if (solveMode != CoverMode.None && LowerBound > 0.0)
            {
                result.AppendLine("Lower bound: " + LowerBound);
            }
            // This check compares against bound, which may have been raised to the relaxation
            // bound above.
            if (ELTERO.NRP.Core.Dbl.EQ(roster.GetTotalPenalty(), bound))
            {
                result.AppendLine("Solution is optimal");
            }
            else
            {
                result.AppendLine("Relaxed total penalty : " + Rostering.Calendar.Format(roster.GetTotalPenalty()));
            }
            // Zero days, hours and minutes are left out, but seconds always print. Example: 3725
            // seconds gives "1 hours, 2 minutes, 5 seconds".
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
            result.Append(elapsed.Seconds + " seconds" + Environment.NewLine);
            result.AppendLine();
            // Relaxed constraints are restored and the roster is re-evaluated before judging
            // feasibility. When nothing was relaxed, the roster is reported feasible without a
            // further check.
            if (relaxedConstraints > 0)
            {
                roster.problem.RestoreHardConstraints();
                roster.EvaluateWithDetails(false);
                if (roster.IsFeasible())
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
            result.AppendLine(Rostering.Calendar.Format(roster.GetTotalPenalty()));
            OnFinished();
            return result.ToString();
        }

        /// <summary>
        /// First repairs days holding several shifts, then takes UpperBound and lastImprovedPenalty
        /// from the incoming roster and clears RelaxationBound. It builds the column generation
        /// model from that roster and starts the improvement timer before the window or
        /// full-horizon search. At the end it copies bestRoster back only if it is strictly better,
        /// then disposes the model.
        /// </summary>
        private string RunBranchAndPrice(Roster roster)
        {
            if (multipleShiftsPerDay)
            {
                RepairMultipleShifts(roster);
            }
            UpperBound = roster.GetTotalPenalty();
            RelaxationBound = 0.0;
            lastImprovedPenalty = roster.GetTotalPenalty();
            columnGeneration = new ColumnGenerationSolver(roster, this, null, false, false);
            improvementTimer.Start(improvementInterval);
            if (UseDiving)
            {
                SolveWindows();
            }
            else
            {
                SolveFullHorizon();
            }
            if (ELTERO.NRP.Core.Dbl.LT(bestRoster.GetTotalPenalty(), roster.GetTotalPenalty()))
            {
                roster.CopyAssignmentsFrom(bestRoster);
            }
            if (columnGeneration != null)
            {
                columnGeneration.Dispose();
            }
            return "Best solution =" + bestRoster.GetTotalPenalty();
        }

        /// <summary>
        /// Puts employees back into their natural order before each local search call.
        /// </summary>
        internal void RunLocalSearch(Roster roster, double bound = 0.0)
        {
            roster.SortEmployeesNatural();
            localSearch.Build(roster, bound, true);
        }

        private void OnFinished()
        {
        }

        /// <summary>
        /// Never true when UseTimeLimit is off, whatever deadline holds.
        /// </summary>
        private bool IsTimeUp()
        {
            return UseTimeLimit && DateTime.UtcNow > deadline;
        }

        /// <summary>
        /// Periodic checkpoint used throughout branch and price. It returns true to end the search
        /// on a stop, on time-out, or when the upper bound closes down onto the relaxation bound.
        /// Otherwise it does real work only when the improvement timer has expired.
        /// </summary>
        public bool IsSearchComplete()
        {
            ReportStatus();
            if (stopped || IsTimeUp())
            {
                return true;
            }
            // Between timer expiries this stays cheap: one throttled report and two checks.
            if (improvementTimer == null || !improvementTimer.IsExpired())
            {
                return false;
            }
            // Rounding rebuilds workingRoster from the current master solution. Without local
            // search, ImproveUpperBound works on whatever workingRoster last received from
            // OnNewUpperBound.
            if (UseLocalSearch)
            {
                RoundSolution(workingRoster);
            }
            ImproveUpperBound(workingRoster);
            // Once the upper bound meets the relaxation bound, no better roster can exist, so the
            // search can end.
            if (ELTERO.NRP.Core.Dbl.EQ(UpperBound, RelaxationBound))
            {
                return true;
            }
            return IsTimeUp();
        }

        /// <summary>
        /// Blocks the calling thread while pauseEvent is reset; with no event set it returns at
        /// once.
        /// </summary>
        internal void WaitIfPaused()
        {
            if (pauseEvent != null)
            {
                pauseEvent.WaitOne();
            }
        }

        /// <summary>
        /// IHandler entry point: stage text comes first, and the message is subject to the
        /// throttle.
        /// </summary>
        public void Report(string message, Roster roster)
        {
            Report(message, roster, true, false);
        }

        /// <summary>
        /// Reports bestRoster under the current statusText, throttled.
        /// </summary>
        private void ReportStatus()
        {
            Report(statusText, bestRoster, false, false);
        }

        /// <summary>
        /// Sends a progress message to the listener and to ProgressChanged subscribers. It returns
        /// at once when neither is present, and drops unforced calls made within 100 ms of the last
        /// one, so a call 60 ms after the previous one is lost.
        /// </summary>
        private void Report(string message, Roster roster, bool stageFirst, bool force)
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
            // Each report that gets through also merges roster into bestRoster: a clone the first
            // time, then a copy only when strictly lower. Throttled calls skip this.
            if (bestRoster == null)
            {
                bestRoster = roster.Clone();
            }
            else if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestRoster.GetTotalPenalty()))
            {
                bestRoster.CopyAssignmentsFrom(roster);
            }
            string boundText = solveMode != CoverMode.None && LowerBound > 0.0 ? "Lower bound: " + LowerBound + Environment.NewLine : "";
            string text;
            // The status layout leads with the best penalty in the parser's culture. The stage
            // layout leads with the stage and puts the bound line after it.
            if (!stageFirst)
            {
                text = "Best so far: " + bestRoster.GetTotalPenalty().ToString("G", Rostering2.RosterParser.Culture) + Environment.NewLine + Environment.NewLine + boundText + stageText + Environment.NewLine + message + Environment.NewLine;
            }
            else
            {
                text = stageText + Environment.NewLine + boundText + Environment.NewLine + message + Environment.NewLine;
            }
            if (listener != null)
            {
                listener.Handle(text, bestRoster);
            }
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new RosterEventArgs(text, bestRoster));
            }
        }

        /// <summary>
        /// Tries to turn roster into a better incumbent and retunes the timer. Progress is measured
        /// against lastImprovedPenalty rather than bestRoster. The interval shrinks after progress
        /// and grows after a miss.
        /// </summary>
        private void ImproveUpperBound(Roster roster)
        {
            // Stopped first so the work below cannot trigger a nested attempt through
            // IsSearchComplete; the timer restarts at the end.
            improvementTimer.Stop();
            if (Verbosity >= AccessLevel.Write)
            {
                Console.WriteLine("Attempting to improve UB=" + roster.GetTotalPenalty() + " (bestRoster.Penalty=" + bestRoster.GetTotalPenalty() + ")");
            }
            if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), lastImprovedPenalty))
            {
                lastImprovedPenalty = roster.GetTotalPenalty();
                if (UseLocalSearch)
                {
                    RunLocalSearch(roster, 0.0);
                    // Counts only when the local search went below the penalty just recorded.
                    if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), lastImprovedPenalty))
                    {
                        LocalImprovements++;
                    }
                }
                if (Verbosity >= AccessLevel.Write)
                {
                    Console.WriteLine("After local search, pen = " + roster.GetTotalPenalty());
                }
                if (solveMode != CoverMode.None && ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), UpperBound))
                {
                    UpperBound = roster.GetTotalPenalty();
                }
                // A new best is copied into bestRoster and reported. It is repaired when days can
                // hold several shifts, and then handed to columnGeneration.AddPatternColumns so
                // later master solves can reuse its patterns.
                if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestRoster.GetTotalPenalty()))
                {
                    bestRoster.CopyAssignmentsFrom(roster);
                    ReportStatus();
                    if (multipleShiftsPerDay)
                    {
                        RepairMultipleShifts(roster);
                        if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), UpperBound))
                        {
                            UpperBound = roster.GetTotalPenalty();
                        }
                    }
                    columnGeneration.AddPatternColumns(roster);
                }
                // Example: 5 seconds becomes 4 after progress, and repeated misses grow 2 up to 10
                // and stop there.
                improvementInterval = Math.Max(improvementInterval - 1.0, 2.0);
            }
            else
            {
                improvementInterval = Math.Min(improvementInterval + 1.0, 10.0);
            }
            improvementTimer.Start(improvementInterval);
        }

        /// <summary>
        /// Builds an integer roster from the fractional master solution. For each employee row it
        /// takes the column with the largest positive value and writes that column's daily shifts
        /// into the roster.
        /// </summary>
        private void RoundSolution(Roster roster)
        {
            roster.ResetAssignments();
            if (multipleShiftsPerDay)
            {
                roster.UpdateDirtyCells();
            }
            // Column values start at artificialColumnStart in the solution vector and advance once
            // per column in list order, so index must step for every column.
            Column column = columnGeneration.listHead.Next;
            int index = columnGeneration.artificialColumnStart;
            double[] values = columnGeneration.GetColumnSolution();
            RoundingCandidate[] best = new RoundingCandidate[roster.employeesCopy.Length];
            for (; column != null; column = column.Next)
            {
                double value = values[index];
                if (ELTERO.NRP.Core.Dbl.GT(value, 0.0))
                {
                    // column.ShiftType serves as the employee row here, matching the employeesCopy
                    // length of best.
                    RoundingCandidate current = best[column.ShiftType];
                    // Ties on value go to the cheaper column. Example: values 0.5 and 0.5 with
                    // costs 12 and 10 keep the cost 10 column.
                    if (current == null || ELTERO.NRP.Core.Dbl.GT(value, current.Value) || ELTERO.NRP.Core.Dbl.EQ(value, current.Value) && ELTERO.NRP.Core.Dbl.LT(column.Cost, current.Column.Cost))
                    {
                        best[column.ShiftType] = new RoundingCandidate(column, value);
                    }
                }
                index++;
            }
            int shiftCount = roster.problem.ShiftTypeCount();
            // One-element buffer reused for every single-shift assignment.
            int[] shifts = new int[1];
            for (int e = 0; e < best.Length; e++)
            {
                RoundingCandidate candidate = best[e];
                if (candidate != null)
                {
                    EmployeeSchedule employee = roster.employeesCopy[e];
                    int[] pattern = candidate.Column.ShiftIndices;
                    for (int day = 0; day < pattern.Length; day++)
                    {
                        int shift = pattern[day];
                        if (!multipleShiftsPerDay || !employee.CanAssign(day, shift))
                        {
                            // Pattern entries outside 0 to shiftCount-1 are skipped; the value
                            // shiftCount is the grid's off slot.
                            if (shift >= 0 && shift < shiftCount)
                            {
                                shifts[0] = shift;
                                roster.ApplyAssignments(employee, shifts, day);
                            }
                        }
                    }
                    // A consistency check: when no day holds more than one shift, the employee is
                    // rescored and a warning is printed if its cost differs from the column cost.
                    if (UseRounding)
                    {
                        bool hasMultiple = false;
                        if (multipleShiftsPerDay)
                        {
                            for (int day = 0; day < roster.problem.DayCount; day++)
                            {
                                if (employee.CountShiftsOnDay(day) > 1)
                                {
                                    hasMultiple = true;
                                    break;
                                }
                            }
                        }
                        if (!hasMultiple)
                        {
                            employee.RescoreAll();
                            if (ELTERO.NRP.Core.Dbl.NE(employee.Cost, candidate.Column.Cost))
                            {
                                Console.WriteLine("Warn @RoundHeu() (" + employee.Cost + "," + candidate.Column.Cost + ")");
                            }
                        }
                    }
                }
            }
            // The roster total is recomputed once, after all rows are written.
            roster.Recalculate();
        }

        /// <summary>
        /// Handles an integral master solution. It may lower UpperBound, applies the solution to
        /// workingRoster, repairs multiple shifts and runs ImproveUpperBound. It returns whether
        /// the objective equals target, which callers treat as proof the window is solved.
        /// </summary>
        private bool OnNewUpperBound(double target)
        {
            double value = columnGeneration.GetObjectiveValue();
            bool optimal = ELTERO.NRP.Core.Dbl.EQ(value, target);
            if (Verbosity >= AccessLevel.Read)
            {
                Console.WriteLine("Found new UB : " + value);
            }
            if (ELTERO.NRP.Core.Dbl.LT(value, UpperBound))
            {
                UpperBound = value;
            }
            columnGeneration.ApplySolution(workingRoster, UseRounding && solveMode == CoverMode.Full);
            // With rounding in Full mode the applied roster should score exactly the LP objective;
            // a mismatch only prints a warning.
            if (UseRounding && solveMode == CoverMode.Full && ELTERO.NRP.Core.Dbl.NE(workingRoster.GetTotalPenalty(), value))
            {
                Console.WriteLine("Warn: @NewUB() 1:");
            }
            if (multipleShiftsPerDay)
            {
                workingRoster.UpdateDirtyCells();
                workingRoster.Recalculate();
            }
            ImproveUpperBound(workingRoster);
            return optimal;
        }

        /// <summary>
        /// Treats the whole horizon as one window, with updateBound true so its root value may
        /// raise RelaxationBound. Existing employee fixings are kept as they stand.
        /// </summary>
        private void SolveFullHorizon()
        {
            CellState[][] cells = BuildCellStates(bestRoster);
            SolveWindow(cells, true);
        }

        /// <summary>
        /// Improves bestRoster by re-optimising sliding windows of days while all other days are
        /// fixed to bestRoster's current assignment.
        /// </summary>
        private void SolveWindows()
        {
            Rostering.Calendar problem = bestRoster.problem;
            int days = problem.DayCount;
            // The employees' own fixing flags are saved first, because FixDays overwrites them for
            // each window and they are restored afterwards.
            bool[][] fixedDays = new bool[problem.EmployeeCount()][];
            bool[][] offDays = new bool[problem.EmployeeCount()][];
            bool[][] fixedShifts = new bool[problem.EmployeeCount()][];
            for (int e = 0; e < bestRoster.employeesCopy.Length; e++)
            {
                Employee constraint = bestRoster.employeesCopy[e].Person;
                fixedDays[constraint.EmployeeIndex] = new bool[constraint.FixedDays.Length];
                Array.Copy(constraint.FixedDays, fixedDays[constraint.EmployeeIndex], constraint.FixedDays.Length);
                offDays[constraint.EmployeeIndex] = new bool[constraint.FixedUnassigned.Length];
                Array.Copy(constraint.FixedUnassigned, offDays[constraint.EmployeeIndex], constraint.FixedUnassigned.Length);
                fixedShifts[constraint.EmployeeIndex] = new bool[constraint.FixedShifts.Length];
                Array.Copy(constraint.FixedShifts, fixedShifts[constraint.EmployeeIndex], constraint.FixedShifts.Length);
            }
            // Windows start 3 days wide, slide by 1 day, and grow by 2 up to the whole horizon.
            // Example: 7 days gives sizes 3, 5 and 7, and size 3 tries starts 0 to 4. Horizons
            // shorter than 3 days start at full size.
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
                // Only a window covering every day may raise RelaxationBound, because a partial
                // window's root value depends on the days fixed around it.
                bool isFull = size == days;
                bool sweepExhausted = false;
                for (int start = 0; start + size <= days; start += step)
                {
                    // Days before and after the window are pinned to bestRoster, so the window's
                    // master problem can only change days inside it. Either range is empty at the
                    // horizon's edges.
                    FixDays(0, start, bestRoster);
                    FixDays(start + size, days, bestRoster);
                    double penaltyBefore = bestRoster.GetTotalPenalty();
                    CellState[][] cells = BuildCellStates(bestRoster);
                    stageText = "Window: start=" + start + " size=" + size + ", UB = " + bestRoster.GetTotalPenalty();
                    if (Verbosity >= AccessLevel.Write)
                    {
                        Console.WriteLine("Starting window Start=" + start + " window=" + size + " BestUB = " + bestRoster.GetTotalPenalty());
                    }
                    SolveWindow(cells, isFull);
                    if (Verbosity >= AccessLevel.Write)
                    {
                        Console.WriteLine("Finished window Start=" + start + " window=" + size + " BestUB = " + bestRoster.GetTotalPenalty());
                    }
                    // Restores the saved flags so the next window starts from the employees' own
                    // fixings, not from this window's.
                    for (int e = 0; e < bestRoster.employeesCopy.Length; e++)
                    {
                        Employee constraint = bestRoster.employeesCopy[e].Person;
                        Array.Copy(fixedDays[constraint.EmployeeIndex], constraint.FixedDays, constraint.FixedDays.Length);
                        Array.Copy(offDays[constraint.EmployeeIndex], constraint.FixedUnassigned, constraint.FixedUnassigned.Length);
                        Array.Copy(fixedShifts[constraint.EmployeeIndex], constraint.FixedShifts, constraint.FixedShifts.Length);
                    }
                    if (IsStopped || ELTERO.NRP.Core.Dbl.EQ(UpperBound, RelaxationBound) || IsSearchComplete())
                    {
                        return;
                    }
                    // lastImproved marks the last start that helped. A later sweep at the same
                    // size stops when it reaches that start again without gain. Example: a gain at
                    // start 2 in one sweep, then none at 0, 1 and 2 in the next, ends the sweep at
                    // 2.
                    if (ELTERO.NRP.Core.Dbl.LT(bestRoster.GetTotalPenalty(), penaltyBefore))
                    {
                        lastImproved = start;
                    }
                    else if (start == lastImproved)
                    {
                        sweepExhausted = true;
                        break;
                    }
                }
                // A sweep that improved something and was not cut short repeats at the same size.
                if (!sweepExhausted && lastImproved >= 0)
                {
                    continue;
                }
                // Ends after the full-size window finds no further gain.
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
        /// Pins days from to to-1 for every employee in roster. Each day is marked fixed, its
        /// assigned shifts are set in FixedShifts, and FixedUnassigned is set when no shift is
        /// assigned. Earlier flags are not cleared, so SolveWindows restores them after each
        /// window.
        /// </summary>
        private void FixDays(int from, int to, Roster roster)
        {
            int shiftCount = roster.problem.ShiftTypeCount();
            for (int e = 0; e < roster.employeesCopy.Length; e++)
            {
                EmployeeSchedule employee = roster.employeesCopy[e];
                for (int day = from; day < to; day++)
                {
                    employee.Person.FixedDays[day] = true;
                    // FixedShifts uses a stride of shiftCount with no off slot. Example: 4 shift
                    // types, day 2, shift 1 gives index 9.
                    int dayStart = day * shiftCount;
                    bool isOff = true;
                    // Without combination rules the day holds one entry in Assignments; with them
                    // every set flag in AssignedFlags is pinned.
                    if (!employee.Person.HasCombinationRules)
                    {
                        int shift = employee.Assignments[day];
                        if (shift != roster.unassignedShift)
                        {
                            isOff = false;
                            employee.Person.FixedShifts[dayStart + shift] = true;
                        }
                    }
                    else
                    {
                        for (int s = 0; s < shiftCount; s++)
                        {
                            if (employee.AssignedFlags[dayStart + s])
                            {
                                isOff = false;
                                employee.Person.FixedShifts[dayStart + s] = true;
                            }
                        }
                    }
                    employee.Person.FixedUnassigned[day] = isOff;
                }
            }
        }

        /// <summary>
        /// Solves one window's root master problem, then runs a series of dives: cell branching
        /// with one candidate, column branching after a re-solve, and cell branching with 2, 4 and
        /// 8 candidates. Each dive starts from a fresh copy of the root grid. The window counts as
        /// finished only when a dive's integral result equals the root value.
        /// </summary>
        private SearchResult.Status SolveWindow(CellState[][] cells, bool updateBound)
        {
            // Root node at depth 0, scaled by the current relaxation bound until its own value is
            // known.
            ScaledGrid node = new ScaledGrid(RelaxationBound, cells, 0);
            if (Verbosity >= AccessLevel.Write)
            {
                Console.WriteLine("Solving root node... ");
            }
            statusText = "Solving window... ";
            ReportStatus();
            // A failed root solve ends the window as Infeasible.
            bool solved = columnGeneration.SolveMasterProblem(RelaxationBound, node, ColumnLimit, PivotLimit, true);
            if (!solved)
            {
                return SearchResult.Status.Infeasible;
            }
            if (IsStopped || IsSearchComplete())
            {
                return SearchResult.Status.Stopped;
            }
            if (Verbosity >= AccessLevel.Write)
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
            // A root that is already integral is passed on as a new upper bound, and the window is
            // done when that bound equals the root value.
            if (columnGeneration.IsIntegral() && OnNewUpperBound(rootValue))
            {
                return SearchResult.Status.Completed;
            }
            // OnNewUpperBound runs only when the dive returned true, meaning it reached an
            // integral solution.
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
            if (Verbosity >= AccessLevel.Write)
            {
                Console.WriteLine("Re-solving...(2)");
            }
            statusText = "Re-solving window...";
            ReportStatus();
            // Re-solved from the root grid so column branching starts from the root LP, not from
            // where the cell dive left it.
            solved = columnGeneration.SolveMasterProblem(node.Scale, node, ColumnLimit, PivotLimit, false);
            if (!solved)
            {
                return SearchResult.Status.Infeasible;
            }
            if (BranchOnColumns(rootValue, CopyCells(cells), 1) && OnNewUpperBound(rootValue))
            {
                return SearchResult.Status.Completed;
            }
            // Wider candidate lists cost more master solves per level but can find no-loss fixings
            // the one-candidate dive missed.
            foreach (int candidateCount in new int[] { 2, 4, 8 })
            {
                if (IsStopped || IsSearchComplete())
                {
                    return SearchResult.Status.Stopped;
                }
                if (Verbosity >= AccessLevel.Write)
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
        /// Builds one CellState row per employee with shiftCount+1 slots per day, the last slot
        /// meaning off. Fixed days get exactly one Satisfied slot, and free days leave every
        /// allowed shift and the off slot Undetermined.
        /// </summary>
        private CellState[][] BuildCellStates(Roster roster)
        {
            int employees = roster.employeesCopy.Length;
            int shiftCount = roster.problem.ShiftTypeCount();
            int width = shiftCount + 1;
            int days = roster.problem.DayCount;
            int size = days * width;
            CellState[][] cells = new CellState[employees][];
            for (int e = 0; e < employees; e++)
            {
                Employee constraint = roster.employeesCopy[e].Person;
                cells[e] = new CellState[size];
                for (int day = 0; day < days; day++)
                {
                    int dayStart = day * width;
                    // Example: 3 shift types give width 4. Day 2 starts at slot 8; with shift 1
                    // fixed, slot 9 is Satisfied and slots 8, 10 and 11 are Violated.
                    if (constraint.FixedDays[day])
                    {
                        for (int s = 0; s < width; s++)
                        {
                            cells[e][dayStart + s] = CellState.Violated;
                        }
                        // Defaults to the off slot, so a fixed day with no fixed shift becomes
                        // Satisfied off.
                        int assigned = width - 1;
                        for (int s = 0; s < shiftCount; s++)
                        {
                            // FixedShifts uses shiftCount as stride, unlike the grid, which uses
                            // width.
                            if (constraint.FixedShifts[day * roster.problem.ShiftTypeCount() + s])
                            {
                                assigned = s;
                                break;
                            }
                        }
                        cells[e][dayStart + assigned] = CellState.Satisfied;
                    }
                    else
                    {
                        for (int s = 0; s < shiftCount; s++)
                        {
                            // Shift types that are not active, or fail the employee's CanWorkDay
                            // test, are Violated from the start.
                            if (roster.problem.GetShiftType(s).IsActive && constraint.CanWorkDay(s))
                            {
                                cells[e][dayStart + s] = CellState.Undetermined;
                            }
                            else
                            {
                                cells[e][dayStart + s] = CellState.Violated;
                            }
                        }
                        cells[e][dayStart + (width - 1)] = CellState.Undetermined;
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Deep copy per row, so a trial branch can change its grid without touching the parent's.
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

        /// <summary>
        /// Dives down one branch-and-price path by fixing single (employee, day, slot) cells. At
        /// each level it fixes every cell already covered to at least 1, picks the most covered
        /// fractional cells as candidates, and tests them. It adopts a candidate whose fixing costs
        /// nothing, or else the one whose fixing raises the objective least. It returns true only
        /// when an integral master solution is reached without hitting UpperBound.
        /// </summary>
        private bool BranchOnCells(double target, CellState[][] cells, int candidateLimit)
        {
            Rostering.Calendar problem = bestRoster.problem;
            int width = problem.ShiftTypeCount() + 1;
            int size = problem.DayCount * width;
            int rows = cells.Length;
            double objective = columnGeneration.GetObjectiveValue();
            List<BranchCandidate> candidates = new List<BranchCandidate>(candidateLimit);
            ScaledGrid node = new ScaledGrid(target, cells, 1);
            // Coverage and weighted cost per cell are allocated once and cleared at each level.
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
                double[] values = columnGeneration.GetColumnSolution();
                for (int r = 0; r < coverage.Length; r++)
                {
                    Array.Clear(coverage[r], 0, coverage[r].Length);
                    Array.Clear(weightedCost[r], 0, weightedCost[r].Length);
                }
                // Sums, per cell, the values of the columns using it and value times column cost.
                // Example: a column at 0.5 with cost 20 and one at 0.3 with cost 10 on the same
                // cell give coverage 0.8 and weighted cost 13.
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
                        double fraction = rowCoverage[cell];
                        // A cell already covered to at least 1 is fixed in the current grid: its
                        // day becomes Violated except for that slot.
                        if (ELTERO.NRP.Core.Dbl.GE(fraction, 1.0))
                        {
                            if (rowCells[cell] != CellState.Satisfied)
                            {
                                int dayStart = cell / width * width;
                                for (int s = 0; s < width; s++)
                                {
                                    rowCells[dayStart + s] = CellState.Violated;
                                }
                                rowCells[cell] = CellState.Satisfied;
                            }
                        }
                        else if (!ELTERO.NRP.Core.Dbl.EQ(fraction, 0.0))
                        {
                            double cost = rowCost[cell];
                            // Keeps the candidateLimit best fractional cells: more coverage wins,
                            // and equal coverage goes to the lower weighted cost. Each new entry
                            // is compared with the current worst.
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
                // No fractional cell is left to branch on, so the dive stops without a result.
                if (candidates.Count == 0)
                {
                    return false;
                }
                // The sort is ascending, so the loop below tests the strongest candidate first.
                candidates.Sort(new Comparison<BranchCandidate>(CompareCandidates));
                double bestIncrease = -1.0;
                BranchCandidate bestCandidate = null;
                double parentValue = objective;
                node.Scale = parentValue;
                // Each level tests its candidates against the objective as it stood at that
                // level's start.
                node.Depth++;
                bool fixedWithoutLoss = false;
                for (int c = candidates.Count - 1; c >= 0; c--)
                {
                    BranchCandidate candidate = candidates[c];
                    int shift = candidate.Index % width;
                    int day = candidate.Index / width;
                    if (Verbosity >= AccessLevel.Execute || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + candidate.Row + " D:" + day + " S:" + shift + ") Score:" + candidate.Cost.ToString("0.0", CultureInfo.InvariantCulture) + ", Pct= " + candidate.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= AccessLevel.Execute)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    // Each candidate is tried on its own copy, so only the adopted one changes
                    // cells.
                    CellState[][] branch = CopyCells(cells);
                    int dayStart = day * width;
                    for (int s = 0; s < width; s++)
                    {
                        branch[candidate.Row][dayStart + s] = CellState.Violated;
                    }
                    branch[candidate.Row][candidate.Index] = CellState.Satisfied;
                    node.Grid = branch;
                    // Any failed master solve abandons the whole dive.
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    if (Verbosity >= AccessLevel.Execute)
                    {
                        Console.WriteLine(statusText);
                    }
                    ReportStatus();
                    // A fixing that leaves the objective unchanged is adopted at once, and the
                    // remaining candidates are not tried.
                    if (ELTERO.NRP.Core.Dbl.EQ(objective, parentValue))
                    {
                        cells = branch;
                        fixedWithoutLoss = true;
                        break;
                    }
                    // An integral solution at the target value is as good as this window allows,
                    // so the dive ends successfully.
                    if (columnGeneration.IsIntegral() && ELTERO.NRP.Core.Dbl.EQ(objective, target))
                    {
                        return true;
                    }
                    // Tracks the candidate with the smallest objective increase, to be fixed if no
                    // candidate comes without loss.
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
                // The cheapest fixing is applied to the live grid and the master is solved again,
                // because the last trial solve may have been for a different candidate.
                if (!fixedWithoutLoss)
                {
                    BranchCandidate chosen = bestCandidate;
                    int chosenShift = chosen.Index % width;
                    int chosenDay = chosen.Index / width;
                    if (Verbosity >= AccessLevel.Execute || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + chosen.Row + " D:" + chosenDay + " S:" + chosenShift + ") Count:" + candidates.Count + ", Pct= " + chosen.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= AccessLevel.Execute)
                        {
                            Console.WriteLine(statusText);
                        }
                        ReportStatus();
                    }
                    int chosenDayStart = chosenDay * width;
                    for (int s = 0; s < width; s++)
                    {
                        cells[chosen.Row][chosenDayStart + s] = CellState.Violated;
                    }
                    cells[chosen.Row][chosen.Index] = CellState.Satisfied;
                    node.Grid = cells;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= AccessLevel.Write)
                    {
                        Console.WriteLine("Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                }
                // Prunes the dive once its objective cannot beat the incumbent.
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

        /// <summary>
        /// Dives like BranchOnCells, but each branch fixes a whole column pattern for one employee
        /// row and marks that row settled. Columns with value at least 1 are fixed outright, and
        /// fractional columns of unsettled rows compete as candidates. The loop ends when every row
        /// is settled, the dive is pruned, or an integral solution appears.
        /// </summary>
        private bool BranchOnColumns(double target, CellState[][] cells, int candidateLimit)
        {
            Rostering.Calendar problem = bestRoster.problem;
            int rows = cells.Length;
            int width = problem.ShiftTypeCount() + 1;
            bool[] settled = new bool[rows];
            int settledCount = 0;
            List<int> integralRows = new List<int>(rows);
            List<Column> integralColumns = new List<Column>(rows);
            double objective = columnGeneration.GetObjectiveValue();
            ScaledGrid node = new ScaledGrid(target, cells, 1);
            // No more candidates than there are rows can be useful, since each fixing settles a
            // row.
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
                double[] values = columnGeneration.GetColumnSolution();
                for (; column != null; column = column.Next)
                {
                    // Settled rows are skipped, but index still advances below so values stay
                    // aligned with the column list.
                    if (!settled[column.ShiftType])
                    {
                        double value = values[index];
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
                // Checked before integral columns are fixed, so a pass with nothing fractional
                // leaves them unfixed and returns false.
                if (candidates.Count == 0)
                {
                    return false;
                }
                candidates.Sort(new Comparison<BranchCandidate>(CompareCandidates));
                // Integral columns fix their row's full pattern in the live grid and settle that
                // row before candidates are tried.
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
                            rowCells[dayStart + s] = CellState.Violated;
                        }
                        int shift = column.ShiftIndices[day];
                        rowCells[dayStart + shift] = CellState.Satisfied;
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
                    if (Verbosity >= AccessLevel.Execute || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + candidate.Row + ") Count:" + candidates.Count + ", Pct= " + candidate.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= AccessLevel.Execute)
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
                            rowCells[dayStart + s] = CellState.Violated;
                        }
                        int shift = column.ShiftIndices[day];
                        rowCells[dayStart + shift] = CellState.Satisfied;
                    }
                    node.Grid = branch;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= AccessLevel.Execute)
                    {
                        Console.WriteLine("Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                    // A no-loss pattern is adopted and its row settled; the other candidates wait
                    // for the next level.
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
                // Applies the least costly pattern to the live grid, settles its row and
                // re-solves, as in BranchOnCells.
                if (!fixedWithoutLoss)
                {
                    BranchCandidate chosen = bestCandidate;
                    int chosenRow = chosen.Row;
                    column = chosen.Column;
                    if (Verbosity >= AccessLevel.Execute || listener != null || ProgressChanged != null)
                    {
                        statusText = "Branch depth=" + node.Depth + " (E:" + chosen.Row + ") Count:" + candidates.Count + ", Pct= " + chosen.Fraction.ToString("0.0", CultureInfo.InvariantCulture) + " (Obj.Val.= " + objective + ")";
                        if (Verbosity >= AccessLevel.Execute)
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
                            chosenCells[dayStart + s] = CellState.Violated;
                        }
                        int shift = column.ShiftIndices[day];
                        chosenCells[dayStart + shift] = CellState.Satisfied;
                    }
                    settled[chosenRow] = true;
                    settledCount++;
                    node.Grid = cells;
                    if (!columnGeneration.SolveMasterProblem(parentValue, node, ColumnLimit, PivotLimit, true))
                    {
                        return false;
                    }
                    objective = columnGeneration.GetObjectiveValue();
                    if (Verbosity >= AccessLevel.Write)
                    {
                        Console.WriteLine("Node re-solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective);
                    }
                    statusText = "Node re-solved (cols gen'd=" + columnGeneration.columnsGenerated + "), Obj.= " + objective;
                    ReportStatus();
                }
                // Same pruning and success tests as the cell dive, checked once per level.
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
        /// Ascending order by fraction; among equal fractions the higher cost sorts first, and
        /// nulls sort lowest. Example: (0.4,1), (0.7,5), (0.7,3) are already in order, so (0.7,3)
        /// is tried first.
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
        /// Index of the weakest entry: lowest fraction, ties going to the higher cost, and the
        /// first one wins among equals. This is the mirror of the replacement rule in the candidate
        /// collection loops.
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
        /// For employees with combination rules, cuts each day holding several shifts down to one.
        /// The kept shift is the first fixed shift on fixed days, otherwise the day's entry in
        /// Assignments. A violation report is written once if any employee changed.
        /// </summary>
        private void RepairMultipleShifts(Roster roster)
        {
            int shiftCount = roster.problem.ShiftTypeCount();
            int days = roster.problem.DayCount;
            int[] shifts = new int[1];
            bool changed = false;
            for (int e = 0; e < roster.employeesCopy.Length; e++)
            {
                EmployeeSchedule employee = roster.employeesCopy[e];
                if (employee.Person.HasCombinationRules)
                {
                    bool repaired = false;
                    for (int day = 0; day < days; day++)
                    {
                        if (employee.CountShiftsOnDay(day) > 1)
                        {
                            repaired = true;
                            int shift = employee.Assignments[day];
                            if (employee.Person.FixedDays[day])
                            {
                                int dayStart = day * shiftCount;
                                for (int s = 0; s < shiftCount; s++)
                                {
                                    if (employee.Person.FixedShifts[dayStart + s])
                                    {
                                        shift = s;
                                        break;
                                    }
                                }
                            }
                            // The day is cleared before the single shift is applied, so no old
                            // shift survives alongside it.
                            roster.ClearAssignments(employee, day, 1);
                            shifts[0] = shift;
                            roster.ApplyAssignments(employee, shifts, day);
                        }
                    }
                    if (repaired)
                    {
                        employee.RescoreAll();
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                roster.WriteViolationReport(null);
            }
        }

        /// <summary>
        /// Restartable one-shot timer. It starts stopped and reports expiry only between Start and
        /// Stop.
        /// </summary>
        private class TimeLimit
        {
            private bool stopped;
            private DateTime expiry;

            internal TimeLimit()
            {
                stopped = true;
            }

            /// <summary>
            /// Stopping suppresses expiry even after the time has passed.
            /// </summary>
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

        /// <summary>
        /// Best column found so far for one employee row during rounding, with its LP value.
        /// </summary>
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

        /// <summary>
        /// Outcome of SolveWindow; Status is Infeasible for a failed master solve, Stopped for a
        /// stop or completed search, and Completed otherwise.
        /// </summary>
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

        /// <summary>
        /// One branching option. Row is the employee row; Index is the grid cell (day*width+slot)
        /// for cell branching and 0 for column branching, where Column holds the pattern. Fraction
        /// is coverage or column value, and Cost is weighted cost or column cost.
        /// </summary>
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
