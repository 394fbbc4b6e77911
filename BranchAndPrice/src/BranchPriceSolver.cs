/*
 * Solves a rostering instance by column generation followed by a greedy branching dive, and writes
 * the best integral assignment it finds back into the roster. Solve validates the instance,
 * optionally presolves it, builds a per-employee grid of day-by-shift slots and solves the root
 * master problem to get a lower bound. It then runs BranchOnCells and ECRules, which repeatedly
 * fix grid slots, re-solve through the shared ColumnGenerationSolver and commit the fixing that
 * raises the objective least. The incumbent (bestSolution), LowerBound, the stop flag and the
 * deadline are shared by these methods, and every return path of Solve calls cleanUp. Progress
 * text goes through writeUpdate to an optional logger and to event subscribers.
 */
namespace BranchAndPrice
{
    using System;
    using ELTERO.NRP.Core;

    // Branch-and-price solver
    internal class BranchPriceSolver : Rostering.IFilter, Rostering.IRosterReport
    {
        /// <summary>
        /// When true, Solve runs the presolver on the caller's roster before building the master
        /// problem, so the roster's constraints may be changed in place.
        /// </summary>
        internal bool UsePresolve                = true;
        /// <summary>
        /// Enables console tracing only; progress messages still go to writeUpdate when this is
        /// false.
        /// </summary>
        internal bool Verbose                    = false;
        /// <summary>
        /// Budget in milliseconds counted from the start of Solve; the resulting deadline is only
        /// checked when UseTimeLimit is true.
        /// </summary>
        internal int  TimeLimitMs                = 5000;
        /// <summary>
        /// Passed with MaxRounds to every SolveMasterProblem call made by Solve and by both
        /// branching methods.
        /// </summary>
        internal int  ColumnsPerRound            = 4;
        /// <summary>
        /// Converted to double and passed to Cover.CountActive; a positive result makes Solve write
        /// a violation report and makes cleanUp deactivate all cover entries afterwards.
        /// </summary>
        internal int  MaxPivots                  = 10000;
        internal int  MaxRounds                  = 10;

        /// <summary>
        /// Defaults to false, in which case the deadline is ignored and only the stop flag ends a
        /// search early.
        /// </summary>
        internal bool UseTimeLimit;

        /// <summary>
        /// Created once per Solve after all checks pass, shared by both branching methods, and
        /// disposed in cleanUp.
        /// </summary>
        private ColumnGenerationSolver columnGeneration;
        /// <summary>
        /// Objective of the root master problem; a dive counts as optimal once an integral node or
        /// the incumbent equals it within Dbl tolerance.
        /// </summary>
        internal double LowerBound;
        /// <summary>
        /// Incumbent objective, starting at the roster's total penalty before branching; it changes
        /// only when an integral master solution is applied to the roster.
        /// </summary>
        private double bestSolution ;
        /// <summary>
        /// Set at the start of Solve to the current UTC time plus TimeLimitMs.
        /// </summary>
        private DateTime deadline ;
        /// <summary>
        /// Result of Cover.CountActive in Solve; when positive, cleanUp deactivates the cover
        /// entries and rewrites the violation report.
        /// </summary>
        private int maxShiftChanges ;
        /// <summary>
        /// Reset to 0 at the start of Solve; cleanUp resets soft constraints only when it is
        /// positive.
        /// </summary>
        private int minShiftChanges ;
        /// <summary>
        /// Roster being solved; the dives apply integral solutions to it and cleanUp resets it.
        /// </summary>
        private Rostering.Roster model ;
        /// <summary>
        /// Stop flag shared by the interface members and the cancellation callback; the branching
        /// loops check it between re-solves.
        /// </summary>
        private bool stopped ; 
        /// <summary>
        /// Combined subscriber delegate, replaced only through the compare-exchange loops in
        /// AddProgressHandler and RemoveProgressHandler.
        /// </summary>
        private EventHandler<Rostering.RosterEventArgs> progressHandler ;
        private Rostering.IHandler logger;
        private System.Threading.ManualResetEvent stopEvent ;
        /// <summary>
        /// Holds the token only while a SolveAsync task runs, so Solve can start already stopped
        /// when cancellation came first.
        /// </summary>
        private System.Threading.CancellationToken solveToken;

        /// <summary>
        /// Read and written through Depth, SetDepth and the interface Count property; defaults to
        /// 1.
        /// </summary>
        private int _maxThreads = 1;

        internal BranchPriceSolver()
        {
        }

        /// <summary>
        /// A filter match means the time limit has passed; Active reflects the stop flag.
        /// </summary>
        bool Rostering.IFilter.Matches() => IsTimeLimitReached();
        bool Rostering.IFilter.Active => IsStopped();
        /// <summary>
        /// Event accessors route to the lock-free add and remove methods below.
        /// </summary>
        event EventHandler<Rostering.RosterEventArgs> Rostering.IRosterReport.Changed { add { AddProgressHandler(value); } remove { RemoveProgressHandler(value); } }
        string Rostering.IRosterReport.Name => Name();
        long Rostering.IRosterReport.Version => MaxTicks();
        /// <summary>
        /// IsReady is mapped to the stop flag, so setting it true asks a running search to stop at
        /// its next check.
        /// </summary>
        bool Rostering.IRosterReport.IsReady { get => IsStopRequested(); set => SetStopRequested(value); }
        /// <summary>
        /// Count maps to Depth and SetDepth.
        /// </summary>
        int Rostering.IRosterReport.Count { get => Depth(); set => SetDepth(value); }
        Rostering.IHandler Rostering.IRosterReport.State { get => Logger(); set => SetLogger(value); }
        System.Threading.ManualResetEvent Rostering.IRosterReport.Gate { get => StopEvent(); set => SetStopEvent(value); }
        /// <summary>
        /// Both build members run Solve and return its status text.
        /// </summary>
        string Rostering.IRosterReport.Build(Rostering.Roster roster) => Solve(roster);
        System.Threading.Tasks.Task<string> Rostering.IRosterReport.BuildAsync(Rostering.Roster roster, System.Threading.CancellationToken token) => SolveAsync(roster, token);

        /// <summary>
        /// Starts running the algorithm. The incoming specification instance may have 
        /// it's constraints changed (see presolver code).
        /// </summary>
        public System.Threading.Tasks.Task<string> SolveAsync(Rostering.Roster instance, System.Threading.CancellationToken cancellationToken)
        {
            // The callback only raises the stop flag; the search notices it at its next check, so
            // cancellation is cooperative and the task still completes with a status string.
            cancellationToken.Register(() => this.SetStopRequested(true));
            return System.Threading.Tasks.Task.Run<string>(() =>
            {
                // Set inside the worker so that Solve, running on the same thread, sees whether
                // cancellation was already requested.
                this.solveToken = cancellationToken;
                try
                {
                    return this.Solve(instance);
                }
                finally
                {
                    // Cleared in finally so a later synchronous Solve does not inherit this token.
                    this.solveToken = System.Threading.CancellationToken.None;
                }
            });
        }

        /// <summary>
        /// Returns a status text. An unsupported or infeasible instance prints its reasons to the
        /// console and returns an "Unable to start" message. The roster passed in is modified: the
        /// presolver may change its constraints and each better integral solution found is applied
        /// to it.
        /// </summary>
        public string Solve(Rostering.Roster forSpecification)
        {
            // Remember the spec and reset temporary variables
            this.model = forSpecification;
            this.minShiftChanges = 0;
            // A stop already requested through SolveAsync's token is kept; otherwise the flag is
            // cleared for this run.
            this.stopped = this.solveToken.IsCancellationRequested;
            int rows;
            int initialColCount;
            int numberOfCols;

            // Set time limit
            this.deadline = DateTime.UtcNow.AddMilliseconds(this.TimeLimitMs);

            // Nothing to solve
            if (forSpecification.employees.Length == 0 || forSpecification.problem.ShiftTypeCount() == 0 || forSpecification.problem.DayCount == 0)
            {
                // With no employees, shift types or days there is nothing to optimise, so success
                // is reported without building a master problem.
                cleanUp();
                return "Optimal solution found.";
            }

            // Limit applied here is reset again in cleanUp()
            this.maxShiftChanges = forSpecification.problem.Cover.CountActive((double)this.MaxPivots);
            // A positive count triggers a violation report rewrite here, and cleanUp deactivates
            // all cover entries and rewrites the report again on exit.
            if (this.maxShiftChanges > 0)
            {
                forSpecification.WriteViolationReport(null);
            }

            // Check for constraints the column generation cannot handle
            var errors = LowerBoundSolver.FindMultipleShiftViolations(forSpecification.problem);
            // Instances with constraints the column generation cannot model are rejected before
            // any solver state is built, and each such constraint is printed.
            if (errors != null && errors.Count > 0)
            {
                System.Console.WriteLine("The following constraints have not yet been implemented in the column generation"
                                        + System.Environment.NewLine + "algorithms and so the branch and price algorithm cannot be used on this instance: " + System.Environment.NewLine);
                foreach (string c in errors) { System.Console.WriteLine(c); }
                cleanUp();
                return "Unable to start column generation algorithm";
            } 

            // Handler for general forms of constraints
            var constraintsE = LowerBoundSolver.FindUnsupportedConstraints(forSpecification.problem);
            // Same rejection for the second list of unsupported constraint forms.
            if (constraintsE != null && constraintsE.Count > 0)
            {
                System.Console.WriteLine("The following constraints have not yet been implemented in the column generation"
                                       + System.Environment.NewLine + "algorithms and so the branch and price algorithm cannot be used on this instance:" + System.Environment.NewLine);
                foreach (string r in constraintsE) { System.Console.WriteLine(r); }
                cleanUp();
                return "Unable to start column generation algorithm";
            }

            // Check for feasibility  
            if (!forSpecification.IsFeasible())
            {
                // The master problem needs a feasible starting roster, so an infeasible one is
                // rejected with advice on how to obtain one.
                System.Console.WriteLine("The current solution is not feasible (i.e. it contains broken hard" + System.Environment.NewLine  
                                       + "constraints) and a feasible initial solution is required by the column" + System.Environment.NewLine
                                       + "generation algorithm." + System.Environment.NewLine 
                                       + "Use the solver and/or relax some of the hard constraints to soft" + System.Environment.NewLine 
                                       + "constraints to create a feasible initial solution before calling the" + System.Environment.NewLine
                                       + "column generation algorithm.");
                cleanUp();
                return "Unable to start column generation algorithm";
            }

            // Apply the presolver! which may change constraints in the instance
            if (this.UsePresolve)
            {
                if (this.Verbose) { System.Console.WriteLine("Applying presolver..."); }
                this.writeUpdate("Applying presolver...");
                // Runs only after validation passes, so a rejected instance is never changed by
                // the presolver.
                new Rostering.PreSolver().Apply(forSpecification);
            }

            // Best integer objective function value so far
            this.bestSolution  = forSpecification.GetTotalPenalty();
            // Built after presolve so the master problem sees any adjusted constraints; the
            // incumbent above is also taken after presolve.
            this.columnGeneration = new ColumnGenerationSolver(forSpecification, this, null, false, false);
            this.columnGeneration.verbose  = false ;
            // Summary printing is tied to this solver's Verbose flag, while the column
            // generation's own tracing stays off.
            if (this.Verbose) { this.columnGeneration.PrintSummary(); }

            // Build the initial branching grid from the current roster: per employee and day
            // one slot for each column plus a residual slot.
            var numOfEmps = forSpecification.employees.Length;
            // Each employee row holds DayCount blocks of ShiftTypeCount+1 slots; slot c of a day
            // sits at day*numberOfCols + c, and the last slot of each block is the residual. With
            // 3 shift types and 7 days a row has 28 entries, and day 2, shift 1 sits at index 9.
            initialColCount = forSpecification.problem.ShiftTypeCount();
            numberOfCols  = initialColCount + 1;  // add a slot for a residual column
            rows        = forSpecification.problem.DayCount * numberOfCols;  
            var solns = new Rostering2.ConditionExpression.TriState[numOfEmps][];
            for (var e = 0; e < numOfEmps; e++)
            {
                var employee = forSpecification.employees[e].Person;
                solns[e] = new Rostering2.ConditionExpression.TriState[rows];
                for (var day = 0; day < forSpecification.problem.DayCount; day++)
                {
                    var offset = day * numberOfCols;
                    // On a fixed day every slot becomes 1 except a single 0: the first shift set
                    // in FixedShifts (indexed day*ShiftTypeCount + c, without the residual), or
                    // the residual slot when none is set.
                    if (employee.FixedDays[day])  // initialize all to 1s then set the assigned column to 0
                    {
                        int deleteIdx;
                        for (var c = 0; c < numberOfCols; c++)
                        {
                            solns[e][offset + c] = (Rostering2.ConditionExpression.TriState)1;
                        }
                        deleteIdx = numberOfCols - 1;
                        for (var c = 0; c < forSpecification.problem.ShiftTypeCount(); c++)
                        {
                            if (employee.FixedShifts[day * forSpecification.problem.ShiftTypeCount() + c])
                            {
                                deleteIdx = c;
                                break;
                            }
                        }
                        solns[e][offset + deleteIdx] = (Rostering2.ConditionExpression.TriState)0;
                    }
                    else // otherwise mark matching columns and the residual column as 2, the rest as 1
                    {
                        // On a free day a shift slot gets 2 when the shift type is active and
                        // employee.CanWorkDay(c) holds, otherwise 1; the residual slot always gets
                        // 2.
                        for (var c = 0; c < initialColCount; c++)
                        {
                            if (forSpecification.problem.GetShiftType(c).IsActive && employee.CanWorkDay(c))
                                solns[e][offset + c] = (Rostering2.ConditionExpression.TriState)2;
                            else
                                solns[e][offset + c] = (Rostering2.ConditionExpression.TriState)1;
                        }
                        // last col
                        solns[e][offset + numberOfCols - 1] = (Rostering2.ConditionExpression.TriState)2;
                    }
                }
            }
            // Root node with scale 0 and depth 0 holding solns itself; the dives below work on
            // clones so this grid keeps its initial values for every attempt.
            var root = new ScaledGrid(0.0, solns, 0);

            // --------------------------------------------------------------------------
            // solve the root node
            // --------------------------------------------------------------------------
            // First solve the root node without using any fixing constraints!
            if (this.Verbose) { System.Console.WriteLine("Solving root node... "); }
            this.writeUpdate("Solving root node... ");
            // The root solve gives the lower bound used by every later optimality test.
            this.columnGeneration.SolveMasterProblem(0.0, root, this.MaxRounds, this.ColumnsPerRound, true);
            var rootFracValue = this.columnGeneration.GetObjectiveValue();
            // Stored as root.Scale so later re-solves of the root pass the root objective as their
            // bound.
            root.Scale       = rootFracValue;
            this.LowerBound = rootFracValue;
            if (this.Verbose) { System.Console.WriteLine("Root node solved (LB): ObjValue: " + rootFracValue); }
            this.writeUpdate("Root node solved (LB): ObjValue: " + rootFracValue);

            // Integer optimal solution
            if (this.columnGeneration.IsIntegral())
            {
                // An integral root solution equals the lower bound, so it is optimal and applied
                // to the roster immediately.
                this.bestSolution = rootFracValue;  
                this.columnGeneration.ApplySolution(forSpecification, false);   // Translate
                // cleanUp runs after ApplySolution, so the solution is written before the column
                // generation solver is disposed.
                cleanUp();
                if (this.Verbose) { System.Console.WriteLine("Optimal solution found at root node."); }
                this.writeUpdate("Optimal solution found at root node (Obj. func. value=" + this.bestSolution + ").");
                return "Optimal solution found at root node (Obj. func. value=" + this.bestSolution + ").";
            } else 
            {
                if (this.Verbose) { System.Console.WriteLine("Best integer LB=" + this.LowerBound); }
                this.writeUpdate("Best LB=" + this.LowerBound);
            }

            // partially integer solution (or infeasible solution)
            if (this.BranchOnCells(this.Clone(solns),1) && Dbl.EQ(this.bestSolution, this.LowerBound))
            {
                // Reached only when the cell dive with one candidate per round ended integral and
                // matched the lower bound.
                if (this.Verbose) { System.Console.WriteLine("*Optimal* solution found."); }
                this.writeUpdate("*Optimal* solution found (Obj. func. value=" + this.bestSolution + ").");
                cleanUp();
                return "Optimal solution found (Obj. func. value=" + this.bestSolution + ").";
            }

            // Timeout quick exit from first search - no second runthough
            if (this.stopped || (this.UseTimeLimit && DateTime.UtcNow > this.deadline)) 
            {
                // A stop or expired deadline after the first dive returns the incumbent without
                // further attempts.
                cleanUp();
                return "Best solution =" + this.bestSolution;
            }

            // Check if time available to retry below, if not then return
            this.columnGeneration.RestoreColumns();
            if (this.stopped || ((this.UseTimeLimit && DateTime.UtcNow.AddSeconds(10) > this.deadline)))
            {
                cleanUp();
                return "Best solution =" + this.bestSolution;
            }

            // --------------------------------------------------------------------------
            // second attempt to find solution by branching on columns
            // --------------------------------------------------------------------------
            if (this.Verbose) { System.Console.WriteLine("Re-solving..."); }
            this.writeUpdate("Re-solving...");
            // The root is re-solved with its stored objective as the bound, so the next dive
            // starts from the root relaxation rather than from the last dive's node.
            this.columnGeneration.SolveMasterProblem(root.Scale, root, this.MaxRounds, this.ColumnsPerRound, true);

            // Partially integer solution (or infeasible solution)
            if (this.ECRules(this.Clone(solns),1) && Dbl.EQ(this.bestSolution, this.LowerBound))
            {
                // The column dive (ECRules) with one candidate per round ended integral at the
                // lower bound.
                if (this.Verbose) { System.Console.WriteLine("*Optimal* solution found."); }
                this.writeUpdate("*Optimal* solution found (Obj. func. value=" + this.bestSolution + ").");
                cleanUp();
                return "Optimal solution found (Obj. func. value=" + this.bestSolution + ").";
            }

            // Run a series of experiments using different start parameters
            foreach (var exp in new int[]{ 2, 4, 8 })
            { 
                // Timeout?
                if (this.stopped || (this.UseTimeLimit && DateTime.UtcNow > this.deadline))
                {
                      // Each experiment repeats the cell dive from the root with 2, 4 and then 8
                      // candidates tried per round, so later dives compare more slots before
                      // committing one.
                      cleanUp();
                      return "Best solution =" + this.bestSolution;
                }

                this.columnGeneration.RestoreColumns();
                if (this.stopped || (this.UseTimeLimit && DateTime.UtcNow.AddSeconds(10) > this.deadline)) 
                {
                    cleanUp();
                    return "Best solution =" + this.bestSolution;
                }

                // Re-solve
                if (this.Verbose) { System.Console.WriteLine("NodeTestCount=" + exp + " Re-solving..."); }
                this.writeUpdate("Re-solving...");
                // Same root re-solve as before the column dive, repeated because each dive leaves
                // the master problem at its last node.
                this.columnGeneration.SolveMasterProblem(root.Scale, root, this.MaxRounds, this.ColumnsPerRound, true);

                // Partially integer or infeasible solution
                if (BranchOnCells(this.Clone(solns), exp) && Dbl.EQ(this.bestSolution, this.LowerBound))
                {
                    if (this.Verbose) { System.Console.WriteLine("*Optimal* solution found."); } 
                    this.writeUpdate("*Optimal* solution found (Obj. func. value=" + this.bestSolution + ").");
                    cleanUp();
                    return "Optimal solution found (Obj. func. value=" + this.bestSolution + ").";
                }
            }

            // All attempts ended without proving optimality; the incumbent value is reported, and
            // the roster holds the last integral solution applied, if any.
            cleanUp();
            return "Best solution =" + this.bestSolution;
        }

        // Deep copy of the branching grid; the original stays untouched
        private Rostering2.ConditionExpression.TriState[][] Clone(Rostering2.ConditionExpression.TriState[][] solution)
        {
            // Each row gets a new array, so fixings made during an attempt never alter the
            // caller's grid or the solns kept by Solve for later attempts.
            var clone = new Rostering2.ConditionExpression.TriState[solution.Length][];
            for (var i=0; i<clone.Length; i++)
            {
                var numOfCols = solution[i].Length;
                clone[i] = new Rostering2.ConditionExpression.TriState[numOfCols];
                for (var j=0; j<numOfCols; j++)
                {
                    clone[i][j] = solution[i][j];
                }
            }
            return clone;     
        }

        // Branch on whole fractional columns
        bool ECRules(Rostering2.ConditionExpression.TriState[][] solns, int lhs)
        {
            // Check for parameter consistency
            var numOfEmps = this.model.employeesCopy.Length;
            // Rows use the same ShiftTypeCount+1 slots per day that Solve built.
            var numOfCols   = this.model.problem.ShiftTypeCount() + 1;   // add 1 for residual column
            var id       = new bool[numOfEmps];
            var curCount = 0;

            // Keep track of columns with values of 1 or more
            var colsWithOnes   = new System.Collections.Generic.List<int>(numOfEmps);
            var colWithoutOnes = new System.Collections.Generic.List<Column>(numOfEmps);

            // Track initial objective function value
            var bestSolnSoFar      = this.columnGeneration.GetObjectiveValue();
            // Working node at depth 1 whose Scale and Grid are overwritten before each re-solve.
            var initialFracSolution = new ScaledGrid(bestSolnSoFar, solns, 1);

            // Check incoming values
            if (lhs > numOfEmps) lhs = numOfEmps;

            // Working list to pick-up best candidate
            var overflows = new System.Collections.Generic.List<BranchCandidate>(lhs);
            while (curCount<numOfEmps)
            {
                var minIndex      = 0;
                BranchCandidate rowMin = null;

                // Reset candidate columns 
                overflows.Clear();
                // The lists are rebuilt each round from the current master solution.
                colsWithOnes.Clear();
                colWithoutOnes.Clear();

                // Handle each non-removed branch
                var iter  = this.columnGeneration.listHead.Next;
                // Columns are walked from listHead.Next in step with nodeSol starting at
                // artificialColumnStart, so offset must advance for every column, skipped ones
                // included.
                var offset = this.columnGeneration.artificialColumnStart;

                // Entire node solution (not just overlaps)
                double[] nodeSol = this.columnGeneration.GetColumnSolution();
                while (iter != null)
                {
                    // Each column's ShiftType is used here as the grid row and id index, so
                    // columns of rows already fixed are ignored.
                    if (!id[iter.ShiftType])
                    {
                       // Record which columns are equal to 1 or 0 and remove from further consideration
                       var overflow = nodeSol[offset];
                       // Values at or above 1 are collected for fixing below; colWithoutOnes holds
                       // each column at the same position as its row in colsWithOnes.
                       if (Dbl.GE(overflow, 1.0))  // EQ to 1   Take a copy for further analysis
                       {
                          colsWithOnes.Add(iter.ShiftType);
                          colWithoutOnes.Add(iter);
                       } else if (Dbl.GT(overflow, 0.0)) // > 0 and < 1.0
                       {
                          double  overflowP   = overflow;
                          double  overflowPrev= iter.Cost;
                          // Keeps the lhs largest fractional values: until the list is full each
                          // one is added; afterwards one replaces the weakest kept entry found by
                          // PickMax when its value is larger, or equal with lower cost. With lhs 2
                          // and kept values 0.3 and 0.6, a 0.5 replaces 0.3.
                          if (overflows.Count < lhs)
                          {
                              overflows.Add(new BranchCandidate(iter.ShiftType, 0, overflowP, overflowPrev, iter));
                              minIndex = this.PickMax(overflows);
                              rowMin = overflows[minIndex];
                          } else
                          {
                             bool replace = false;
                             if (Dbl.GT(overflowP, rowMin.Fraction)) replace = true;
                             else if (Dbl.EQ(overflowP, rowMin.Fraction) && overflowPrev < rowMin.Score) replace = true;
                             if (replace)
                             {
                                 overflows[minIndex]  = new BranchCandidate(iter.ShiftType, 0, overflowP, overflowPrev, iter);
                                 minIndex = this.PickMax(overflows);
                                 rowMin= overflows[minIndex];
                             }
                          }
                       }
                    }
                    // Advanced for every column so nodeSol stays aligned with the list.
                    offset++;
                    iter = iter.Next;
                }
                
                if (overflows.Count == 0)
                {
                    // All columns are 0, 1, or empty.  Nothing more to do, no further raises possible.
                    return false;
                }

                // Sort so first in list has smallest fraction
                overflows.Sort(new System.Comparison<BranchCandidate>(BranchPriceSolver.CompareBranchData));

                // First set of columns with any 1s 
                for (var s = 0; s < colsWithOnes.Count; s++)
                {
                    // Each column at value 1 fixes its row: per day all slots become 1 and the
                    // column's shift slot 0. These fixings go straight into solns and are not
                    // re-solved on their own.
                    var pos          = colsWithOnes[s];
                    var iterOne      = colWithoutOnes[s];
                    var solOne       = solns[pos];
                    for (var d = 0; d < iterOne.ShiftIndices.Length; d++)
                    {
                        // Clear down the daily sections
                        var dayOffset = d * numOfCols;
                        for (var c = 0; c < numOfCols; c++)
                        {
                            solOne[dayOffset + c] = (Rostering2.ConditionExpression.TriState)1;
                        }
                        // Set all overflow cells to zero
                        var shiftIx = iterOne.ShiftIndices[d];
                        solOne[dayOffset + shiftIx] = (Rostering2.ConditionExpression.TriState)0;
                    }
                    // Counting fixed rows here lets the outer loop end once every row is fixed.
                    id[pos] = true; // signal removed
                    curCount++;
                }

                // Now try raising the entries of largest percent decrease
                var bestCandidate  = -1.0;
                BranchCandidate chosenCell   = null;
                // oldZ is the node objective before this round; every candidate is re-solved
                // against it starting from the same solns.
                var oldZ        = bestSolnSoFar;
                initialFracSolution.Scale    = oldZ;
                // Depth grows once per round, not per trial.
                initialFracSolution.Depth++;
                var retained = false;
                // Candidates are tried from the end of the sorted list, so the largest fraction
                // (ties: lowest cost) comes first.
                for (var x = overflows.Count - 1; x >= 0; x--)
                {
                    // Changes OK?
                    var cellSoFar = overflows[x];
                    var emp       = cellSoFar.Employee;
                    var iterData  = cellSoFar.Column;
                    // Each trial fixes a clone, leaving solns unchanged until a change is
                    // committed.
                    var changes   = this.Clone(solns);

                    // Do changes and re-solve root node
                    if (this.Verbose) { System.Console.WriteLine(" Brnch dpth=" + initialFracSolution.Depth + " (Emp:" + cellSoFar.Employee + ") Count:" + overflows.Count + ", Pct= " + cellSoFar.Fraction); }
                    this.writeUpdate(" Brnch dpth=" + initialFracSolution.Depth + " (Emp:" + cellSoFar.Employee + ") Count:" + overflows.Count + ", Pct= " + cellSoFar.Fraction + " (Obj.Val.= " + bestSolnSoFar + ")"); 
                    var solOuter = changes[emp];
                    for (var d = 0; d < iterData.ShiftIndices.Length; d++)
                    {
                        // Clear down the daily employee sections
                        var dayOffset = d * numOfCols;
                        for (var c = 0; c < numOfCols; c++)
                        {
                            solOuter[dayOffset + c] = (Rostering2.ConditionExpression.TriState)1;
                        }

                        // Set all overflow cells to zero
                        var shiftIx = iterData.ShiftIndices[d];
                        solOuter[dayOffset + shiftIx] = (Rostering2.ConditionExpression.TriState)0;
                    }
                    // The node grid is swapped to the trial copy before re-solving.
                    initialFracSolution.Grid = changes;

                    // Re-solve 
                    this.columnGeneration.SolveMasterProblem(oldZ, initialFracSolution, this.MaxRounds, this.ColumnsPerRound, true);
                    bestSolnSoFar = this.columnGeneration.GetObjectiveValue();
                    if (this.Verbose) { System.Console.WriteLine("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar); }
                    this.writeUpdate("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar);

                    // Objective unchanged: retain change
                    if (Dbl.EQ(bestSolnSoFar, oldZ))
                    {
                        // An unchanged objective means the fixing costs nothing, so it is kept and
                        // the remaining candidates are skipped.
                        solns = changes;
                        id[emp] = true;
                        curCount++;
                        retained = true;
                        break;
                    }

                    // Optimal value found after resolve?
                    if (this.columnGeneration.IsIntegral() && Dbl.EQ(bestSolnSoFar, this.LowerBound))
                    {
                        // Integral and equal to the lower bound proves optimality, so the dive
                        // ends here after applying it.
                        this.bestSolution = bestSolnSoFar;  
                        this.columnGeneration.ApplySolution(this.model, false);   // Translate
                        return true;
                    }

                    // Otherwise, compute best solution by choosing change
                    // which causes the smallest increase in z after resolving...
                    var delta = bestSolnSoFar - oldZ;
                    // bestCandidate starts at -1 so the first trial is always recorded; later ones
                    // replace it only with a strictly smaller increase. With deltas 2.5 then 1.0
                    // the second is chosen.
                    if (bestCandidate<0.0 || Dbl.LT(delta, bestCandidate))
                    {
                       bestCandidate = delta;
                       chosenCell = cellSoFar;
                    }

                    // Timeout quick exit from repeated rows
                    if (this.stopped || this.IsTimeLimitReached())
                    {
                        // Stopping mid-round returns false with no fixing committed this round.
                        return false;
                    } 
                } // for each cell candidate

                // With no free fixing, the least costly one is applied to solns permanently and
                // the node re-solved so the checks below see its solution.
                if (!retained)
                {
                    // Apply the candidate with the smallest increase in the objective
                    var chosenRow = chosenCell;
                    var employee = chosenRow.Employee;
                    var iterRow  = chosenRow.Column;

                    // Do changes and re-solve root node
                    if (this.Verbose) { System.Console.WriteLine(" Brnch dpth=" + initialFracSolution.Depth + " (Emp:" + chosenRow.Employee + ") Count:" + overflows.Count + ", Pct= " + chosenRow.Fraction); }
                    this.writeUpdate(" Brnch dpth=" + initialFracSolution.Depth + " (Emp:" + chosenRow.Employee + ") Count:" + overflows.Count + ", Pct= " + chosenRow.Fraction); 
                    var solInner = solns[employee];
                    for (var d = 0; d < iterRow.ShiftIndices.Length; d++)
                    {
                        // Clear down the daily sections
                        var dayOffset = d * numOfCols;
                        for (var c = 0; c < numOfCols; c++)
                        {
                            solInner[dayOffset + c] = (Rostering2.ConditionExpression.TriState)1;
                        }
                        // Set all overflow cells to zero
                        var shiftIx = iterRow.ShiftIndices[d];
                        solInner[dayOffset + shiftIx] = (Rostering2.ConditionExpression.TriState)0;
                    }
                    // The fixed row is excluded from later rounds.
                    id[employee] = true;
                    curCount++;

                    // Re-solve and keep changes regardless
                    initialFracSolution.Grid = solns;
                    this.columnGeneration.SolveMasterProblem(oldZ, initialFracSolution, this.MaxRounds, this.ColumnsPerRound, true);
                    bestSolnSoFar = this.columnGeneration.GetObjectiveValue();
                    if (this.Verbose) { System.Console.WriteLine("Node re-solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar); }
                    this.writeUpdate("Node re-solved (cols gen'd=" + this.columnGeneration.columnsGenerated + ")");
                }

                // Make sense ... we know bestSolnSoFar >= old Z so check UB
                if (Dbl.GE(bestSolnSoFar, this.bestSolution))
                    return false;

                // Only reached when the node is below the incumbent; an integral node then becomes
                // the new incumbent and ends the dive.
                if (this.columnGeneration.IsIntegral())
                {
                   // Improving OR tied for best with existing best
                   if (Dbl.EQ(bestSolnSoFar, this.LowerBound) || Dbl.LT(bestSolnSoFar, this.bestSolution))
                   {
                       this.bestSolution = bestSolnSoFar;  
                       this.columnGeneration.ApplySolution(this.model, false);   // Translate
                       if (this.Verbose) { System.Console.WriteLine("Found new UB : " + this.bestSolution); }
                       this.writeUpdate("Found new UB : " + this.bestSolution); 
                   }
                   return true;
                }

                // Timeout quick exit from Repeated rows
                if (this.stopped || this.IsTimeLimitReached())
                {
                    // Otherwise another round starts from the committed fixings.
                    return false;
                } 
            }

            // Reached once every row is fixed without an integral node.
            return false;
        }

        // Branch on single employee/day/shift cells of the fractional solution
        bool BranchOnCells(Rostering2.ConditionExpression.TriState[][] solns, int maxCandidates)
        {
            // Dives by fixing single cells (employee, day, slot) instead of whole columns: each
            // round sums column values per cell, fixes cells covered to at least 1, tries the
            // maxCandidates most covered fractional cells, commits one fixing and repeats. It
            // stops when no fractional cell remains, an integral node is reached, the node cannot
            // beat the incumbent, or the search is stopped. Returns true only after an integral
            // solution was applied.
            var numOfCols = this.model.problem.ShiftTypeCount() + 1;   // add 1 for residual column
            var numOfRows = this.model.problem.DayCount * numOfCols;
            var numOfEmps = this.model.employees.Length;
            var bestSolnSoFar = this.columnGeneration.GetObjectiveValue();
            // Working node at depth 1; Scale and Grid are replaced before each re-solve.
            var node = new ScaledGrid(bestSolnSoFar, solns, 1);
            var candidates = new System.Collections.Generic.List<BranchCandidate>(maxCandidates);

            // Per employee and cell: summed column values and cost-weighted values
            var cellValues = new double[numOfEmps][];
            var cellScores = new double[numOfEmps][];
            for (var emp = 0; emp < cellValues.Length; emp++)
            {
                cellValues[emp] = new double[numOfRows];
                cellScores[emp] = new double[numOfRows];
            }

            do
            {
                var minIndex = 0;
                BranchCandidate weakest = null;
                candidates.Clear();

                // As in ECRules, offset runs in step with the column list starting at
                // artificialColumnStart.
                var iter = this.columnGeneration.listHead.Next;
                var offset = this.columnGeneration.artificialColumnStart;
                double[] nodeSol = this.columnGeneration.GetColumnSolution();
                for (var emp = 0; emp < cellValues.Length; emp++)
                {
                    // Cleared every round because the sums are rebuilt from the current master
                    // solution.
                    Array.Clear(cellValues[emp], 0, cellValues[emp].Length);
                    Array.Clear(cellScores[emp], 0, cellScores[emp].Length);
                }

                // Sum the fractional column values per cell
                while (iter != null)
                {
                    var value = nodeSol[offset];
                    if (Dbl.GT(value, 0.0))
                    {
                        var values = cellValues[iter.ShiftType];
                        var scores = cellScores[iter.ShiftType];
                        for (var d = 0; d < iter.ShiftIndices.Length; d++)
                        {
                            // A column adds its value to the cell of each day's shift and its
                            // value times cost to the score. Two columns of employee 0 at 0.4 and
                            // 0.6 that both use day 1, slot 2 give that cell 1.0, and it is fixed
                            // below; a cell used only by the 0.4 column becomes a candidate at
                            // 0.4.
                            var cell = d * numOfCols + iter.ShiftIndices[d];
                            values[cell] += value;
                            scores[cell] += value * iter.Cost;
                        }
                    }
                    offset++;
                    iter = iter.Next;
                }

                // Fix fully covered cells and collect the fractional ones
                for (var emp = 0; emp < solns.Length; emp++)
                {
                    var sol = solns[emp];
                    var values = cellValues[emp];
                    var scores = cellScores[emp];
                    for (var cell = 0; cell < values.Length; cell++)
                    {
                        var value = values[cell];
                        // A covered cell sets its day block to 1 and the cell to 0; cells already
                        // 0 are skipped, so later rounds do not rewrite them.
                        if (Dbl.GE(value, 1.0))
                        {
                            if (sol[cell] != (Rostering2.ConditionExpression.TriState)0)
                            {
                                // Integer division gives the day block start: with 4 slots per
                                // day, cell 9 starts at 8.
                                var dayStart = cell / numOfCols * numOfCols;
                                for (var col = 0; col < numOfCols; col++)
                                {
                                    sol[dayStart + col] = (Rostering2.ConditionExpression.TriState)1;
                                }
                                sol[cell] = (Rostering2.ConditionExpression.TriState)0;
                            }
                        }
                        else if (!Dbl.EQ(value, 0.0))
                        {
                            var score = scores[cell];
                            // Same top-k selection as ECRules, keyed on the summed value and the
                            // cost-weighted score.
                            if (candidates.Count < maxCandidates)
                            {
                                candidates.Add(new BranchCandidate(emp, cell, value, score, null));
                                minIndex = this.PickMax(candidates);
                                weakest = candidates[minIndex];
                            }
                            else
                            {
                                bool replace = false;
                                if (Dbl.GT(value, weakest.Fraction)) replace = true;
                                else if (Dbl.EQ(value, weakest.Fraction) && score < weakest.Score) replace = true;
                                if (replace)
                                {
                                    candidates[minIndex] = new BranchCandidate(emp, cell, value, score, null);
                                    minIndex = this.PickMax(candidates);
                                    weakest = candidates[minIndex];
                                }
                            }
                        }
                    }
                }

                if (candidates.Count == 0)
                {
                    // No fractional cells left
                    return false;
                }

                // Sort so first in list has smallest fraction
                candidates.Sort(new System.Comparison<BranchCandidate>(BranchPriceSolver.CompareBranchData));

                // -1 marks that no trial delta has been recorded yet.
                var bestCandidate = -1.0;
                BranchCandidate chosenCell = null;
                var oldZ = bestSolnSoFar;
                node.Scale = oldZ;
                // Depth grows once per round, not per trial.
                node.Depth++;
                var retained = false;
                for (var x = candidates.Count - 1; x >= 0; x--)
                {
                    var cellSoFar = candidates[x];
                    // SlotIndex splits back into day and slot: with 4 slots per day, index 9 is
                    // day 2, slot 1.
                    var shift = cellSoFar.SlotIndex % numOfCols;
                    var day = cellSoFar.SlotIndex / numOfCols;
                    if (this.Verbose) { System.Console.WriteLine(" Brnch dpth=" + node.Depth + " (E:" + cellSoFar.Employee + " D:" + day + " S:" + shift + ") Scre:" + cellSoFar.Score + ", Pct= " + cellSoFar.Fraction); }
                    this.writeUpdate(" Brnch dpth=" + node.Depth + " (E:" + cellSoFar.Employee + " D:" + day + " S:" + shift + ") Scre:" + cellSoFar.Score + ", Pct= " + cellSoFar.Fraction + " (Obj.Val.= " + bestSolnSoFar + ")");

                    // Fix the cell in a copy and re-solve
                    var changes = this.Clone(solns);
                    var dayStart = day * numOfCols;
                    for (var col = 0; col < numOfCols; col++)
                    {
                        changes[cellSoFar.Employee][dayStart + col] = (Rostering2.ConditionExpression.TriState)1;
                    }
                    changes[cellSoFar.Employee][cellSoFar.SlotIndex] = (Rostering2.ConditionExpression.TriState)0;
                    node.Grid = changes;
                    this.columnGeneration.SolveMasterProblem(oldZ, node, this.MaxRounds, this.ColumnsPerRound, true);
                    bestSolnSoFar = this.columnGeneration.GetObjectiveValue();
                    if (this.Verbose) { System.Console.WriteLine("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar); }
                    this.writeUpdate("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar);

                    // Objective unchanged: retain change
                    if (Dbl.EQ(bestSolnSoFar, oldZ))
                    {
                        // A free fixing is kept and ends the round without trying the other
                        // candidates.
                        solns = changes;
                        retained = true;
                        break;
                    }

                    // Optimal value found after resolve?
                    if (this.columnGeneration.IsIntegral() && Dbl.EQ(bestSolnSoFar, this.LowerBound))
                    {
                        // Integral at the lower bound proves optimality, so the solution is
                        // applied and the dive ends.
                        this.bestSolution = bestSolnSoFar;
                        this.columnGeneration.ApplySolution(this.model, false);   // Translate
                        return true;
                    }

                    // Remember the change with the smallest increase in z
                    var delta = bestSolnSoFar - oldZ;
                    if (bestCandidate < 0.0 || Dbl.LT(delta, bestCandidate))
                    {
                        bestCandidate = delta;
                        chosenCell = cellSoFar;
                    }

                    // Only the deadline is checked here; the stop flag is read by the loop
                    // condition after the round.
                    if (this.IsTimeLimitReached())
                    {
                        return false;
                    }
                }

                // The least costly fixing is written into solns itself and re-solved so the checks
                // below use that node.
                if (!retained)
                {
                    // Apply the candidate with the smallest increase in the objective
                    var chosenRow = chosenCell;
                    var shift = chosenRow.SlotIndex % numOfCols;
                    var day = chosenRow.SlotIndex / numOfCols;
                    if (this.Verbose) { System.Console.WriteLine(" Brnch dpth=" + node.Depth + " (Emp:" + chosenRow.Employee + " Day:" + day + " Shift:" + shift + ") Count:" + candidates.Count + ", Pct= " + chosenRow.Fraction); }
                    this.writeUpdate(" Brnch dpth=" + node.Depth + " (Emp:" + chosenRow.Employee + " Day:" + day + " Shift:" + shift + ") Count:" + candidates.Count + ", Pct= " + chosenRow.Fraction + " (Obj.Val.= " + bestSolnSoFar + ")");
                    var dayStart = day * numOfCols;
                    for (var col = 0; col < numOfCols; col++)
                    {
                        solns[chosenRow.Employee][dayStart + col] = (Rostering2.ConditionExpression.TriState)1;
                    }
                    solns[chosenRow.Employee][chosenRow.SlotIndex] = (Rostering2.ConditionExpression.TriState)0;
                    node.Grid = solns;
                    this.columnGeneration.SolveMasterProblem(oldZ, node, this.MaxRounds, this.ColumnsPerRound, true);
                    bestSolnSoFar = this.columnGeneration.GetObjectiveValue();
                    if (this.Verbose) { System.Console.WriteLine("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar); }
                    this.writeUpdate("Node solved (cols gen'd=" + this.columnGeneration.columnsGenerated + "), Obj.= " + bestSolnSoFar);
                }

                // No better than the best solution so far
                if (Dbl.GE(bestSolnSoFar, this.bestSolution))
                    return false;

                // Only reached when the node is below the incumbent; an integral node then becomes
                // the new incumbent and ends the dive.
                if (this.columnGeneration.IsIntegral())
                {
                    // Improving OR tied for best with existing best
                    if (Dbl.EQ(bestSolnSoFar, this.LowerBound) || Dbl.LT(bestSolnSoFar, this.bestSolution))
                    {
                        this.bestSolution = bestSolnSoFar;
                        this.columnGeneration.ApplySolution(this.model, false);   // Translate
                        if (this.Verbose) { System.Console.WriteLine("Found new UB : " + this.bestSolution); }
                        this.writeUpdate("Found new UB : " + this.bestSolution);
                    }
                    return true;
                }
            }
            while (!this.stopped && !this.IsTimeLimitReached());

            // Reached when the stop flag or the deadline ends the loop.
            return false;
        }

        // Orders candidates by ascending fraction; equal fractions by descending score
        private static int CompareBranchData(BranchCandidate x, BranchCandidate y)
        {
            // Null sorts first. Fractions within Dbl tolerance count as equal, and then the higher
            // score sorts first, so the last entry has the largest fraction and, among ties, the
            // lowest score; the dives try it first. For example, (0.4, 5), (0.7, 3) and (0.7, 8)
            // sort as (0.4, 5), (0.7, 8), (0.7, 3).
            if (x == null)
            {
                if (y == null) 
                    return 0;
                else 
                    return -1;
            }
            else
            {
                // ...then y is null or isn't!
                if (y == null) 
                    return 1;

                if (Dbl.EQ(x.Fraction, y.Fraction))
                {
                    if (x.Score < y.Score) 
                        return 1;
                    if (x.Score > y.Score) 
                        return -1;

                    return 0;
                } 

                if (x.Fraction < y.Fraction)
                    return -1;

                return 1;
            }
        }

        // Return pick-list index of the weakest kept candidate, the one with the 
        // smallest fraction (ties: largest score)
        private int PickMax(System.Collections.Generic.List<BranchCandidate> overflows)
        {
            // This is the opposite end of CompareBranchData's order. For example, (0.3, 2), (0.3,
            // 9) and (0.8, 1) give index 1.
            var ro = 0;
            for (var r = 1; r < overflows.Count; r++)
            {
                var possibleMax = overflows[r];
                if (Dbl.LT(possibleMax.Fraction, overflows[ro].Fraction))
                {
                    ro = r;
                } else if (Dbl.EQ(possibleMax.Fraction, overflows[ro].Fraction) && possibleMax.Score > overflows[ro].Score)
                {
                    ro = r;
                }
            }
            return ro;
        }

        // True once the time limit is in use and has passed
        public bool IsTimeLimitReached()
        {
            // With UseTimeLimit false this is always false, whatever TimeLimitMs holds.
            return this.UseTimeLimit && DateTime.UtcNow > this.deadline;
        }

        // Reset variables that have been overiden in above code
        private void cleanUp()
        {
            // Restores what Solve changed: cover entries when maxShiftChanges is positive and soft
            // constraints when minShiftChanges is positive, then disposes the column generation
            // solver.
            if (this.maxShiftChanges > 0)
            {
                this.model.problem.Cover.DeactivateAll();
                this.model.WriteViolationReport(null);
            }

            // Reset min shifts...
            if (this.minShiftChanges > 0)
            {
                ColumnGenerationSolver.ResetSoftConstraints(this.model.problem);
                this.model.EvaluateWithDetails(false);
            }

            // The null check covers a return made before the first column generation solver was
            // created.
            if (this.columnGeneration != null) this.columnGeneration.Dispose();
        }

        // Notify observers that an important milestone has been passed
        private void writeUpdate(string message)
        {
            // Skips building the message when there is no logger and no subscriber.
            if (this.logger == null && this.progressHandler == null) { return ; }

            // Post-process with lower bound and best feasible value
            var notifMsg = message 
                         + System.Environment.NewLine + System.Environment.NewLine
                         + "(lower bound=" + this.LowerBound + ", best solution so far=" + this.bestSolution + ")";
            if (this.logger != null)
            {
                // The logger receives the same text as event subscribers, with no roster attached.
                this.logger.Handle(notifMsg, (Rostering.Roster)null);
            }
            if (this.progressHandler != null)
            {
                this.progressHandler(this, new Rostering.RosterEventArgs(notifMsg, (Rostering.Roster)null));
            }
        }

        public bool IsStopped()
        {
            // Same flag as IsStopRequested.
            return this.stopped;
        }

        /// <summary>
        /// Stop flag.
        /// </summary>
        public bool IsStopRequested()
        {
            return this.stopped;
        }

        public void SetStopRequested(bool a)
        {
            // Setting true makes the branching loops return at their next check; Solve resets the
            // flag from the token when it starts.
            this.stopped = a;
        }

        // Return name of solver
        public string Name()
        {
            return "Branch and Price";
        }

        public long MaxTicks()
        {
            // Always 0; exposed as the interface Version.
            return 0L;
        }

        public int Depth()
        {
            // Returns _maxThreads, also exposed as the interface Count.
            return this._maxThreads;
        }

        public void SetDepth(int a)
        {
            this._maxThreads = a;
        }

        // Return observer
        public Rostering.IHandler Logger()
        {
            return this.logger;
        }

        // Set observer 
        public void SetLogger(Rostering.IHandler a)
        {
            this.logger = a;
        }

        public System.Threading.ManualResetEvent StopEvent()
        {
            // Stored and returned through the interface Gate property.
            return this.stopEvent;
        }

        public void SetStopEvent(System.Threading.ManualResetEvent a)
        {
            this.stopEvent = a;
        }

        public void AddProgressHandler(EventHandler<Rostering.RosterEventArgs> value)
        {
            // Lock-free add: builds the combined delegate from a snapshot and publishes it only if
            // the field still holds that snapshot; otherwise it retries with the newer value, so
            // concurrent subscriptions are not lost.
            EventHandler<Rostering.RosterEventArgs> eventHandler = this.progressHandler;
            EventHandler<Rostering.RosterEventArgs> expected;
            do
            {
                expected = eventHandler;
                EventHandler<Rostering.RosterEventArgs> updated = (EventHandler<Rostering.RosterEventArgs>)System.Delegate.Combine(expected, value);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<Rostering.RosterEventArgs>>(ref this.progressHandler, updated, expected);
            }
            while (eventHandler != expected);
        }

        public void RemoveProgressHandler(EventHandler<Rostering.RosterEventArgs> value)
        {
            // Same compare-exchange retry as AddProgressHandler, using Delegate.Remove.
            EventHandler<Rostering.RosterEventArgs> eventHandler = this.progressHandler;
            EventHandler<Rostering.RosterEventArgs> expected;
            do
            {
                expected = eventHandler;
                EventHandler<Rostering.RosterEventArgs> updated = (EventHandler<Rostering.RosterEventArgs>)System.Delegate.Remove(expected, value);
                eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler<Rostering.RosterEventArgs>>(ref this.progressHandler, updated, expected);
            }
            while (eventHandler != expected);
        }

        // Internal class for holding information needed to calc overflows...
        internal class BranchCandidate
        {
            /// <summary>
            /// A column's master value in ECRules or a cell's summed value in BranchOnCells; it
            /// orders candidates.
            /// </summary>
            internal double Fraction;
            /// <summary>
            /// The column cost in ECRules or the value-weighted cost sum in BranchOnCells; the
            /// lower score wins ties.
            /// </summary>
            internal double Score;
            /// <summary>
            /// Grid row index.
            /// </summary>
            internal int Employee;
            /// <summary>
            /// Grid slot day*slotsPerDay + slot for cell candidates; 0 for column candidates.
            /// </summary>
            internal int SlotIndex;
            /// <summary>
            /// The candidate column in ECRules; null for cell candidates.
            /// </summary>
            internal Column Column;
            internal BranchCandidate (int emp, int col, double fraction, double score, Column column)
            {
                this.Fraction  = fraction;
                this.Score = score;
                this.Employee  = emp;
                this.SlotIndex  = col;
                this.Column  = column;
            }
        }
    }

    /// <summary>
    /// Three levels numbered 0 to 2.
    /// </summary>
    enum CoverMode
    {
        None    = 0,
        Partial = 1,
        Full    = 2
    }
}
