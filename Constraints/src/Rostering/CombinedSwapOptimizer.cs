/*
 * Improves a roster by exchanging everything two employees work over a run of 1 to maxBlockSize
 * consecutive days, where a day may hold several shift types. Improve drives rounds over the
 * enabled block sizes and calls SwapBlocks once per size. For each start day, SwapBlocks clears
 * the first employee's block with Logging and then tries each other employee. A trial writes each
 * side's shift lists onto the other with ApplyAssignments, and the first trial that lowers the
 * roster total is kept. The per-run fields (iteration, employeeLastImproved, dayLastImproved, the
 * last accepted move and cycleDetected) are set up by Improve and shared with SwapBlocks, so
 * SwapBlocks relies on Improve having run first.
 */
using System;
using System.Collections.Generic;

namespace Rostering
{

    /// <summary>
    /// Local search that swaps a block of consecutive days between two employees, where each day
    /// may hold several shifts. It only considers employees for whom HasCombinationRules is true,
    /// and it keeps a swap only when the roster's total penalty strictly falls.
    /// </summary>
    class CombinedSwapOptimizer
    {
        /// <summary>
        /// Improve clears it; while it is true, SwapBlocks returns after the start day in progress,
        /// and Improve then carries on with the next block size.
        /// </summary>
        internal bool stopSearch = true;
        private IFilter filter;
        private LocalSearch localSearch;
        private SwapFeasibilityChecker feasibility;
        /// <summary>
        /// Counts every trial swap that reached the penalty comparison during one Improve run; it
        /// is only read by the log lines.
        /// </summary>
        private long movesTested;
        /// <summary>
        /// Improving swaps per block size, at index blockSize - 1; Improve reallocates it, so it
        /// holds only the latest run's counts.
        /// </summary>
        internal int[] improvementsByBlockSize;
        internal bool useTimeLimit;
        internal bool verboseLogging = true;
        /// <summary>
        /// One switch per block size, at index size - 1; Improve resizes it to maxBlockSize,
        /// keeping existing flags and enabling any new sizes.
        /// </summary>
        internal bool[] blockSizeEnabled;
        /// <summary>
        /// The last accepted move is held as the ordered employee pair by Order, the start day and
        /// the block size, with -1 meaning none yet. It is used to spot a search that retries the
        /// same swap.
        /// </summary>
        private bool cycleDetected;
        private int lastEmployeeA;
        private int lastEmployeeB;
        private int lastDay;
        private int lastBlockSize;
        /// <summary>
        /// Counts block-size passes across all rounds of one Improve run, including passes whose
        /// size is disabled; the recency arrays store values of it.
        /// </summary>
        private int iteration;
        /// <summary>
        /// The iteration at which each employee (by Order), or each day, last took part in an
        /// accepted swap. Starting at 0, every pair is eligible during the first maxBlockSize
        /// iterations.
        /// </summary>
        private int[] employeeLastImproved;
        private int[] dayLastImproved;
        /// <summary>
        /// Per shift type, whether it may be moved; sized one past the shift types so the
        /// unassigned marker can also be looked up.
        /// </summary>
        private bool[] shiftEditable;
        /// <summary>
        /// Only set, and only checked, when useTimeLimit is true.
        /// </summary>
        private DateTime deadline;
        /// <summary>
        /// Longest block in days; Improve lowers it to the calendar's day count and the lowered
        /// value stays for later runs.
        /// </summary>
        internal int maxBlockSize = 2;
        internal double timeLimitSeconds = 10;
        internal CombinedSwapOptimizer(LocalSearch search, SwapFeasibilityChecker checker, IFilter stopFilter)
        {
            localSearch = search;
            feasibility = checker;
            filter = stopFilter;
            // Block sizes 1 to maxBlockSize all start enabled, one flag per size at index size -
            // 1.
            blockSizeEnabled = new bool[maxBlockSize];
            for (int index = 0; index < blockSizeEnabled.Length; index++)
            {
                blockSizeEnabled[index] = true;
            }
        }
        /// <summary>
        /// Runs at most three rounds, or until stopped when unlimitedRounds is true; each round
        /// tries every enabled block size from 1 upward. The run ends on the deadline, the stop
        /// filter or a detected cycle. It also ends once the number of consecutive passes that
        /// found nothing equals the number of enabled sizes.
        /// </summary>
        internal void Improve(Roster roster, string label, bool unlimitedRounds)
        {
            if (useTimeLimit)
            {
                // The deadline covers the whole run; SwapBlocks also checks it after each start
                // day.
                deadline = DateTime.UtcNow.AddSeconds(timeLimitSeconds);
            }
            Calendar problem = roster.problem;
            // Blocks longer than the calendar cannot fit: a 1-day calendar with maxBlockSize 2
            // leaves maxBlockSize 1.
            if (maxBlockSize > problem.DayCount)
            {
                maxBlockSize = problem.DayCount;
            }

            // Reset all per-run state so counts, recency and cycle detection from an earlier run
            // do not carry over.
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
            // The unassigned marker is set editable first; the loop below then sets each real
            // shift type from IsActive.
            shiftEditable = new bool[shiftCount + 1];
            shiftEditable[roster.unassignedShift] = true;
            int enabledCount, round;
            // Inactive shift types are not editable, and SwapBlocks skips any block in which
            // either employee holds one.
            for (int shift = 0; shift < shiftCount; shift++)
            {
                if (!problem.GetShiftType(shift).IsActive)
                {
                    shiftEditable[shift] = false;
                }
                else
                {
                    shiftEditable[shift] = true;
                }
            }
            // Keep the flags aligned with maxBlockSize. With the constructor's two flags and
            // maxBlockSize raised to 4, the array becomes four flags with sizes 3 and 4 enabled.
            // If maxBlockSize fell to 1, only the first flag is kept.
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
            // enabledCount is how many consecutive unproductive passes end the search; with zero
            // enabled sizes the loop below never runs.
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
                // Precedence groups this as (time limit on and expired) or (filter present and
                // either Active or Matches); either one stops the run before a new round starts.
                if (useTimeLimit && DateTime.UtcNow > deadline || filter != null && (filter.Active || filter.Matches()))
                {
                    break;
                }
                // round only advances when rounds are limited, and the fourth increment breaks, so
                // at most three rounds run. With unlimitedRounds, round stays 0 in the log lines.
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
                        moves = SwapBlocks(roster, blockSize);
                        totalImprovements += moves;
                        if (verboseLogging)
                        {
                            Rostering2.ConsoleWriter.WriteLine("Iter=" + round.ToString() + " : After SwapShiftsDepthOne (blockSize=" + blockSize.ToString() + ") (" + moves.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                        }
                        // unproductiveRuns is not reset between rounds. Example with sizes 1 and 2
                        // enabled: size 1 finds 3 swaps (count 0), and size 2 finds none (count
                        // 1). In the next round size 1 finds none (count 2), which equals
                        // enabledCount and stops the run.
                        if (moves == 0)
                        {
                            unproductiveRuns++;
                        }
                        else
                        {
                            unproductiveRuns = 0;
                        }
                        // A cycle found inside SwapBlocks ends the whole run, not just this block
                        // size.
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
                Rostering2.ConsoleWriter.WriteLine("Vrt2Emp1SwpCombo. Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovements.ToString());
            }
        }
        /// <summary>
        /// Makes one pass over every start day for every first employee with combination rules, and
        /// returns the number of accepted swaps. At most one swap is accepted per start day, after
        /// which the next start day is taken. The day loop runs dayCount - blockSize + 1 times: 7
        /// days with blockSize 2 give start days 0 to 5.
        /// </summary>
        private int SwapBlocks(Roster roster, int blockSize)
        {
            int dayCount = roster.problem.DayCount;
            // Out-of-range sizes yield no moves instead of reading past the per-day arrays.
            if (blockSize < 1 || blockSize > dayCount)
            {
                return 0;
            }
            int improvements = 0;
            int unassigned = roster.unassignedShift;
            int shiftCount = roster.problem.ShiftTypeCount();
            for (int first = 0; first < roster.employees.Length; first++)
            {
                EmployeeSchedule firstSchedule = roster.employees[first];
                if (firstSchedule.Person.HasCombinationRules)
                {
                    for (int day = 0; day < dayCount - blockSize + 1; day++)
                    {
                        // AdaptStep is called once per start day, before any trial for it.
                        localSearch.AdaptStep(roster, false);
                        if (verboseLogging)
                        {
                            Rostering2.ConsoleWriter.WriteLine("V2/2E/1S: Swap..D1: BlockSize=" + blockSize.ToString() + " E1=" + firstSchedule.Person.Name + " Day=" + day.ToString() + " Evals=" + movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                        }
                        bool improved;
                        bool skipDay = false;

                        // A block that touches a day fixed as unassigned for the first employee is
                        // not moved; employees without any fixed day skip this per-day scan.
                        if (feasibility.employeeHasLockedDays[firstSchedule.Person.EmployeeIndex])
                        {
                            for (int offset = 0; offset < blockSize; offset++)
                            {
                                if (firstSchedule.Person.FixedUnassigned[day + offset])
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
                        // Snapshot taken before anything is cleared: penaltyBefore is the bar
                        // every trial must beat, and firstCost and totalPenalty restore the first
                        // employee when no swap is kept.
                        double penaltyBefore = roster.GetTotalPenalty();
                        double firstCost = firstSchedule.Cost;
                        double totalPenalty = roster.totalPenalty;
                        bool firstHasMultiple = false;
                        // For each block day, the list of shift indices the first employee holds,
                        // in ascending order, or null on an unassigned day. AssignedFlags is flat,
                        // so day d and shift s sit at d * shiftCount + s.
                        List<int>[] firstShifts = new List<int>[blockSize];
                        bool recentDay = false;
                        for (int offset = 0; offset < firstShifts.Length && !skipDay; offset++)
                        {
                            // The block is recent if any of its days changed within maxBlockSize
                            // iterations: with maxBlockSize 2 and iteration 5, a day last changed
                            // at 3 qualifies but one changed at 2 does not.
                            if (iteration - dayLastImproved[day + offset] <= maxBlockSize)
                            {
                                recentDay = true;
                            }
                            if (firstSchedule.Assignments[day + offset] != unassigned)
                            {
                                List<int> shifts = new List<int>(4);
                                int baseIndex = (day + offset) * shiftCount;
                                for (int shift = 0; shift < shiftCount; shift++)
                                {
                                    if (firstSchedule.AssignedFlags[baseIndex + shift])
                                    {
                                        shifts.Add(shift);
                                        // Holding an inactive shift type makes the whole block
                                        // unmovable; the break ends this day's scan and skipDay
                                        // ends the outer loop.
                                        if (!shiftEditable[shift])
                                        {
                                            skipDay = true;
                                            break;
                                        }
                                    }
                                }
                                firstShifts[offset] = shifts;
                                // A day with two or more shifts marks the block as a combined one.
                                if (shifts.Count > 1)
                                {
                                    firstHasMultiple = true;
                                }
                            }
                        }
                        if (skipDay)
                        {
                            continue;
                        }
                        // For each listed shift, Logging calls ClearAssignments on that shift's
                        // day and adds the single-shift ComputeDelta to rulePenalty. The first
                        // employee stays cleared through every trial below, and is refilled only
                        // by an accepted swap or after the partner loop.
                        Logging(firstShifts, firstSchedule, day);

                        for (int second = 0; second < roster.employees.Length; second++)
                        {
                            if (first != second)
                            {
                                EmployeeSchedule secondSchedule = roster.employees[second];
                                // A pair is tried only if the block is recent, or if either
                                // employee took part in an accepted swap within maxBlockSize
                                // iterations. This narrows later passes to what changed lately.
                                if (recentDay || iteration - employeeLastImproved[firstSchedule.Order] <= maxBlockSize || iteration - employeeLastImproved[secondSchedule.Order] <= maxBlockSize)
                                {
                                    if (secondSchedule.Person.HasCombinationRules)
                                    {
                                        bool secondHasMultiple;
                                        bool rejected = false;

                                        // Same fixed-unassigned rule as for the first employee,
                                        // applied to the partner.
                                        if (feasibility.employeeHasLockedDays[secondSchedule.Person.EmployeeIndex])
                                        {
                                            for (int offset = 0; offset < blockSize; offset++)
                                            {
                                                if (secondSchedule.Person.FixedUnassigned[day + offset])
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
                                        // The partner must be able to take the first employee's
                                        // pattern over the block before its own shifts are even
                                        // read.
                                        if (secondSchedule.Person.CanWorkPattern(firstShifts, day))
                                        {
                                            secondHasMultiple = false;
                                            List<int>[] secondShifts = new List<int>[blockSize];
                                            // Built the same way as firstShifts, with the same
                                            // rejection on an inactive shift type.
                                            for (int offset = 0; offset < secondShifts.Length && !rejected; offset++)
                                            {
                                                if (secondSchedule.Assignments[day + offset] != unassigned)
                                                {
                                                    List<int> shifts = new List<int>(4);
                                                    int baseIndex = (day + offset) * shiftCount;
                                                    for (int shift = 0; shift < shiftCount; shift++)
                                                    {
                                                        if (secondSchedule.AssignedFlags[baseIndex + shift])
                                                        {
                                                            shifts.Add(shift);
                                                            if (!shiftEditable[shift])
                                                            {
                                                                rejected = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    secondShifts[offset] = shifts;
                                                    if (shifts.Count > 1)
                                                    {
                                                        secondHasMultiple = true;
                                                    }
                                                }
                                            }
                                            if (rejected)
                                            {
                                                continue;
                                            }
                                            // Only blocks where at least one side has a
                                            // multi-shift day are tried; pairs with at most one
                                            // shift per day on both sides are passed over here.
                                            if (secondHasMultiple || firstHasMultiple)
                                            {
                                                if (firstSchedule.Person.CanWorkPattern(secondShifts, day))
                                                {


                                                    // Every shift fixed for the first employee on a
                                                    // fixed, not fixed-unassigned day must be among the
                                                    // partner's current shifts that day, since those are
                                                    // what the first employee would receive.
                                                    if (feasibility.employeeHasLockedDays[firstSchedule.Person.EmployeeIndex])
                                                    {
                                                        for (int offset = 0; offset < blockSize && !rejected; offset++)
                                                        {
                                                            if (firstSchedule.Person.FixedDays[day + offset] && !firstSchedule.Person.FixedUnassigned[day + offset])
                                                            {
                                                                int baseIndex = (day + offset) * shiftCount;
                                                                for (int shift = 0; shift < shiftCount; shift++)
                                                                {
                                                                    if (firstSchedule.Person.FixedShifts[baseIndex + shift] && !secondSchedule.AssignedFlags[baseIndex + shift])
                                                                    {
                                                                        rejected = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (rejected)
                                                    {
                                                        continue;
                                                    }
                                                    // Mirror check: the partner's fixed shifts must
                                                    // appear in the first employee's list for that day.
                                                    // ContainsDayList returns false for a null list, so
                                                    // a fixed shift set against an unassigned day
                                                    // rejects the pair.
                                                    if (feasibility.employeeHasLockedDays[secondSchedule.Person.EmployeeIndex])
                                                    {
                                                        for (int offset = 0; offset < blockSize && !rejected; offset++)
                                                        {
                                                            if (secondSchedule.Person.FixedDays[day + offset] && !secondSchedule.Person.FixedUnassigned[day + offset])
                                                            {
                                                                int baseIndex = (day + offset) * shiftCount;
                                                                for (int shift = 0; shift < shiftCount; shift++)
                                                                {
                                                                    if (secondSchedule.Person.FixedShifts[baseIndex + shift] && !SwapFeasibilityChecker.ContainsDayList(firstShifts[offset], shift))
                                                                    {
                                                                        rejected = true;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    if (rejected)
                                                    {
                                                        continue;
                                                    }
                                                    // Give the first employee the partner's shifts, then
                                                    // require DayComboValid on every block day. On
                                                    // failure Logging clears them again, leaving the
                                                    // first employee empty and the partner untouched.
                                                    ApplyAssignments(secondShifts, firstSchedule, day);
                                                    for (int offset = 0; offset < secondShifts.Length; offset++)
                                                    {
                                                        if (!firstSchedule.DayComboValid(day + offset))
                                                        {
                                                            Logging(secondShifts, firstSchedule, day);
                                                            rejected = true;
                                                            break;
                                                        }
                                                    }
                                                    if (rejected)
                                                    {
                                                        continue;
                                                    }
                                                    // Clear the partner's own shifts and give it the
                                                    // first employee's, again checking every day. On
                                                    // failure the three calls undo in order: drop the
                                                    // received shifts, restore the partner's own, and
                                                    // clear the first employee's received shifts.
                                                    Logging(secondShifts, secondSchedule, day);
                                                    ApplyAssignments(firstShifts, secondSchedule, day);
                                                    for (int offset = 0; offset < firstShifts.Length; offset++)
                                                    {
                                                        if (!secondSchedule.DayComboValid(day + offset))
                                                        {
                                                            Logging(firstShifts, secondSchedule, day);
                                                            ApplyAssignments(secondShifts, secondSchedule, day);
                                                            Logging(secondShifts, firstSchedule, day);
                                                            rejected = true;
                                                            break;
                                                        }
                                                    }
                                                    if (rejected)
                                                    {
                                                        continue;
                                                    }

                                                    // Cost fields and the total are saved before
                                                    // ApplyWithBudget so a rejected trial can put them
                                                    // back exactly.
                                                    double firstCostSaved = firstSchedule.Cost;
                                                    double secondCostSaved = secondSchedule.Cost;
                                                    double totalPenaltySaved = roster.totalPenalty;
                                                    // Both schedules get the inclusive range day to day
                                                    // + blockSize - 1 (day 3 with blockSize 2 gives 3 to
                                                    // 4). The first call receives penaltyBefore plus the
                                                    // partner's Cost, the second penaltyBefore.
                                                    firstSchedule.ApplyWithBudget(penaltyBefore + secondSchedule.Cost, day, day + blockSize - 1, false);
                                                    secondSchedule.ApplyWithBudget(penaltyBefore, day, day + blockSize - 1, false);
                                                    movesTested++;
                                                    localSearch.EvaluationCount = localSearch.EvaluationCount + 1;
                                                    // Acceptance is judged by Dbl.LT against the
                                                    // snapshot taken before the first employee was
                                                    // cleared, so the whole swap must lower the total.
                                                    if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), penaltyBefore))
                                                    {
                                                        improved = true;
                                                        lastEmployeeA = firstSchedule.Order;
                                                        lastEmployeeB = secondSchedule.Order;
                                                        lastBlockSize = blockSize;
                                                        lastDay = day;
                                                        improvements++;
                                                        improvementsByBlockSize[blockSize - 1]++;
                                                        employeeLastImproved[firstSchedule.Order] = iteration;
                                                        employeeLastImproved[secondSchedule.Order] = iteration;
                                                        // Only days whose shift lists actually differ renew
                                                        // dayLastImproved, so exchanging equal days does not
                                                        // keep them recent.
                                                        for (int offset = 0; offset < firstShifts.Length; offset++)
                                                        {
                                                            if (!SameShifts(firstShifts[offset], secondShifts[offset]))
                                                            {
                                                                dayLastImproved[day + offset] = iteration;
                                                            }
                                                        }
                                                        // ApplyScore is called with true on the block range
                                                        // for both employees. The break keeps this swap and
                                                        // leaves the partner loop for this start day.
                                                        firstSchedule.ApplyScore(day, day + blockSize - 1, true);
                                                        secondSchedule.ApplyScore(day, day + blockSize - 1, true);
                                                        break;
                                                    }
                                                    // Undo a rejected trial: clear both received
                                                    // patterns, restore the saved costs and total, and
                                                    // put the partner's own shifts back. The first
                                                    // employee stays cleared for the next partner.
                                                    Logging(firstShifts, secondSchedule, day);
                                                    Logging(secondShifts, firstSchedule, day);
                                                    firstSchedule.Cost = firstCostSaved;
                                                    secondSchedule.Cost = secondCostSaved;
                                                    roster.totalPenalty = totalPenaltySaved;
                                                    ApplyAssignments(secondShifts, secondSchedule, day);
                                                    // A rejected trial identical to the last accepted
                                                    // swap (same ordered pair by Order, start day and
                                                    // block size) is taken as a cycle and ends this pass
                                                    // and the run.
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
                        // No swap kept: refill the first employee's own shifts and restore its
                        // cost and the roster total from the snapshot.
                        if (!improved)
                        {
                            ApplyAssignments(firstShifts, firstSchedule, day);
                            firstSchedule.Cost = firstCost;
                            roster.totalPenalty = totalPenalty;
                        }
                        // Stop flag, cycle, deadline and filter are checked after every start day,
                        // so a pass can end early and return its partial count.
                        if (stopSearch || cycleDetected || (useTimeLimit && DateTime.UtcNow > deadline || filter != null && (filter.Active || filter.Matches())))
                        {
                            return improvements;
                        }
                    }
                }
            }
            return improvements;
        }
        /// <summary>
        /// Compares two day lists position by position: two nulls are equal and one null is not, so
        /// [0, 2] equals [0, 2] while [0] differs from null. Order matters, and both lists are
        /// built in ascending shift order.
        /// </summary>
        private bool SameShifts(List<int> left, List<int> right)
        {
            if (left == null && right == null)
            {
                return true;
            }
            if (left == null || right == null)
            {
                return false;
            }
            if (left.Count != right.Count)
            {
                return false;
            }
            for (int index = 0; index < left.Count; index++)
            {
                if (left[index] != right[index])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Writes each listed shift onto the schedule, one shift at a time on day startDay +
        /// offset, and adds each single-shift ComputeDelta to rulePenalty. Null days are left
        /// alone, and the one-element array is reused for every call.
        /// </summary>
        internal static void ApplyAssignments(List<int>[] shiftsByDay, EmployeeSchedule schedule, int startDay)
        {
            int[] single = new int[1];
            Roster roster = schedule.Context;
            for (int offset = 0; offset < shiftsByDay.Length; offset++)
            {
                List<int> shifts = shiftsByDay[offset];
                if (shifts != null)
                {
                    for (int index = 0; index < shifts.Count; index++)
                    {
                        int shift = shifts[index];
                        single[0] = shift;
                        roster.ApplyAssignments(schedule, single, startDay + offset);
                        roster.rulePenalty += roster.ComputeDelta(single, startDay + offset, schedule, true);
                    }
                }
            }
        }
        /// <summary>
        /// For each listed shift, calls ClearAssignments on day startDay + offset and adds that
        /// shift's single-shift ComputeDelta to rulePenalty; null days are skipped. The swap code
        /// uses it to take shift lists back off a schedule.
        /// </summary>
        internal static void Logging(List<int>[] shiftsByDay, EmployeeSchedule schedule, int startDay)
        {
            int[] single = new int[1];
            Roster roster = schedule.Context;
            for (int offset = 0; offset < shiftsByDay.Length; offset++)
            {
                List<int> shifts = shiftsByDay[offset];
                if (shifts != null)
                {
                    for (int index = 0; index < shifts.Count; index++)
                    {
                        int shift = shifts[index];
                        single[0] = shift;
                        roster.ClearAssignments(schedule, startDay + offset, 1);
                        roster.rulePenalty += roster.ComputeDelta(single, startDay + offset, schedule, true);
                    }
                }
            }
        }
    }
}
