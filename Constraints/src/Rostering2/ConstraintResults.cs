/*
 * Caches, per entry of a ScheduleModel's RuleList, the last penalty and a flag written by
 * RestBetweenDatesRule.PenaltyUpTo; the flag is read later for counting and reporting.
 */
namespace Rostering2 {
    using Constraints;
    using Rostering;

    internal class ConstraintResults {
        internal double[] Penalties;
        internal bool[] Satisfied;

        internal ConstraintResults(ScheduleModel model) {
            this.Penalties = new double[model.RuleList.Length];
            this.Satisfied = new bool[model.RuleList.Length];
        }

        internal int CountHardViolations(RestConstraint[] rules) {
            int count = 0;

            // PenaltyUpTo stores true in Satisfied[i] when rule i was not met, so this counts
            // unmet hard rules; rules must be at least as long as Satisfied.
            for (int i = 0; i < this.Satisfied.Length; ++i) {
                if (rules[i].IsHard && this.Satisfied[i]) {
                    ++count;
                }
            }

            return count;
        }

        internal void Reset() {
            for (int i = 0; i < this.Penalties.Length; ++i) {
                this.Penalties[i] = 0.0D;
            }

            for (int i = 0; i < this.Satisfied.Length; ++i) {
                this.Satisfied[i] = false;
            }
        }
    }
}
