/*
 * Per-day penalty cache plus running total for one schedule. OnOffRequestRule updates both by
 * difference, so TotalPenalty must remain the sum of DayPenalties.
 */
using Rostering;

namespace Rostering2 {
    internal class ScoreTracker {
        internal double[] DayPenalties;
        internal double TotalPenalty;

        internal ScoreTracker(Calendar calendar) {
            this.DayPenalties = new double[calendar.DayCount];
            this.TotalPenalty = 0.0D;
        }

        /// <summary>
        /// Zeroes the total and every day together, which keeps the sum invariant that the
        /// difference updates depend on.
        /// </summary>
        internal void Reset() {
            this.TotalPenalty = 0.0D;

            for (int day = 0; day < this.DayPenalties.Length; ++day) {
                this.DayPenalties[day] = 0.0D;
            }
        }
    }
}
