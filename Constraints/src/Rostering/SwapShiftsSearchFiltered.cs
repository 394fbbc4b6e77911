/*
 * Runs a filtered block search on one employee at a time. For each block of consecutive days it
 * removes the employee's current shifts and tries one shift repeated over the block, keeping the
 * first trial whose penalty test passes. Candidate shifts are cut down to the active ones plus the
 * unassigned value, shuffled once per run, then narrowed per employee by CanWorkDay. A block is
 * tried only when one of its days, or the employee, was changed within the last maxBlockSize
 * iterations, as recorded in the iterationOfLastImprovingMove_ arrays. RunOnScheduleFiltered
 * sweeps every employee and recalculates penalties before each block size; RunOnRosterFiltered
 * works on a single schedule.
 */
using System;
using System.Collections.Generic;
using Rostering2;

namespace Rostering
{
    internal class SwapShiftsSearchFiltered
    {
        internal bool searchComplete = true;
        internal bool verbose;
        internal bool skipZeroPenalty;
        internal bool useTimeLimit;
        internal int maxBlockSize = 2;
        internal bool[] activeBlockSizes;
        internal int[] improvementsByBlockSize;
        internal double timeLimitSeconds = 10;
        private IFilter stopCheck;
        private LocalSearch localSearch;
        private SwapFeasibilityChecker feasibility;
        private long movesTested;
        private bool didAnImprovingMove;
        private System.DateTime stopTime;
        private int iterationNum;
        /// <summary>
        /// Indexed by employee Order and by day. Each entry holds the iterationNum of the last kept
        /// move that touched it, and zero until then.
        /// </summary>
        private int[] iterationOfLastImprovingMove_AssignToResource;
        private int[] iterationOfLastImprovingMove_ResourceToDay;
        private int lastBestMove_Employee;
        private int lastBestMove_BlockSize;
        private int lastBestMove_StartDay;
        /// <summary>
        /// lastBestMove_Target starts at -2 and is written on every kept move, but the repeat test
        /// compares only the employee, block size and start day.
        /// </summary>
        private int lastBestMove_Target;
        /// <summary>
        /// Set by MarkActiveShifts. shiftIsActive has one slot per shift type plus one more, and
        /// the slot at unassignedShift is set true.
        /// </summary>
        private bool hasInactiveShifts;
        private bool[] shiftIsActive;

        internal SwapShiftsSearchFiltered(LocalSearch para_LocalSearch, SwapFeasibilityChecker para_Feasibility, IFilter para_StopCheck)
        {
            localSearch = para_LocalSearch;
            feasibility = para_Feasibility;
            this.stopCheck = para_StopCheck;
            activeBlockSizes = new bool[maxBlockSize];
            for (int i = 0; i < activeBlockSizes.Length; i++)
                activeBlockSizes[i] = true;
        }

        /// <summary>
        /// Uses the same pass and stop rules as SwapShiftsSearch.RunOnSchedule, but builds the
        /// active-shift flags and the candidate list once before the loop.
        /// </summary>
        internal void RunOnScheduleFiltered(Roster para_roster, string para_PenaltyType, bool para_CalculatePenaltyFirst)
        {
            if (this.useTimeLimit)
            {
                this.stopTime = System.DateTime.UtcNow.AddSeconds(this.timeLimitSeconds);
            }
            int numDays = para_roster.problem.DayCount;

            //Make sure the max block size doesn't exceed the number of days
            if (this.maxBlockSize > numDays) { this.maxBlockSize = numDays; }

            int totalImprovingMoves = 0;
            int totalConsecutiveNonImprovingMoves_SameBlockSize = 0;
            bool keepGoing = true;

            this.movesTested = 0;
            this.searchComplete = false;
            this.didAnImprovingMove = false;
            this.iterationNum = 0;
            this.iterationOfLastImprovingMove_AssignToResource = new int[para_roster.employees.Length];
            this.iterationOfLastImprovingMove_ResourceToDay = new int[numDays];
            this.lastBestMove_Employee = -1;
            this.lastBestMove_BlockSize = -1;
            this.lastBestMove_StartDay = -1;
            this.lastBestMove_Target = -2;
            this.improvementsByBlockSize = new Int32[this.maxBlockSize];

            // MarkActiveShifts must run before GetCandidateShifts, because GetCandidateShifts
            // reads hasInactiveShifts.
            this.MarkActiveShifts(para_roster);
            this.ResizeActiveBlockSizes();

            int numEnabledBlockSizesInitial = 0;
            for (int i = 0; i < activeBlockSizes.Length; i++)
            {
                if (activeBlockSizes[i])
                {
                    numEnabledBlockSizesInitial++;
                }
            }

            // The list is shuffled once, so every employee and block size in this run tries
            // candidates in the same random order.
            List<int> candidateShifts = this.GetCandidateShifts(para_roster);

            while ((numEnabledBlockSizesInitial > 0) && (keepGoing))
            {
                int numImprovingMovesThisIteration = 0;

                if ((this.useTimeLimit && System.DateTime.UtcNow > this.stopTime) || ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches())))
                {
                    break;
                }

                for (int blockSize_index0 = 1; blockSize_index0 <= this.maxBlockSize; blockSize_index0++)
                {
                    localSearch.Recalculate(para_PenaltyType, para_roster, para_CalculatePenaltyFirst, -1d, false);
                    // iterationNum goes up once per block size, disabled ones included, so the
                    // recency window is measured in block sizes visited.
                    this.iterationNum++;
                    if (activeBlockSizes[blockSize_index0 - 1])
                    {
                        for (int resource = 0; resource < para_roster.employees.Length; resource++)
                        {
                            numImprovingMovesThisIteration += this.Optimize_ResourceSwap(para_roster.employees[resource], blockSize_index0, candidateShifts);
                        }
                        totalImprovingMoves += numImprovingMovesThisIteration;
                        if (verbose)
                        {
                            ConsoleWriter.WriteLine("After SwapShiftsDepthOne (blockSize=" + blockSize_index0.ToString() + ") (" + numImprovingMovesThisIteration.ToString() + " moves), roster.Penalty = " + para_roster.GetTotalPenalty().ToString());
                        }

                        if (numImprovingMovesThisIteration == 0)
                        {
                            totalConsecutiveNonImprovingMoves_SameBlockSize++;
                        }
                        else
                        {
                            totalConsecutiveNonImprovingMoves_SameBlockSize = 0;
                        }

                        if ((this.didAnImprovingMove) || (totalConsecutiveNonImprovingMoves_SameBlockSize == numEnabledBlockSizesInitial))
                        {
                            keepGoing = false;
                            break;
                        }
                    }
                }

                if (verbose)
                {
                    ConsoleWriter.WriteLine("Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
                }
            }

            if (verbose)
            {
                ConsoleWriter.WriteLine("New1Emp1Swp finished. Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }
        }

        /// <summary>
        /// Searches a single schedule. It does not call Recalculate or check combination rules up
        /// front, and each block size's count replaces numImprovingMovesThisIteration.
        /// </summary>
        internal void RunOnRosterFiltered(EmployeeSchedule para_schedule)
        {
            if (this.useTimeLimit)
            {
                this.stopTime = System.DateTime.UtcNow.AddSeconds(this.timeLimitSeconds);
            }

            Roster roster = para_schedule.Context;
            int numDays = roster.problem.DayCount;

            //Make sure the max block size doesn't exceed the number of days
            if (this.maxBlockSize > numDays) { this.maxBlockSize = numDays; }
            int totalImprovingMoves = 0;
            int totalConsecutiveNonImprovingMoves_SameBlockSize = 0;
            bool keepGoing = true;

            this.movesTested = 0;
            this.searchComplete = false;
            this.didAnImprovingMove = false;
            this.iterationNum = 0;
            this.iterationOfLastImprovingMove_AssignToResource = new int[roster.employees.Length];
            this.iterationOfLastImprovingMove_ResourceToDay = new int[numDays];
            this.lastBestMove_Employee = -1;
            this.lastBestMove_BlockSize = -1;
            this.lastBestMove_StartDay = -1;
            this.lastBestMove_Target = -2;
            this.improvementsByBlockSize = new Int32[this.maxBlockSize];

            this.MarkActiveShifts(roster);
            this.ResizeActiveBlockSizes();

            int numEnabledBlockSizesInitial = 0;
            for (int i = 0; i < activeBlockSizes.Length; i++)
            {
                if (activeBlockSizes[i])
                {
                    numEnabledBlockSizesInitial++;
                }
            }

            List<int> candidateShifts = this.GetCandidateShifts(roster);

            while ((numEnabledBlockSizesInitial > 0) && (keepGoing))
            {
                int numImprovingMovesThisIteration = 0;

                if ((this.useTimeLimit && System.DateTime.UtcNow > this.stopTime) || ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches())))
                {
                    break;
                }

                for (int blockSize_index0 = 1; blockSize_index0 <= this.maxBlockSize; blockSize_index0++)
                {
                    this.iterationNum++;
                    if (activeBlockSizes[blockSize_index0 - 1])
                    {
                        numImprovingMovesThisIteration = this.Optimize_ResourceSwap(para_schedule, blockSize_index0, candidateShifts);
                        totalImprovingMoves += numImprovingMovesThisIteration;
                        if (verbose)
                        {
                            ConsoleWriter.WriteLine("After SwapShiftsDepthOne (blockSize=" + blockSize_index0.ToString() + ") (" + numImprovingMovesThisIteration.ToString() + " moves), roster.Penalty = " + roster.GetTotalPenalty().ToString());
                        }

                        if (numImprovingMovesThisIteration == 0)
                        {
                            totalConsecutiveNonImprovingMoves_SameBlockSize++;
                        }
                        else
                        {
                            totalConsecutiveNonImprovingMoves_SameBlockSize = 0;
                        }

                        if ((this.didAnImprovingMove) || (totalConsecutiveNonImprovingMoves_SameBlockSize == numEnabledBlockSizesInitial))
                        {
                            keepGoing = false;
                            break;
                        }
                    }
                }
                if (verbose)
                {
                    ConsoleWriter.WriteLine("Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
                }
            }

            if (verbose)
            {
                ConsoleWriter.WriteLine("Swaps finished. Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the active flags from the calendar's shift types. For example, with 3 shift
        /// types, type 1 inactive and unassignedShift 3, the flags are [true,false,true,true] and
        /// hasInactiveShifts is true.
        /// </summary>
        private void MarkActiveShifts(Roster para_roster)
        {
            Calendar calendar = para_roster.problem;
            int numberShifts = calendar.ShiftTypeCount();
            this.shiftIsActive = new bool[numberShifts + 1];
            this.shiftIsActive[para_roster.unassignedShift] = true;
            this.hasInactiveShifts = false;
            for (int shift = 0; shift < numberShifts; shift++)
            {
                if (!calendar.GetShiftType(shift).IsActive)
                {
                    this.hasInactiveShifts = true;
                    this.shiftIsActive[shift] = false;
                }
                else
                {
                    this.shiftIsActive[shift] = true;
                }
            }
        }

        /// <summary>
        /// Resizes activeBlockSizes: growing pads the new sizes as enabled, and shrinking
        /// truncates. Afterwards the array has exactly maxBlockSize entries.
        /// </summary>
        private void ResizeActiveBlockSizes()
        {
            //Set size of bool[] to size of current max block size
            if (this.maxBlockSize > activeBlockSizes.Length)
            {
                bool[] enabledBlockSizes2 = new bool[this.maxBlockSize];
                for (int i = 0; i < activeBlockSizes.Length; i++)
                    enabledBlockSizes2[i] = activeBlockSizes[i];
                for (int i = activeBlockSizes.Length; i < this.maxBlockSize; i++)
                    enabledBlockSizes2[i] = true;

                activeBlockSizes = enabledBlockSizes2;
            }
            else if (activeBlockSizes.Length > this.maxBlockSize)
            {
                bool[] enabledBlockSizes2 = new bool[this.maxBlockSize];
                for (int i = 0; i < enabledBlockSizes2.Length; i++)
                    enabledBlockSizes2[i] = activeBlockSizes[i];

                activeBlockSizes = enabledBlockSizes2;
            }
        }

        /// <summary>
        /// Lists shifts 0 to unassignedShift inclusive. When hasInactiveShifts is set, inactive
        /// types are left out, but unassignedShift stays. The list is shuffled with
        /// localSearch.ShuffleItems before it is returned.
        /// </summary>
        private List<int> GetCandidateShifts(Roster para_roster)
        {
            List<int> candidateShifts = new List<int>();
            for (int shift = 0; shift <= para_roster.unassignedShift; shift++)
            {
                if (!this.hasInactiveShifts || shift == para_roster.unassignedShift || para_roster.problem.GetShiftType(shift).IsActive)
                {
                    candidateShifts.Add(shift);
                }
            }
            localSearch.ShuffleItems<int>(candidateShifts);
            return candidateShifts;
        }

        /// <summary>
        /// Returns the number of kept moves for one employee and block size. It reads one value per
        /// day from Assignments and tries no group sets.
        /// </summary>
        private int Optimize_ResourceSwap(EmployeeSchedule para_schedule, int para_BlockSize, List<int> para_candidateShifts)
        {
            if (this.skipZeroPenalty && ELTERO.NRP.Core.Dbl.EQ(para_schedule.Cost, 0d))
                return 0;

            Roster roster = para_schedule.Context;
            int movesDone = 0;
            int unassigned = roster.unassignedShift;

            // allowedShifts keeps the shuffled order and drops the shifts CanWorkDay rejects for
            // this person. It is built once per call, not once per day.
            List<int> allowedShifts = new List<int>();
            for (int i = 0; i < para_candidateShifts.Count; i++)
            {
                int shift = para_candidateShifts[i];
                if (para_schedule.Person.CanWorkDay(shift))
                {
                    allowedShifts.Add(shift);
                }
            }

            for (int day = 0; day < roster.problem.DayCount - para_BlockSize + 1; day++)
            {
                localSearch.AdaptStep(roster, false);

                //Check that the constraints allow swaps on these days.
                if (feasibility.employeeHasLockedDays[para_schedule.Person.EmployeeIndex])
                {
                    // Here a block is skipped if any of its days is in FixedDays, not only if a
                    // day is fixed unassigned.
                    bool locked = false;
                    for (int i = 0; i < para_BlockSize; i++)
                    {
                        if (para_schedule.Person.FixedDays[day + i])
                        {
                            locked = true;
                            break;
                        }
                    }
                    if (locked)
                        continue;
                }

                if (this.verbose)
                {
                    ConsoleWriter.WriteLine("N/1E/1S: Swap..D1: BlockSize=" + para_BlockSize.ToString() + " E1=" + para_schedule.Person.Name + " Day=" + day.ToString() + " Evals=" + this.movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                }

                bool moveAccepted = false;
                double oldPenalty = roster.GetTotalPenalty();
                int[] currentShifts = new int[para_BlockSize];
                double oldCost = para_schedule.Cost;
                double oldTotalPenalty = roster.totalPenalty;
                bool atLeastOneDayChangedRecently = false;
                bool inactiveShiftFound = false;

                // An inactive current shift skips the block before anything changes. Unassigned
                // days pass because their slot in shiftIsActive is true.
                for (int i = 0; i < currentShifts.Length; i++)
                {
                    currentShifts[i] = para_schedule.Assignments[day + i];
                    if (!this.shiftIsActive[currentShifts[i]])
                    {
                        inactiveShiftFound = true;
                        break;
                    }
                    // With maxBlockSize 2 and iterationNum 5, a day last changed at iteration 3
                    // gives 5 - 3 = 2 and counts as recent; one changed at iteration 2 gives 3 and
                    // does not. The arrays start at zero, so in iterations 1 and 2 every block
                    // counts as recent.
                    if (this.iterationNum - this.iterationOfLastImprovingMove_ResourceToDay[day + i] <= this.maxBlockSize)
                    {
                        atLeastOneDayChangedRecently = true;
                    }
                }
                if (inactiveShiftFound)
                    continue;

                // A block with no recently changed day, whose employee was not changed recently
                // either, is skipped without touching the roster or running the stop check.
                if (atLeastOneDayChangedRecently || (this.iterationNum - this.iterationOfLastImprovingMove_AssignToResource[para_schedule.Order] <= this.maxBlockSize))
                {
                    // Releases the whole block at once and adds the rule delta, so every target is
                    // tried on an empty block.
                    roster.ReleaseAssignments(para_schedule, day, currentShifts);
                    roster.rulePenalty += roster.ComputeDelta(currentShifts, day, para_schedule, true);

                    for (int j = 0; j < allowedShifts.Count; j++) // for each possible substitute
                    {
                        int target = allowedShifts[j];
                        // Only the first and last days are compared with the target. A longer
                        // block whose middle day already holds the target is still tried.
                        if (currentShifts[0] != target && currentShifts[para_BlockSize - 1] != target)
                        {
                            int[] targets = new int[para_BlockSize];
                            for (int i = 0; i < targets.Length; i++)
                            {
                                targets[i] = target;
                            }

                            double oldMoveCost = para_schedule.Cost;
                            double oldMoveTotalPenalty = roster.totalPenalty;
                            // ruleDelta stays 0 for the unassigned target, which writes nothing,
                            // so rejecting that trial takes nothing off rulePenalty.
                            double ruleDelta = 0d;

                            if (!para_schedule.Person.HasCombinationRules || !para_schedule.CanAssignAll(day, targets))
                            {
                                if (target != unassigned)
                                {
                                    roster.ApplyAssignments(para_schedule, targets, day);
                                    ruleDelta = roster.ComputeDelta(targets, day, para_schedule, false);
                                    roster.rulePenalty += ruleDelta;
                                }

                                para_schedule.ApplyWithBudget(oldPenalty, day, day + para_BlockSize - 1, false);

                                this.movesTested++;
                                localSearch.EvaluationCount = localSearch.EvaluationCount + 1L;

                                if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), oldPenalty))
                                {
                                    moveAccepted = true;
                                    movesDone++;
                                    this.improvementsByBlockSize[para_BlockSize - 1]++;
                                    para_schedule.ApplyScore(day, day + para_BlockSize - 1, true);
                                    // ComputeDelta is called again with true and its result is not
                                    // used; rulePenalty already includes ruleDelta from the trial.
                                    roster.ComputeDelta(targets, day, para_schedule, true);

                                    // Stamps the employee, and each day whose shift actually
                                    // changed, with iterationNum. This keeps them open to the
                                    // recency filter for the next maxBlockSize iterations.
                                    this.iterationOfLastImprovingMove_AssignToResource[para_schedule.Order] = this.iterationNum;
                                    for (int loopIndex = 0; loopIndex < currentShifts.Length; loopIndex++)
                                    {
                                        if (currentShifts[loopIndex] != targets[loopIndex])
                                        {
                                            this.iterationOfLastImprovingMove_ResourceToDay[day + loopIndex] = this.iterationNum;
                                        }
                                    }
                                    this.lastBestMove_Employee = para_schedule.Order;
                                    this.lastBestMove_BlockSize = para_BlockSize;
                                    this.lastBestMove_StartDay = day;
                                    this.lastBestMove_Target = target;
                                    break;
                                }

                                // Rejecting this move and resetting the state of the roster
                                if (target != unassigned)
                                {
                                    roster.ReleaseAssignments(para_schedule, day, targets);
                                }
                                // Cost and totalPenalty go back to their values from before this
                                // target, and the trial's ruleDelta is taken off rulePenalty, so
                                // the next target starts from the same empty block.
                                para_schedule.Cost = oldMoveCost;
                                roster.totalPenalty = oldMoveTotalPenalty;
                                roster.rulePenalty -= ruleDelta;
                            }
                        }
                    }

                    if (!moveAccepted)
                    {
                        //rollback E1
                        roster.ApplyAssignments(para_schedule, currentShifts, day);
                        para_schedule.Cost = oldCost;
                        roster.totalPenalty = oldTotalPenalty;
                        // After the old shifts are written back, Cost and totalPenalty take their
                        // values from before the block was released, and the rule delta for the
                        // restored shifts is added.
                        roster.rulePenalty += roster.ComputeDelta(currentShifts, day, para_schedule, true);

                        //Same block as the last improving move, so the search has come round again
                        if ((this.lastBestMove_StartDay == day) && (this.lastBestMove_Employee == para_schedule.Order) && (this.lastBestMove_BlockSize == para_BlockSize))
                        {
                            this.didAnImprovingMove = true;
                        }
                    }

                    // This is checked after every block that passed the recency filter, whether or
                    // not a move was kept.
                    if (this.searchComplete || this.didAnImprovingMove || (this.useTimeLimit && System.DateTime.UtcNow > this.stopTime) || ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches())))
                    {
                        return movesDone;
                    }
                }
            }

            return movesDone;
        }
    }
}
