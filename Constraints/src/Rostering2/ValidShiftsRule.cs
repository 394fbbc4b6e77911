/*
 * Describes which shift types an employee may take, and contributes nothing to scoring. All
 * penalty paths return 0, ViolationCount is 0 and CollectViolations returns null, so this rule
 * affects only the HTML report, which lists the allowed shift types by display name.
 */
namespace Rostering2 {
    using System.Text;

    internal class ValidShiftsRule : ConstraintBase {
        [System.Runtime.CompilerServices.SpecialName]
        internal override string DisplayName() {
            return "ValidShifts";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Name() {
            return "ValidShifts";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Category() {
            return "Other";
        }

        internal ValidShiftsRule() {
        }

        internal override int ViolationCount(Rostering.EmployeeSchedule schedule) {
            return 0;
        }

        internal override string RenderHtml(Rostering.EmployeeSchedule schedule) {
            StringBuilder stringBuilder = new StringBuilder();
            // Without an active filter every shift type is allowed, so a fixed sentence is written
            // instead of a list.
            if (!schedule.Person.Constraints.FilterActive) {
                stringBuilder.Append("<p>Employee can be assigned any shift types</p>");
            } else {
                stringBuilder.Append("<p>Valid shifts: ");
                bool first = true;

                // The loop stops before the last entry of Allowed, so that entry is never listed.
                // Shift types are printed in index order, and the first flag keeps a comma from
                // appearing before the first name.
                for (int shift = 0; shift < schedule.Person.Constraints.Allowed.Length - 1; ++shift) {
                    if (schedule.Person.Constraints.Allowed[shift]) {
                        Rostering.ShiftType shiftType = schedule.Context.problem.GetShiftType(shift);
                        if (!first) {
                            stringBuilder.Append(", ");
                        }

                        stringBuilder.Append(shiftType.DisplayName);
                        first = false;
                    }
                }

                stringBuilder.Append("</p>");
            }

            return stringBuilder.ToString();
        }

        internal override double Penalty(Rostering.EmployeeSchedule schedule) {
            return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount - 1, true);
        }

        internal override double PenaltyForRange(Rostering.EmployeeSchedule schedule, int firstDay, int lastDay, bool update) {
            return this.PenaltyUpTo(schedule, firstDay, lastDay, update, false, 0.0D);
        }

        /// <summary>
        /// Every range and mode yields zero, so stopEarly and limit have no effect.
        /// </summary>
        internal override double PenaltyUpTo(Rostering.EmployeeSchedule schedule, int firstDay, int lastDay, bool update, bool stopEarly, double limit) {
            return 0.0D;
        }

        internal override string CollectViolations(Rostering.EmployeeSchedule schedule, bool collect) {
            return null;
        }
    }
}
