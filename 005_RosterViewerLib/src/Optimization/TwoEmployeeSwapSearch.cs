using System;
using CoverGrid;

namespace Optimization
{
    /// <summary>
    /// Depth-one search that exchanges the same day block between two employees and records each
    /// improving exchange; every trial is undone.
    /// </summary>
    internal class TwoEmployeeSwapSearch
    {
        internal A.IStopCriterion stopCondition;
        internal long movesTested;
        internal int[] blockBuffer;
        internal bool useTimeLimit;
        private bool shiftRestrictionsPresent;
        private bool[] allowedShifts;
        private DateTime deadline;
        internal bool aborted = true;
        internal bool verbose = true;
        internal int maxBlockSize = 2;
        internal double timeLimitSeconds = 10d;

        internal TwoEmployeeSwapSearch()
        {
        }

        internal int Search(A.Roster roster, A.Evaluator evaluator, SearchStatistics statistics, IProgressSink progress, int maxChanges)
        {
            if (useTimeLimit)
            {
                deadline = DateTime.UtcNow.AddSeconds(timeLimitSeconds);
            }

            A.Schedule schedule = roster.Dw;
            if (maxBlockSize > schedule.dl)
            {
                maxBlockSize = schedule.dl;
            }

            aborted = false;
            // Unlike the single-employee search, the tested count restarts on each call.
            movesTested = 0L;
            int totalImprovingMoves = 0;
            // Sized for the largest block after the clamp above.
            blockBuffer = new int[maxBlockSize];

            int shiftCount = schedule.A();
            allowedShifts = new bool[shiftCount + 1];
            allowedShifts[roster.DO] = true;
            shiftRestrictionsPresent = false;
            for (int shift = 0; shift < shiftCount; shift++)
            {
                if (!schedule.a(shift).Et)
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
                statistics.aBV += improvingMoves;
                progress.A("Stage : Searching for improvements", statistics);

                if (verbose)
                {
                    a.Log2.A("After SwapShiftsDepthOne (blockSize=" + blockSize.ToString() + ") (" + improvingMoves.ToString() + " moves), roster.Penalty = " + roster.b().ToString());
                }

                if (ShouldStop())
                {
                    break;
                }
            }

            if (verbose)
            {
                a.Log2.A("Vrt2Emp1Swp. Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }

            return totalImprovingMoves;
        }

        private bool ShouldStop()
        {
            // True when the deadline has passed or the stop criterion reports either condition; a
            // null criterion is ignored.
            return useTimeLimit && DateTime.UtcNow > deadline
                || stopCondition != null && (stopCondition.d() || stopCondition.D());
        }

        private static bool HasFixedDay(A.ConstraintGroup group, int day, int blockSize)
        {
            for (int offset = 0; offset < blockSize; offset++)
            {
                if (group.cC.cl[day + offset])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every shift in the array must be allowed; an empty array passes.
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
        /// Same test read directly from the group's days day to day + blockSize - 1.
        /// </summary>
        private bool AreGroupShiftsAllowed(A.ConstraintGroup group, int day, int blockSize)
        {
            for (int offset = 0; offset < blockSize; offset++)
            {
                if (!allowedShifts[group.Cy[day + offset]])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// For each first employee and block start, tries swapping that block with every other
        /// employee's same-day block; returns improving moves found.
        /// </summary>
        private int SearchBlockSize(A.Roster roster, int blockSize, A.Evaluator evaluator, SearchStatistics statistics, IProgressSink progress, int maxChanges)
        {
            // Guards a block size outside 1 to the schedule length, which would otherwise index
            // past the days.
            if (blockSize < 1 || blockSize > roster.Dw.dl)
            {
                return 0;
            }

            int improvingMoves = 0;

            for (int firstIndex = 0; firstIndex < roster.DX.Length; firstIndex++)
            {
                A.ConstraintGroup first = roster.DX[firstIndex];

                for (int day = 0; day < roster.Dw.dl - blockSize + 1; day++)
                {
                    if (verbose)
                    {
                        a.Log2.A("V/2E/1S: Swap..D1: BlockSize=" + blockSize.ToString() + " E1=" + first.cC.cK + " Day=" + day.ToString() + " Evals=" + movesTested.ToString() + " Pen=" + roster.b().ToString());
                    }

                    if (shiftRestrictionsPresent && !AreGroupShiftsAllowed(first, day, blockSize))
                    {
                        continue;
                    }

                    if (evaluator.Bv[first.cC.cU] && HasFixedDay(first, day, blockSize))
                    {
                        continue;
                    }

                    double penaltyBefore = roster.b();
                    int[] firstShifts = new int[blockSize];
                    double firstPenaltyBefore = first.cd;
                    double rosterDoBefore = roster.Do;

                    for (int offset = 0; offset < firstShifts.Length; offset++)
                    {
                        firstShifts[offset] = first.Cy[day + offset];
                    }

                    // The first block is lifted once per start day and reused for every partner
                    // below.
                    roster.A(first, day, firstShifts);
                    roster.DP += roster.A(firstShifts, day, first, true);

                    for (int secondIndex = 0; secondIndex < roster.DX.Length; secondIndex++)
                    {
                        if (firstIndex == secondIndex)
                        {
                            continue;
                        }

                        A.ConstraintGroup second = roster.DX[secondIndex];

                        if (evaluator.Bv[second.cC.cU] && HasFixedDay(second, day, blockSize))
                        {
                            continue;
                        }

                        // Each side must be able to take the other's shifts; both checks happen
                        // before any roster change.
                        if (!second.cC.A(firstShifts))
                        {
                            continue;
                        }

                        int[] secondShifts = new int[blockSize];
                        for (int offset = 0; offset < secondShifts.Length; offset++)
                        {
                            secondShifts[offset] = second.Cy[day + offset];
                        }

                        if (!first.cC.A(secondShifts))
                        {
                            continue;
                        }

                        if (shiftRestrictionsPresent && !AreShiftsAllowed(secondShifts))
                        {
                            continue;
                        }

                        // Equal first or last shifts make the swap leave that block end unchanged,
                        // so such pairs are skipped.
                        if (firstShifts[0] == secondShifts[0] || firstShifts[blockSize - 1] == secondShifts[blockSize - 1])
                        {
                            continue;
                        }

                        // Each differing day counts twice because both employees change; one
                        // differing day gives 2.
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

                        if (first.cC.A() && first.A(day, secondShifts))
                        {
                            continue;
                        }

                        // The second block is lifted before its fixed test, so a rejection must
                        // put it back, as done just below.
                        roster.A(second, day, secondShifts);
                        if (second.cC.A() && second.A(day, firstShifts))
                        {
                            roster.A(second, secondShifts, day);
                            continue;
                        }

                        roster.DP += roster.A(secondShifts, day, second, true);
                        double firstPenalty = first.cd;
                        double secondPenalty = second.cd;
                        double rosterDo = roster.Do;

                        // Places each employee's shifts on the other; only the second placement's
                        // penalty is kept aside for the undo.
                        roster.A(second, firstShifts, day);
                        roster.A(first, secondShifts, day);
                        roster.DP += roster.A(secondShifts, day, first, true);
                        double addedPenalty = roster.A(firstShifts, day, second, false);
                        roster.DP += addedPenalty;

                        // The first group is rescored counting the second's penalty, then the
                        // second on its own, both over the block days.
                        first.A(penaltyBefore + second.cd, day, day + blockSize - 1, false);
                        second.A(penaltyBefore, day, day + blockSize - 1, false);
                        movesTested++;

                        if (ELTERO.NRP.Core.Dbl.LT(roster.b(), penaltyBefore))
                        {
                            double delta = roster.b() - penaltyBefore;
                            if (statistics.A(delta, 0))
                            {
                                int key = progress.B(roster);
                                if (!progress.C(key))
                                {
                                    improvingMoves++;
                                    progress.A(key);

                                    int[] firstShiftsCopy = new int[firstShifts.Length];
                                    Array.Copy(firstShifts, firstShiftsCopy, firstShifts.Length);
                                    int[] secondShiftsCopy = new int[secondShifts.Length];
                                    Array.Copy(secondShifts, secondShiftsCopy, secondShifts.Length);

                                    // Both groups and both original blocks are recorded so the
                                    // exchange can be replayed later.
                                    ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.ahy, delta, changes);
                                    move.afQ = first;
                                    move.afq = second;
                                    move.afS = day;
                                    move.afR = firstShiftsCopy;
                                    move.afr = secondShiftsCopy;
                                    statistics.A(move);
                                }
                            }
                        }

                        // Undo runs in reverse: take off the swapped shifts, restore saved
                        // penalties, then put the second block back.
                        roster.A(second, day, firstShifts);
                        roster.A(first, day, secondShifts);
                        roster.DP -= addedPenalty;
                        roster.DP += roster.A(secondShifts, day, first, true);
                        first.cd = firstPenalty;
                        second.cd = secondPenalty;
                        roster.Do = rosterDo;
                        roster.A(second, secondShifts, day);
                        roster.DP += roster.A(secondShifts, day, second, true);
                    }

                    // Restores the first employee's block and penalties before the next start day.
                    roster.A(first, firstShifts, day);
                    roster.DP += roster.A(firstShifts, day, first, true);
                    first.cd = firstPenaltyBefore;
                    roster.Do = rosterDoBefore;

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
