namespace App.Rules
{
    /// <summary>
    /// The per-day and total penalties of the shift type on and off requests.
    /// </summary>
    class CostAccumulator
    {
        /// <summary>
        /// Indexed by day; TotalPenalty is kept equal to the sum of these values by EvaluateRange
        /// when it commits.
        /// </summary>
        internal double[] DayPenalties;

        internal double TotalPenalty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CostAccumulator"/> class.
        /// </summary>
        /// <param name="period">
        /// The scheduling period.
        /// </param>
        internal CostAccumulator(Scheduling.SchedulingPeriod period)
        {
            this.DayPenalties = new double[period.DayCount];

            this.TotalPenalty = 0;
        }

        internal void Reset()
        {
            this.TotalPenalty = 0;

            for (var i = 0; i < this.DayPenalties.Length; i++)
            {
                this.DayPenalties[i] = 0;
            }
        }
    }
}
