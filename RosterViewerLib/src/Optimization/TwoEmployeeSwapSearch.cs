/*
 * Tries exchanging the shifts of two employees over each run of consecutive days, scores the
 * roster, and offers each distinct improving swap to a TopNCollector without keeping it. Search
 * resets the move counter, builds the active-shift table, then calls SearchBlockSize for block
 * sizes one to maxBlockSize. SearchBlockSize edits the shared roster in place for each first
 * employee, start day and partner, and undoes each step before the next, so the roster ends
 * unchanged. Repeat rosters are filtered through hashes held by the progress sink, and the run
 * stops on a deadline or on the stop condition.
 */
using System;
using CoverGrid;

namespace Optimization
{
    internal class TwoEmployeeSwapSearch
    {
        internal Rostering.IFilter stopCondition;
        /// <summary>
        /// Reset to zero at the start of each Search, then counts every evaluated swap.
        /// </summary>
        internal long movesTested;
        internal int[] blockBuffer;
        internal bool useTimeLimit;
        private bool shiftRestrictionsPresent;
        /// <summary>
        /// Indexed by shift value, including roster.unassignedShift; false marks an inactive shift
        /// type. Rebuilt by each Search.
        /// </summary>
        private bool[] allowedShifts;
        private DateTime deadline;
        /// <summary>
        /// Starts true, but Search clears it; SearchBlockSize returns early while it is set.
        /// </summary>
        internal bool aborted = true;
        /// <summary>
        /// Logging is on by default, writing one line per employee and start day.
        /// </summary>
        internal bool verbose = true;
        /// <summary>
        /// Search clamps this to the day count, and it stays clamped for later calls.
        /// </summary>
        internal int maxBlockSize = 2;
        internal double timeLimitSeconds = 10d;

        internal TwoEmployeeSwapSearch()
        {
        }

        /// <summary>
        /// Returns the number of distinct improving swaps over all block sizes and adds each pass's
        /// count to statistics.Reserved. A stop ends the loop after the pass in which it is seen.
        /// </summary>
        internal int Search(Rostering.Roster roster, Rostering.SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
        {
            if (useTimeLimit)
            {
                deadline = DateTime.UtcNow.AddSeconds(timeLimitSeconds);
            }

            Rostering.Calendar schedule = roster.problem;
            if (maxBlockSize > schedule.DayCount)
            {
                maxBlockSize = schedule.DayCount;
            }

            aborted = false;
            movesTested = 0L;
            int totalImprovingMoves = 0;
            blockBuffer = new int[maxBlockSize];

            int shiftCount = schedule.ShiftTypeCount();
            allowedShifts = new bool[shiftCount + 1];
            allowedShifts[roster.unassignedShift] = true;
            shiftRestrictionsPresent = false;
            for (int shift = 0; shift < shiftCount; shift++)
            {
                if (!schedule.GetShiftType(shift).IsActive)
                {
                    shiftRestrictionsPresent = true;
                    allowedShifts[shift] = false;
                }
                else
                {
                    allowedShifts[shift] = true;
                }
            }

            for (int blockSize = 1; blockSize <= maxBlockSize; blockSize++)
            {
                int improvingMoves = SearchBlockSize(roster, blockSize, evaluator, statistics, progress, maxChanges);
                totalImprovingMoves += improvingMoves;
                statistics.Reserved += improvingMoves;
                progress.ReportProgress("Stage : Searching for improvements", statistics);

                if (verbose)
                {
                    Rostering2.Logger.Log("After SwapShiftsDepthOne (blockSize=" + blockSize.ToString() + ") (" + improvingMoves.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                }

                if (ShouldStop())
                {
                    break;
                }
            }

            if (verbose)
            {
                Rostering2.Logger.Log("Vrt2Emp1Swp. Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }

            return totalImprovingMoves;
        }

        /// <summary>
        /// &amp;&amp; binds before ||: true when the time limit is on and has passed, or when a
        /// stop condition is set and is Active or matches.
        /// </summary>
        private bool ShouldStop()
        {
            return useTimeLimit && DateTime.UtcNow > deadline
                || stopCondition != null && (stopCondition.Active || stopCondition.Matches());
        }

        /// <summary>
        /// True when any of the blockSize days from day onward is fixed for the employee.
        /// </summary>
        private static bool HasFixedDay(Rostering.EmployeeSchedule group, int day, int blockSize)
        {
            for (int offset = 0; offset < blockSize; offset++)
            {
                if (group.Person.FixedDays[day + offset])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when every value in shifts is marked allowed; applied to the partner's block.
        /// </summary>
        private bool AreShiftsAllowed(int[] shifts)
        {
            for (int index = 0; index < shifts.Length; index++)
            {
                if (!allowedShifts[shifts[index]])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same test as AreShiftsAllowed, but read directly from the employee's assignments for the
        /// block.
        /// </summary>
        private bool AreGroupShiftsAllowed(Rostering.EmployeeSchedule group, int day, int blockSize)
        {
            for (int offset = 0; offset < blockSize; offset++)
            {
                if (!allowedShifts[group.Assignments[day + offset]])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the improving swaps found for one block size, or 0 when blockSize lies outside 1
        /// to DayCount. The first employee's block is released once per start day and every other
        /// employee is tried as partner. Each partner's block is swapped in, scored and swapped
        /// back before the next partner.
        /// </summary>
        private int SearchBlockSize(Rostering.Roster roster, int blockSize, Rostering.SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
        {
            if (blockSize < 1 || blockSize > roster.problem.DayCount)
            {
                return 0;
            }

            int improvingMoves = 0;

            for (int firstIndex = 0; firstIndex < roster.employees.Length; firstIndex++)
            {
                Rostering.EmployeeSchedule first = roster.employees[firstIndex];

                // Start days run from 0 to DayCount minus blockSize; with 7 days and blockSize 2,
                // the start days are 0 to 5.
                for (int day = 0; day < roster.problem.DayCount - blockSize + 1; day++)
                {
                    if (verbose)
                    {
                        Rostering2.Logger.Log("V/2E/1S: Swap..D1: BlockSize=" + blockSize.ToString() + " E1=" + first.Person.Name + " Day=" + day.ToString() + " Evals=" + movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                    }

                    // Blocks containing an inactive shift type are not moved; the check is skipped
                    // when all shift types are active.
                    if (shiftRestrictionsPresent && !AreGroupShiftsAllowed(first, day, blockSize))
                    {
                        continue;
                    }

                    if (evaluator.employeeHasLockedDays[first.Person.EmployeeIndex] && HasFixedDay(first, day, blockSize))
                    {
                        continue;
                    }

                    // Pre-move values, used for the improvement test and for restoring the first
                    // employee after all partners are tried.
                    double penaltyBefore = roster.GetTotalPenalty();
                    int[] firstShifts = new int[blockSize];
                    double firstPenaltyBefore = first.Cost;
                    double rosterDoBefore = roster.totalPenalty;

                    for (int offset = 0; offset < firstShifts.Length; offset++)
                    {
                        firstShifts[offset] = first.Assignments[day + offset];
                    }

                    // The first employee's block stays released for the whole partner loop and is
                    // put back after it.
                    roster.ReleaseAssignments(first, day, firstShifts);
                    roster.rulePenalty += roster.ComputeDelta(firstShifts, day, first, true);

                    for (int secondIndex = 0; secondIndex < roster.employees.Length; secondIndex++)
                    {
                        if (firstIndex == secondIndex)
                        {
                            continue;
                        }

                        Rostering.EmployeeSchedule second = roster.employees[secondIndex];

                        if (evaluator.employeeHasLockedDays[second.Person.EmployeeIndex] && HasFixedDay(second, day, blockSize))
                        {
                            continue;
                        }

                        // Both directions are checked: the partner must be able to work the first
                        // employee's shifts, and the first employee the partner's.
                        if (!second.Person.CanWorkDays(firstShifts))
                        {
                            continue;
                        }

                        int[] secondShifts = new int[blockSize];
                        for (int offset = 0; offset < secondShifts.Length; offset++)
                        {
                            secondShifts[offset] = second.Assignments[day + offset];
                        }

                        if (!first.Person.CanWorkDays(secondShifts))
                        {
                            continue;
                        }

                        if (shiftRestrictionsPresent && !AreShiftsAllowed(secondShifts))
                        {
                            continue;
                        }

                        // Skips pairs that share the first or last shift, because exchanging equal
                        // edge days changes nothing; the move equals a shorter swap tried in an
                        // earlier pass.
                        if (firstShifts[0] == secondShifts[0] || firstShifts[blockSize - 1] == secondShifts[blockSize - 1])
                        {
                            continue;
                        }

                        // Each differing day counts twice, once per employee; [1,5,3] against
                        // [2,5,4] gives 4, which maxChanges 3 rejects.
                        int changes = 0;
                        for (int offset = 0; offset < blockSize; offset++)
                        {
                            if (firstShifts[offset] != secondShifts[offset])
                            {
                                changes += 2;
                            }
                        }

                        if (changes > maxChanges)
                        {
                            continue;
                        }

                        if (first.Person.HasCombinationRules && first.CanAssignAll(day, secondShifts))
                        {
                            continue;
                        }

                        // The partner's block is released before its combination check, so the
                        // rejecting branch must reapply it before continue; otherwise the partner
                        // would be left without those shifts.
                        roster.ReleaseAssignments(second, day, secondShifts);
                        if (second.Person.HasCombinationRules && second.CanAssignAll(day, firstShifts))
                        {
                            roster.ApplyAssignments(second, secondShifts, day);
                            continue;
                        }

                        roster.rulePenalty += roster.ComputeDelta(secondShifts, day, second, true);
                        double firstPenalty = first.Cost;
                        double secondPenalty = second.Cost;
                        double rosterDo = roster.totalPenalty;

                        // The exchange: the partner takes the first employee's shifts and the
                        // first employee takes the partner's; only the partner's rule delta is
                        // kept in addedPenalty for the undo.
                        roster.ApplyAssignments(second, firstShifts, day);
                        roster.ApplyAssignments(first, secondShifts, day);
                        roster.rulePenalty += roster.ComputeDelta(secondShifts, day, first, true);
                        double addedPenalty = roster.ComputeDelta(firstShifts, day, second, false);
                        roster.rulePenalty += addedPenalty;

                        // Both employees are re-evaluated over the block's inclusive range. The
                        // first is passed the pre-move total plus the partner's current cost, and
                        // the partner is passed the pre-move total.
                        first.ApplyWithBudget(penaltyBefore + second.Cost, day, day + blockSize - 1, false);
                        second.ApplyWithBudget(penaltyBefore, day, day + blockSize - 1, false);
                        movesTested++;

                        // Only a strict decrease counts; 200 before and 190 after gives a delta of
                        // -10.
                        if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), penaltyBefore))
                        {
                            double delta = roster.GetTotalPenalty() - penaltyBefore;
                            if (statistics.CanAccept(delta, 0))
                            {
                                // Hashes the roster in its swapped state; rosters already recorded
                                // in the sink, by this search or another, are not offered again.
                                int key = progress.ComputeHash(roster);
                                if (!progress.ContainsHash(key))
                                {
                                    improvingMoves++;
                                    progress.RecordHash(key);

                                    int[] firstShiftsCopy = new int[firstShifts.Length];
                                    Array.Copy(firstShifts, firstShiftsCopy, firstShifts.Length);
                                    int[] secondShiftsCopy = new int[secondShifts.Length];
                                    Array.Copy(secondShifts, secondShiftsCopy, secondShifts.Length);

                                    // The record names both employees and the start day and holds
                                    // copies of both original blocks, so later writes to the
                                    // loop's arrays cannot reach it.
                                    ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Swapped, delta, changes);
                                    move.employee = first;
                                    move.secondEmployee = second;
                                    move.startDay = day;
                                    move.newShifts = firstShiftsCopy;
                                    move.oldShifts = secondShiftsCopy;
                                    statistics.Offer(move);
                                }
                            }
                        }

                        // Undo runs in reverse: release both swapped blocks, reverse the rule
                        // penalties, restore both costs and the total, then reapply the partner's
                        // own shifts. The first employee's block stays released for the next
                        // partner.
                        roster.ReleaseAssignments(second, day, firstShifts);
                        roster.ReleaseAssignments(first, day, secondShifts);
                        roster.rulePenalty -= addedPenalty;
                        roster.rulePenalty += roster.ComputeDelta(secondShifts, day, first, true);
                        first.Cost = firstPenalty;
                        second.Cost = secondPenalty;
                        roster.totalPenalty = rosterDo;
                        roster.ApplyAssignments(second, secondShifts, day);
                        roster.rulePenalty += roster.ComputeDelta(secondShifts, day, second, true);
                    }

                    // After the last partner, the first employee's shifts, cost and total are
                    // restored; the stop check follows, so an early return leaves the roster
                    // unchanged.
                    roster.ApplyAssignments(first, firstShifts, day);
                    roster.rulePenalty += roster.ComputeDelta(firstShifts, day, first, true);
                    first.Cost = firstPenaltyBefore;
                    roster.totalPenalty = rosterDoBefore;

                    if (aborted || ShouldStop())
                    {
                        return improvingMoves;
                    }
                }
            }

            return improvingMoves;
        }
    }
}
