/*
 * Searches a roster for penalty-reducing changes and offers each one it finds to a bounded
 * collector, instead of keeping them in the roster. Optimize caps penalties, runs a presolver, and
 * builds random hash keys and chain buffers. RunSearch then runs three depth-one neighbourhood
 * searches and after them a variable depth search, in which ExtendChain grows chains of single
 * changes and two-employee swaps. Every trial is applied to the shared roster, scored and undone,
 * so the assignments, the running XOR hash and the cached penalty fields must return to their
 * prior values after it. A probing table of visited hash markers and a tabu list stop states and
 * phases from repeating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CoverGrid {
    /// <summary>
    /// Implements IFilter and ISearchSource. Through IFilter, the depth-one searches, which get
    /// this object as their stop condition, can poll the stop flag and the time limit. Through
    /// ISearchSource, callers start a search with Evaluate or EvaluateAsync. All search state lives
    /// in instance fields, and each Optimize call overwrites them.
    /// </summary>
    internal class IProgressSink : Rostering.IFilter, Optimization.ISearchSource {
        /// <summary>
        /// DebugLogging writes a trace line for every start day of the variable depth search, plus
        /// the totals at the end of each stage. VerboseLogging writes only the phase summaries.
        /// Either flag also logs the start and end of the presolver.
        /// </summary>
        internal bool DebugLogging = false;
        public bool VerboseLogging = false;
        private const bool UseHashTable = true;
        private const bool UseTabuList = true;
        /// <summary>
        /// ExtendChain calls ReportProgress on every 50th pass of its chain loop. Employee phases
        /// and cover phases share one countdown, which is local to each chain. The depth-zero loop
        /// reports separately, once per start day.
        /// </summary>
        private const int ProgressInterval = 50;
        /// <summary>
        /// searchStart is used only for the evaluations-per-second rate in ReportProgress. deadline
        /// is set once in Optimize, and IsTimeUp compares the clock against it.
        /// </summary>
        private DateTime searchStart = new DateTime();
        private DateTime deadline = new DateTime();
        /// <summary>
        /// The values 0, 1 and 2 match the nextType codes the chain search uses: accept now,
        /// continue with an employee, continue as a cover phase. The values 3 and 4 match the codes
        /// for a single change and a two-employee swap in tabu rows and chainChangeTypes. The code
        /// itself writes these as literals.
        /// </summary>
        private const int KindDirect = 0;
        private const int KindEmployee = 1;
        private const int KindCover = 2;
        private const int KindChange = 3;
        private const int KindSwap = 4;
        private const int KindOther = 5;
        /// <summary>
        /// Holds one six-int row per chain depth. RunVariableDepthSearch writes row 0 for the
        /// depth-zero move, and ExtendChain writes row depth-1 for the step it applies at that
        /// depth. The check at depth d scans rows 0 to d-2, all of them written during the current
        /// chain, so a chain never repeats a move it has already made.
        /// </summary>
        private int[][] tabuMoves = null;
        /// <summary>
        /// Column meanings of a tabu row: the first employee's Order, the second employee's Order
        /// for swaps, the start day, the block size, the move code, and the new shift for single
        /// changes. The code indexes the columns with literals that match these constants.
        /// </summary>
        private const int TabuEmployeeIndex = 0;
        private const int TabuSecondEmployeeIndex = 1;
        private const int TabuDayIndex = 2;
        private const int TabuBlockSizeIndex = 3;
        private const int TabuMoveTypeIndex = 4;
        private const int TabuShiftIndex = 5;
        /// <summary>
        /// XOR of the assignmentKeys entry for every assigned cell of the roster. Every apply and
        /// release in the search XORs the same keys in or out, so the value returns to its earlier
        /// value once a trial is undone. CheckHash can compare it with a full ComputeHash.
        /// </summary>
        private int currentHash;
        /// <summary>
        /// Holds one random key per employee, day and shift type. The unassigned shift has no key,
        /// which is why every hash update skips noShift; unassigned cells add nothing to the hash.
        /// </summary>
        private int[][][] assignmentKeys = null;
        /// <summary>
        /// employeeKeys and dayKeys build phase markers rather than state hashes. The state hash
        /// XOR an employee key marks an employee phase, and the state hash XOR the keys of flagged
        /// days marks a cover phase. One roster state can therefore be marked as visited separately
        /// for several different phases.
        /// </summary>
        private int[] employeeKeys = null;
        private int[] dayKeys = null;
        /// <summary>
        /// Open-addressing table of visited hashes and markers, in which 0 means an empty slot.
        /// RunSearch sizes it once per run, and it is cleared and refilled from recordedHashes at
        /// fixed points of the search.
        /// </summary>
        private int[] hashTable = null;
        /// <summary>
        /// Total number of scored trials across the depth-one searches, the depth-zero loop and all
        /// chains. ReportProgress and the log lines read it.
        /// </summary>
        private long evaluationCount = 0;
        /// <summary>
        /// The chain buffers are indexed by depth-1, with one entry per step ExtendChain has
        /// applied. They keep the step type, the employees, the start day and the shift arrays, so
        /// the chain can be undone in reverse and each step turned into a child record. ExtendChain
        /// starts at depth 2, so it never writes entry 0.
        /// </summary>
        private int[] chainChangeTypes = null;
        private Rostering.EmployeeSchedule[] chainSecondEmployees;
        private int[] chainStartDays = null;
        private Rostering.EmployeeSchedule[] chainEmployees;
        private int[][] chainOldShifts = null;
        private int[][] chainNewShifts = null;
        private int[][] chainSwapShifts = null;
        private int[][] chainSpareShifts = null;
        private int[] chainChangeCounts = null;
        /// <summary>
        /// Snapshot of every employee's row, taken at the start of the variable depth search.
        /// CountChange compares against it, so chain steps count changes relative to the starting
        /// roster rather than the previous step.
        /// </summary>
        private int[][] initialShifts = null;
        private bool[][] initialAssignments = null;
        /// <summary>
        /// Indexed by shift number, including the unassigned index; false marks an inactive shift
        /// type. The search's own moves never start on a block that holds a false shift and never
        /// assign one.
        /// </summary>
        private bool[] shiftAllowed = null;
        /// <summary>
        /// Taken from the evaluator and indexed by Person.EmployeeIndex. FixedDays is read only for
        /// employees marked here. Any fixed day inside a block excludes that block for the
        /// employee, whether as the mover, as a swap partner or as a cover candidate.
        /// </summary>
        private bool[] frozenEmployees = null;
        private Rostering.SwapFeasibilityChecker evaluator = null;
        private bool hasRestrictedShifts = false;
        private double minimumWeight = 0;
        private double maximumWeight = 0;
        /// <summary>
        /// Every hash passed to RecordHash, kept across table clears. After each clear the search
        /// re-adds them, so states already offered to the collector stay marked as seen for the
        /// rest of the run. Each Optimize call starts a new list.
        /// </summary>
        private List<int> recordedHashes = null;
        /// <summary>
        /// Multicast handler that ReportProgress invokes. The add and remove methods replace it
        /// atomically.
        /// </summary>
        private EventHandler<Rostering.RosterEventArgs> progressHandler = null;

        /// <summary>
        /// Adds a handler without a lock. It combines the handler with the delegate it last read
        /// and writes the result only if the field still holds that delegate, retrying otherwise,
        /// so two concurrent adds cannot overwrite each other.
        /// </summary>
        public void AddProgressHandler(EventHandler<Rostering.RosterEventArgs> handler) {
            EventHandler<Rostering.RosterEventArgs> current = this.progressHandler;
            EventHandler<Rostering.RosterEventArgs> previous;
            do {
                previous = current;
                EventHandler<Rostering.RosterEventArgs> combined = (EventHandler<Rostering.RosterEventArgs>)Delegate.Combine(previous, handler);
                // CompareExchange returns the value the field held before the call. If that
                // differs from previous, another thread changed the field in between, and the loop
                // combines again against the newer value.
                current = Interlocked.CompareExchange(ref this.progressHandler, combined, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Removes a handler with the same compare-and-retry loop as AddProgressHandler.
        /// Delegate.Remove returns the list unchanged when the handler is not in it, so removing an
        /// unknown handler has no effect.
        /// </summary>
        public void RemoveProgressHandler(EventHandler<Rostering.RosterEventArgs> handler) {
            EventHandler<Rostering.RosterEventArgs> current = this.progressHandler;
            EventHandler<Rostering.RosterEventArgs> previous;
            do {
                previous = current;
                EventHandler<Rostering.RosterEventArgs> combined = (EventHandler<Rostering.RosterEventArgs>)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref this.progressHandler, combined, previous);
            }
            while ((object)current != previous);
        }

        /// <summary>
        /// Returns the stop flag, the same value ReadStopped returns.
        /// </summary>
        public bool IsEnabled() {
            return this.stopped;
        }

        /// <summary>
        /// Sets the stop flag. The depth-zero loop, the chain scans and the cover phase read it
        /// between blocks and employees and return as soon as it is true. EvaluateAsync's
        /// cancellation callback sets it this way.
        /// </summary>
        public void SetEnabled(bool value) {
            this.stopped = value;
        }

        public bool ReadStopped() {
            return this.stopped;
        }

        /// <summary>
        /// Through IFilter, Active reports the stop flag and Matches reports the time limit. These
        /// are what the depth-one searches see when they are handed this object as their stop
        /// condition.
        /// </summary>
        bool Rostering.IFilter.Active => ReadStopped();

        bool Rostering.IFilter.Matches() => IsTimeUp();

        public long GetEvaluationCount() {
            return this.evaluationCount;
        }

        /// <summary>
        /// With UseTimeLimit on, the default TimeLimitMs of 30000 sets the deadline 30 seconds
        /// after Optimize starts. With it off, IsTimeUp always returns false, and only the stop
        /// flag or the end of the loops ends a run.
        /// </summary>
        public bool UseTimeLimit = true;
        public int TimeLimitMs = 30000;
        /// <summary>
        /// MaxChainLength sizes the tabu rows and chain buffers and is the deepest depth
        /// ExtendChain reaches. Chains are started only when it is above 1.
        /// </summary>
        public int MaxChainLength = 300;
        /// <summary>
        /// Chain steps try blocks of 1 to NextMoveMaxBlockSize days, and the depth-zero loop tries
        /// blocks of 1 to MaxBlockSizeAtDepthZero days. ValidateSettings clamps both to the range 1
        /// to DayCount before they are used.
        /// </summary>
        public int NextMoveMaxBlockSize = 5;
        public int MaxBlockSizeAtDepthZero = 2;
        /// <summary>
        /// CapPenalties passes PenaltyCap to the cover, block, pairing and rule objects. When
        /// capping took place, PenaltyCap also widens minimumWeight and maximumWeight.
        /// </summary>
        public double PenaltyCap = 1000;
        /// <summary>
        /// Budget of changed cells a move may contain. Depth-zero moves count differing days
        /// directly, with swaps counting two per differing day. Chain steps count through
        /// CountChange against the starting snapshot. A value of 0 or less makes Optimize return an
        /// empty collector, and 1 runs only the first depth-one search.
        /// </summary>
        public int MaxChanges = 8;

        /// <summary>
        /// Starts as true and keeps whatever value the last run left. Optimize sets it from the
        /// cancellation token just before the search begins.
        /// </summary>
        private bool stopped = true;

        /// <summary>
        /// Runs Optimize on the thread pool with a target penalty of 0. Cancelling the token sets
        /// the stop flag through the registered callback, so a running search stops at its next
        /// check. Optimize also reads the token once, before the search, to set the flag's starting
        /// value.
        /// </summary>
        public Task<Optimization.TopNCollector> EvaluateAsync(Rostering.Roster roster, int capacity, CancellationToken cancellationToken) {
            cancellationToken.Register(() => this.SetEnabled(true));
            return Task.Run<Optimization.TopNCollector>(() => this.Optimize(roster, capacity, 0d, cancellationToken));
        }

        /// <summary>
        /// Runs Optimize synchronously with a target of 0 and no token. The stop flag therefore
        /// starts false, and only the time limit or a SetEnabled(true) from another thread ends the
        /// run early.
        /// </summary>
        public Optimization.TopNCollector Evaluate(Rostering.Roster roster, int capacity) {
            return this.Optimize(roster, capacity, 0d);
        }

        /// <summary>
        /// Prepares the per-run state, runs RunSearch and returns the sorted collector. Apart from
        /// the presolver, every move is applied and then undone, so the caller gets move records,
        /// not a changed roster. targetPenalty only decides the early exit: a roster already at or
        /// below it is not searched.
        /// </summary>
        internal Optimization.TopNCollector Optimize(Rostering.Roster roster, int capacity, double targetPenalty, CancellationToken cancellationToken = default) {
            this.searchStart = DateTime.UtcNow;
            if (this.UseTimeLimit)
                this.deadline = DateTime.UtcNow.AddMilliseconds(Convert.ToDouble(this.TimeLimitMs));
            // The collector is created before any early exit, so every return path hands back a
            // collector, empty when nothing was searched.
            Optimization.TopNCollector collector = new Optimization.TopNCollector(capacity);
            // dayCount and shiftCount size the hash keys and snapshot arrays below.
            int dayCount = roster.problem.DayCount;
            int shiftCount = roster.problem.ShiftTypeCount();
            // With no employees or no shift types there is nothing to change. The method returns
            // before capping penalties and before setting the stop flag.
            if (roster.employees.Length == 0 || shiftCount == 0) {
                this.Finish();
                return collector;
            }
            // A budget of zero changes allows no move at all, so the search is skipped.
            if (this.MaxChanges <= 0) {
                this.Finish();
                return collector;
            }
            // Capping happens before Recalculate, so every penalty the search compares is measured
            // with the capped weights. Gains recorded in the collector are therefore in capped
            // terms, even though RestorePenalties later re-evaluates the roster with the uncapped
            // weights.
            bool penaltiesCapped = this.CapPenalties(roster, this.PenaltyCap);
            roster.Recalculate();
            // Example: with Evaluate's target of 0, a roster penalty of 0 satisfies Dbl.LE, and
            // the method undoes the caps and returns an empty collector. Any positive penalty
            // continues.
            if (ELTERO.NRP.Core.Dbl.LE(roster.GetTotalPenalty(), targetPenalty)) {
                if (penaltiesCapped)
                    this.RestorePenalties(roster);
                this.Finish();
                return collector;
            }
            if (this.DebugLogging || this.VerboseLogging) {
                Rostering2.Logger.Write("Applying presolver...");
            }
            // The first progress report happens here, with an empty collector, so the handler sees
            // the presolver stage.
            this.ReportProgress("Applying presolver...", collector);
            // The presolver changes the roster itself. The hash, the snapshot used by CountChange
            // and every penalty the search compares are all based on the presolved roster.
            new Rostering.PreSolver().Apply(roster);
            if (this.DebugLogging || this.VerboseLogging) {
                Rostering2.Logger.Log("  Done.");
            }
            // When penalties were capped, the weight range is widened to include PenaltyCap.
            // Example: with weights from 5 to 50 and a cap of 1000, the minimum stays 5 and the
            // maximum becomes 1000. With a cap of 3, the minimum becomes 3 and the maximum stays
            // 50. A negative minimum is also replaced by the cap.
            this.minimumWeight = roster.problem.MinimumWeight;
            this.maximumWeight = roster.problem.MaximumWeight;
            if (penaltiesCapped) {
                if (this.minimumWeight < 0 || this.PenaltyCap < this.minimumWeight)
                    this.minimumWeight = this.PenaltyCap;
                if (this.PenaltyCap > this.maximumWeight)
                    this.maximumWeight = this.PenaltyCap;
            }
            // The generator is seeded from the clock, so the hash keys, and with them every hash
            // value, differ between runs. Only equality within one run matters.
            Random random = new Random((int)DateTime.UtcNow.Ticks);
            // Read after the presolver: a token cancelled before this point makes the search start
            // already stopped.
            this.stopped = cancellationToken.IsCancellationRequested;
            this.evaluationCount = 0;
            // The problem is also the source of the shift types checked below and of the
            // evaluator.
            Rostering.Calendar schedule = roster.problem;
            // The array is sized shiftCount + 1 so that roster.unassignedShift can be used as an index. noShift
            // is always allowed.
            this.shiftAllowed = new bool[shiftCount + 1];
            this.shiftAllowed[roster.unassignedShift] = true;
            // hasRestrictedShifts stays false when every shift type is active, which lets every
            // later loop skip the per-day shiftAllowed and IsActive checks.
            this.hasRestrictedShifts = false;
            for (int shift = 0; shift < shiftCount; shift = shift + 1) {
                if (!schedule.GetShiftType(shift).IsActive) {
                    this.hasRestrictedShifts = true;
                    this.shiftAllowed[shift] = false;
                } else
                    this.shiftAllowed[shift] = true;
            }
            // The checker supplies the flags for employees with locked days. It is also passed to
            // the three depth-one searches.
            this.evaluator = new Rostering.SwapFeasibilityChecker(schedule);
            this.frozenEmployees = this.evaluator.employeeHasLockedDays;
            // Runs before the buffers are built, so the block-size loops can rely on sizes between
            // 1 and DayCount.
            this.ValidateSettings(roster);
            // Each employee gets a dayCount by shiftCount key grid, one key per assignable cell,
            // plus one employee key. Each day gets one day key.
            this.assignmentKeys = new int[roster.employees.Length][][];
            this.employeeKeys = new int[roster.employees.Length];
            this.dayKeys = new int[dayCount];
            for (int employeeIndex = 0; employeeIndex < roster.employees.Length; employeeIndex = employeeIndex + 1) {
                this.assignmentKeys[employeeIndex] = new int[dayCount][];
                // Random.Next(0, 2147483647) returns values from 0 to 2147483646, so every key is
                // non-negative. An XOR of non-negative ints keeps the sign bit clear, which keeps
                // hash % size in FindSlot non-negative.
                this.employeeKeys[employeeIndex] = random.Next(0, 2147483647);
                for (int day = 0; day < dayCount; day = day + 1) {
                    this.assignmentKeys[employeeIndex][day] = new int[shiftCount];
                    for (int shift = 0; shift < shiftCount; shift = shift + 1) {
                        this.assignmentKeys[employeeIndex][day][shift] = random.Next(0, 2147483647);
                    }
                }
            }
            for (int day = 0; day < dayCount; day = day + 1) {
                this.dayKeys[day] = random.Next(0, 2147483647);
            }
            // Allocates one tabu row and one chain slot per possible depth. ExtendChain writes
            // index depth-1 and stops before depth would exceed MaxChainLength, so the index stays
            // in range.
            this.tabuMoves = new int[this.MaxChainLength][];
            for (int step = 0; step < this.tabuMoves.Length; step = step + 1) {
                // Six columns per row, matching the Tabu index constants.
                this.tabuMoves[step] = new int[6];
            }
            this.chainChangeTypes = new int[this.MaxChainLength];
            this.chainOldShifts = new int[this.MaxChainLength][];
            this.chainNewShifts = new int[this.MaxChainLength][];
            this.chainSecondEmployees = new Rostering.EmployeeSchedule[this.MaxChainLength];
            this.chainStartDays = new int[this.MaxChainLength];
            this.chainEmployees = new Rostering.EmployeeSchedule[this.MaxChainLength];
            this.chainSwapShifts = new int[this.MaxChainLength][];
            this.chainSpareShifts = new int[this.MaxChainLength][];
            this.chainChangeCounts = new int[this.MaxChainLength];
            // A new list for each run, so markers of states offered in an earlier call do not
            // carry over.
            this.recordedHashes = new List<int>();
            // The returned count is used here only for the debug log.
            int improvingMoves = this.RunSearch(roster, collector);
            if (this.DebugLogging)
                Rostering2.Logger.Log("\nVDS stage finished. Total moves tested=" + this.evaluationCount + ", totalImprovingMoves=" + improvingMoves.ToString());
            if (this.DebugLogging || this.VerboseLogging) {
                Rostering2.Logger.Log("Search finished. Total moves tested = " + this.evaluationCount + " Roster.Penalty = " + roster.GetTotalPenalty().ToString());
            }
            // Undoes the caps on the problem objects and re-evaluates the roster. Both return
            // paths that follow a successful cap do this.
            if (penaltiesCapped)
                this.RestorePenalties(roster);
            this.Finish();
            // Items are sorted once at the end rather than each time one is offered.
            collector.SortItems();
            return collector;
        }

        /// <summary>
        /// Sizes the visited table, runs the depth-one neighbourhoods and then, if the budget
        /// allows two or more changes, the variable depth search. The time limit is checked before
        /// each stage.
        /// </summary>
        private int RunSearch(Rostering.Roster roster, Optimization.TopNCollector collector) {
            int shiftCount = roster.problem.ShiftTypeCount();
            bool rebuildPerEmployee = true;
            // The base size grows with the number of shift types, employees and the maximum chain
            // length. Example: with 4 shift types, MaxChainLength 300 and 20 employees, the base
            // is 5*300 + 20*300*3 + 1 = 19501, and 19501*20 = 390020 is within 500000, so the
            // table is refilled once per employee. With 30 employees the product is 855030, so the
            // base of 28501 is used and the table is refilled once per start day instead.
            int tableSize = (shiftCount + 1) * this.MaxChainLength + roster.employees.Length * this.MaxChainLength * 3 + 1;
            tableSize = tableSize * roster.employees.Length;
            if (tableSize > 500000) {
                tableSize = (shiftCount + 1) * this.MaxChainLength + roster.employees.Length * this.MaxChainLength * 3 + 1;
                rebuildPerEmployee = false;
            }
            // The table is created once per run, and only its contents are cleared afterwards.
            this.CreateHashTable(tableSize);
            this.ClearHashTable();
            // Re-adding recordedHashes keeps already-offered states marked after the clear. The
            // list is empty the first time this runs in a run.
            foreach (int hash in this.recordedHashes) {
                this.AddHash(hash);
            }
            int improvingMoves;
            // Time spent in Optimize's setup counts against the limit, so the search may end
            // before any stage starts.
            if (this.IsTimeUp())
                improvingMoves = 0;
            else {
                // Employees are put in natural order before any search, so the positions the later
                // loops walk through follow that order.
                roster.SortEmployeesNatural();
                this.RunNeighbourhoods(roster, collector);
                if (this.IsTimeUp())
                    improvingMoves = 0;
                else {
                    // With a budget below two changes the variable depth stage is skipped, and the
                    // result is 0.
                    if (this.MaxChanges >= 2)
                        improvingMoves = this.RunVariableDepthSearch(roster, rebuildPerEmployee, collector);
                    else
                        improvingMoves = 0;
                }
            }
            return improvingMoves;
        }

        /// <summary>
        /// Runs the three depth-one searches in a fixed order on the same roster, evaluator and
        /// collector, adding each one's trial count to evaluationCount. None of them uses its own
        /// time limit. Each gets this object as its stop condition, and the stop flag and deadline
        /// are checked again between them.
        /// </summary>
        private void RunNeighbourhoods(Rostering.Roster roster, Optimization.TopNCollector collector) {
            // All three searches use block size 6, or 1 when at most one change is allowed.
            int maxBlockSize = 6;
            if (this.MaxChanges <= 1)
                maxBlockSize = 1;
            // The three searches differ in type but get the same settings: no own time limit, no
            // logging and this object for stopping.
            Optimization.SwapShiftsDepthOneSearch depthOneSearch = new Optimization.SwapShiftsDepthOneSearch();
            depthOneSearch.useTimeLimit = false;
            depthOneSearch.skipZeroPenaltyMoves = false;
            depthOneSearch.maxBlockSize = maxBlockSize;
            depthOneSearch.verbose = false;
            depthOneSearch.stopCondition = this;
            Optimization.SwapSearch swapSearch = new Optimization.SwapSearch();
            swapSearch.useTimeLimit = false;
            swapSearch.skipZeroPenaltyEmployees = false;
            swapSearch.maxBlockSize = maxBlockSize;
            swapSearch.verbose = false;
            swapSearch.stopCriteria = this;
            Optimization.TwoEmployeeSwapSearch twoEmployeeSearch = new Optimization.TwoEmployeeSwapSearch();
            twoEmployeeSearch.useTimeLimit = false;
            twoEmployeeSearch.maxBlockSize = maxBlockSize;
            twoEmployeeSearch.verbose = false;
            twoEmployeeSearch.stopCondition = this;
            depthOneSearch.movesTested = 0;
            // The log labels N1, H1 and V1 name these three stages, in this order.
            depthOneSearch.Search(roster, this.evaluator, collector, this, this.MaxChanges);
            this.evaluationCount += depthOneSearch.movesTested;
            if (this.VerboseLogging)
                Rostering2.Logger.Log("N1 done. Total = " + collector.Items.Count.ToString());
            // With a budget of one change, only this first search runs.
            if (this.MaxChanges <= 1)
                return;
            if (this.stopped || this.IsTimeUp())
                return;
            swapSearch.evaluations = 0;
            swapSearch.Search(roster, this.evaluator, collector, this, this.MaxChanges);
            this.evaluationCount += swapSearch.evaluations;
            if (this.VerboseLogging)
                Rostering2.Logger.Log("H1 done. Total = " + collector.Items.Count.ToString());
            if (this.stopped || this.IsTimeUp())
                return;
            // Unlike the other two, this search's trial counter is not reset before it runs, so
            // its count is added as it stands.
            twoEmployeeSearch.Search(roster, this.evaluator, collector, this, this.MaxChanges);
            this.evaluationCount += twoEmployeeSearch.movesTested;
            if (this.VerboseLogging)
                Rostering2.Logger.Log("V1 done. Total = " + collector.Items.Count.ToString());
            return;
        }

        /// <summary>
        /// Tries every start move at depth zero. For each block size up to MaxBlockSizeAtDepthZero,
        /// each employee and each start day, it tries first every single shift for the whole block,
        /// then every block swap with a later employee. A move that improves the total is offered
        /// directly. One that does not, but lowers rulePenalty, totalPenalty or one side of a swap,
        /// starts a chain through ExtendChain. Every trial is undone, so the roster is unchanged on
        /// return.
        /// </summary>
        private int RunVariableDepthSearch(Rostering.Roster roster, bool rebuildPerEmployee, Optimization.TopNCollector collector) {
            int noShift = roster.unassignedShift;
            int dayCount = roster.problem.DayCount;
            int shiftCount = roster.problem.ShiftTypeCount();
            int improvingMoves = 0;
            // This snapshot is the baseline for CountChange. Each employee fills exactly one of
            // the two arrays, chosen by Person.HasCombinationRules; CountChange reads the same one, chosen by the same
            // test.
            this.currentHash = this.ComputeHash(roster);
            // The start state is marked as visited, so a chain that ends back at the unchanged
            // roster is never offered.
            this.AddHash(this.currentHash);
            // Only one of the two arrays is filled per employee, so the other one stays null for
            // that index.
            this.initialShifts = new int[roster.employees.Length][];
            this.initialAssignments = new bool[roster.employees.Length][];
            for (int index = 0; index < roster.employees.Length; index = index + 1) {
                Rostering.EmployeeSchedule group = roster.employees[index];
                if (!group.Person.HasCombinationRules) {
                    this.initialShifts[index] = (int[])group.Assignments.Clone();
                } else {
                    this.initialAssignments[index] = (bool[])group.AssignedFlags.Clone();
                }
            }
            // changeCount holds the changes of the trial currently applied. Each trial adds its
            // own count and subtracts it again after the undo, so the value is back to 0 between
            // trials.
            int changeCount = 0;
            for (int blockSize = 1; blockSize <= this.MaxBlockSizeAtDepthZero; blockSize = blockSize + 1) {
                // These two arrays are reused for every trial of this block size. Any record or
                // chain that keeps them gets its own copies.
                int[] oldShifts = new int[blockSize];
                int[] newShifts = new int[blockSize];
                for (int employeeIndex = 0; employeeIndex < roster.employees.Length; employeeIndex = employeeIndex + 1) {
                    Rostering.EmployeeSchedule employee = roster.employees[employeeIndex];
                    // When rebuildPerEmployee is set, the table is refilled once per employee. The
                    // start state and all recorded states are re-added each time, so only the
                    // markers from this employee's chains build up.
                    if (rebuildPerEmployee) {
                        this.ClearHashTable();
                        foreach (int hash in this.recordedHashes) {
                            this.AddHash(hash);
                        }
                        this.AddHash(this.currentHash);
                    }
                    // ValidateSettings caps blockSize at DayCount, so this range is never empty.
                    // Example: 7 days with blockSize 3 gives start days 0 to 4.
                    for (int day = 0; day < dayCount - blockSize + 1; day = day + 1) {
                        // The debug line prints the total and its two parts before any trial at
                        // this day.
                        if (this.DebugLogging)
                            Rostering2.Logger.Log("VDSImp: Swp..D1: BlckSze=" + blockSize.ToString() + " E1=" + employee.Person.Name + " Day=" + day.ToString() + " Evals=" + this.evaluationCount + " Pen=" + roster.GetTotalPenalty().ToString() + " EPen=" + roster.totalPenalty.ToString() + " VrtPen=" + roster.rulePenalty.ToString());
                        else
                        if (this.VerboseLogging)
                            Rostering2.Logger.Log("Move count = ");
                        // Progress is reported at every start day, whether or not the block is
                        // skipped afterwards.
                        this.ReportProgress("Stage : Searching for improvements", collector);
                        // A stop request ends the whole method at the next start day, before the
                        // block is touched.
                        if (this.stopped) {
                            return improvingMoves;
                        }
                        // A block is skipped when no day in it has a positive cellPenalties value and
                        // employee.Cost is 0. The partner loop below widens the test to the
                        // partner's Cost.
                        bool hasUnderCover = false;
                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                            if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[day + offset], 0d)) {
                                hasUnderCover = true;
                                break;
                            }
                        }
                        if (!hasUnderCover && ELTERO.NRP.Core.Dbl.EQ(employee.Cost, 0d))
                            continue;
                        // A block that holds an inactive shift is left alone, so no single change
                        // or swap moves an employee off an inactive assignment here.
                        if (this.hasRestrictedShifts) {
                            bool restricted = false;
                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                int shift = employee.Assignments[day + offset];
                                if (!this.shiftAllowed[shift]) {
                                    restricted = true;
                                    break;
                                }
                            }
                            if (restricted)
                                continue;
                        }
                        // frozenEmployees is indexed by Person.EmployeeIndex. Only for those entries are the
                        // per-day FixedDays flags checked; any flagged day in the block excludes the
                        // whole block.
                        if (this.frozenEmployees[employee.Person.EmployeeIndex]) {
                            bool frozen = false;
                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                if (employee.Person.FixedDays[day + offset]) {
                                    frozen = true;
                                    break;
                                }
                            }
                            if (frozen)
                                continue;
                        }
                        // Snapshot of the three penalty figures and of the per-day cellPenalties,
                        // taken before any trial at this day. Every trial is judged against it,
                        // and it is also used to find the days whose cellPenalties rose.
                        double startPenalty = roster.GetTotalPenalty();
                        double startVirtualPenalty = roster.rulePenalty;
                        double startEmployeePenalty = roster.totalPenalty;
                        // A new array each day, since chains triggered by earlier days must not
                        // see this day's values.
                        double[] startCoverPenalties = new double[dayCount];
                        Array.Copy(roster.cellPenalties, startCoverPenalties, roster.cellPenalties.Length);
                        // Otherwise the table is refilled for every start day, which keeps it from
                        // filling up when it was sized for one start only.
                        if (!rebuildPerEmployee) {
                            this.ClearHashTable();
                            foreach (int hash in this.recordedHashes) {
                                this.AddHash(hash);
                            }
                            this.AddHash(this.currentHash);
                        }
                        // employee.Cost and roster.totalPenalty are restored from these copies after the
                        // trials, not recomputed.
                        double savedEmployeePenalty = employee.Cost;
                        double savedRosterPenalty = roster.totalPenalty;
                        // The employee's current shifts for the block are copied and taken out of
                        // the hash before the block is released. The same copy is used to put them
                        // back after the trials.
                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                            int shift = employee.Assignments[day + offset];
                            oldShifts[offset] = shift;
                            if (shift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][shift];
                        }
                        // At depth zero, each ReleaseAssignments or ApplyAssignments is followed
                        // by a ComputeDelta call with true, added to rulePenalty, which keeps
                        // rulePenalty in step with the assignments.
                        roster.ReleaseAssignments(employee, day, oldShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                        // newShift runs through every shift index up to and including noShift, so
                        // unassigning the whole block is one of the candidates.
                        for (int newShift = 0; newShift <= noShift; newShift = newShift + 1) {
                            if (
                                !this.hasRestrictedShifts ||
                                newShift == noShift ||
                                roster.problem.GetShiftType(newShift).IsActive
                            ) {
                                // Both ends of the block must change. If the first or last day
                                // already held newShift, the same result would come from a shorter
                                // block, which the smaller block sizes have already tried.
                                if (
                                    employee.Person.CanWorkDay(newShift) &&
                                    oldShifts[0] != newShift &&
                                    oldShifts[blockSize - 1] != newShift
                                ) {
                                    // A single change puts the same shift on every day of the
                                    // block.
                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                        newShifts[offset] = newShift;
                                    }
                                    // An employee with combination rules is tried only when
                                    // CanAssignAll returns false for the block. Employees without
                                    // such rules are always tried.
                                    if (!employee.Person.HasCombinationRules || !employee.CanAssignAll(day, newShifts)) {
                                        // For noShift nothing is applied: the released block
                                        // itself is the trial, leaving the employee unassigned on
                                        // every day of it.
                                        if (newShift != noShift) {
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][newShift];
                                            }
                                            // The new shifts are keyed into the hash before they
                                            // are applied, so currentHash describes the trial
                                            // state when it is checked.
                                            roster.ApplyAssignments(employee, newShifts, day);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                        }
                                        // Counts the block days whose shift differs from newShift.
                                        // Example: old shifts [2, 1, 0] with newShift 1 change
                                        // days 0 and 2, which gives 2. The running changeCount
                                        // keeps this until the undo below subtracts it again.
                                        int moveChanges = 0;
                                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                            if (oldShifts[offset] != newShift)
                                                moveChanges = moveChanges + 1;
                                        }
                                        changeCount = changeCount + moveChanges;
                                        // Rescores the employee over the block only. The result
                                        // appears in GetTotalPenalty, from which gain and improves
                                        // are taken.
                                        employee.ApplyScore(day, day + blockSize - 1, false);
                                        // Every scored trial counts, whether or not it leads
                                        // anywhere.
                                        this.evaluationCount = this.evaluationCount + 1;
                                        bool reevaluated = false;
                                        // Gain is negative for an improvement. Example: a start
                                        // penalty of 120 and a trial penalty of 112 give a gain of
                                        // -8.
                                        double gain = roster.GetTotalPenalty() - startPenalty;
                                        bool improves = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), startPenalty);
                                        // A trial is offered only if it stays within the change
                                        // budget, lowers the total, reaches a state not yet
                                        // marked, and the collector has room for its gain.
                                        if (
                                            changeCount <= this.MaxChanges &&
                                            improves &&
                                            !this.ContainsHash(this.currentHash) &&
                                            collector.CanAccept(gain, 0)
                                        ) {
                                            // Copies are needed because oldShifts and newShifts
                                            // are reused for every trial, while the record keeps
                                            // its arrays.
                                            int[] oldCopy = new int[oldShifts.Length];
                                            for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                oldCopy[offset] = oldShifts[offset];
                                            }
                                            int[] newCopy = new int[newShifts.Length];
                                            for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                newCopy[offset] = newShifts[offset];
                                            }
                                            ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, gain, changeCount);
                                            record.employee = employee;
                                            record.startDay = day;
                                            record.newShifts = oldCopy;
                                            record.oldShifts = newCopy;
                                            collector.Offer(record);
                                            // Reserved counts every offer made. ReportProgress
                                            // shows it as the number of improvements found.
                                            collector.Reserved = collector.Reserved + 1;
                                            // RecordHash keeps the offered state marked as seen
                                            // across later table clears.
                                            this.RecordHash(this.currentHash);
                                        }
                                        else
                                        if (
                                            ELTERO.NRP.Core.Dbl.LT(roster.rulePenalty, startVirtualPenalty) &&
                                            this.MaxChainLength > 1 &&
                                            !this.IsTimeUp()
                                        ) {
                                            // A trial that does not lower the total but does lower
                                            // rulePenalty starts a chain that continues with this
                                            // same employee. Tabu row 0 records this start move,
                                            // so the chain cannot make the same change again.
                                            int[] tabu = this.tabuMoves[0];
                                            tabu[0] = employee.Order;
                                            tabu[2] = day;
                                            tabu[3] = blockSize;
                                            tabu[4] = 3;
                                            tabu[5] = newShift;
                                            // This is the employee-phase marker for this employee
                                            // at this state. If an earlier chain already explored
                                            // that phase, no new chain starts.
                                            int employeeHash = this.currentHash ^ this.employeeKeys[employee.Order];
                                            if (!this.ContainsHash(employeeHash)) {
                                                // The block is rescored before the chain, so
                                                // ExtendChain starts from fresh scores. The
                                                // reevaluated flag makes the block be scored once
                                                // more after the undo below.
                                                employee.ApplyScore(day, day + blockSize - 1, true);
                                                reevaluated = true;
                                                // The chain starts at depth 2 with startPenalty as
                                                // its target. It undoes its own steps before
                                                // returning, so the roster is back at this
                                                // single-change state afterwards. A non-null result
                                                // is a composite record that already holds the
                                                // chain's steps.
                                                ImprovingMoveRecord chain = this.ExtendChain(employee, startPenalty, 2, null, null, false, collector, changeCount);
                                                if (chain != null) {
                                                    int[] oldCopy = new int[oldShifts.Length];
                                                    for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                        oldCopy[offset] = oldShifts[offset];
                                                    }
                                                    int[] newCopy = new int[newShifts.Length];
                                                    for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                        newCopy[offset] = newShifts[offset];
                                                    }
                                                    ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, gain, changeCount);
                                                    record.employee = employee;
                                                    record.startDay = day;
                                                    record.newShifts = oldCopy;
                                                    record.oldShifts = newCopy;
                                                    // The start move is added last, after the chain's
                                                    // steps, which ExtendChain adds from its last step
                                                    // back to its first.
                                                    chain.AddChild(record);
                                                    collector.Offer(chain);
                                                    collector.Reserved = collector.Reserved + 1;
                                                }
                                            }
                                        }
                                        else
                                        if (
                                            ELTERO.NRP.Core.Dbl.LT(roster.totalPenalty, startEmployeePenalty) &&
                                            this.MaxChainLength > 1 &&
                                            !this.IsTimeUp()
                                        ) {
                                            // A trial that lowers totalPenalty but not the total
                                            // starts a chain as a cover phase, with no employee,
                                            // over the days whose cellPenalties rose. The tabu row
                                            // is filled the same way as for the employee branch.
                                            int[] tabu = this.tabuMoves[0];
                                            tabu[0] = employee.Order;
                                            tabu[2] = day;
                                            tabu[3] = blockSize;
                                            tabu[4] = 3;
                                            tabu[5] = newShift;
                                            // The marker combines the state with the days whose cellPenalties
                                            // rose during the start move. That set is also what
                                            // the cover phase will search.
                                            int coverHash = this.currentHash;
                                            // These are the days whose cellPenalties rose above their value
                                            // before the move. The cover phase searches only
                                            // blocks that touch them.
                                            bool[] worsenedDays = new bool[dayCount];
                                            // Compares each day with the snapshot taken before the
                                            // move. Only days that rose are flagged and keyed into
                                            // the marker.
                                            for (int coverDay = 0; coverDay < worsenedDays.Length; coverDay = coverDay + 1) {
                                                if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[coverDay], startCoverPenalties[coverDay])) {
                                                    worsenedDays[coverDay] = true;
                                                    coverHash = coverHash ^ this.dayKeys[coverDay];
                                                }
                                            }
                                            // An already stored cover marker means this state has
                                            // been explored with exactly these flagged days.
                                            if (!this.ContainsHash(coverHash)) {
                                                employee.ApplyScore(day, day + blockSize - 1, true);
                                                reevaluated = true;
                                                // A cover start passes the roster explicitly because
                                                // there is no employee whose Context could supply
                                                // it.
                                                ImprovingMoveRecord chain = this.ExtendChain(null, startPenalty, 2, roster, worsenedDays, true, collector, changeCount);

                                                if (chain != null) {
                                                    int[] oldCopy = new int[oldShifts.Length];
                                                    for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                        oldCopy[offset] = oldShifts[offset];
                                                    }
                                                    int[] newCopy = new int[newShifts.Length];
                                                    for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                        newCopy[offset] = newShifts[offset];
                                                    }
                                                    ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, gain, changeCount);
                                                    record.employee = employee;
                                                    record.startDay = day;
                                                    record.newShifts = oldCopy;
                                                    record.oldShifts = newCopy;
                                                    chain.AddChild(record);
                                                    collector.Offer(chain);
                                                    collector.Reserved = collector.Reserved + 1;
                                                }
                                            }
                                        }
                                        // The trial's shifts are taken out of the hash and the
                                        // roster, leaving the block released for the next
                                        // newShift.
                                        if (newShift != noShift) {
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][newShift];
                                            }
                                            roster.ReleaseAssignments(employee, day, newShifts);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                        }
                                        // The budget and, when a chain ran, the block's score are
                                        // put back before the next candidate shift.
                                        changeCount = changeCount - moveChanges;
                                        if (reevaluated) {
                                            employee.ApplyScore(day, day + blockSize - 1, true);
                                        }
                                    }
                                }
                            }
                        }
                        // After the single changes, the employee's own block is restored together
                        // with the hash and the cached costs, so the swap stage starts from the
                        // untouched roster.
                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                            int shift = oldShifts[offset];
                            if (shift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][shift];
                        }
                        roster.ApplyAssignments(employee, oldShifts, day);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                        // The cached costs are set back from the saved copies rather than
                        // recomputed.
                        employee.Cost = savedEmployeePenalty;
                        roster.totalPenalty = savedRosterPenalty;
                        // Time and stop are checked between the single-change and swap stages of a
                        // start day.
                        if (this.stopped || this.IsTimeUp()) {
                            return improvingMoves;
                        }
                        // The block is released a second time for the swap trials, with fresh
                        // copies of the cost and the shifts.
                        savedEmployeePenalty = employee.Cost;
                        savedRosterPenalty = roster.totalPenalty;
                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                            int shift = employee.Assignments[day + offset];
                            oldShifts[offset] = shift;
                            if (shift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][shift];
                        }
                        roster.ReleaseAssignments(employee, day, oldShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                        // Only later employees are tried as partners, so each unordered pair is
                        // tried once per block at depth zero.
                        for (int partnerIndex = employeeIndex + 1; partnerIndex < roster.employees.Length; partnerIndex = partnerIndex + 1) {
                            Rostering.EmployeeSchedule partner = roster.employees[partnerIndex];
                            // The pair is skipped only when neither employee has a cost and no
                            // block day has a positive cellPenalties value.
                            if (hasUnderCover || !ELTERO.NRP.Core.Dbl.EQ(employee.Cost, 0d) || !ELTERO.NRP.Core.Dbl.EQ(partner.Cost, 0d)) {
                                if (this.frozenEmployees[partner.Person.EmployeeIndex]) {
                                    bool frozen = false;
                                    for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                        if (partner.Person.FixedDays[day + offset]) {
                                            frozen = true;
                                            break;
                                        }
                                    }
                                    if (frozen)
                                        continue;
                                }
                                // Each side must be able to work the other's shifts: the partner
                                // the employee's old block, and the employee the partner's current
                                // block. Both ends of the block must differ, because a swap of
                                // equal end days would equal a shorter swap.
                                if (partner.Person.CanWorkDays(oldShifts)) {
                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                        newShifts[offset] = partner.Assignments[day + offset];
                                    }
                                    if (
                                        employee.Person.CanWorkDays(newShifts) &&
                                        oldShifts[0] != newShifts[0] &&
                                        oldShifts[blockSize - 1] != newShifts[blockSize - 1]
                                    ) {
                                        // Swaps that would hand the employee an inactive shift are
                                        // skipped. The employee's own block was already checked at
                                        // the start of the day.
                                        if (this.hasRestrictedShifts) {
                                            bool restricted = false;
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                if (!this.shiftAllowed[newShifts[offset]]) {
                                                    restricted = true;
                                                    break;
                                                }
                                            }
                                            if (restricted)
                                                continue;
                                        }
                                        // An employee with combination rules for whom CanAssignAll
                                        // holds takes no swap, matching the single-change stage.
                                        if (employee.Person.HasCombinationRules && employee.CanAssignAll(day, newShifts))
                                            continue;
                                        // The partner's block is released first. If the partner
                                        // has combination rules and CanAssignAll holds for the
                                        // employee's shifts, the block is put straight back and
                                        // the swap is not scored.
                                        roster.ReleaseAssignments(partner, day, newShifts);
                                        if (partner.Person.HasCombinationRules && partner.CanAssignAll(day, oldShifts))
                                            roster.ApplyAssignments(partner, newShifts, day);
                                        else {
                                            // The rulePenalty update for the partner's release is
                                            // made only in the branch that goes on to score the
                                            // swap.
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, partner, true);
                                            for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                int shift = newShifts[offset];
                                                if (shift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][shift];
                                            }
                                            // The cached costs are saved here and restored after
                                            // the trial instead of being recomputed.
                                            double employeePenalty = employee.Cost;
                                            double partnerPenalty = partner.Cost;
                                            double rosterEmployeePenalty = roster.totalPenalty;
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                int oldShift = oldShifts[offset];
                                                int newShift = newShifts[offset];
                                                if (oldShift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][oldShift];
                                                if (newShift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][newShift];
                                            }
                                            // The swap itself: the partner takes the employee's
                                            // old shifts and the employee takes the partner's
                                            // shifts, with rulePenalty updated for both.
                                            roster.ApplyAssignments(partner, oldShifts, day);
                                            roster.ApplyAssignments(employee, newShifts, day);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, partner, true);
                                            // The employee is rescored first and the partner
                                            // second, so each delta is that side's own effect.
                                            // Example: a total of 100 before, 104 after the
                                            // employee and 101 after the partner gives an
                                            // employeeDelta of 4 and a partnerDelta of -3.
                                            double penaltyBefore = roster.GetTotalPenalty();
                                            employee.ApplyScore(day, day + blockSize - 1, true);
                                            double employeeDelta = roster.GetTotalPenalty() - penaltyBefore;
                                            partner.ApplyScore(day, day + blockSize - 1, true);
                                            double partnerDelta = roster.GetTotalPenalty() - (penaltyBefore + employeeDelta);
                                            double virtualDelta = roster.rulePenalty - startVirtualPenalty;
                                            this.evaluationCount = this.evaluationCount + 1;
                                            double gain = roster.GetTotalPenalty() - startPenalty;
                                            // Each differing day changes two cells, one per
                                            // employee. Example: a 3-day block with two differing
                                            // days adds 4 to changeCount.
                                            int swapChanges = 0;
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                if (oldShifts[offset] != newShifts[offset])
                                                    swapChanges = swapChanges + 2;
                                            }
                                            changeCount = changeCount + swapChanges;
                                            // The same four-part acceptance test as for single
                                            // changes applies, now with the swap's change count.
                                            bool improves = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), startPenalty);
                                            if (
                                                changeCount <= this.MaxChanges &&
                                                improves &&
                                                !this.ContainsHash(this.currentHash) &&
                                                collector.CanAccept(gain, 0)
                                            ) {
                                                int[] oldCopy = new int[oldShifts.Length];
                                                for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                    oldCopy[offset] = oldShifts[offset];
                                                }
                                                int[] newCopy = new int[newShifts.Length];
                                                for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                    newCopy[offset] = newShifts[offset];
                                                }
                                                ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, gain, changeCount);
                                                record.employee = employee;
                                                record.secondEmployee = partner;
                                                record.startDay = day;
                                                record.newShifts = oldCopy;
                                                record.oldShifts = newCopy;
                                                collector.Offer(record);
                                                collector.Reserved = collector.Reserved + 1;
                                                this.RecordHash(this.currentHash);
                                            }
                                            else
                                            if (this.MaxChainLength > 1 && !this.IsTimeUp()) {
                                                // Row 0 records the swap with both employees. Chain
                                                // steps check it in either order, so neither
                                                // employee can undo this exact swap later in the
                                                // chain.
                                                int[] tabu = this.tabuMoves[0];
                                                tabu[0] = employee.Order;
                                                tabu[1] = partner.Order;
                                                tabu[2] = day;
                                                tabu[3] = blockSize;
                                                tabu[4] = 4;
                                                // chain stays null until one of the three branches
                                                // below produces a result, which makes the later
                                                // branches run only if the earlier ones failed.
                                                ImprovingMoveRecord chain = null;
                                                // An unaccepted swap can still start a chain. It
                                                // continues with the employee if the partner's part
                                                // plus the rulePenalty change went down, with the partner if
                                                // the employee's part plus the rulePenalty change went down,
                                                // or as a cover phase if both employee parts
                                                // together went down. Only the first of these that
                                                // yields a chain is offered.
                                                if (ELTERO.NRP.Core.Dbl.LT(partnerDelta + virtualDelta, 0d)) {
                                                    // The employee-phase marker is checked before the
                                                    // chain starts. A marker already stored means that
                                                    // phase was explored from this state.
                                                    int employeeHash = this.currentHash ^ this.employeeKeys[employee.Order];
                                                    if (!this.ContainsHash(employeeHash)) {
                                                        chain = this.ExtendChain(employee, startPenalty, 2, null, null, false, collector, changeCount);
                                                        if (chain != null) {
                                                            int[] oldCopy = new int[oldShifts.Length];
                                                            for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                                oldCopy[offset] = oldShifts[offset];
                                                            }
                                                            int[] newCopy = new int[newShifts.Length];
                                                            for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                                newCopy[offset] = newShifts[offset];
                                                            }
                                                            ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, gain, changeCount);
                                                            record.employee = employee;
                                                            record.secondEmployee = partner;
                                                            record.startDay = day;
                                                            record.newShifts = oldCopy;
                                                            record.oldShifts = newCopy;
                                                            chain.AddChild(record);
                                                            collector.Offer(chain);
                                                            collector.Reserved = collector.Reserved + 1;
                                                        }
                                                    }
                                                }
                                                // The partner is tried only when the employee's
                                                // chain produced nothing, and only while time
                                                // remains.
                                                if (chain == null && ELTERO.NRP.Core.Dbl.LT(employeeDelta + virtualDelta, 0d) && !this.IsTimeUp()) {
                                                    int partnerHash = this.currentHash ^ this.employeeKeys[partner.Order];
                                                    if (!this.ContainsHash(partnerHash)) {
                                                        chain = this.ExtendChain(partner, startPenalty, 2, null, null, false, collector, changeCount);
                                                        if (chain != null) {
                                                            int[] oldCopy = new int[oldShifts.Length];
                                                            for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                                oldCopy[offset] = oldShifts[offset];
                                                            }
                                                            int[] newCopy = new int[newShifts.Length];
                                                            for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                                newCopy[offset] = newShifts[offset];
                                                            }
                                                            ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, gain, changeCount);
                                                            record.employee = employee;
                                                            record.secondEmployee = partner;
                                                            record.startDay = day;
                                                            record.newShifts = oldCopy;
                                                            record.oldShifts = newCopy;
                                                            chain.AddChild(record);
                                                            collector.Offer(chain);
                                                            collector.Reserved = collector.Reserved + 1;
                                                        }
                                                    }
                                                }
                                                // The cover-phase marker combines the state with the
                                                // days whose cellPenalties rose since the day's
                                                // snapshot. Those same days become the flagged days
                                                // the chain searches.
                                                if (chain == null && ELTERO.NRP.Core.Dbl.LT(employeeDelta + partnerDelta, 0d) && !this.IsTimeUp()) {
                                                    int coverHash = this.currentHash;
                                                    bool[] worsenedDays = new bool[dayCount];
                                                    for (int coverDay = 0; coverDay < worsenedDays.Length; coverDay = coverDay + 1) {
                                                        if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[coverDay], startCoverPenalties[coverDay])) {
                                                            worsenedDays[coverDay] = true;
                                                            coverHash = coverHash ^ this.dayKeys[coverDay];
                                                        }
                                                    }
                                                    if (!this.ContainsHash(coverHash)) {
                                                        chain = this.ExtendChain(null, startPenalty, 2, roster, worsenedDays, true, collector, changeCount);
                                                        if (chain != null) {
                                                            int[] oldCopy = new int[oldShifts.Length];
                                                            for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                                                                oldCopy[offset] = oldShifts[offset];
                                                            }
                                                            int[] newCopy = new int[newShifts.Length];
                                                            for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                                                                newCopy[offset] = newShifts[offset];
                                                            }
                                                            ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, gain, changeCount);
                                                            record.employee = employee;
                                                            record.secondEmployee = partner;
                                                            record.startDay = day;
                                                            record.newShifts = oldCopy;
                                                            record.oldShifts = newCopy;
                                                            chain.AddChild(record);
                                                            collector.Offer(chain);
                                                            collector.Reserved = collector.Reserved + 1;
                                                        }
                                                    }
                                                }
                                            }
                                            // Undoes the swap: both sides' shifts leave the hash
                                            // and the roster, and the cached costs return to their
                                            // saved values. After that the partner's own block is
                                            // put back with its hash keys.
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                int oldShift = oldShifts[offset];
                                                int newShift = newShifts[offset];
                                                if (oldShift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][oldShift];
                                                if (newShift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][newShift];
                                            }
                                            roster.ReleaseAssignments(partner, day, oldShifts);
                                            roster.ReleaseAssignments(employee, day, newShifts);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, partner, true);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                            employee.Cost = employeePenalty;
                                            partner.Cost = partnerPenalty;
                                            roster.totalPenalty = rosterEmployeePenalty;
                                            // ApplyRange is called on the partner's block both
                                            // before and after its shifts are put back.
                                            partner.ApplyRange(day, day + blockSize - 1);
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                int shift = newShifts[offset];
                                                if (shift != noShift)
                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][shift];
                                            }
                                            // The partner gets its own shifts back, so only the
                                            // employee's block remains released for the next
                                            // partner.
                                            roster.ApplyAssignments(partner, newShifts, day);
                                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, partner, true);
                                            partner.ApplyRange(day, day + blockSize - 1);
                                            // The swap's changes are removed from the budget,
                                            // returning changeCount to its value before the swap.
                                            changeCount = changeCount - swapChanges;
                                        }
                                    }
                                }
                            }
                        }
                        // This restores the block, hash, employee.Cost and roster.totalPenalty to their values
                        // before this day was tried.
                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                            int shift = oldShifts[offset];
                            if (shift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employeeIndex][day + offset][shift];
                        }
                        // Re-applies the employee's own block one last time for this day. With the
                        // saved costs and the ApplyRange below, the day's trials leave no net
                        // change.
                        roster.ApplyAssignments(employee, oldShifts, day);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                        employee.Cost = savedEmployeePenalty;
                        roster.totalPenalty = savedRosterPenalty;
                        employee.ApplyRange(day, day + blockSize - 1);
                        // Time and stop are checked again at the end of each start day.
                        if (this.stopped || this.IsTimeUp()) {
                            return improvingMoves;
                        }
                    }
                }
                if (this.DebugLogging)
                    Rostering2.Logger.Log("After SSDO (blockSize=" + blockSize.ToString() + ") (" + improvingMoves.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                else
                if (this.VerboseLogging)
                    Rostering2.Logger.Log("Roster.Penalty = " + roster.GetTotalPenalty().ToString());
            }
            return improvingMoves;
        }

        /// <summary>
        /// Stores a hash both in the live table and in recordedHashes, so it survives later clears.
        /// Every state that is offered to the collector goes through here.
        /// </summary>
        internal void RecordHash(int hash) {
            this.AddHash(hash);
            this.recordedHashes.Add(hash);
        }

        /// <summary>
        /// Builds one chain from the current roster state, one step per depth. In an employee phase
        /// a step is the best single change or swap found for that employee; in a cover phase it is
        /// the best single change that touches the flagged days. It returns a composite record as
        /// soon as the total drops below targetPenalty within the change budget. It returns null
        /// when no step is found, time runs out, the depth limit is reached or a stop is requested.
        /// Either way every applied step is undone and currentHash is reset before returning.
        /// </summary>
        private ImprovingMoveRecord ExtendChain(
            Rostering.EmployeeSchedule employee,
            double targetPenalty,
            int depth,
            Rostering.Roster roster,
            bool[] coveredDays,
            bool startWithCover,
            Optimization.TopNCollector collector,
            int changeCount
        ) {
            ImprovingMoveRecord result = null;
            // All the locals below are reused at every depth. Each phase resets the best-move
            // fields when it starts.
            int progressCountdown = ProgressInterval;
            int lastChainIndex = 0;
            bool found = false;
            double bestPenalty = 0d;
            int bestDay = 0;
            Rostering.EmployeeSchedule bestNext = null;
            Rostering.EmployeeSchedule bestPartner = null;
            int[] bestOldShifts = null;
            int[] bestNewShifts = null;
            int bestChangeType = -1;
            int bestNextType = -1;
            int bestChangeCount = 0;
            double startPenalty = 0d;
            double startVirtualPenalty = 0d;
            double startEmployeePenalty = 0d;
            double[] startCoverPenalties = null;
            // Only the hash is restored by plain assignment at the end. The roster is restored by
            // undoing the recorded steps.
            int savedHash = this.currentHash;
            // In an employee phase the roster comes from the employee. A cover start supplies it
            // directly because employee is null.
            if (!startWithCover)
                roster = employee.Context;
            int dayCount = roster.problem.DayCount;
            roster.problem.ShiftTypeCount();
            int noShift = roster.unassignedShift;
            // coverPhase picks which of the two branches the next pass of the loop runs.
            bool coverPhase = startWithCover;
            bool aborted = false;
            // Each pass of the loop is one depth. It searches for the best next step, applies and
            // records it, and then either returns a result, stops, or sets up the next phase and
            // continues.
            while (true) {
                if (!coverPhase) {
                    // Marks this employee phase as visited at its own start, so neither this chain
                    // nor a later one starts the same phase from the same state again.
                    this.AddHash(this.currentHash ^ this.employeeKeys[employee.Order]);
                    // Example: with ProgressInterval 50, the countdown reaches 0 on the 50th pass,
                    // reports progress and restarts at 50.
                    progressCountdown = progressCountdown - 1;
                    if (progressCountdown <= 0) {
                        this.ReportProgress("Stage : Searching for improvements", collector);
                        progressCountdown = ProgressInterval;
                    }
                    // bestOldShifts and bestNewShifts are set back to null at each depth, so the
                    // arrays stored in the chain buffers are never reused by a later step.
                    found = false;
                    bestPenalty = 0d;
                    bestDay = 0;
                    bestNext = null;
                    bestPartner = null;
                    bestOldShifts = null;
                    bestNewShifts = null;
                    bestChangeType = -1;
                    bestNextType = -1;
                    bestChangeCount = 0;
                    // Start values for this depth. The estimates compare against them, while
                    // targetPenalty stays the fixed goal for the whole chain.
                    startPenalty = roster.GetTotalPenalty();
                    startVirtualPenalty = roster.rulePenalty;
                    startEmployeePenalty = roster.totalPenalty;
                    startCoverPenalties = new double[dayCount];
                    Array.Copy(roster.cellPenalties, startCoverPenalties, roster.cellPenalties.Length);
                    // Every block of 1 to NextMoveMaxBlockSize days at every start day is tried,
                    // first as single changes of this employee, then as swaps with any other
                    // employee.
                    for (int blockSize = 1; blockSize <= this.NextMoveMaxBlockSize; blockSize = blockSize + 1) {
                        int[] oldShifts = new int[blockSize];
                        int[] newShifts = new int[blockSize];
                        for (int day = 0; day < dayCount - blockSize + 1; day = day + 1) {
                            if (this.frozenEmployees[employee.Person.EmployeeIndex]) {
                                bool frozen = false;
                                for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                    if (employee.Person.FixedDays[day + offset]) {
                                        frozen = true;
                                        break;
                                    }
                                }
                                if (frozen)
                                    continue;
                            }
                            if (this.hasRestrictedShifts) {
                                bool restricted = false;
                                for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                    if (!this.shiftAllowed[employee.Assignments[day + offset]]) {
                                        restricted = true;
                                        break;
                                    }
                                }
                                if (restricted)
                                    continue;
                            }
                            // Unlike depth zero, a block with no positive cellPenalties value and
                            // a zero cost still goes on to the swap stage. Only its single changes
                            // are skipped.
                            bool hasUnderCover = false;
                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[day + offset], 0d)) {
                                    hasUnderCover = true;
                                    break;
                                }
                            }
                            double savedEmployeePenalty;
                            double savedRosterPenalty;
                            // Single changes are tried only where a day in the block has a
                            // positive cellPenalties value or employee.Cost is not 0.
                            if (hasUnderCover || ELTERO.NRP.Core.Dbl.NE(employee.Cost, 0d)) {
                                // The save, release, try and restore pattern here matches the
                                // depth-zero loop, but keys come from employee.Order.
                                savedEmployeePenalty = employee.Cost;
                                savedRosterPenalty = roster.totalPenalty;
                                for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                    int shift = employee.Assignments[day + offset];
                                    oldShifts[offset] = shift;
                                    if (shift != noShift)
                                        this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][shift];
                                }
                                roster.ReleaseAssignments(employee, day, oldShifts);
                                roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                                // Same candidate range, activity test and end-day rule as at depth
                                // zero.
                                for (int newShift = 0; newShift <= noShift; newShift = newShift + 1) {
                                    if (
                                        !this.hasRestrictedShifts ||
                                        newShift == noShift ||
                                        roster.problem.GetShiftType(newShift).IsActive
                                    ) {
                                        if (
                                            employee.Person.CanWorkDay(newShift) &&
                                            oldShifts[0] != newShift &&
                                            oldShifts[blockSize - 1] != newShift
                                        ) {
                                            // Skips a single change that an earlier tabu row
                                            // already holds: same employee, day, block size and
                                            // new shift.
                                            bool isTabu = false;
                                            for (int chainStep = 0; chainStep < depth - 1; chainStep = chainStep + 1) {
                                                int[] tabu = this.tabuMoves[chainStep];
                                                if (
                                                    tabu[4] == 3 &&
                                                    tabu[2] == day &&
                                                    tabu[3] == blockSize &&
                                                    tabu[0] == employee.Order &&
                                                    tabu[5] == newShift
                                                ) {
                                                    isTabu = true;
                                                    break;
                                                }
                                            }
                                            if (isTabu)
                                                continue;
                                            for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                newShifts[offset] = newShift;
                                            }
                                            // Saved for each candidate and restored after each
                                            // trial below.
                                            double movePenalty = employee.Cost;
                                            double moveRosterPenalty = roster.totalPenalty;
                                            // Same combination-rule condition as at depth zero.
                                            if (!employee.Person.HasCombinationRules || !employee.CanAssignAll(day, newShifts)) {
                                                if (newShift != noShift) {
                                                    for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                        this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][newShift];
                                                    }
                                                    roster.ApplyAssignments(employee, newShifts, day);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                                }
                                                // This is the bound passed into the evaluation. Once
                                                // a candidate exists, it is bestPenalty. Before
                                                // that, if the roster value is already below
                                                // targetPenalty, the evaluation without a bound is
                                                // used. Otherwise the bound is targetPenalty plus
                                                // any rise in rulePenalty.
                                                if (found)
                                                    employee.ApplyWithBudget(bestPenalty, day, day + blockSize - 1, false);
                                                else
                                                if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty))
                                                    employee.ApplyScore(day, day + blockSize - 1, false);
                                                else {
                                                    // Example: targetPenalty 100 with rulePenalty up by 7 since
                                                    // the step began gives a bound of 107. If rulePenalty fell,
                                                    // the bound stays at 100.
                                                    double virtualIncrease = roster.rulePenalty - startVirtualPenalty;
                                                    double bound;
                                                    if (virtualIncrease > 0d)
                                                        bound = targetPenalty + virtualIncrease;
                                                    else
                                                        bound = targetPenalty;
                                                    employee.ApplyWithBudget(bound, day, day + blockSize - 1, false);
                                                }
                                                // Every scored trial counts, whatever its outcome.
                                                this.evaluationCount = this.evaluationCount + 1;
                                                // Changes are counted against the starting snapshot,
                                                // so a step that returns a cell to its starting
                                                // shift lowers the count. Example: a cell that was 2
                                                // at the start, was moved to 1 by an earlier step
                                                // and now goes back to 2 gives -1.
                                                int moveChanges = 0;
                                                for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                    moveChanges = moveChanges + this.CountChange(employee, oldShifts[offset], newShift, day + offset);
                                                }
                                                changeCount = changeCount + moveChanges;
                                                // Gain is measured against the chain's target, not
                                                // against this depth's start.
                                                double gain = roster.GetTotalPenalty() - targetPenalty;
                                                bool known = this.ContainsHash(this.currentHash);
                                                bool improves = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty);
                                                bool candidate = false;
                                                int nextType = -1;
                                                // nextType 0 means the chain can end with this step.
                                                if (changeCount <= this.MaxChanges && !known && collector.CanAccept(gain, 0) && improves) {
                                                    candidate = true;
                                                    nextType = 0;
                                                }
                                                else
                                                if (!found || ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty)) {
                                                    // These deltas split the change since this depth
                                                    // began into the employee part and the rulePenalty
                                                    // part.
                                                    double employeeDelta = roster.totalPenalty - startEmployeePenalty;
                                                    double virtualDelta = roster.rulePenalty - startVirtualPenalty;
                                                    // If the roster.totalPenalty change alone would reach the
                                                    // target, the rise left over is in cellPenalties, so the chain
                                                    // goes on as a cover phase. Otherwise, if the rulePenalty
                                                    // change alone would reach it, the chain goes on
                                                    // with this employee.
                                                    if (ELTERO.NRP.Core.Dbl.LT(startPenalty + employeeDelta, targetPenalty)) {
                                                        int coverHash = this.currentHash;
                                                        for (int coverDay = 0; coverDay < startCoverPenalties.Length; coverDay = coverDay + 1) {
                                                            if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[coverDay], startCoverPenalties[coverDay])) {
                                                                coverHash = coverHash ^ this.dayKeys[coverDay];
                                                            }
                                                        }
                                                        // A cover marker already stored rules this
                                                        // continuation out.
                                                        if (!this.ContainsHash(coverHash)) {
                                                            candidate = true;
                                                            nextType = 2;
                                                        }
                                                    }
                                                    else
                                                    if (ELTERO.NRP.Core.Dbl.LT(startPenalty + virtualDelta, targetPenalty)) {
                                                        // An employee marker already stored rules this
                                                        // continuation out.
                                                        int employeeHash = this.currentHash ^ this.employeeKeys[employee.Order];
                                                        if (!this.ContainsHash(employeeHash)) {
                                                            candidate = true;
                                                            nextType = 1;
                                                        }
                                                    }
                                                }
                                                // Among candidates the lowest total wins. Ties keep
                                                // the earlier one, because the test is strictly
                                                // less.
                                                if (candidate) {
                                                    if (!found || ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty)) {
                                                        found = true;
                                                        bestPenalty = roster.GetTotalPenalty();
                                                        bestDay = day;
                                                        bestNextType = nextType;
                                                        bestChangeType = 3;
                                                        bestNext = employee;
                                                        bestChangeCount = moveChanges;
                                                        // A new array is made only when none is stored yet
                                                        // or its block size differs.
                                                        if (bestOldShifts == null || bestOldShifts.Length != blockSize)
                                                            bestOldShifts = new int[blockSize];
                                                        if (bestNewShifts == null || bestNewShifts.Length != blockSize)
                                                            bestNewShifts = new int[blockSize];
                                                        for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                                            bestOldShifts[offset] = oldShifts[offset];
                                                            bestNewShifts[offset] = newShifts[offset];
                                                        }
                                                    }
                                                }
                                                if (newShift != noShift) {
                                                    for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                        this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][newShift];
                                                    }
                                                    roster.ReleaseAssignments(employee, day, newShifts);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                                }
                                                // Subtracting moveChanges returns the budget to its
                                                // value at the start of the depth, ready for the
                                                // next candidate.
                                                changeCount = changeCount - moveChanges;
                                                // employee.Cost and roster.totalPenalty are restored after every
                                                // trial, so every newShift is measured from the same
                                                // values.
                                                employee.Cost = movePenalty;
                                                roster.totalPenalty = moveRosterPenalty;
                                            }
                                        }
                                    }
                                }
                                // After the single changes, the block is restored together with
                                // the hash and the cached costs.
                                for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                    int shift = oldShifts[offset];
                                    if (shift != noShift)
                                        this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][shift];
                                }
                                roster.ApplyAssignments(employee, oldShifts, day);
                                roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                                employee.Cost = savedEmployeePenalty;
                                roster.totalPenalty = savedRosterPenalty;
                            }
                            // The swap stage runs for every block, with the block released again.
                            savedEmployeePenalty = employee.Cost;
                            savedRosterPenalty = roster.totalPenalty;
                            for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                int shift = employee.Assignments[day + offset];
                                oldShifts[offset] = shift;
                                if (shift != noShift)
                                    this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][shift];
                            }
                            roster.ReleaseAssignments(employee, day, oldShifts);
                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                            // Every other employee is a possible partner, whether before or after
                            // this one, unlike the depth-zero loop.
                            for (int partnerIndex = 0; partnerIndex < roster.employees.Length; partnerIndex = partnerIndex + 1) {
                                Rostering.EmployeeSchedule partner = roster.employees[partnerIndex];
                                // The array entry at the employee's own Order is skipped as a
                                // partner.
                                if (employee.Order != partnerIndex) {
                                    // Same skip condition as at depth zero: a pair is tried when
                                    // either side has a cost or a block day has positive
                                    // cellPenalties.
                                    if (hasUnderCover || !ELTERO.NRP.Core.Dbl.EQ(employee.Cost, 0d) || !ELTERO.NRP.Core.Dbl.EQ(partner.Cost, 0d)) {
                                        if (this.frozenEmployees[partner.Person.EmployeeIndex]) {
                                            bool frozen = false;
                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                if (partner.Person.FixedDays[day + offset]) {
                                                    frozen = true;
                                                    break;
                                                }
                                            }
                                            if (frozen)
                                                continue;
                                        }
                                        // Same capability and end-day tests as at depth zero.
                                        if (partner.Person.CanWorkDays(oldShifts)) {
                                            for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                newShifts[offset] = partner.Assignments[day + offset];
                                            }
                                            if (
                                                employee.Person.CanWorkDays(newShifts) &&
                                                oldShifts[0] != newShifts[0] &&
                                                oldShifts[blockSize - 1] != newShifts[blockSize - 1]
                                            ) {
                                                // A swap is tabu when an earlier row holds a swap on
                                                // the same day and block size between the same two
                                                // employees, in either order.
                                                bool isTabu = false;
                                                for (int chainStep = 0; chainStep < depth - 1; chainStep = chainStep + 1) {
                                                    int[] tabu = this.tabuMoves[chainStep];
                                                    if (
                                                        tabu[4] == 4 &&
                                                        tabu[2] == day &&
                                                        tabu[3] == blockSize && (
                                                            tabu[0] == employee.Order && tabu[1] == partner.Order ||
                                                            tabu[0] == partner.Order && tabu[1] == employee.Order
                                                        )
                                                    ) {
                                                        isTabu = true;
                                                        break;
                                                    }
                                                }
                                                if (isTabu)
                                                    continue;
                                                if (this.hasRestrictedShifts) {
                                                    bool restricted = false;
                                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                        if (!this.shiftAllowed[newShifts[offset]]) {
                                                            restricted = true;
                                                            break;
                                                        }
                                                    }
                                                    if (restricted)
                                                        continue;
                                                }
                                                if (employee.Person.HasCombinationRules && employee.CanAssignAll(day, newShifts))
                                                    continue;
                                                // Same release, check and re-apply sequence for the
                                                // partner as at depth zero.
                                                roster.ReleaseAssignments(partner, day, newShifts);
                                                if (partner.Person.HasCombinationRules && partner.CanAssignAll(day, oldShifts))
                                                    roster.ApplyAssignments(partner, newShifts, day);
                                                else {
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, partner, true);
                                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                        int shift = newShifts[offset];
                                                        if (shift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][shift];
                                                    }
                                                    // Cached costs are saved before the swap and
                                                    // restored after it.
                                                    double employeePenalty = employee.Cost;
                                                    double partnerPenalty = partner.Cost;
                                                    double rosterEmployeePenalty = roster.totalPenalty;
                                                    for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                                        int oldShift = oldShifts[offset];
                                                        int newShift = newShifts[offset];
                                                        if (oldShift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][oldShift];
                                                        if (newShift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][newShift];
                                                    }
                                                    // Applies the swap. rulePenalty is updated for both
                                                    // employees before any rescoring.
                                                    roster.ApplyAssignments(partner, oldShifts, day);
                                                    roster.ApplyAssignments(employee, newShifts, day);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, partner, true);
                                                    // The rulePenalty change since this depth began,
                                                    // used both in the bounds and in the estimates
                                                    // below.
                                                    double virtualDelta = roster.rulePenalty - startVirtualPenalty;
                                                    double beforeEmployee = roster.GetTotalPenalty();
                                                    // The employee is evaluated before the partner, so
                                                    // the bound adds partner.Cost. Example: target 100,
                                                    // partner.Cost 5 and virtualDelta 2 give 107.
                                                    if (found)
                                                        employee.ApplyWithBudget(bestPenalty + partner.Cost, day, day + blockSize - 1, false);
                                                    else
                                                    if (roster.GetTotalPenalty() - partner.Cost < targetPenalty || startPenalty - (employee.Cost + partner.Cost) < targetPenalty)
                                                        employee.ApplyScore(day, day + blockSize - 1, false);
                                                    else {
                                                        double bound;
                                                        if (virtualDelta > 0d)
                                                            bound = targetPenalty + partner.Cost + virtualDelta;
                                                        else
                                                            bound = targetPenalty + partner.Cost;
                                                        employee.ApplyWithBudget(bound, day, day + blockSize - 1, false);
                                                    }
                                                    // employeeDelta and partnerDelta split the total
                                                    // change between the two rescorings, as at depth
                                                    // zero.
                                                    double employeeDelta = roster.GetTotalPenalty() - beforeEmployee;
                                                    double beforePartner = roster.GetTotalPenalty();
                                                    if (found)
                                                        partner.ApplyWithBudget(bestPenalty, day, day + blockSize - 1, false);
                                                    else
                                                    if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty))
                                                        partner.ApplyScore(day, day + blockSize - 1, false);
                                                    else {
                                                        // The partner's bound allows for the larger of the
                                                        // employee's rise and the rulePenalty rise. Example: target
                                                        // 100, employeeDelta 3 and virtualDelta 1 give 103.
                                                        // If neither is positive, the bound stays at 100.
                                                        double largestDelta;
                                                        if (employeeDelta > virtualDelta)
                                                            largestDelta = employeeDelta;
                                                        else
                                                            largestDelta = virtualDelta;
                                                        double partnerBound;
                                                        if (largestDelta > 0d)
                                                            partnerBound = targetPenalty + largestDelta;
                                                        else
                                                            partnerBound = targetPenalty;
                                                        partner.ApplyWithBudget(partnerBound, day, day + blockSize - 1, false);
                                                    }
                                                    this.evaluationCount = this.evaluationCount + 1;
                                                    // Both sides are counted through CountChange, each
                                                    // against its own snapshot row.
                                                    int swapChanges = 0;
                                                    for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                        swapChanges = swapChanges + this.CountChange(employee, oldShifts[offset], newShifts[offset], day + offset);
                                                        swapChanges = swapChanges + this.CountChange(partner, newShifts[offset], oldShifts[offset], day + offset);
                                                    }
                                                    changeCount = changeCount + swapChanges;
                                                    // partnerDelta is the change caused by rescoring the
                                                    // partner alone.
                                                    double partnerDelta = roster.GetTotalPenalty() - beforePartner;
                                                    bool candidate = false;
                                                    Rostering.EmployeeSchedule nextEmployee = null;
                                                    int nextType = -1;
                                                    double gain = roster.GetTotalPenalty() - targetPenalty;
                                                    bool known = this.ContainsHash(this.currentHash);
                                                    bool improves = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty);
                                                    // Same direct acceptance test as for single changes.
                                                    if (changeCount <= this.MaxChanges && !known && collector.CanAccept(gain, 0) && improves) {
                                                        candidate = true;
                                                        nextType = 0;
                                                    }
                                                    else
                                                    if (!found || ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty)) {
                                                        // These are the three estimates for what comes next.
                                                        // Each leaves out the part of the change that the
                                                        // next phase would try to repair. employeeOption
                                                        // leaves out the employee's own delta, partnerOption
                                                        // leaves out the partner's delta, and coverOption
                                                        // removes the rulePenalty change. They are ranked ascending,
                                                        // and the first one that IsValidNext accepts is
                                                        // used. Example: target 50, employeeOption 47,
                                                        // coverOption 49 and partnerOption 57 give the order
                                                        // employee, cover, partner; the partner can never
                                                        // pass because 57 is not below 50.
                                                        double employeeOption = startPenalty + partnerDelta + virtualDelta;
                                                        double partnerOption = startPenalty + employeeDelta + virtualDelta;
                                                        double coverOption = roster.GetTotalPenalty() - virtualDelta;
                                                        double firstValue = 0d;
                                                        double secondValue = 0d;
                                                        double thirdValue = 0d;
                                                        Rostering.EmployeeSchedule firstEmployee = null;
                                                        Rostering.EmployeeSchedule secondEmployee = null;
                                                        Rostering.EmployeeSchedule thirdEmployee = null;
                                                        int firstType = 0;
                                                        int secondType = 0;
                                                        int thirdType = 0;
                                                        // Ranks the three estimates with these tie rules:
                                                        // cover wins a tie against either employee option,
                                                        // and the employee's option wins a tie against the
                                                        // partner's.
                                                        if (ELTERO.NRP.Core.Dbl.LE(coverOption, employeeOption) && ELTERO.NRP.Core.Dbl.LE(coverOption, partnerOption)) {
                                                            firstValue = coverOption;
                                                            firstType = 2;
                                                            if (ELTERO.NRP.Core.Dbl.LE(employeeOption, partnerOption)) {
                                                                secondValue = employeeOption;
                                                                secondType = 1;
                                                                secondEmployee = employee;
                                                                thirdValue = partnerOption;
                                                                thirdType = 1;
                                                                thirdEmployee = partner;
                                                            }
                                                            else {
                                                                secondValue = partnerOption;
                                                                secondType = 1;
                                                                secondEmployee = partner;
                                                                thirdValue = employeeOption;
                                                                thirdType = 1;
                                                                thirdEmployee = employee;
                                                            }
                                                        }
                                                        else
                                                        if (ELTERO.NRP.Core.Dbl.LE(employeeOption, coverOption) && ELTERO.NRP.Core.Dbl.LE(employeeOption, partnerOption)) {
                                                            firstValue = employeeOption;
                                                            firstType = 1;
                                                            firstEmployee = employee;
                                                            if (ELTERO.NRP.Core.Dbl.LE(coverOption, partnerOption)) {
                                                                secondValue = coverOption;
                                                                secondType = 2;
                                                                thirdValue = partnerOption;
                                                                thirdType = 1;
                                                                thirdEmployee = partner;
                                                            }
                                                            else {
                                                                secondValue = partnerOption;
                                                                secondType = 1;
                                                                secondEmployee = partner;
                                                                thirdValue = coverOption;
                                                                thirdType = 2;
                                                            }
                                                        }
                                                        else
                                                        if (ELTERO.NRP.Core.Dbl.LE(partnerOption, coverOption) && ELTERO.NRP.Core.Dbl.LE(partnerOption, employeeOption)) {
                                                            firstValue = partnerOption;
                                                            firstType = 1;
                                                            firstEmployee = partner;
                                                            if (ELTERO.NRP.Core.Dbl.LE(coverOption, employeeOption)) {
                                                                secondValue = coverOption;
                                                                secondType = 2;
                                                                thirdValue = employeeOption;
                                                                thirdType = 1;
                                                                thirdEmployee = employee;
                                                            }
                                                            else {
                                                                secondValue = employeeOption;
                                                                secondType = 1;
                                                                secondEmployee = employee;
                                                                thirdValue = coverOption;
                                                                thirdType = 2;
                                                            }
                                                        }
                                                        else
                                                            Rostering2.Logger.Log("Warning: Unknown next improvement.");
                                                        // The ranked estimates are tried in order. The first
                                                        // one IsValidNext accepts sets the next phase and,
                                                        // for an employee phase, whether the employee or the
                                                        // partner continues.
                                                        if (this.IsValidNext(firstValue, firstType, firstEmployee, targetPenalty, roster, startCoverPenalties)) {
                                                            candidate = true;
                                                            nextType = firstType;
                                                            nextEmployee = firstEmployee;
                                                        }
                                                        else
                                                        if (this.IsValidNext(secondValue, secondType, secondEmployee, targetPenalty, roster, startCoverPenalties)) {
                                                            candidate = true;
                                                            nextType = secondType;
                                                            nextEmployee = secondEmployee;
                                                        }
                                                        else
                                                        if (this.IsValidNext(thirdValue, thirdType, thirdEmployee, targetPenalty, roster, startCoverPenalties)) {
                                                            candidate = true;
                                                            nextType = thirdType;
                                                            nextEmployee = thirdEmployee;
                                                        }
                                                    }
                                                    // For a cover next phase nextEmployee stays null, so
                                                    // bestNext is null.
                                                    if (candidate) {
                                                        if (!found || ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty)) {
                                                            found = true;
                                                            bestPenalty = roster.GetTotalPenalty();
                                                            bestDay = day;
                                                            bestNext = nextEmployee;
                                                            bestPartner = partner;
                                                            bestChangeCount = swapChanges;
                                                            bestChangeType = 4;
                                                            bestNextType = nextType;
                                                            if (bestOldShifts == null || bestOldShifts.Length != blockSize)
                                                                bestOldShifts = new int[blockSize];
                                                            if (bestNewShifts == null || bestNewShifts.Length != blockSize)
                                                                bestNewShifts = new int[blockSize];
                                                            for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                                                bestOldShifts[offset] = oldShifts[offset];
                                                                bestNewShifts[offset] = newShifts[offset];
                                                            }
                                                        }
                                                    }
                                                    // Undoes the swap and puts the partner's block back,
                                                    // leaving the employee's block released for the next
                                                    // partner.
                                                    for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                                        int oldShift = oldShifts[offset];
                                                        int newShift = newShifts[offset];
                                                        if (oldShift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][oldShift];
                                                        if (newShift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][newShift];
                                                    }
                                                    roster.ReleaseAssignments(partner, day, oldShifts);
                                                    roster.ReleaseAssignments(employee, day, newShifts);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, partner, true);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, employee, true);
                                                    employee.Cost = employeePenalty;
                                                    partner.Cost = partnerPenalty;
                                                    roster.totalPenalty = rosterEmployeePenalty;
                                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                        int shift = newShifts[offset];
                                                        if (shift != noShift)
                                                            this.currentHash = this.currentHash ^ this.assignmentKeys[partnerIndex][day + offset][shift];
                                                    }
                                                    roster.ApplyAssignments(partner, newShifts, day);
                                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(newShifts, day, partner, true);
                                                    changeCount = changeCount - swapChanges;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Restores the employee's block after all partners have been tried,
                            // with the hash and the cached costs.
                            for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                int shift = oldShifts[offset];
                                if (shift != noShift)
                                    this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][day + offset][shift];
                            }
                            roster.ApplyAssignments(employee, oldShifts, day);
                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, employee, true);
                            employee.Cost = savedEmployeePenalty;
                            roster.totalPenalty = savedRosterPenalty;
                            // Only the stop flag is checked inside the scan. The time limit is
                            // checked between depths.
                            if (this.stopped) {
                                aborted = true;
                                break;
                            }
                        }
                        if (aborted)
                            break;
                    }
                    // A depth with no candidate ends the chain without a result.
                    if (aborted || !found)
                        break;
                    // The best step is now applied for real and stays applied until the undo at
                    // the end of the method.
                    int[] appliedShifts = null;
                    int changeDay = bestDay;
                    if (bestChangeType == 3) {
                        // The block size comes from the stored best arrays, since the scan has
                        // since moved on to other sizes.
                        int appliedBlockSize = bestOldShifts.Length;
                        int appliedShift;
                        for (int offset = 0; offset < appliedBlockSize; offset = offset + 1) {
                            int shift = bestOldShifts[offset];
                            if (shift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][changeDay + offset][shift];
                        }
                        roster.ReleaseAssignments(employee, changeDay, bestOldShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestOldShifts, changeDay, employee, true);
                        appliedShifts = new int[appliedBlockSize];
                        // If the chosen shift is noShift, the block is left released, and
                        // appliedShifts records noShift for each day.
                        if (bestNewShifts[0] != noShift) {
                            appliedShift = bestNewShifts[0];
                            for (int offset = 0; offset < appliedShifts.Length; offset = offset + 1) {
                                appliedShifts[offset] = appliedShift;
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][changeDay + offset][appliedShift];
                            }
                            roster.ApplyAssignments(employee, appliedShifts, changeDay);
                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(appliedShifts, changeDay, employee, true);
                            employee.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        }
                        else {
                            for (int offset = 0; offset < appliedShifts.Length; offset = offset + 1) {
                                appliedShifts[offset] = noShift;
                            }
                            appliedShift = noShift;
                            employee.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        }
                        // changeCount carries this step's count into the next depth and into the
                        // final record.
                        changeCount = changeCount + bestChangeCount;
                        // Records this step in tabu row depth-1, so later depths cannot repeat it.
                        int[] tabuRow = this.tabuMoves[depth - 1];
                        tabuRow[4] = 3;
                        tabuRow[0] = employee.Order;
                        tabuRow[2] = changeDay;
                        tabuRow[3] = appliedBlockSize;
                        tabuRow[5] = appliedShift;
                    }
                    else
                    if (bestChangeType == 4) {
                        // Applies the best swap. The employee gives bestOldShifts to the partner
                        // and takes bestNewShifts, which were the partner's.
                        int appliedBlockSize = bestOldShifts.Length;
                        Rostering.EmployeeSchedule appliedPartner = bestPartner;
                        for (int offset = 0; offset < bestOldShifts.Length; offset = offset + 1) {
                            int oldShift = bestOldShifts[offset];
                            int newShift = bestNewShifts[offset];
                            if (oldShift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][changeDay + offset][oldShift];
                            if (newShift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[appliedPartner.Order][changeDay + offset][newShift];
                        }
                        roster.ReleaseAssignments(employee, changeDay, bestOldShifts);
                        roster.ReleaseAssignments(appliedPartner, changeDay, bestNewShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestOldShifts, changeDay, employee, true);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestNewShifts, changeDay, appliedPartner, true);
                        for (int offset = 0; offset < bestOldShifts.Length; offset = offset + 1) {
                            int oldShift = bestOldShifts[offset];
                            int newShift = bestNewShifts[offset];
                            if (oldShift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[appliedPartner.Order][changeDay + offset][oldShift];
                            if (newShift != noShift)
                                this.currentHash = this.currentHash ^ this.assignmentKeys[employee.Order][changeDay + offset][newShift];
                        }
                        roster.ApplyAssignments(appliedPartner, bestOldShifts, changeDay);
                        roster.ApplyAssignments(employee, bestNewShifts, changeDay);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestOldShifts, changeDay, appliedPartner, true);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestNewShifts, changeDay, employee, true);
                        // Both employees are rescored over the block after the swap.
                        employee.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        appliedPartner.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        int[] tabuRow = this.tabuMoves[depth - 1];
                        tabuRow[4] = 4;
                        tabuRow[0] = employee.Order;
                        tabuRow[1] = appliedPartner.Order;
                        tabuRow[2] = changeDay;
                        tabuRow[3] = appliedBlockSize;
                        changeCount = changeCount + bestChangeCount;
                    }
                    else {
                        // Only codes 3 and 4 are ever set by the scan. Any other value ends the
                        // chain here.
                        Rostering2.Logger.Log("ERROR : Unknown change type!");
                        break;
                    }
                    // Stores the step at index depth-1 for the undo and the child records. For a
                    // single change, chainNewShifts holds the applied shifts. For a swap,
                    // chainSwapShifts holds the partner's former shifts.
                    int chainIndex = depth - 1;
                    lastChainIndex = chainIndex;
                    this.chainChangeTypes[chainIndex] = bestChangeType;
                    this.chainStartDays[chainIndex] = changeDay;
                    this.chainSecondEmployees[chainIndex] = bestPartner;
                    this.chainEmployees[chainIndex] = employee;
                    this.chainNewShifts[chainIndex] = appliedShifts;
                    this.chainOldShifts[chainIndex] = bestOldShifts;
                    this.chainSwapShifts[chainIndex] = bestNewShifts;
                    this.chainChangeCounts[chainIndex] = bestChangeCount;
                    // Checks whether the chain as a whole has now reached the target: the total
                    // against targetPenalty, the whole change budget, an unmarked state and room
                    // in the collector.
                    double chainGain = roster.GetTotalPenalty() - targetPenalty;
                    if (
                        changeCount <= this.MaxChanges &&
                        ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty) &&
                        !this.ContainsHash(this.currentHash) &&
                        collector.CanAccept(chainGain, 0)
                    ) {
                        // The record's change count is the chain's running total, which includes
                        // the start move's changes passed in by the caller.
                        result = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Composite, chainGain, changeCount);
                        this.RecordHash(this.currentHash);
                        break;
                    }
                    // The chain ends without a result when it reaches MaxChainLength steps or when
                    // time is up.
                    if (depth >= this.MaxChainLength || this.IsTimeUp())
                        break;
                    // The flagged days for the cover phase are recomputed against this step's own
                    // starting cellPenalties values, not the ones the chain started with.
                    if (bestNextType == 2) {
                        coveredDays = new bool[dayCount];
                        for (int coverDay = 0; coverDay < coveredDays.Length; coverDay = coverDay + 1) {
                            if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[coverDay], startCoverPenalties[coverDay])) {
                                coveredDays[coverDay] = true;
                            }
                        }
                        // The next pass runs a cover phase at the next depth.
                        depth = depth + 1;
                        coverPhase = true;
                        continue;
                    }
                    // The next pass searches again with bestNext, which is either the same
                    // employee or the swap partner.
                    if (bestNextType == 1) {
                        depth = depth + 1;
                        employee = bestNext;
                        continue;
                    }
                    // Any other code ends the chain.
                    Rostering2.Logger.Log("Error: Unknown best next improvement : " + bestNextType.ToString());
                    break;
                }
                else {
                    // Cover phase: looks for the best single change by any employee on any block
                    // that touches the flagged days. Swaps are not tried here.
                    progressCountdown = progressCountdown - 1;
                    if (progressCountdown <= 0) {
                        this.ReportProgress("Stage : Searching for improvements", collector);
                        progressCountdown = ProgressInterval;
                    }
                    found = false;
                    bestPenalty = 0d;
                    bestDay = 0;
                    bestNext = null;
                    bestOldShifts = null;
                    bestNewShifts = null;
                    bestNextType = -1;
                    bestChangeCount = 0;
                    startPenalty = roster.GetTotalPenalty();
                    startVirtualPenalty = roster.rulePenalty;
                    startEmployeePenalty = roster.totalPenalty;
                    // The cover marker is stored at the start of the phase, matching the employee
                    // marker in the other branch.
                    int coverHash = this.currentHash;
                    for (int coverDay = 0; coverDay < coveredDays.Length; coverDay = coverDay + 1) {
                        if (coveredDays[coverDay]) {
                            coverHash = coverHash ^ this.dayKeys[coverDay];
                        }
                    }
                    this.AddHash(coverHash);
                    for (int blockSize = 1; blockSize <= this.NextMoveMaxBlockSize; blockSize = blockSize + 1) {
                        int[] oldShifts = new int[blockSize];
                        int[] newShifts = new int[blockSize];
                        // Days run up to DayCount - blockSize, so a block never extends past the last
                        // day.
                        for (int day = 0; day < roster.problem.DayCount - blockSize + 1; day = day + 1) {
                            // Blocks with no flagged day are skipped entirely.
                            bool touchesCover = false;
                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                if (coveredDays[day + offset]) {
                                    touchesCover = true;
                                    break;
                                }
                            }
                            if (touchesCover) {
                                // Every employee is tried, including the one that started the
                                // chain.
                                for (int candidateIndex = 0; candidateIndex < roster.employees.Length; candidateIndex = candidateIndex + 1) {
                                    Rostering.EmployeeSchedule candidateEmployee = roster.employees[candidateIndex];
                                    int candidateId = candidateEmployee.Order;
                                    if (this.hasRestrictedShifts) {
                                        bool restricted = false;
                                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                            if (!this.shiftAllowed[candidateEmployee.Assignments[day + offset]]) {
                                                restricted = true;
                                                break;
                                            }
                                        }
                                        if (restricted)
                                            continue;
                                    }
                                    if (this.frozenEmployees[candidateEmployee.Person.EmployeeIndex]) {
                                        bool frozen = false;
                                        for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                            if (candidateEmployee.Person.FixedDays[day + offset]) {
                                                frozen = true;
                                                break;
                                            }
                                        }
                                        if (frozen)
                                            continue;
                                    }
                                    // Same save, release and restore pattern as in the employee
                                    // phase, once per employee and block.
                                    double savedEmployeePenalty = candidateEmployee.Cost;
                                    double savedRosterPenalty = roster.totalPenalty;
                                    for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                        int shift = candidateEmployee.Assignments[day + offset];
                                        oldShifts[offset] = shift;
                                        if (shift != noShift)
                                            this.currentHash = this.currentHash ^ this.assignmentKeys[candidateId][day + offset][shift];
                                    }
                                    roster.ReleaseAssignments(candidateEmployee, day, oldShifts);
                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, candidateEmployee, true);
                                    for (int newShift = 0; newShift <= noShift; newShift = newShift + 1) {
                                        if (
                                            !this.hasRestrictedShifts ||
                                            newShift == noShift ||
                                            roster.problem.GetShiftType(newShift).IsActive
                                        ) {
                                            // In a cover phase the block's ends are not required
                                            // to change. Instead at least one day must differ,
                                            // which is checked below.
                                            if (candidateEmployee.Person.CanWorkDay(newShift)) {
                                                bool isTabu = false;
                                                for (int chainStep = 0; chainStep < depth - 1; chainStep = chainStep + 1) {
                                                    int[] tabu = this.tabuMoves[chainStep];
                                                    if (
                                                        tabu[4] == 3 &&
                                                        tabu[2] == day &&
                                                        tabu[3] == blockSize &&
                                                        tabu[0] == candidateId &&
                                                        tabu[5] == newShift
                                                    ) {
                                                        isTabu = true;
                                                        break;
                                                    }
                                                }
                                                if (!isTabu) {
                                                    bool differs = false;
                                                    for (int offset = 0; offset < newShifts.Length; offset = offset + 1) {
                                                        newShifts[offset] = newShift;
                                                        if (oldShifts[offset] != newShift)
                                                            differs = true;
                                                    }
                                                    if (differs) {
                                                        double movePenalty = candidateEmployee.Cost;
                                                        double moveRosterPenalty = roster.totalPenalty;
                                                        double virtualChange = 0d;
                                                        // Same combination-rule condition as elsewhere.
                                                        if (!candidateEmployee.Person.HasCombinationRules || !candidateEmployee.CanAssignAll(day, newShifts)) {
                                                            if (newShift != noShift) {
                                                                for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[candidateId][day + offset][newShift];
                                                                }
                                                                roster.ApplyAssignments(candidateEmployee, newShifts, day);
                                                                // Here rulePenalty is updated with the value returned by the
                                                                // call with false. The undo subtracts that same
                                                                // value instead of making a second call.
                                                                if (found) {
                                                                    virtualChange = roster.ComputeDelta(newShifts, day, candidateEmployee, false);
                                                                    roster.rulePenalty = roster.rulePenalty + virtualChange;
                                                                    candidateEmployee.ApplyWithBudget(bestPenalty, day, day + blockSize - 1, false);
                                                                }
                                                                else {
                                                                    virtualChange = roster.ComputeDelta(newShifts, day, candidateEmployee, false);
                                                                    roster.rulePenalty = roster.rulePenalty + virtualChange;
                                                                    if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty))
                                                                        candidateEmployee.ApplyScore(day, day + blockSize - 1, false);
                                                                    else
                                                                        candidateEmployee.ApplyWithBudget(targetPenalty, day, day + blockSize - 1, false);
                                                                }
                                                            }
                                                            else
                                                            if (found)
                                                                candidateEmployee.ApplyWithBudget(bestPenalty, day, day + blockSize - 1, false);
                                                            else
                                                            if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty))
                                                                candidateEmployee.ApplyScore(day, day + blockSize - 1, false);
                                                            else
                                                                candidateEmployee.ApplyWithBudget(targetPenalty, day, day + blockSize - 1, false);
                                                            // Counts the trial and adds its change count before
                                                            // the tests. The count is subtracted again after the
                                                            // undo.
                                                            this.evaluationCount = this.evaluationCount + 1;
                                                            int moveChanges = 0;
                                                            for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                                moveChanges = moveChanges + this.CountChange(candidateEmployee, oldShifts[offset], newShift, day + offset);
                                                            }
                                                            changeCount = changeCount + moveChanges;
                                                            bool candidate = false;
                                                            int nextType = -1;
                                                            double gain = roster.GetTotalPenalty() - targetPenalty;
                                                            bool improves = ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty);
                                                            if (
                                                                changeCount <= this.MaxChanges &&
                                                                !this.ContainsHash(this.currentHash) &&
                                                                collector.CanAccept(gain, 0) &&
                                                                improves
                                                            ) {
                                                                candidate = true;
                                                                nextType = 0;
                                                            }
                                                            else {
                                                                // A cover step can lead only to an employee phase
                                                                // for the same employee, never to another cover
                                                                // phase. It does so when startPenalty plus the
                                                                // rulePenalty change would fall below the target.
                                                                double virtualDelta = roster.rulePenalty - startVirtualPenalty;
                                                                if (ELTERO.NRP.Core.Dbl.LT(startPenalty + virtualDelta, targetPenalty)) {
                                                                    int employeeHash = this.currentHash ^ this.employeeKeys[candidateEmployee.Order];
                                                                    if (!this.ContainsHash(employeeHash)) {
                                                                        candidate = true;
                                                                        nextType = 1;
                                                                    }
                                                                }
                                                            }
                                                            // The best candidate is the one with the lowest
                                                            // total, as in the employee phase.
                                                            if (candidate) {
                                                                if (!found || ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), bestPenalty)) {
                                                                    found = true;
                                                                    bestPenalty = roster.GetTotalPenalty();
                                                                    bestDay = day;
                                                                    bestNextType = nextType;
                                                                    bestNext = candidateEmployee;
                                                                    bestChangeCount = moveChanges;
                                                                    if (bestOldShifts == null || bestOldShifts.Length != blockSize)
                                                                        bestOldShifts = new int[blockSize];
                                                                    if (bestNewShifts == null || bestNewShifts.Length != blockSize)
                                                                        bestNewShifts = new int[blockSize];
                                                                    for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                                                        bestOldShifts[offset] = oldShifts[offset];
                                                                        bestNewShifts[offset] = newShifts[offset];
                                                                    }
                                                                }
                                                            }
                                                            if (newShift != noShift) {
                                                                for (int offset = 0; offset < blockSize; offset = offset + 1) {
                                                                    this.currentHash = this.currentHash ^ this.assignmentKeys[candidateId][day + offset][newShift];
                                                                }
                                                                roster.ReleaseAssignments(candidateEmployee, day, newShifts);
                                                                // This subtracts exactly what was added above, so rulePenalty
                                                                // returns to its value before this trial.
                                                                roster.rulePenalty = roster.rulePenalty - virtualChange;
                                                            }
                                                            changeCount = changeCount - moveChanges;
                                                            // Cached costs return to their values before this
                                                            // shift was tried.
                                                            candidateEmployee.Cost = movePenalty;
                                                            roster.totalPenalty = moveRosterPenalty;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // The employee's own block is restored before the next
                                    // employee or block.
                                    for (int offset = 0; offset < oldShifts.Length; offset = offset + 1) {
                                        int shift = oldShifts[offset];
                                        if (shift != noShift)
                                            this.currentHash = this.currentHash ^ this.assignmentKeys[candidateId][day + offset][shift];
                                    }
                                    roster.ApplyAssignments(candidateEmployee, oldShifts, day);
                                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(oldShifts, day, candidateEmployee, true);
                                    candidateEmployee.Cost = savedEmployeePenalty;
                                    roster.totalPenalty = savedRosterPenalty;
                                    // The stop flag ends the phase at the next employee.
                                    if (this.stopped) {
                                        aborted = true;
                                        break;
                                    }
                                }
                                if (aborted)
                                    break;
                            }
                        }
                        if (aborted)
                            break;
                    }
                    if (aborted)
                        break;
                    // If no candidate was found, the chain ends without a result at the break
                    // below.
                    if (found) {
                        int[] appliedShifts = null;
                        int appliedBlockSize = bestOldShifts.Length;
                        Rostering.EmployeeSchedule appliedEmployee = bestNext;
                        int changeDay = bestDay;
                        for (int offset = 0; offset < bestOldShifts.Length; offset = offset + 1) {
                            int shift = bestOldShifts[offset];
                            if (shift != noShift) {
                                this.currentHash = this.currentHash ^ this.assignmentKeys[appliedEmployee.Order][changeDay + offset][shift];
                            }
                        }
                        roster.ReleaseAssignments(appliedEmployee, changeDay, bestOldShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(bestOldShifts, changeDay, appliedEmployee, true);
                        // The shift is taken from the first day, because every day of a
                        // single-change block holds the same shift.
                        int appliedShift = bestNewShifts[0];
                        appliedShifts = new int[appliedBlockSize];
                        if (appliedShift != noShift) {
                            for (int offset = 0; offset < appliedShifts.Length; offset = offset + 1) {
                                appliedShifts[offset] = appliedShift;
                                this.currentHash = this.currentHash ^ this.assignmentKeys[appliedEmployee.Order][changeDay + offset][appliedShift];
                            }
                            roster.ApplyAssignments(appliedEmployee, appliedShifts, changeDay);
                            roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(appliedShifts, changeDay, appliedEmployee, true);
                            appliedEmployee.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        }
                        else {
                            for (int offset = 0; offset < appliedShifts.Length; offset = offset + 1) {
                                appliedShifts[offset] = noShift;
                            }
                            appliedShift = noShift;
                            appliedEmployee.ApplyScore(changeDay, changeDay + appliedBlockSize - 1, true);
                        }
                        // Recorded as tabu, so later depths cannot repeat this change.
                        int[] tabuRow = this.tabuMoves[depth - 1];
                        tabuRow[4] = 3;
                        tabuRow[0] = appliedEmployee.Order;
                        tabuRow[2] = changeDay;
                        tabuRow[3] = appliedBlockSize;
                        tabuRow[5] = appliedShift;
                        changeCount = changeCount + bestChangeCount;
                        int chainIndex = depth - 1;
                        lastChainIndex = chainIndex;
                        this.chainEmployees[chainIndex] = appliedEmployee;
                        this.chainChangeTypes[chainIndex] = 3;
                        this.chainStartDays[chainIndex] = changeDay;
                        this.chainNewShifts[chainIndex] = appliedShifts;
                        this.chainOldShifts[chainIndex] = bestOldShifts;
                        this.chainChangeCounts[chainIndex] = bestChangeCount;
                        // The same whole-chain test as in the employee phase.
                        double chainGain = roster.GetTotalPenalty() - targetPenalty;
                        if (
                            changeCount <= this.MaxChanges &&
                            ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), targetPenalty) &&
                            !this.ContainsHash(this.currentHash) &&
                            collector.CanAccept(chainGain, 0)
                        ) {
                            // No break is needed here, because a result falls through to the break
                            // at the end of the branch.
                            result = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Composite, chainGain, changeCount);
                            this.RecordHash(this.currentHash);
                        }
                        else
                        if (depth < this.MaxChainLength && !this.IsTimeUp()) {
                            // Otherwise the chain continues as an employee phase with the chosen
                            // employee.
                            depth = depth + 1;
                            employee = bestNext;
                            coverPhase = false;
                            continue;
                        }
                    }
                    break;
                }
            }
            // Undo phase: every applied step is reversed in order, from lastChainIndex down to 1.
            // When a result exists, each reversed step also becomes a child record of it.
            bool[] touchedEmployees = null;
            // From index 16 on, rescoring is deferred. Touched employees are marked, and after the
            // loop each one is rescored once over the whole horizon instead of once per step.
            if (lastChainIndex >= 16)
                touchedEmployees = new bool[roster.employees.Length];
            for (int step = lastChainIndex; step >= 1; step = step - 1) {
                int stepDay = this.chainStartDays[step];
                int stepType = this.chainChangeTypes[step];
                int stepChanges = this.chainChangeCounts[step];
                // A child's gain is the change in the total penalty across this undo step.
                double penaltyBefore = roster.GetTotalPenalty();
                if (stepType == 3) {
                    int[] stepOldShifts = this.chainOldShifts[step];
                    int stepBlockSize = stepOldShifts.Length;
                    int[] stepNewShifts = this.chainNewShifts[step];
                    Rostering.EmployeeSchedule stepEmployee = this.chainEmployees[step];
                    // A step that chose noShift never applied anything, so only its release is
                    // reversed, by applying the old block again.
                    if (stepNewShifts[0] != noShift) {
                        roster.ReleaseAssignments(stepEmployee, stepDay, stepNewShifts);
                        roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepNewShifts, stepDay, stepEmployee, true);
                    }
                    roster.ApplyAssignments(stepEmployee, stepOldShifts, stepDay);
                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepOldShifts, stepDay, stepEmployee, true);
                    if (touchedEmployees == null)
                        stepEmployee.ApplyScore(stepDay, stepDay + stepBlockSize - 1, true);
                    else
                        touchedEmployees[stepEmployee.Order] = true;
                    // Child records are built only when the chain succeeded. Copies are taken
                    // because later chains overwrite the chain buffers.
                    if (result != null) {
                        int[] oldCopy = new int[stepOldShifts.Length];
                        for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                            oldCopy[offset] = stepOldShifts[offset];
                        }
                        int[] newCopy = new int[stepNewShifts.Length];
                        for (int offset = 0; offset < newCopy.Length; offset = offset + 1) {
                            newCopy[offset] = stepNewShifts[offset];
                        }
                        ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, roster.GetTotalPenalty() - penaltyBefore, stepChanges);
                        record.employee = stepEmployee;
                        record.startDay = stepDay;
                        record.newShifts = oldCopy;
                        record.oldShifts = newCopy;
                        result.AddChild(record);
                    }
                }
                else
                if (stepType == 4) {
                    // Reverses a swap: both employees release what the step gave them and take
                    // their own shifts back.
                    int[] stepOldShifts = this.chainOldShifts[step];
                    int[] stepSwapShifts = this.chainSwapShifts[step];
                    int stepBlockSize = stepOldShifts.Length;
                    Rostering.EmployeeSchedule stepEmployee = this.chainEmployees[step];
                    Rostering.EmployeeSchedule stepPartner = this.chainSecondEmployees[step];
                    roster.ReleaseAssignments(stepPartner, stepDay, stepOldShifts);
                    roster.ReleaseAssignments(stepEmployee, stepDay, stepSwapShifts);
                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepOldShifts, stepDay, stepPartner, true);
                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepSwapShifts, stepDay, stepEmployee, true);
                    roster.ApplyAssignments(stepPartner, stepSwapShifts, stepDay);
                    roster.ApplyAssignments(stepEmployee, stepOldShifts, stepDay);
                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepOldShifts, stepDay, stepEmployee, true);
                    roster.rulePenalty = roster.rulePenalty + roster.ComputeDelta(stepSwapShifts, stepDay, stepPartner, true);
                    if (touchedEmployees == null) {
                        stepEmployee.ApplyScore(stepDay, stepDay + stepBlockSize - 1, true);
                        stepPartner.ApplyScore(stepDay, stepDay + stepBlockSize - 1, true);
                    }
                    else {
                        touchedEmployees[stepEmployee.Order] = true;
                        touchedEmployees[stepPartner.Order] = true;
                    }
                    if (result != null) {
                        int[] oldCopy = new int[stepOldShifts.Length];
                        for (int offset = 0; offset < oldCopy.Length; offset = offset + 1) {
                            oldCopy[offset] = stepOldShifts[offset];
                        }
                        int[] swapCopy = new int[stepSwapShifts.Length];
                        for (int offset = 0; offset < swapCopy.Length; offset = offset + 1) {
                            swapCopy[offset] = stepSwapShifts[offset];
                        }
                        ImprovingMoveRecord record = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, roster.GetTotalPenalty() - penaltyBefore, stepChanges);
                        record.employee = stepEmployee;
                        record.secondEmployee = stepPartner;
                        record.startDay = stepDay;
                        record.newShifts = oldCopy;
                        record.oldShifts = swapCopy;
                        result.AddChild(record);
                    }
                }
                else
                    Rostering2.Logger.Log("Error: Unknown change type : " + stepType.ToString());
            }
            // Deferred full-horizon rescoring for long chains.
            if (touchedEmployees != null) {
                for (int index = 0; index < touchedEmployees.Length; index = index + 1) {
                    if (touchedEmployees[index])
                        roster.employees[index].ApplyScore(0, dayCount - 1, true);
                }
            }
            // The hash returns to its value on entry. The undo loop has brought the roster back to
            // the same state.
            this.currentHash = savedHash;
            return result;
        }

        /// <summary>
        /// Returns +1 when a move takes a cell away from its value in the starting snapshot, -1
        /// when the move brings it back, and 0 otherwise. Example for an employee without
        /// combination rules, with shift 2 on a day at the start: moving 2 to 1 gives +1, moving 1
        /// to 2 gives -1, and moving 1 to 3 gives 0.
        /// </summary>
        private int CountChange(Rostering.EmployeeSchedule employee, int oldShift, int newShift, int day) {
            // A move that leaves the shift unchanged always counts 0.
            if (oldShift == newShift)
                return 0;
            int change = 0;
            if (!employee.Person.HasCombinationRules) {
                if (this.initialShifts[employee.Order][day] == oldShift)
                    change = change + 1;
                else
                if (this.initialShifts[employee.Order][day] == newShift)
                    change = change - 1;
            }
            else {
                // This branch is called after the move has been applied, so employee.AssignedFlags holds the
                // new row. previous rebuilds the row as it was before the move by setting oldShift
                // back on and clearing newShift.
                Rostering.Roster roster = employee.Context;
                int shiftCount = roster.problem.ShiftTypeCount();
                bool[] initial = this.initialAssignments[employee.Order];
                // The day's row starts at day*shiftCount in AssignedFlags, the same layout
                // ComputeHash uses.
                int dayStart = day * shiftCount;
                bool[] previous = new bool[shiftCount];
                for (int shift = 0; shift < shiftCount; shift = shift + 1) {
                    previous[shift] = employee.AssignedFlags[dayStart + shift];
                }
                if (oldShift != roster.unassignedShift)
                    previous[oldShift] = true;
                if (newShift != roster.unassignedShift)
                    previous[newShift] = false;
                // Compares whole rows. Example with 3 shifts: a starting row [T,F,F], a row before
                // the move of [T,F,F] and a row after of [F,T,F] give matchesPrevious 3, so +1.
                // The reverse move gives matchesCurrent 3, so -1.
                int matchesPrevious = 0;
                int matchesCurrent = 0;
                for (int shift = 0; shift < shiftCount; shift = shift + 1) {
                    if (initial[dayStart + shift] == previous[shift])
                        matchesPrevious = matchesPrevious + 1;
                    if (initial[dayStart + shift] == employee.AssignedFlags[dayStart + shift])
                        matchesCurrent = matchesCurrent + 1;
                }
                if (matchesPrevious == shiftCount)
                    change = change + 1;
                else
                if (matchesCurrent == shiftCount)
                    change = change - 1;
            }
            return change;
        }

        private void Finish() {
        }

        /// <summary>
        /// This builds from scratch the same hash that the search keeps up to date incrementally.
        /// Both must use the same keys and skip noShift in the same way, or the incremental and
        /// recomputed values drift apart. In the AssignedFlags layout, day d and shift s are at index
        /// d*shiftCount + s. Example: day 3 with 4 shifts and shift 2 is AssignedFlags[14].
        /// </summary>
        internal int ComputeHash(Rostering.Roster roster) {
            int hash = 0;
            int dayCount = roster.problem.DayCount;
            int noShift = roster.unassignedShift;
            // Keys are chosen by the employee's position in the array, and the search's
            // incremental updates must use the same key for the same cell.
            for (int employeeIndex = 0; employeeIndex < roster.employees.Length; employeeIndex = employeeIndex + 1) {
                Rostering.EmployeeSchedule employee = roster.employees[employeeIndex];
                if (!employee.Person.HasCombinationRules) {
                    for (int day = 0; day < dayCount; day = day + 1) {
                        int shift = employee.Assignments[day];
                        if (shift != noShift) {
                            hash = hash ^ this.assignmentKeys[employeeIndex][day][shift];
                        }
                    }
                }
                else {
                    int shiftCount = roster.problem.ShiftTypeCount();
                    for (int day = 0; day < dayCount; day = day + 1) {
                        int dayStart = day * shiftCount;
                        for (int shift = 0; shift < shiftCount; shift = shift + 1) {
                            if (employee.AssignedFlags[dayStart + shift]) {
                                hash = hash ^ this.assignmentKeys[employeeIndex][day][shift];
                            }
                        }
                    }
                }
            }
            return hash;
        }

        /// <summary>
        /// The table size stays fixed for the whole run. Only RunSearch creates it.
        /// </summary>
        private void CreateHashTable(int size) {
            this.hashTable = new int[size];
        }

        /// <summary>
        /// Every slot becomes 0, the empty marker, so all visited markers are forgotten until they
        /// are added again.
        /// </summary>
        private void ClearHashTable() {
            Array.Clear(this.hashTable, 0, this.hashTable.Length);
        }

        /// <summary>
        /// Adds a hash unless FindSlot reports a full table or the slot already holds it. Both
        /// cases only log a warning, so a hash is never stored twice.
        /// </summary>
        private void AddHash(int hash) {
            int slot = this.FindSlot(hash);
            if (slot < 0 || this.hashTable[slot] != 0) {
                Rostering2.Logger.Log("Warning: Hash table full or trying to add duplicate key.");
                return;
            }
            this.hashTable[slot] = hash;
        }

        /// <summary>
        /// Linear probing from hash % size. Example: with size 11 and hash 25 the probe starts at
        /// slot 3. If slot 3 holds another value, slots 4, 5 and so on follow, wrapping to 0, until
        /// an empty slot or the same hash turns up. After more than size probes, -1 signals a full
        /// table.
        /// </summary>
        private int FindSlot(int hash) {
            int size = this.hashTable.Length;
            int slot = hash % size;
            int probes = 0;
            while (this.hashTable[slot] != 0 && this.hashTable[slot] != hash) {
                if (probes++ > size) {
                    return -1;
                }
                slot = (slot + 1) % size;
            }
            return slot;
        }

        /// <summary>
        /// Returns true when the hash is stored, and also when the table is full, so a full table
        /// makes every state look as if it had already been visited.
        /// </summary>
        internal bool ContainsHash(int hash) {
            int slot = this.FindSlot(hash);
            if (slot < 0 || this.hashTable[slot] != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A next phase is valid only if its estimate is below targetPenalty and its marker key has
        /// not been stored. For a cover phase, the marker is the state hash XORed with the key of
        /// every day whose cellPenalties rose above its start value. For an employee phase, the marker is the
        /// state hash XORed with that employee's key.
        /// </summary>
        private bool IsValidNext(double penalty, int nextType, Rostering.EmployeeSchedule employee, double targetPenalty, Rostering.Roster roster, double[] startCoverPenalties) {
            // An estimate equal to the target is not enough: it must be strictly below.
            if (ELTERO.NRP.Core.Dbl.GE(penalty, targetPenalty)) {
                return false;
            }
            bool valid = false;
            if (nextType == 2) {
                int coverHash = this.currentHash;
                for (int day = 0; day < startCoverPenalties.Length; day = day + 1) {
                    if (ELTERO.NRP.Core.Dbl.GT(roster.cellPenalties[day], startCoverPenalties[day])) {
                        coverHash = coverHash ^ this.dayKeys[day];
                    }
                }
                valid = !this.ContainsHash(coverHash);
            }
            else
            if (nextType == 1) {
                int employeeHash = this.currentHash ^ this.employeeKeys[employee.Order];
                valid = !this.ContainsHash(employeeHash);
            }
            else
                Rostering2.Logger.Log("Unknown next improvement @ IVM");
            return valid;
        }

        /// <summary>
        /// Only the two block sizes are clamped, and each correction is logged. Example:
        /// NextMoveMaxBlockSize 10 with 7 days becomes 7, and a value of 0 becomes 1.
        /// </summary>
        private void ValidateSettings(Rostering.Roster roster) {
            if (this.NextMoveMaxBlockSize < 1) {
                Rostering2.Logger.Log("Warning : NEXT_MOVE_MAX_BLOCK_SIZE is too small. Changing to 1.");
                this.NextMoveMaxBlockSize = 1;
            }
            if (this.NextMoveMaxBlockSize > roster.problem.DayCount) {
                Rostering2.Logger.Log("Warning : NEXT_MOVE_MAX_BLOCK_SIZE is too large. Changing to " + roster.problem.DayCount.ToString() + ".");
                this.NextMoveMaxBlockSize = roster.problem.DayCount;
            }
            if (this.MaxBlockSizeAtDepthZero < 1) {
                Rostering2.Logger.Log("Warning : MAX_BLOCK_SIZE_AT_DEPTH_ZERO is too small. Changing to 1.");
                this.MaxBlockSizeAtDepthZero = 1;
            }
            if (this.MaxBlockSizeAtDepthZero > roster.problem.DayCount) {
                Rostering2.Logger.Log("Warning : MAX_BLOCK_SIZE_AT_DEPTH_ZERO is too large. Changing to " + roster.problem.DayCount.ToString() + ".");
                this.MaxBlockSizeAtDepthZero = roster.problem.DayCount;
            }
        }

        /// <summary>
        /// Recomputes the hash from the roster and compares it with the incrementally kept value,
        /// logging the context on a mismatch.
        /// </summary>
        internal bool CheckHash(Rostering.Roster roster, int expectedHash, string context) {
            int hash = this.ComputeHash(roster);
            if (hash != expectedHash) {
                Rostering2.Logger.Log("**** hash != currentRosterHash " + hash.ToString() + " != " + expectedHash.ToString() + " " + context);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Recomputes every employee over the full horizon and recomputes rulePenalty, then compares the
        /// total with the stored value. rulePenalty is saved and restored around the recomputation, so the
        /// check leaves the roster as it was.
        /// </summary>
        internal static bool VerifyPenalty(Rostering.Roster roster, string context) {
            double originalPenalty = roster.GetTotalPenalty();
            double originalEmployeePenalty = roster.totalPenalty;
            double totalPenalty = 0;
            double[] employeePenalties = new double[roster.employees.Length];
            for (int index = 0; index < roster.employees.Length; index = index + 1) {
                // Each employee is scored over days 0 to DayCount-1 and the results are summed.
                // The per-employee array only holds these values during the check.
                double penalty = roster.employees[index].ScoreRange(0, roster.problem.DayCount - 1, false);
                employeePenalties[index] = penalty;
                totalPenalty = totalPenalty + penalty;
            }
            double newEmployeePenalty = totalPenalty;
            double savedVirtualPenalty = roster.rulePenalty;
            roster.WriteViolationReport(null);
            double recomputedVirtualPenalty = roster.rulePenalty;
            totalPenalty = totalPenalty + recomputedVirtualPenalty;
            roster.rulePenalty = savedVirtualPenalty;
            if (ELTERO.NRP.Core.Dbl.NE(originalPenalty, totalPenalty)) {
                Rostering2.Logger.Log("origEmpPenalty = " + originalEmployeePenalty.ToString() + " newEmpPenalty = " + newEmployeePenalty.ToString());
                Rostering2.Logger.Log("p1 != totPenalty " + originalPenalty.ToString() + " != " + totalPenalty.ToString() + " " + context);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the current UTC time with the deadline that Optimize set.
        /// </summary>
        public bool IsTimeUp() {
            bool timeUp;
            if (this.UseTimeLimit)
                timeUp = DateTime.UtcNow > this.deadline;
            else
                timeUp = false;
            return timeUp;
        }

        /// <summary>
        /// Builds a multi-line text for the handler: the stage, the number of offers (Reserved),
        /// the collector's best value when it has items, the evaluations so far and the evaluations
        /// per second. Example: 12000 evaluations after 4 seconds give a rate of 3000.
        /// </summary>
        internal void ReportProgress(string stage, Optimization.TopNCollector collector) {
            // Without a handler, nothing is built.
            if (this.progressHandler == null) {
                return;
            }
            double rate = 0d;
            double elapsedSeconds = DateTime.UtcNow.Subtract(this.searchStart).TotalSeconds;
            if (elapsedSeconds > 0d) {
                rate = this.evaluationCount / elapsedSeconds;
            }
            // Before the collector holds any item, the text shows 0 improvements and no best
            // value.
            if (collector == null || collector.Items.Count == 0) {
                this.progressHandler.Invoke(this, new Rostering.RosterEventArgs(stage + Environment.NewLine + "Improvements found : 0" + Environment.NewLine + "Possible improvements examined : " + this.evaluationCount.ToString("#,#", Rostering2.RosterParser.Culture) + Environment.NewLine + "Possible improvements/sec : " + rate.ToString("#,#", Rostering2.RosterParser.Culture), null));
                return;
            }
            this.progressHandler.Invoke(this, new Rostering.RosterEventArgs(stage + Environment.NewLine + "Improvements found : " + collector.Reserved.ToString() + Environment.NewLine + "Best so far : " + collector.BestTie.ToString("G", Rostering2.RosterParser.Culture) + Environment.NewLine + "Possible improvements examined : " + this.evaluationCount.ToString("#,#", Rostering2.RosterParser.Culture) + Environment.NewLine + "Possible improvements/sec : " + rate.ToString("#,#", Rostering2.RosterParser.Culture), null));
        }

        /// <summary>
        /// Calls each capping hook with the cap and reports whether any of them changed something:
        /// a positive count from the cover and block requirements, or a true result from any
        /// pairing or rule. The caller must call RestorePenalties whenever this returns true.
        /// </summary>
        private bool CapPenalties(Rostering.Roster roster, double cap) {
            bool capped = false;
            int cappedCount = roster.problem.Cover.CountActive(cap);
            if (roster.problem.HasBlockCover && roster.problem.HasBlockCover) {
                for (int index = 0; index < roster.problem.BlockRequirements.Length; index = index + 1) {
                    cappedCount = cappedCount + roster.problem.BlockRequirements[index].Relax(cap);
                }
            }
            if (cappedCount > 0)
                capped = true;
            for (int index = 0; index < roster.problem.Pairings.Count; index = index + 1) {
                if (roster.problem.Pairings[index].Soften(cap))
                    capped = true;
            }
            foreach (Rostering2.RosterConstraint rule in roster.problem.RosterConstraints) {
                if (rule.Relax(cap))
                    capped = true;
            }
            return capped;
        }

        /// <summary>
        /// Reverses CapPenalties on the same objects, then re-evaluates the roster, so penalties
        /// read afterwards use the uncapped weights.
        /// </summary>
        private void RestorePenalties(Rostering.Roster roster) {
            roster.problem.Cover.DeactivateAll();
            if (roster.problem.HasBlockCover && roster.problem.HasBlockCover) {
                for (int index = 0; index < roster.problem.BlockRequirements.Length; index = index + 1) {
                    roster.problem.BlockRequirements[index].Restore();
                }
            }
            for (int index = 0; index < roster.problem.Pairings.Count; index = index + 1) {
                roster.problem.Pairings[index].RestoreHard();
            }
            foreach (Rostering2.RosterConstraint rule in roster.problem.RosterConstraints) {
                rule.Restore();
            }
            roster.EvaluateWithDetails(false);
        }
    }
}
