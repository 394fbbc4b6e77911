namespace App.Rules
{
    using System;
    using Scheduling;

    /// <summary>
    /// A weighted limit: its weight, cost function and label, and the penalty for a deviation.
    /// </summary>
    internal class ConstraintResultBase
    {
        internal double Weight;

        internal TaskCategory Function;

        internal string Label;

        /// <summary>
        /// Linear gives weight × deviation, Quadratic weight × deviation², Constant the weight for
        /// any positive deviation.
        /// </summary>
        internal double ComputePenalty(double deviation)
        {
            switch (Function)
            {
                case TaskCategory.Warning:
                    return Weight * deviation * deviation;
                case TaskCategory.Highlight:
                    return deviation > 0 ? Weight : 0;
                default:
                    return Weight * deviation;
            }
        }
    }
}
