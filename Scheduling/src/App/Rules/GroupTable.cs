 /*
  * Groups workload rules that share the same first day, last day, measure, ByShiftEnd flag and
  * resource index, and allocates per-group accumulators. The constructor first builds the group
  * list, then sizes Totals, Counts, Weights and Buckets to the final group count, so each array is
  * indexed by group position. ResetValues zeroes those accumulators in place without reallocating
  * them, so one table can be reused across evaluations.
  */
 namespace App.Rules {

    internal class GroupTable {
        internal double[] Totals;
        internal int[] Counts;
        internal double[] Weights;
        internal double[][] Buckets;
        internal Constraints.WorkloadConstraint.WorkloadGroup[] Groups;

        /// <summary>
        /// rules must be non-null; an empty array yields zero groups and empty accumulator arrays.
        /// </summary>
        internal GroupTable(Scheduling.WorkloadRule[] rules) {
            Groups = new Constraints.WorkloadConstraint.WorkloadGroup[0];
            int groupCount;
            for (int ruleIndex = 0; ruleIndex < rules.Length; ruleIndex++) {
                // The group receives the result of Clone, not the caller's array element.
                Scheduling.WorkloadRule rule = rules[ruleIndex].Clone();
                Constraints.WorkloadConstraint.WorkloadGroup group = FindGroup(rule.FirstDay, rule.LastDay, rule.Measure, rule.ByShiftEnd, rule.ResourceIndex);
                if (group == null) {
                    // Groups.Length at creation is passed as the group's index, which matches the
                    // position AddGroup then gives it.
                    group = new Constraints.WorkloadConstraint.WorkloadGroup(rule.FirstDay, rule.LastDay, rule.Measure, Groups.Length, rule.ByShiftEnd, rule.ResourceIndex);
                    AddGroup(group);
                }

                group.AddRule(rule);
            }

            groupCount = Groups.Length;
            Totals = new double[groupCount];
            Counts = new int[groupCount];
            Weights = new double[groupCount];
            Buckets = new double[groupCount][];
            for (int groupIndex = 0; groupIndex < groupCount; groupIndex++) {
                Constraints.WorkloadConstraint.WorkloadGroup current = Groups[groupIndex];
                // One bucket per day in the inclusive range, e.g. FirstDay 3 and LastDay 9 give 7
                // entries.
                Buckets[groupIndex] = new double[current.LastDay - current.FirstDay + 1];
            }
        }

        private void AddGroup(Constraints.WorkloadConstraint.WorkloadGroup group) {
            // Grows the array by one slot per new group, keeping earlier groups at their
            // positions.
            System.Array.Resize<Constraints.WorkloadConstraint.WorkloadGroup>(ref Groups, Groups.Length + 1);
            Groups[Groups.Length - 1] = group;
        }

        /// <summary>
        /// Linear scan that returns the first group whose five keys all equal the arguments, or
        /// null when none does.
        /// </summary>
        private Constraints.WorkloadConstraint.WorkloadGroup FindGroup(int firstDay, int lastDay, Scheduling.WorkloadRule.WorkloadMeasure measure, bool extendsToNextDay, int resourceIndex) {
            for (int groupIndex = 0; groupIndex < Groups.Length; groupIndex++) {
                Constraints.WorkloadConstraint.WorkloadGroup current = Groups[groupIndex];
                if (current.FirstDay == firstDay && current.LastDay == lastDay && current.Measure == measure && current.ExtendsToNextDay == extendsToNextDay && current.ResourceIndex == resourceIndex) {
                    return current;
                }
            }

            return null;
        }

        internal void ResetValues() {
            for (int i = 0; i < Totals.Length; i++) {
                Totals[i] = 0d;
            }

            for (int i = 0; i < Counts.Length; i++) {
                Counts[i] = 0;
            }

            for (int i = 0; i < Weights.Length; i++) {
                Weights[i] = 0d;
            }

            for (int i = 0; i < Buckets.Length; i++) {
                for (int j = 0; j < Buckets[i].Length; j++) {
                    Buckets[i][j] = 0d;
                }
            }
        }
    }
}
