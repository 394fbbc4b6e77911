/*
 * Keeps one employee's latest result for each rest-period rule in three parallel arrays, sized to
 * and indexed like the rule array passed in. Reset zeroes every entry of all three together.
 */
using Scheduling;

namespace App.Rules
{
    internal class ConstraintResults
    {
        internal double[] Penalties;
        internal int[] ViolationCounts;
        /// <summary>
        /// Longest rest found, in ticks; set to exactly the required duration when the rule is met.
        /// </summary>
        internal long[] RestTicks;
        internal ConstraintResults(RestPeriodConstraint[] restPeriods)
        {
            Penalties = new double[restPeriods.Length];
            ViolationCounts = new int[restPeriods.Length];
            RestTicks = new long[restPeriods.Length];
        }
        internal void Reset()
        {
            for (int i = 0; i < Penalties.Length; i++)
            {
                Penalties[i] = 0;
                ViolationCounts[i] = 0;
                RestTicks[i] = 0;
            }
        }
    }
}
