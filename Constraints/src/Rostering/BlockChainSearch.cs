/*
 * Improves a roster by giving one employee the shift pattern of a block cover requirement that is
 * not yet met, over that block's days. RunChain makes passes over every employee, and
 * RunChainRoster makes passes over one schedule. Each run loops until a pass keeps no pattern or
 * stopCheck is active or matches. Optimize_ResourceSwap picks the covers to try, and
 * GetConsecutiveChunks turns a cover's block into one list of active shift indexes per day.
 * Optimize_Chunk writes that pattern, scores it, and either keeps it or writes the old shifts
 * back. movesTested counts every scored pattern and is reset when a run method starts.
 */
using System;
using System.Collections.Generic;
using Rostering2;

namespace Rostering
{
    internal class BlockChainSearch
    {
        /// <summary>
        /// Both run methods set this to false. While it is false, Optimize_ResourceSwap calls
        /// stopCheck.Matches after its pass and ignores the result.
        /// </summary>
        internal bool keepState = true;
        internal bool verbose = true;
        private IFilter stopCheck;
        private LocalSearch localSearch;
        private SwapFeasibilityChecker feasibility;
        private long movesTested;

        internal BlockChainSearch(LocalSearch para_LocalSearch, SwapFeasibilityChecker para_Feasibility, IFilter para_StopCheck)
        {
            localSearch = para_LocalSearch;
            feasibility = para_Feasibility;
            this.stopCheck = para_StopCheck;
        }

        /// <summary>
        /// Runs passes over roster.employees in array order, adding up the patterns each pass
        /// keeps. A stopCheck that is active or matches ends the loop at the start of a pass.
        /// Otherwise the loop ends after the first pass in which Optimize_ResourceSwap returns 0
        /// for every employee.
        /// </summary>
        internal void RunChain(Roster para_roster)
        {
            int totalImprovingMoves = 0;
            this.movesTested = 0;
            this.keepState = false;
            int numImprovingMovesThisIteration;
            do
            {
                numImprovingMovesThisIteration = 0;

                if ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches()))
                {
                    break;
                }

                for (int resource = 0; resource < para_roster.employees.Length; resource++)
                {
                    numImprovingMovesThisIteration += this.Optimize_ResourceSwap(para_roster, para_roster.employees[resource]);
                }
                totalImprovingMoves += numImprovingMovesThisIteration;
                if (verbose)
                {
                    ConsoleWriter.WriteLine("After Iter (" + numImprovingMovesThisIteration.ToString() + " moves), roster.Penalty = " + para_roster.GetTotalPenalty().ToString());
                }
            } while (numImprovingMovesThisIteration != 0);

            if (verbose)
            {
                ConsoleWriter.WriteLine("SBCA finished. Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }
        }

        /// <summary>
        /// Uses the same loop as RunChain, but each pass covers only para_schedule, with the roster
        /// taken from its Context.
        /// </summary>
        internal void RunChainRoster(EmployeeSchedule para_schedule)
        {
            Roster roster = para_schedule.Context;
            int totalImprovingMoves = 0;
            this.movesTested = 0;
            this.keepState = false;
            int numImprovingMovesThisIteration;
            do
            {
                numImprovingMovesThisIteration = 0;

                if ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches()))
                {
                    break;
                }

                numImprovingMovesThisIteration = this.Optimize_ResourceSwap(roster, para_schedule);
                totalImprovingMoves += numImprovingMovesThisIteration;
                if (verbose)
                {
                    ConsoleWriter.WriteLine("After Iter (" + numImprovingMovesThisIteration.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                }
            } while (numImprovingMovesThisIteration != 0);

            if (verbose)
            {
                ConsoleWriter.WriteLine("Swaps finished. Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }
        }

        /// <summary>
        /// Returns how many block patterns were kept for para_schedule in one sweep over
        /// BlockRequirements. Returns 0 straight away when the problem has no block cover.
        /// </summary>
        private int Optimize_ResourceSwap(Roster para_roster, EmployeeSchedule para_schedule)
        {
            int movesDone = 0;
            if (para_roster.problem.HasBlockCover)
            {
                for (int i = 0; i < para_roster.problem.BlockRequirements.Length; i++)
                {
                    CoverRequirement cover = para_roster.problem.BlockRequirements[i];
                    double covered = para_roster.coverCounts[cover.Index];
                    // A cover is tried when it has no minimum or when Dbl.GE(covered,
                    // cover.Minimum) fails; covers that pass that test are left alone.
                    if (!cover.HasMinimum || !ELTERO.NRP.Core.Dbl.GE(covered, cover.Minimum))
                    {
                        // The chunk array has one entry per day of the block, starting at
                        // cover.Day, so the block spans chunks.Length days.
                        List<int>[] chunks = this.GetConsecutiveChunks(cover);
                        movesDone += this.Optimize_Chunk(cover.Day, chunks, para_schedule);
                    }
                }
                if (!this.keepState && this.stopCheck != null && !this.stopCheck.Active)
                {
                    this.stopCheck.Matches();
                }
            }
            return movesDone;
        }

        /// <summary>
        /// Tries to give para_schedule the shifts in para_Chunks from para_startDay onward and
        /// returns 1 if the pattern is kept, otherwise 0. It exits before touching the schedule if
        /// a block day is fixed unassigned, if some day needs several shifts but the person has no
        /// combination rules, or if CanWorkPattern refuses.
        /// </summary>
        private int Optimize_Chunk(int para_startDay, List<int>[] para_Chunks, EmployeeSchedule para_schedule)
        {
            int blockSize = para_Chunks.Length;

            //Days locked as unassigned may not be changed
            if (feasibility.employeeHasLockedDays[para_schedule.Person.EmployeeIndex])
            {
                for (int i = 0; i < blockSize; i++)
                {
                    if (para_schedule.Person.FixedUnassigned[para_startDay + i])
                        return 0;
                }
            }

            Roster roster = para_schedule.Context;
            int unassigned = roster.unassignedShift;
            int numberShifts = roster.problem.ShiftTypeCount();
            bool hasCombinationRules = para_schedule.Person.HasCombinationRules;

            if (!hasCombinationRules)
            {
                // This path reads each day's current shift from Assignments as a single value, so
                // a chunk with two or more shift indexes cannot be placed.
                for (int i = 0; i < para_Chunks.Length; i++)
                {
                    List<int> chunk = para_Chunks[i];
                    if (chunk != null && chunk.Count > 1)
                        return 0;
                }
            }

            if (!para_schedule.Person.CanWorkPattern(para_Chunks, para_startDay))
                return 0;

            double oldPenalty = roster.GetTotalPenalty();
            // existingShifts keeps the current shifts of each block day so they can be written
            // back. A day whose assignment equals unassigned keeps a null entry.
            List<int>[] existingShifts = new List<int>[blockSize];
            for (int d = 0; d < existingShifts.Length; d++)
            {
                if (para_schedule.Assignments[para_startDay + d] != unassigned)
                {
                    List<int> shifts = new List<int>(4);
                    if (!hasCombinationRules)
                    {
                        int shift = para_schedule.Assignments[para_startDay + d];
                        // Finding an inactive current shift aborts before anything has been
                        // written, so nothing needs restoring.
                        if (!roster.problem.GetShiftType(shift).IsActive)
                            return 0;
                        shifts.Add(shift);
                    }
                    else
                    {
                        // AssignedFlags is a flat day-by-shift array. With 5 shift types, day 3
                        // uses flags 15 to 19.
                        int offset = (para_startDay + d) * numberShifts;
                        for (int shift = 0; shift < numberShifts; shift++)
                        {
                            if (para_schedule.AssignedFlags[offset + shift])
                            {
                                if (!roster.problem.GetShiftType(shift).IsActive)
                                    return 0;
                                shifts.Add(shift);
                            }
                        }
                    }
                    existingShifts[d] = shifts;
                }
            }

            CombinedSwapOptimizer.Logging(existingShifts, para_schedule, para_startDay);

            bool feasible = true;

            //Days fixed to certain shifts must keep them
            if (feasibility.employeeHasLockedDays[para_schedule.Person.EmployeeIndex])
            {
                // Every shift that a fixed day (not a fixed-unassigned one) is pinned to must
                // appear in that day's chunk. One missing shift makes the pattern infeasible and
                // stops the scan.
                for (int d = 0; d < blockSize && feasible; d++)
                {
                    if (para_schedule.Person.FixedDays[para_startDay + d] && !para_schedule.Person.FixedUnassigned[para_startDay + d])
                    {
                        int offset = (para_startDay + d) * numberShifts;
                        for (int shift = 0; shift < numberShifts; shift++)
                        {
                            if (para_schedule.Person.FixedShifts[offset + shift] && !SwapFeasibilityChecker.ContainsDayList(para_Chunks[d], shift))
                            {
                                feasible = false;
                                break;
                            }
                        }
                    }
                }
            }

            if (feasible)
            {
                // The pattern is written before DayComboValid is checked. A day that fails the
                // check still falls through to the end of the method, which writes existingShifts
                // back.
                CombinedSwapOptimizer.ApplyAssignments(para_Chunks, para_schedule, para_startDay);
                for (int d = 0; d < para_Chunks.Length; d++)
                {
                    if (!para_schedule.DayComboValid(para_startDay + d))
                    {
                        CombinedSwapOptimizer.Logging(para_Chunks, para_schedule, para_startDay);
                        feasible = false;
                        break;
                    }
                }
            }

            if (feasible)
            {
                // Cost and totalPenalty are saved before ApplyWithBudget and written back if the
                // pattern is rejected, so a rejected trial leaves both as they were.
                double oldCost = para_schedule.Cost;
                double oldTotalPenalty = roster.totalPenalty;
                para_schedule.ApplyWithBudget(oldPenalty, para_startDay, para_startDay + blockSize - 1, false);

                this.movesTested++;
                localSearch.EvaluationCount = localSearch.EvaluationCount + 1L;

                // The pattern is kept when Dbl.LT(new total penalty, oldPenalty) holds. ApplyScore
                // is then called with true on the same day range, and the old shifts are not
                // restored.
                if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), oldPenalty))
                {
                    para_schedule.ApplyScore(para_startDay, para_startDay + blockSize - 1, true);
                    return 1;
                }

                CombinedSwapOptimizer.Logging(para_Chunks, para_schedule, para_startDay);
                para_schedule.Cost = oldCost;
                roster.totalPenalty = oldTotalPenalty;
            }

            //Put the previous shifts back
            CombinedSwapOptimizer.ApplyAssignments(existingShifts, para_schedule, para_startDay);
            return 0;
        }

        /// <summary>
        /// Builds one list per day of the cover's block, holding the indexes of that day's
        /// non-null, active shift types in the order they appear. A day with none stays null
        /// instead of getting an empty list.
        /// </summary>
        private List<int>[] GetConsecutiveChunks(CoverRequirement para_cover)
        {
            List<int>[] chunks = new List<int>[para_cover.Block.ShiftsByDay.Length];
            for (int d = 0; d < para_cover.Block.ShiftsByDay.Length; d++)
            {
                ShiftType[] shifts = para_cover.Block.ShiftsByDay[d];
                List<int> shiftIds = new List<int>(shifts.Length);
                for (int i = 0; i < shifts.Length; i++)
                {
                    ShiftType shift = shifts[i];
                    if (shift != null && shift.IsActive)
                    {
                        shiftIds.Add(shift.Index);
                    }
                }
                if (shiftIds.Count > 0)
                {
                    chunks[d] = shiftIds;
                }
            }
            return chunks;
        }
    }
}
