/*
 * Tracks which multi-period rest rules are flagged on which days for one employee: a rule-by-day
 * flag grid plus a running count of set flags, which incremental evaluation adjusts and
 * ClearViolations resets together.
 */
using NORRELIX.ScheduleSolver.Core;
using Scheduling;

namespace App.Rules
{
    internal class ViolationState
    {
        internal bool[,] ViolationGrid;
        internal int ViolationCount;

        /// <summary>
        /// Only the length of periods is used, to size the grid's first dimension.
        /// </summary>
        internal ViolationState(SchedulingPeriod period, MinRestTimeMultiPeriodParams[] periods)
        {
            ViolationGrid = new bool[periods.Length, period.DayCount];
            ViolationCount = 0;
        }

        internal void ClearViolations()
        {
            for (int i = 0; i < ViolationGrid.GetLength(0); i++)
            {
                for (int j = 0; j < ViolationGrid.GetLength(1); j++)
                {
                    ViolationGrid[i, j] = false;
                }
            }

            ViolationCount = 0;
        }
    }
}
