/*
 * Bundles one instance of each constraint type used for a schedule, plus the label array, lock and
 * validity flags and a description string. It has no behavior of its own beyond exposing these
 * fields and returning the description from ToString.
 */
namespace App.Rules {
    using System;

    internal class ScheduleContext {
        internal Constraints.WorkloadConstraint Groups;
        internal Constraints.WeekendWorkConstraint Rooms;
        internal Scheduling.MinRestInPeriodConstraint Courses;
        internal Scheduling.MinRestTimeMultiPeriodConstraint Periods;
        internal Scheduling.MinRestTimeConstraint Teachers;
        internal Scheduling.ShiftLengthConstraint Subjects;
        internal Constraints.WorkTimeConstraint Sections;
        internal Scheduling.DailyRestConstraint Terms;
        internal Constraints.UseIfNeededConstraint Slots;
        internal Constraints.ShiftStartConstraints Shifts;
        internal Scheduling.ShiftEndConstraints Rules;
        internal Constraints.ShiftStartEndConstraint Blocks;
        internal Scheduling.SequenceConstraintSet Campuses;
        internal Constraints.MultipleShiftsPerDayConstraint Buildings;
        internal readonly string[] Labels;
        internal bool IsLocked;
        internal bool IsValid;

        /// <summary>
        /// Starts empty rather than null, so ToString returns an empty string until something
        /// assigns it.
        /// </summary>
        internal string description = "";

        internal ScheduleContext(string[] labels) {
            Labels = labels;
        }

        public override String ToString() {
            return description;
        }
    }
}
