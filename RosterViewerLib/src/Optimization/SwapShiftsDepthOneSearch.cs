/*
 * Tries, for every employee and every run of consecutive days, filling that run with one shift
 * type or leaving it unassigned. It scores the roster and offers each distinct improving move to a
 * TopNCollector without keeping the move. Search walks block sizes from one up to maxBlockSize and
 * calls SearchGroup for each employee. SearchGroup edits the shared roster in place, evaluates the
 * change, then undoes every step, so the roster ends as it began. Repeat rosters are filtered
 * through hashes held by the progress sink, and the run stops early on a deadline or on the stop
 * condition.
 */
using System;
using CoverGrid;

namespace Optimization
{
    internal class SwapShiftsDepthOneSearch
    {
        /// <summary>
        /// Optional; when set, ShouldStop ends the search as soon as it is Active or Matches
        /// returns true.
        /// </summary>
        internal Rostering.IFilter stopCondition;
        /// <summary>
        /// Search never resets this count, so it accumulates over repeated calls on one instance.
        /// </summary>
        internal long movesTested;
        internal bool verbose;
        internal bool skipZeroPenaltyMoves;
        internal bool useTimeLimit;
        /// <summary>
        /// Set by Search only when useTimeLimit is true, and ShouldStop reads it only in that case.
        /// </summary>
        private DateTime deadline;
        private bool shiftRestrictionsPresent;
        /// <summary>
        /// Indexed by shift value, including roster.unassignedShift; false marks an inactive shift
        /// type. Rebuilt at the start of each Search.
        /// </summary>
        private bool[] allowedShifts;
        /// <summary>
        /// Starts true, but Search clears it; SearchGroup returns early while it is set.
        /// </summary>
        internal bool aborted = true;
        /// <summary>
        /// Search clamps this to the day count, and the clamped value stays in the field for later
        /// calls.
        /// </summary>
        internal int maxBlockSize = 2;
        internal double timeLimitSeconds = 10d;

        internal SwapShiftsDepthOneSearch()
        {
        }

        /// <summary>
        /// Returns the number of distinct improving moves over all block sizes and adds each pass's
        /// count to statistics.Reserved. Example with maxBlockSize 2 on a seven-day roster: pass
        /// one tests single days and pass two tests pairs of days. A stop seen after pass one skips
        /// pass two.
        /// </summary>
        internal int Search(Rostering.Roster roster, Rostering.SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
        {
            if (useTimeLimit)
            {
                deadline = DateTime.UtcNow.AddSeconds(timeLimitSeconds);
            }

            int dayCount = roster.problem.DayCount;
            if (maxBlockSize > dayCount)
            {
                maxBlockSize = dayCount;
            }

            int totalImprovingMoves = 0;
            aborted = false;

            Rostering.Calendar schedule = roster.problem;
            int shiftCount = schedule.ShiftTypeCount();
            allowedShifts = new bool[shiftCount + 1];
            // Marks the unassigned value allowed first; the loop then sets each shift type from
            // its IsActive flag.
            allowedShifts[roster.unassignedShift] = true;
            shiftRestrictionsPresent = false;
            for (int shift = 0; shift < shiftCount; shift++)
            {
                if (!schedule.GetShiftType(shift).IsActive)
                {
                    // Recorded so SearchGroup can skip the per-candidate IsActive lookup when
                    // every shift type is active.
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
                int improvingMoves = 0;
                // A stop inside SearchGroup ends only that employee's scan; the pass still visits
                // the remaining employees, and the break below ends the block-size loop.
                for (int index = 0; index < roster.employees.Length; index++)
                {
                    improvingMoves += SearchGroup(roster, roster.employees[index], blockSize, evaluator, statistics, progress, maxChanges);
                }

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
                Rostering2.Logger.Log("New1Emp1Swp finished. Total moves tested=" + movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }

            return totalImprovingMoves;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||: true when the time limit is on and has passed, or when
        /// a stop condition exists and is Active or matches.
        /// </summary>
        private bool ShouldStop()
        {
            return useTimeLimit && DateTime.UtcNow > deadline
                || stopCondition != null && (stopCondition.Active || stopCondition.Matches());
        }

        /// <summary>
        /// True when any of the blockSize days starting at day is fixed for the employee; callers
        /// keep day plus blockSize within the day count.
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
        /// Returns how many new improving moves this employee yields for one block size. For each
        /// start day it releases the block, tries every candidate shift, then puts back the
        /// original shifts and the saved penalty values. The roster is therefore unchanged on
        /// return, including an early return.
        /// </summary>
        private int SearchGroup(Rostering.Roster roster, Rostering.EmployeeSchedule group, int blockSize, Rostering.SwapFeasibilityChecker evaluator, TopNCollector statistics, IProgressSink progress, int maxChanges)
        {
            int improvingMoves = 0;
            int dayOffShift = roster.unassignedShift;

            if (skipZeroPenaltyMoves && ELTERO.NRP.Core.Dbl.EQ(group.Cost, 0d))
            {
                return 0;
            }

            // Start days run from 0 to DayCount minus blockSize, so a block never passes the last
            // day; with 7 days and blockSize 3, the start days are 0 to 4.
            for (int day = 0; day < roster.problem.DayCount - blockSize + 1; day++)
            {
                if (evaluator.employeeHasLockedDays[group.Person.EmployeeIndex] && HasFixedDay(group, day, blockSize))
                {
                    continue;
                }

                if (verbose)
                {
                    Rostering2.Logger.Log("N/1E/1S: Swap..D1: BlockSize=" + blockSize.ToString() + " E1=" + group.Person.Name + " Day=" + day.ToString() + " Evals=" + movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                }

                // Saved so that each candidate is measured against the unchanged roster and every
                // penalty field can be restored afterwards.
                double penaltyBefore = roster.GetTotalPenalty();
                int[] originalShifts = new int[blockSize];
                double groupPenaltyBefore = group.Cost;
                double rosterDoBefore = roster.totalPenalty;

                bool blocked = false;
                for (int offset = 0; offset < originalShifts.Length; offset++)
                {
                    originalShifts[offset] = group.Assignments[day + offset];
                    // A block holding any inactive shift type is left untouched.
                    if (!allowedShifts[originalShifts[offset]])
                    {
                        blocked = true;
                        break;
                    }
                }

                if (blocked)
                {
                    continue;
                }

                // Releasing the whole block first means each candidate starts from an empty block.
                roster.ReleaseAssignments(group, day, originalShifts);
                roster.rulePenalty += roster.ComputeDelta(originalShifts, day, group, true);

                // Candidates run over every shift value up to and including the unassigned one.
                for (int shift = 0; shift <= dayOffShift; shift++)
                {
                    if (shiftRestrictionsPresent && shift != dayOffShift && !roster.problem.GetShiftType(shift).IsActive)
                    {
                        continue;
                    }

                    // Skips a candidate equal to the block's first or last original shift, because
                    // filling the block with it equals filling a one-day-shorter block, which the
                    // previous pass already tried. Example: originals [3,5] with candidate 3
                    // change only the second day. For a one-day block, this skips the no-op.
                    if (!group.Person.CanWorkDay(shift) || originalShifts[0] == shift || originalShifts[blockSize - 1] == shift)
                    {
                        continue;
                    }

                    // Counts the days whose shift would differ; originals [0,1,2] with candidate 1
                    // give 2, which a maxChanges below 2 rejects.
                    int changes = 0;
                    for (int offset = 0; offset < blockSize; offset++)
                    {
                        if (originalShifts[offset] != shift)
                        {
                            changes++;
                        }
                    }

                    if (changes > maxChanges)
                    {
                        continue;
                    }

                    int[] newShifts = new int[blockSize];
                    for (int offset = 0; offset < newShifts.Length; offset++)
                    {
                        newShifts[offset] = shift;
                    }

                    double groupPenalty = group.Cost;
                    double rosterDo = roster.totalPenalty;
                    double addedPenalty = 0d;

                    if (group.Person.HasCombinationRules && group.CanAssignAll(day, newShifts))
                    {
                        continue;
                    }

                    // The unassigned candidate is never applied, since the released block already
                    // represents it, so addedPenalty stays zero.
                    if (shift != dayOffShift)
                    {
                        roster.ApplyAssignments(group, newShifts, day);
                        addedPenalty = roster.ComputeDelta(newShifts, day, group, false);
                        roster.rulePenalty += addedPenalty;
                    }

                    // Re-evaluates the employee over the inclusive range day to day+blockSize-1,
                    // passing the pre-move total, before the roster total is compared.
                    group.ApplyWithBudget(penaltyBefore, day, day + blockSize - 1, false);
                    movesTested++;

                    // Only a strict decrease counts; 120 before and 115 after gives a delta of -5.
                    if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), penaltyBefore))
                    {
                        double delta = roster.GetTotalPenalty() - penaltyBefore;
                        if (statistics.CanAccept(delta, 0))
                        {
                            // The progress sink keeps the hash of the changed roster, so a roster
                            // already reached, by this search or another one sharing the sink, is
                            // not offered twice.
                            int key = progress.ComputeHash(roster);
                            if (!progress.ContainsHash(key))
                            {
                                improvingMoves++;
                                progress.RecordHash(key);

                                // The copies keep the record independent of originalShifts and
                                // newShifts, which this loop goes on using.
                                int[] oldShiftsCopy = new int[originalShifts.Length];
                                Array.Copy(originalShifts, oldShiftsCopy, originalShifts.Length);
                                int[] newShiftsCopy = new int[newShifts.Length];
                                Array.Copy(newShifts, newShiftsCopy, newShifts.Length);

                                ImprovingMoveRecord move = new ImprovingMoveRecord(roster, ImprovingMoveRecord.ImprovingMoveKind.Single, delta, changes);
                                move.employee = group;
                                move.startDay = day;
                                move.newShifts = oldShiftsCopy;
                                move.oldShifts = newShiftsCopy;
                                statistics.Offer(move);
                            }
                        }
                    }

                    // Undo mirrors the apply: release the candidate, then return the cost, the
                    // total and the rule penalty to the values saved before this candidate.
                    if (shift != dayOffShift)
                    {
                        roster.ReleaseAssignments(group, day, newShifts);
                    }

                    group.Cost = groupPenalty;
                    roster.totalPenalty = rosterDo;
                    roster.rulePenalty -= addedPenalty;
                }

                // Putting back the original shifts after the last candidate leaves the roster as
                // it was before this start day; the stop check comes only after that.
                roster.ApplyAssignments(group, originalShifts, day);
                group.Cost = groupPenaltyBefore;
                roster.totalPenalty = rosterDoBefore;
                roster.rulePenalty += roster.ComputeDelta(originalShifts, day, group, true);

                if (aborted || ShouldStop())
                {
                    return improvingMoves;
                }
            }

            return improvingMoves;
        }
    }
}
