/*
 * Runs a block local search on one employee at a time. For each employee with combination rules
 * and each run of consecutive days of a given length, it clears the current shifts, tries
 * alternatives, and keeps the first one whose penalty test passes. RunOnSchedule sweeps every
 * employee for each block size and recalculates penalties before each size; RunOnRoster works on a
 * single schedule. Optimize_ResourceSwap first tries each of the person's shift groups across all
 * block days. Then, but only when some day held more than one shift, it tries a single shift
 * repeated over the block. The lastBestMove_ fields remember the last kept move. Meeting that move
 * again as a rejected trial sets didAnImprovingMove, which ends the run.
 */
using System;
using System.Collections.Generic;
using Rostering2;

namespace Rostering
{
    internal class SwapShiftsSearch
    {
        /// <summary>
        /// These tags are stored in lastBestMove_Type, so a group move and a single-shift move with
        /// the same target index are not mistaken for each other.
        /// </summary>
        private const int MoveType_Group = 1;
        private const int MoveType_Single = 2;

        /// <summary>
        /// The run methods set this to false. Optimize_ResourceSwap returns early when it finds it
        /// true after a block with no kept move.
        /// </summary>
        internal bool searchComplete = true;
        internal bool verbose;
        internal bool skipZeroPenalty;
        internal bool useTimeLimit;
        /// <summary>
        /// Longest block tried. The run methods lower it to the day count, and the lowered value
        /// stays for later runs.
        /// </summary>
        internal int maxBlockSize = 2;
        /// <summary>
        /// Entry i enables blocks of i + 1 days. Each run resizes it to maxBlockSize entries.
        /// </summary>
        internal bool[] activeBlockSizes;
        /// <summary>
        /// Counts kept moves per block size, at index size - 1. It is reallocated at the start of
        /// each run.
        /// </summary>
        internal int[] improvementsByBlockSize;
        /// <summary>
        /// Seconds allowed per run when useTimeLimit is set. stopTime is worked out from it when a
        /// run starts.
        /// </summary>
        internal double timeLimitSeconds = 10;
        private IFilter stopCheck;
        private LocalSearch localSearch;
        private SwapFeasibilityChecker feasibility;
        private long movesTested;
        private bool didAnImprovingMove;
        private System.DateTime stopTime;
        private int iterationNum;
        private int[] iterationOfLastImprovingMove_AssignToResource;
        private int[] iterationOfLastImprovingMove_ResourceToDay;
        /// <summary>
        /// These identify the last kept move: the employee's Order, the block size, the start day,
        /// and the target. The target is the group index for a group move or the shift index for a
        /// single move.
        /// </summary>
        private int lastBestMove_Employee;
        private int lastBestMove_BlockSize;
        private int lastBestMove_StartDay;
        private int lastBestMove_Target;
        private int lastBestMove_Type;

        /// <summary>
        /// activeBlockSizes starts with every size up to the default maxBlockSize enabled. A
        /// changed maxBlockSize is matched up with it when a run starts.
        /// </summary>
        internal SwapShiftsSearch(LocalSearch para_LocalSearch, SwapFeasibilityChecker para_Feasibility, IFilter para_StopCheck)
        {
            localSearch = para_LocalSearch;
            feasibility = para_Feasibility;
            this.stopCheck = para_StopCheck;
            activeBlockSizes = new bool[maxBlockSize];
            for (int i = 0; i < activeBlockSizes.Length; i++)
                activeBlockSizes[i] = true;
        }

        /// <summary>
        /// Searches the whole roster. Before each block size it calls localSearch.Recalculate with
        /// the caller's penalty type and flag, even for a disabled size. iterationNum counts every
        /// size visited.
        /// </summary>
        internal void RunOnSchedule(Roster para_roster, string para_PenaltyType, bool para_CalculatePenaltyFirst)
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
            this.lastBestMove_Target = -1;
            this.improvementsByBlockSize = new Int32[this.maxBlockSize];

            //Set size of bool[] to size of current max block size
            if (this.maxBlockSize > activeBlockSizes.Length)
            {
                // Growing keeps the existing flags and enables the new sizes. For example, flags
                // [true,false] with maxBlockSize 4 become [true,false,true,true].
                bool[] enabledBlockSizes2 = new bool[this.maxBlockSize];
                for (int i = 0; i < activeBlockSizes.Length; i++)
                    enabledBlockSizes2[i] = activeBlockSizes[i];
                for (int i = activeBlockSizes.Length; i < this.maxBlockSize; i++)
                    enabledBlockSizes2[i] = true;

                activeBlockSizes = enabledBlockSizes2;
            }
            else if (activeBlockSizes.Length > this.maxBlockSize)
            {
                // Shrinking drops the flags for sizes above maxBlockSize and keeps the rest.
                bool[] enabledBlockSizes2 = new bool[this.maxBlockSize];
                for (int i = 0; i < enabledBlockSizes2.Length; i++)
                    enabledBlockSizes2[i] = activeBlockSizes[i];

                activeBlockSizes = enabledBlockSizes2;
            }

            // With no enabled size, the main loop never runs.
            int numEnabledBlockSizesInitial = 0;
            for (int i = 0; i < activeBlockSizes.Length; i++)
            {
                if (activeBlockSizes[i])
                {
                    numEnabledBlockSizesInitial++;
                }
            }

            // Each pass visits block sizes 1 to maxBlockSize. The run ends when didAnImprovingMove
            // is set, or when the count of consecutive enabled sizes with no kept move reaches the
            // number of enabled sizes; that count carries over between passes. For example, with
            // sizes 1 and 2 enabled and nothing kept by either, the count reaches 2 and the run
            // stops.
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
                    this.iterationNum++;
                    if (activeBlockSizes[blockSize_index0 - 1])
                    {
                        for (int resource = 0; resource < para_roster.employees.Length; resource++)
                        {
                            // numImprovingMovesThisIteration is not reset between block sizes
                            // within a pass. Once one size keeps a move, later sizes in the same
                            // pass do not add to the consecutive no-move count.
                            numImprovingMovesThisIteration += this.Optimize_ResourceSwap(para_roster.employees[resource], blockSize_index0);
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
                ConsoleWriter.WriteLine("New1Emp1SwpLS_MSPD finished. Total moves tested=" + this.movesTested.ToString() + ", totalImprovingMoves=" + totalImprovingMoves.ToString());
            }
        }

        /// <summary>
        /// Searches one schedule and returns at once when its person has no combination rules. It
        /// does not call Recalculate, and each block size's count replaces
        /// numImprovingMovesThisIteration rather than adding to it.
        /// </summary>
        internal void RunOnRoster(EmployeeSchedule para_schedule)
        {
            if (!para_schedule.Person.HasCombinationRules)
                return;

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
            this.lastBestMove_Target = -1;
            this.lastBestMove_Type = -1;
            this.improvementsByBlockSize = new Int32[this.maxBlockSize];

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

            int numEnabledBlockSizesInitial = 0;
            for (int i = 0; i < activeBlockSizes.Length; i++)
            {
                if (activeBlockSizes[i])
                {
                    numEnabledBlockSizesInitial++;
                }
            }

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
                        numImprovingMovesThisIteration = this.Optimize_ResourceSwap(para_schedule, blockSize_index0);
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
        /// Tries every start day for one block size on para_schedule and returns the number of kept
        /// moves. It skips people without combination rules. When skipZeroPenalty is set, it also
        /// skips schedules whose Cost passes Dbl.EQ with 0.
        /// </summary>
        private int Optimize_ResourceSwap(EmployeeSchedule para_schedule, int para_BlockSize)
        {
            if (!para_schedule.Person.HasCombinationRules)
                return 0;
            if (this.skipZeroPenalty && ELTERO.NRP.Core.Dbl.EQ(para_schedule.Cost, 0d))
                return 0;

            Roster roster = para_schedule.Context;
            int movesDone = 0;
            int unassigned = roster.unassignedShift;
            int numberShifts = roster.problem.ShiftTypeCount();
            int numberDays = roster.problem.DayCount;
            int[] targets = new int[para_BlockSize];

            // Start days run from 0 to numberDays - para_BlockSize, so the block stays within the
            // days; 7 days with block size 2 give start days 0 to 5. AdaptStep is called once per
            // start day, including days that are then skipped.
            for (int day = 0; day < numberDays - para_BlockSize + 1; day++)
            {
                localSearch.AdaptStep(roster, false);

                //Check that the constraints allow swaps on these days.
                if (feasibility.employeeHasLockedDays[para_schedule.Person.EmployeeIndex])
                {
                    // A block that touches any fixed-unassigned day is skipped before anything
                    // changes.
                    bool locked = false;
                    for (int i = 0; i < para_BlockSize; i++)
                    {
                        if (para_schedule.Person.FixedUnassigned[day + i])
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
                    ConsoleWriter.WriteLine("N/1E/1S_M: Swap..D1: BlockSize=" + para_BlockSize.ToString() + " E1=" + para_schedule.Person.Name + " Day=" + day.ToString() + " Evals=" + this.movesTested.ToString() + " Pen=" + roster.GetTotalPenalty().ToString());
                }

                // oldPenalty, oldCost and oldTotalPenalty are taken before the block is cleared.
                // Every trial is judged against oldPenalty, and a block with no kept move restores
                // the other two.
                double oldPenalty = roster.GetTotalPenalty();
                List<int>[] blockE2s = new List<int>[para_BlockSize];
                bool blockE2CountIsGreaterThan1 = false;
                double oldCost = para_schedule.Cost;
                double oldTotalPenalty = roster.totalPenalty;
                bool inactiveShiftFound = false;

                // blockE2s gets the current shift indexes of each assigned block day from
                // AssignedFlags, and null for unassigned days. An inactive shift ends the scan,
                // and the block is skipped before anything is written.
                for (int s = 0; s < blockE2s.Length && !inactiveShiftFound; s++)
                {
                    if (para_schedule.Assignments[day + s] != unassigned)
                    {
                        List<int> clashList = new List<int>(4);
                        int offset = (day + s) * numberShifts;
                        for (int shift = 0; shift < numberShifts; shift++)
                        {
                            if (para_schedule.AssignedFlags[offset + shift])
                            {
                                clashList.Add(shift);
                                if (!roster.problem.GetShiftType(shift).IsActive)
                                {
                                    inactiveShiftFound = true;
                                    break;
                                }
                            }
                        }

                        blockE2s[s] = clashList;
                        // Records whether any day held two or more shifts; the single-shift trials
                        // run only in that case.
                        if (clashList.Count > 1)
                        {
                            blockE2CountIsGreaterThan1 = true;
                        }
                    }
                }
                if (inactiveShiftFound)
                    continue;

                //Remove the current assignments of the block
                int[] singleTarget = new int[1];
                // Clears each recorded day and adds each removed shift's rule delta to
                // rulePenalty, so the trials that follow start from an empty block.
                for (int s = 0; s < blockE2s.Length; s++)
                {
                    List<int> clashList = blockE2s[s];
                    if (clashList != null)
                    {
                        for (int l = 0; l < clashList.Count; l++)
                        {
                            singleTarget[0] = clashList[l];
                            roster.ClearAssignments(para_schedule, day + s, 1);
                            roster.rulePenalty += roster.ComputeDelta(singleTarget, day + s, para_schedule, true);
                        }
                    }
                }

                bool moveAccepted = false;
                bool repeatedMove = false;

                //Try each shift group of the employee on the block
                int[][] shiftGroups = para_schedule.Person.Constraints.GroupSets;
                // Each group set is written to every day of the block, one shift at a time, with
                // the rule delta added for each shift. The first group whose Dbl.LT test against
                // oldPenalty passes is kept, and that ends the group loop.
                if (shiftGroups != null)
                {
                    for (int o = 0; o < shiftGroups.Length; o++)
                    {
                        int[] resourceSet = shiftGroups[o];

                        if (feasibility.CanMoveGroup(resourceSet, para_schedule, day, para_BlockSize))
                        {
                            double groupOldCost = para_schedule.Cost;
                            double groupOldTotalPenalty = roster.totalPenalty;

                            for (int k = 0; k < para_BlockSize; k++)
                            {
                                int dayIndex = day + k;
                                for (int l = 0; l < resourceSet.Length; l++)
                                {
                                    singleTarget[0] = resourceSet[l];
                                    roster.ApplyAssignments(para_schedule, singleTarget, dayIndex);
                                    roster.rulePenalty += roster.ComputeDelta(singleTarget, dayIndex, para_schedule, true);
                                }
                            }

                            para_schedule.ApplyWithBudget(oldPenalty, day, day + para_BlockSize - 1, false);

                            //Count this move
                            this.movesTested++;
                            localSearch.EvaluationCount = localSearch.EvaluationCount + 1L;

                            if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), oldPenalty))
                            {
                                movesDone++;
                                this.improvementsByBlockSize[para_BlockSize - 1]++;
                                // ApplyScore with true is called only for kept moves. A kept move
                                // leaves the block as assigned, and the method goes on to the next
                                // start day without restoring.
                                para_schedule.ApplyScore(day, day + para_BlockSize - 1, true);
                                this.lastBestMove_Employee = para_schedule.Order;
                                this.lastBestMove_BlockSize = para_BlockSize;
                                this.lastBestMove_StartDay = day;
                                this.lastBestMove_Target = o;
                                this.lastBestMove_Type = MoveType_Group;
                                moveAccepted = true;
                                break;
                            }

                            //Put the roster back to how it was.
                            for (int k = 0; k < para_BlockSize; k++)
                            {
                                // A rejected group is released shift by shift. Cost and
                                // totalPenalty are then set back to their values from before this
                                // group, so the next group starts from the cleared block.
                                int dayIndex = day + k;
                                for (int l = 0; l < resourceSet.Length; l++)
                                {
                                    singleTarget[0] = resourceSet[l];
                                    roster.ReleaseAssignments(para_schedule, dayIndex, singleTarget);
                                    roster.rulePenalty += roster.ComputeDelta(singleTarget, dayIndex, para_schedule, true);
                                }
                            }
                            para_schedule.Cost = groupOldCost;
                            roster.totalPenalty = groupOldTotalPenalty;

                            //Same move as the last improving one, so the search has come round again
                            if ((this.lastBestMove_StartDay == day) && (this.lastBestMove_Employee == para_schedule.Order) && (this.lastBestMove_Target == o) && (this.lastBestMove_BlockSize == para_BlockSize) && (this.lastBestMove_Type == MoveType_Group))
                            {
                                this.didAnImprovingMove = true;
                                repeatedMove = true;
                                break;
                            }
                        }
                    }
                }

                //Try a single shift on all days of the block
                if (!moveAccepted && !repeatedMove && blockE2CountIsGreaterThan1)
                {
                    // Targets run from 0 to unassigned inclusive. The value unassigned writes
                    // nothing, so that trial scores the block left empty.
                    for (int target = 0; target <= unassigned; target++)
                    {
                        if (feasibility.CanMoveOne(para_schedule, target, day, para_BlockSize))
                        {
                            for (int i = 0; i < para_BlockSize; i++)
                            {
                                targets[i] = target;
                            }

                            if (target != unassigned)
                            {
                                // targets holds the same shift for every block day and is written
                                // from day onward, one entry per day.
                                roster.ApplyAssignments(para_schedule, targets, day);
                                roster.rulePenalty += roster.ComputeDelta(targets, day, para_schedule, true);
                            }

                            // Single-shift trials are scored with ApplyScore(false), not with
                            // ApplyWithBudget.
                            para_schedule.ApplyScore(day, day + para_BlockSize - 1, false);

                            //Count this move
                            this.movesTested++;
                            localSearch.EvaluationCount = localSearch.EvaluationCount + 1L;

                            if (ELTERO.NRP.Core.Dbl.LT(roster.GetTotalPenalty(), oldPenalty))
                            {
                                movesDone++;
                                this.improvementsByBlockSize[para_BlockSize - 1]++;
                                para_schedule.ApplyScore(day, day + para_BlockSize - 1, true);
                                this.lastBestMove_Employee = para_schedule.Order;
                                this.lastBestMove_BlockSize = para_BlockSize;
                                this.lastBestMove_StartDay = day;
                                this.lastBestMove_Target = target;
                                this.lastBestMove_Type = MoveType_Single;
                                moveAccepted = true;
                                break;
                            }

                            // Rejecting this move and resetting the state of the roster
                            if (target != unassigned)
                            {
                                // The unassigned target wrote nothing, so only the other targets
                                // are released here.
                                roster.ReleaseAssignments(para_schedule, day, targets);
                                roster.rulePenalty += roster.ComputeDelta(targets, day, para_schedule, true);
                            }

                            if ((this.lastBestMove_StartDay == day) && (this.lastBestMove_Employee == para_schedule.Order) && (this.lastBestMove_Target == target) && (this.lastBestMove_BlockSize == para_BlockSize) && (this.lastBestMove_Type == MoveType_Single))
                            {
                                this.didAnImprovingMove = true;
                                break;
                            }
                        }
                    }
                }

                // A kept move leaves the block changed and skips both the restore below and the
                // stop check for this start day.
                if (moveAccepted)
                    continue;

                //set the roster back to what it was before the moves
                for (int s = 0; s < blockE2s.Length; s++)
                {
                    List<int> clashList = blockE2s[s];

                    if (clashList != null)
                    {
                        for (int l = 0; l < clashList.Count; l++)
                        {
                            singleTarget[0] = clashList[l];
                            roster.ApplyAssignments(para_schedule, singleTarget, day + s);
                            roster.rulePenalty += roster.ComputeDelta(singleTarget, day + s, para_schedule, true);
                        }
                    }
                }
                // After the recorded shifts are written back, Cost and totalPenalty are set to the
                // values saved before the block was cleared, undoing whatever the trials left in
                // them.
                para_schedule.Cost = oldCost;
                roster.totalPenalty = oldTotalPenalty;

                // Stops the sweep early once a repeated move has been seen, searchComplete is set,
                // the time limit has passed, or stopCheck is active or matches.
                if (this.didAnImprovingMove || this.searchComplete || (this.useTimeLimit && System.DateTime.UtcNow > this.stopTime) || ((this.stopCheck != null) && (this.stopCheck.Active || this.stopCheck.Matches())))
                {
                    return movesDone;
                }
            }

            return movesDone;
        }
    }
}
