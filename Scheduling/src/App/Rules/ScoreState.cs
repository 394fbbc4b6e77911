/*
 * Holds one employee's work-time scoring state: per-day costs and hard-violation counts, their
 * running totals, and private copies of the per-day length constraints that the work-time
 * constraint reads while evaluating.
 */
namespace App.Rules
{
    class ScoreState
    {
        internal double[] DayCosts;
        internal int[] DayCounts;
        internal double TotalCost;
        internal int TotalCount;
        internal Scheduling.LengthConstraint[][] Constraints;

        internal ScoreState(Scheduling.LengthConstraint[][] constraints)
        {
            var numberOfEmployees = constraints.Length;
            this.DayCosts = new double[numberOfEmployees];
            this.DayCounts = new int[numberOfEmployees];

            this.TotalCost = 0.0;
            this.TotalCount = 0;

            // Each non-null inner array is rebuilt with cloned constraints, so this state never
            // shares LengthConstraint objects with the caller; null days stay null and are skipped
            // during evaluation.
            this.Constraints = new Scheduling.LengthConstraint[numberOfEmployees][];
            for (var i = 0; i < constraints.Length; i++)
            {
                Scheduling.LengthConstraint[] items = constraints[i];
                if (items != null)
                {
                    this.Constraints[i] = new Scheduling.LengthConstraint[items.Length];
                    for (int p = 0; p < items.Length; p++)
                    {
                        this.Constraints[i][p] = items[p].Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the costs and counts but keeps the cloned constraints.
        /// </summary>
        internal void Reset()
        {
            for (var i = 0; i < this.DayCosts.Length; i++)
            {
                this.DayCosts[i] = 0.0;
            }
            for (var i = 0; i < this.DayCounts.Length; i++)
            {
                this.DayCounts[i] = 0;
            }
            this.TotalCost = 0.0;
            this.TotalCount = 0;
        }
    }
}
