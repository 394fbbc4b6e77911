/*
 * Holds report rows that pair a day with up to two employees and their task chains, and turns
 * those chains into text. ScheduleData is a plain container of current and archived sections and
 * constraint sets plus the rows. Each list is created empty, so callers can add to it without a
 * null check.
 */
namespace Scheduling {
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class ScheduleRow {
        private int day;
        private Employee firstEmployee;
        private List<TaskChain> firstChains;
        private Employee secondEmployee;
        private List<TaskChain> secondChains;

        internal ScheduleRow(int day, Employee firstEmployee, List<TaskChain> firstChains, Employee secondEmployee, List<TaskChain> secondChains) {
            this.day = day;
            this.firstEmployee = firstEmployee;
            this.firstChains = firstChains;
            this.secondEmployee = secondEmployee;
            this.secondChains = secondChains;
        }

        /// <summary>
        /// A side counts as present when its chain list is non-null, even if that list is empty.
        /// </summary>
        internal bool HasFirst() {
            return firstChains != null;
        }

        internal bool HasSecond() {
            return secondChains != null;
        }

        /// <summary>
        /// Uses only the first employee, so firstEmployee must be set.
        /// </summary>
        internal String FirstName() {
            return firstEmployee.Definition.Name;
        }

        internal DateTime FirstDate() {
            return firstEmployee.Solution.Problem.GetDate(day);
        }

        internal int GetPosition() {
            return day;
        }

        internal String FirstDetails() {
            return FormatChains(firstChains);
        }

        internal String SecondDetails() {
            return FormatChains(secondChains);
        }

        /// <summary>
        /// Chains are separated by a tab and tasks within a chain by two spaces, so chains [A, B]
        /// and [C] give "A  B\tC". Null or empty input gives an empty string.
        /// </summary>
        private String FormatChains(List<TaskChain> chains) {
            if (chains == null || chains.Count == 0) {
                return String.Empty;
            }

            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < chains.Count; index++) {
                TaskChain chain = chains[index];
                if (index > 0) {
                    builder.Append("\t");
                }

                int count = 0;
                foreach (TimeBlock task in chain.Tasks) {
                    // The post-increment skips the separator before the first task only.
                    if (count++ > 0) {
                        builder.Append("  ");
                    }

                    builder.Append(task.GetDisplayName());
                }
            }
            return builder.ToString();
        }
    }

    internal class ScheduleData {
        internal List<SectionRecord> Sections = new List<SectionRecord>();
        internal List<SectionRecord> ArchivedSections = new List<SectionRecord>();
        internal List<ConstraintSet> Groups = new List<ConstraintSet>();
        internal List<ConstraintSet> ArchivedGroups = new List<ConstraintSet>();
        internal List<ScheduleRow> Rows = new List<ScheduleRow>();
    }
}
