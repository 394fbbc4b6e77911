/*
 * Improves a roster by exchanging single daily assignments between two employees over a run of 1
 * to maxBlockSize consecutive days. ImproveSimple drives rounds over the enabled block sizes in
 * the same way as CombinedSwapOptimizer.Improve. For each start day, SwapBlocks releases the first
 * employee's block, tries every other employee as a partner and keeps the first trial that lowers
 * the roster total. It reads one assignment per day from Assignments, covers every employee, and
 * skips any block with a fixed day. Iteration, the recency arrays and the last accepted move are
 * reset by ImproveSimple and shared with SwapBlocks.
 */
using System;

namespace Rostering
{

    class SwapOptimizer
    {
        /// <summary>
        /// ImproveSimple clears it; while it is true, SwapBlocks returns after the start day in
        /// progress.
        /// </summary>
        internal bool stopSearch = true;
        private IFilter filter;
        private LocalSearch localSearch;
        private SwapFeasibilityChecker feasibility;
        /// <summary>
        /// Counts trial swaps that reached the penalty comparison during one ImproveSimple run;
        /// only the log lines read it.
        /// </summary>
        private long movesTested;
        internal int[] improvementsByBlockSize;
        internal bool useTimeLimit;
        internal bool verboseLogging = true;
        /// <summary>
        /// One switch per block size, at index size - 1; ImproveSimple resizes it to maxBlockSize
        /// and enables any new sizes.
        /// </summary>
        internal bool[] blockSizeEnabled;
        internal int maxBlockSize = 2;
        /// <summary>
        /// The last accepted move is held as the ordered pair by Order, the start day and the block
        /// size, with -1 meaning none yet. A rejected trial that repeats it sets cycleDetected.
        /// </summary>
        private bool cycleDetected;
        private int lastEmployeeA;
        private int lastEmployeeB;
        private int lastDay;
        private int lastBlockSize;
        /// <summary>
        /// Counts block-size passes across all rounds, including disabled sizes. The recency arrays
        /// store its value at each employee's (by Order) or day's last accepted swap.
        /// </summary>
        private int iteration;
        private int[] employeeLastImproved;
        private int[] dayLastImproved;
        /// <summary>
        /// True when some shift type is inactive; it gates the editability checks in SwapBlocks so
        /// they are skipped otherwise.
        /// </summary>
        private bool hasLockedShifts;
        /// <summary>
        /// Indexed by the value in Assignments, which may be the unassigned marker, hence one slot
        /// beyond the shift types.
        /// </summary>
        private bool[] shiftEditable;
        private DateTime deadline;
        internal double timeLimitSeconds = 10;
        internal SwapOptimizer(LocalSearch search, SwapFeasibilityChecker checker, IFilter stopFilter)
        {
            localSearch = search;
            feasibility = checker;
            filter = stopFilter;
            blockSizeEnabled = new bool[maxBlockSize];
            for (int index = 0; index < blockSizeEnabled.Length; index++)
            {
                blockSizeEnabled[index] = true;
            }
        }
        /// <summary>
        /// Runs at most three rounds, or until stopped when unlimitedRounds is true; each round
        /// passes over the enabled block sizes from 1 upward. It ends on the deadline, the stop
        /// filter or a cycle. It also ends when consecutive empty passes, counted across rounds,
        /// reach the number of enabled sizes.
        /// </summary>
        internal void ImproveSimple(Roster roster, string label, bool unlimitedRounds)
        {
            if (useTimeLimit)
            {
                deadline = DateTime.UtcNow.AddSeconds(timeLimitSeconds);
            }
            Calendar problem = roster.problem;
            // A block cannot be longer than the calendar; the clipped value stays in the field for
            // later runs.
            if (maxBlockSize > problem.DayCount)
            {
                maxBlockSize = problem.DayCount;
            }
            stopSearch = false;
            movesTested = 0;
            cycleDetected = false;
            lastEmployeeA = -1;
            lastEmployeeB = -1;
            lastDay = -1;
            lastBlockSize = -1;
            int totalImprovements = 0;
            int unproductiveRuns = 0;
            bool keepGoing = true;
            iteration = 0;
            employeeLastImproved = new int[roster.employees.Length];
            dayLastImproved = new int[problem.DayCount];
            improvementsByBlockSize = new int[maxBlockSize];
            int shiftCount = problem.ShiftTypeCount();
            shiftEditable = new bool[shiftCount + 1];
            shiftEditable[roster.unassignedShift] = true;
            hasLockedShifts = false;
            int enabledCount, round;
            // Besides filling shiftEditable, the loop records whether any type is inactive, which
            // switches on the editability checks.
            for (int shift = 0; shift < shiftCount; shift++)
            {
                if (!problem.GetShiftType(shift).IsActive)
                {
                    hasLockedShifts = true;
                    shiftEditable[shift] = false;
                }
                else
                {
                    shiftEditable[shift] = true;
                }
            }
            // Keep one flag per size: existing flags are kept, added sizes start enabled, and
            // sizes above maxBlockSize are dropped.
            if (maxBlockSize > blockSizeEnabled.Length)
            {
                bool[] enlarged = new bool[maxBlockSize];
                for (int index = 0; index < blockSizeEnabled.Length; index++)
                {
                    enlarged[index] = blockSizeEnabled[index];
                }
                for (int index = blockSizeEnabled.Length; index < maxBlockSize; index++)
                {
                    enlarged[index] = true;
                }
                blockSizeEnabled = enlarged;
            }
            else if (blockSizeEnabled.Length > maxBlockSize)
            {
                bool[] reduced = new bool[maxBlockSize];
                for (int index = 0; index < reduced.Length; index++)
                {
                    reduced[index] = blockSizeEnabled[index];
                }
                blockSizeEnabled = reduced;
            }
            enabledCount = 0;
            for (int index = 0; index < blockSizeEnabled.Length; index++)
            {
                if (blockSizeEnabled[index])
                {
                    enabledCount++;
                }
            }

            round = 0;
            while (enabledCount > 0 & keepGoing)
            {
                // Deadline or stop filter ends the run before a new round starts.
                if (useTimeLimit && DateTime.UtcNow > deadline || filter != null && (filter.Active || filter.Matches()))
                {
                    break;
                }
                // The fourth increment breaks, so limited runs do at most three rounds.
                if (!unlimitedRounds)
                {
                    if ((round = round + 1) > 3)
                    {
                        break;
                    }
                }
                int moves;
                int blockSize = 1;
                for (; blockSize <= maxBlockSize; blockSize++)
                {
                    // Recalculate runs before every block size, enabled or not, and each such pass
                    // advances iteration.
                    localSearch.Recalculate(label, roster, unlimitedRounds, -1, false);
                    iteration++;
                    if (blockSizeEnabled[blockSize - 1])
                    {
                        moves = this.SwapBlocks(roster, blockSize);
                        totalImprovements += moves;
                        if (verboseLogging)
                        {
                            Rostering2.ConsoleWriter.WriteLine("After SwapShiftsDepthOne (blockSize=" + blockSize.ToString() + ") (" + moves.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                        }
                        // Not reset between rounds: with two sizes enabled, an empty size 2
                        // followed by an empty size 1 in the next round stops the run.
                        if (moves == 0)
                        {
                            unproductiveRuns++;
                        }
                        else
                        {
                            unproductiveRuns = 0;
                        }
                        if (cycleDetected || unproductiveRuns == enabledCount)
                        {
                            keepGoing = false;
                            break;
                        }
                    }
                }
                if (verboseLogging)
                {

                    Rostering2.ConsoleWriter.WriteLine("Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovements.ToString());
                }
            }
            if (verboseLogging)
            {
                Rostering2.ConsoleWriter.WriteLine("Vrt2Emp1Swp. Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovements.ToString());
            }
        }
        /// <summary>
        /// One pass over every employee and every start day for a single block size, returning how
        /// many start days ended with an accepted swap. The first employee's block is released once
        /// per start day, and each partner is tried against that released state. At most one swap
        /// per start day is kept.
        /// </summary>
        private int SwapBlocks(Roster roster, int blockSize)
        {
            if (blockSize < 1 || blockSize > roster.problem.DayCount)
            {
                return 0;
            }
            int improvements = 0;
            for (int first = 0; first < roster.employees.Length; first++)
            {
                EmployeeSchedule firstSchedule = roster.employees[first];
                for (int day = 0; day < roster.problem.DayCount - blockSize + 1; day++)
                {
                    localSearch.AdaptStep(roster, false);
                    if (verboseLogging)
                    {
                        Rostering2.ConsoleWriter.WriteLine("V1/2E/1S: Swap..D1: BlockSize=" + blockSize.ToString() + " E1=" + firstSchedule.Person.Name + " Day=" + day.ToString() + " Evals=" + movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                    }
                    bool improved;
                    bool skipDay = false;
                    // A first-employee block holding an inactive shift type, or any fixed day, is
                    // never moved.
                    if (hasLockedShifts)
                    {
                        for (int offset = 0; offset < blockSize; offset++)
                        {
                            int shift = firstSchedule.Assignments[day + offset];
                            if (!shiftEditable[shift])
                            {
                                skipDay = true;
                                break;
                            }
                        }
                    }
                    if (skipDay)
                    {
                        continue;
                    }
                    if (feasibility.employeeHasLockedDays[firstSchedule.Person.EmployeeIndex])
                    {
                        for (int offset = 0; offset < blockSize; offset++)
                        {
                            if (firstSchedule.Person.FixedDays[day + offset])
                            {
                                skipDay = true;
                                break;
                            }
                        }
                    }
                    if (skipDay)
                    {
                        continue;
                    }
                    improved = false;
                    // Snapshot taken before the release: penaltyBefore is the bar a trial must
                    // beat, and firstCost and totalPenalty restore the first employee if nothing
                    // is kept.
                    double penaltyBefore = roster.GetTotalPenalty();
                    int[] firstShifts = new int[blockSize];
                    double firstCost = firstSchedule.Cost;
                    double totalPenalty = roster.totalPenalty;
                    bool recentDay = false;
                    // Record the block's assignments and whether any of its days changed within
                    // maxBlockSize iterations.
                    for (int offset = 0; offset < firstShifts.Length; offset++)
                    {
                        firstShifts[offset] = firstSchedule.Assignments[day + offset];
                        if (iteration - dayLastImproved[day + offset] <= maxBlockSize)
                        {
                            recentDay = true;
                        }
                    }
                    // Release the first employee's block and add the ComputeDelta of that change
                    // to rulePenalty; it stays released through all partner trials.
                    roster.ReleaseAssignments(firstSchedule, day, firstShifts);
                    roster.rulePenalty += roster.ComputeDelta(firstShifts, day, firstSchedule, true);
                    for (int second = 0; second < roster.employees.Length; second++)
                    {
                        if (first != second)
                        {
                            EmployeeSchedule secondSchedule = roster.employees[second];
                            // With maxBlockSize 2 at iteration 6, a partner whose last accepted
                            // swap was at 4 is tried, one at 3 only if the block or the first
                            // employee is recent.
                            if (recentDay || iteration - employeeLastImproved[firstSchedule.Order] <= maxBlockSize || iteration - employeeLastImproved[secondSchedule.Order] <= maxBlockSize)
                            {
                                bool rejected = false;
                                // Any fixed day of the partner in the block rejects it; the
                                // combined variant rejects only fixed-unassigned days.
                                if (feasibility.employeeHasLockedDays[secondSchedule.Person.EmployeeIndex])
                                {
                                    for (int offset = 0; offset < blockSize; offset++)
                                    {
                                        if (secondSchedule.Person.FixedDays[day + offset])
                                        {
                                            rejected = true;
                                            break;
                                        }
                                    }
                                }
                                if (rejected)
                                {
                                    continue;
                                }
                                // CanWorkDays is asked for the whole block, in each direction.
                                if (secondSchedule.Person.CanWorkDays(firstShifts))
                                {
                                    int[] secondShifts = new int[blockSize];
                                    for (int offset = 0; offset < secondShifts.Length; offset++)
                                    {
                                        secondShifts[offset] = secondSchedule.Assignments[day + offset];
                                    }
                                    if (hasLockedShifts)
                                    {
                                        for (int offset = 0; offset < secondShifts.Length; offset++)
                                        {
                                            if (!shiftEditable[secondShifts[offset]])
                                            {
                                                rejected = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (rejected)
                                    {
                                        continue;
                                    }
                                    // Both end days must differ: for blocks [A, B] and [A, C] the
                                    // first days match and the pair is passed over. With blockSize
                                    // 1 the single day must differ.
                                    if (firstSchedule.Person.CanWorkDays(secondShifts) && firstShifts[0] != secondShifts[0] && firstShifts[blockSize - 1] != secondShifts[blockSize - 1])
                                    {
                                        // Pairs where the first employee has combination rules and
                                        // CanAssignAll accepts the partner's block are passed over
                                        // here.
                                        if (!(firstSchedule.Person.HasCombinationRules && firstSchedule.CanAssignAll(day, secondShifts)))
                                        {

                                            // Release the partner; if it has combination rules and
                                            // CanAssignAll accepts the first employee's block, its
                                            // own block is put back at once and no trial is made.
                                            roster.ReleaseAssignments(secondSchedule, day, secondShifts);
                                            if (secondSchedule.Person.HasCombinationRules && secondSchedule.CanAssignAll(day, firstShifts))
                                            {
                                                roster.ApplyAssignments(secondSchedule, secondShifts, day);
                                            }
                                            else
                                            {
                                                // Add the partner's release delta, save the cost
                                                // fields, then write the swapped blocks onto both
                                                // employees and add their deltas. The partner's
                                                // delta is kept in delta so the undo can subtract
                                                // it.
                                                roster.rulePenalty += roster.ComputeDelta(secondShifts, day, secondSchedule, true);
                                                double firstCostSaved = firstSchedule.Cost;
                                                double secondCostSaved = secondSchedule.Cost;
                                                double totalPenaltySaved = roster.totalPenalty;
                                                roster.ApplyAssignments(secondSchedule, firstShifts, day);
                                                roster.ApplyAssignments(firstSchedule, secondShifts, day);
                                                roster.rulePenalty += roster.ComputeDelta(secondShifts, day, firstSchedule, true);
                                                double delta = roster.ComputeDelta(firstShifts, day, secondSchedule, false);
                                                roster.rulePenalty += delta;
                                                // Both schedules get the inclusive range day to day
                                                // + blockSize - 1. The first call receives
                                                // penaltyBefore plus the partner's Cost, the second
                                                // penaltyBefore.
                                                firstSchedule.ApplyWithBudget(penaltyBefore + secondSchedule.Cost, day, day + blockSize - 1, false);
                                                secondSchedule.ApplyWithBudget(penaltyBefore, day, day + blockSize - 1, false);
                                                movesTested++;
                                                localSearch.EvaluationCount = localSearch.EvaluationCount + 1;
                                                // Acceptance is judged by Dbl.LT against the total
                                                // taken before the first employee's release.
                                                if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), penaltyBefore))
                                                {
                                                    improved = true;
                                                    improvementsByBlockSize[blockSize - 1]++;
                                                    lastEmployeeA = firstSchedule.Order;
                                                    lastEmployeeB = secondSchedule.Order;
                                                    lastBlockSize = blockSize;
                                                    lastDay = day;
                                                    employeeLastImproved[firstSchedule.Order] = iteration;
                                                    employeeLastImproved[secondSchedule.Order] = iteration;
                                                    // Only days whose assignments differ renew
                                                    // dayLastImproved.
                                                    for (int offset = 0; offset < firstShifts.Length; offset++)
                                                    {
                                                        if (firstShifts[offset] != secondShifts[offset])
                                                        {
                                                            dayLastImproved[day + offset] = iteration;
                                                        }
                                                    }
                                                    roster.ComputeDelta(firstShifts, day, secondSchedule, true);
                                                    // ApplyScore is called with true on both employees'
                                                    // block ranges, and the break keeps this swap for
                                                    // the start day.
                                                    firstSchedule.ApplyScore(day, day + blockSize - 1, true);
                                                    secondSchedule.ApplyScore(day, day + blockSize - 1, true);
                                                    break;
                                                }
                                                improved = false;
                                                // Undo: release both swapped blocks, subtract the
                                                // partner's delta and add the first employee's
                                                // release delta, and restore the saved costs and
                                                // total. Then reapply the partner's own block with
                                                // its delta. The first employee stays released for
                                                // the next partner.
                                                roster.ReleaseAssignments(secondSchedule, day, firstShifts);
                                                roster.ReleaseAssignments(firstSchedule, day, secondShifts);
                                                roster.rulePenalty -= delta;
                                                roster.rulePenalty += roster.ComputeDelta(secondShifts, day, firstSchedule, true);
                                                firstSchedule.Cost = firstCostSaved;
                                                secondSchedule.Cost = secondCostSaved;
                                                roster.totalPenalty = totalPenaltySaved;
                                                roster.ApplyAssignments(secondSchedule, secondShifts, day);
                                                roster.rulePenalty += roster.ComputeDelta(secondShifts, day, secondSchedule, true);
                                                // A rejected trial identical to the last accepted
                                                // swap is taken as a cycle and ends this pass and
                                                // the run.
                                                if (lastEmployeeA == firstSchedule.Order && lastEmployeeB == secondSchedule.Order && lastDay == day && lastBlockSize == blockSize)
                                                {
                                                    cycleDetected = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // improvements counts start days that kept a swap. Otherwise the first
                    // employee's block is reapplied with its delta, and the snapshot cost and
                    // total are restored.
                    if (improved)
                    {
                        improvements++;
                    }
                    else
                    {
                        roster.ApplyAssignments(firstSchedule, firstShifts, day);
                        roster.rulePenalty += roster.ComputeDelta(firstShifts, day, firstSchedule, true);
                        firstSchedule.Cost = firstCost;
                        roster.totalPenalty = totalPenalty;
                    }
                    // Stop flag, cycle, deadline and filter are checked after every start day, so
                    // a pass can end early with its partial count.
                    if (stopSearch || cycleDetected || (useTimeLimit && DateTime.UtcNow > deadline || filter != null && (filter.Active || filter.Matches())))
                    {
                        return improvements;
                    }
                }
            }
            return improvements;
        }
    }
}
