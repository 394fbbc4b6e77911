/*
 * Precomputes from the calendar which employees have any fixed day and which shift types are
 * active, and answers whether shifts may be placed on an employee's run of days. The swap
 * optimizers read employeeHasLockedDays to skip their per-day fixed checks for employees without
 * fixed days. CanMoveOne and CanMoveGroup combine shift activity, CanWorkDay and fixed shifts into
 * a single yes or no.
 */
using System.Collections.Generic;

namespace Rostering
{
    class SwapFeasibilityChecker
    {
        /// <summary>
        /// Indexed by EmployeeIndex; true when any of that employee's FixedDays is set.
        /// </summary>
        internal bool[] employeeHasLockedDays;
        /// <summary>
        /// True if any employee has combination rules.
        /// </summary>
        internal bool anyEmployeeFlagged;
        /// <summary>
        /// Indices of the active shift types, in ascending order.
        /// </summary>
        internal int[] editableDayIndices;
        /// <summary>
        /// Indexed by shift type, with one extra last slot that is always true; false for inactive
        /// shift types.
        /// </summary>
        internal bool[] dayIsEditable;
        /// <summary>
        /// True if at least one shift type is inactive, so callers can skip the activity test
        /// otherwise.
        /// </summary>
        internal bool hasNonEditableDays;
        internal SwapFeasibilityChecker(Calendar calendar)
        {
            employeeHasLockedDays = new bool[calendar.EmployeeCount()];
            for (int index = 0; index < calendar.EmployeeCount(); index++)
            {
                Employee employee = calendar.GetEmployee(index);
                for (int day = 0; day < employee.FixedDays.Length; day++)
                {
                    if (employee.FixedDays[day])
                    {
                        employeeHasLockedDays[employee.EmployeeIndex] = true;
                        break;
                    }
                }
            }
            dayIsEditable = new bool[calendar.ShiftTypeCount() + 1];
            dayIsEditable[calendar.ShiftTypeCount()] = true;
            hasNonEditableDays = false;
            for (int shift = 0; shift < calendar.ShiftTypeCount(); shift++)
            {
                if (!calendar.GetShiftType(shift).IsActive)
                {
                    hasNonEditableDays = true;
                    dayIsEditable[shift] = false;
                }
                else
                {
                    dayIsEditable[shift] = true;
                }
            }
            anyEmployeeFlagged = false;
            for (int index = 0; index < calendar.EmployeeCount(); index++)
            {
                if (calendar.GetEmployee(index).HasCombinationRules)
                {
                    anyEmployeeFlagged = true;
                    break;
                }
            }
            List<int> editable = new List<int>();
            for (int shift = 0; shift < calendar.ShiftTypeCount(); shift++)
            {
                if (calendar.GetShiftType(shift).IsActive)
                {
                    editable.Add(shift);
                }
            }
            editableDayIndices = editable.ToArray();
        }
        /// <summary>
        /// Whether one shift may go on every day from startDay for length days. A shift the person
        /// cannot work is still allowed if it is fixed on each of those days. On any fixed day that
        /// is not fixed-unassigned, no other shift may be fixed. With shiftCount 3 and startDay 4,
        /// day 4's flags start at index 12 and day 5's at 15.
        /// </summary>
        internal bool CanMoveOne(EmployeeSchedule schedule, int shift, int startDay, int length)
        {
            Roster roster = schedule.Context;
            int shiftCount = roster.problem.ShiftTypeCount();
            // The unassigned marker is exempt from the activity test.
            if (hasNonEditableDays && shift != roster.unassignedShift && !roster.problem.GetShiftType(shift).IsActive)
            {
                return false;
            }
            if (!schedule.Person.CanWorkDay(shift))
            {
                for (int offset = 0; offset < length; offset++)
                {
                    int baseIndex = (startDay + offset) * shiftCount;
                    if (!schedule.Person.FixedShifts[baseIndex + shift])
                    {
                        return false;
                    }
                }
            }
            if (employeeHasLockedDays[schedule.Person.EmployeeIndex])
            {
                for (int offset = 0; offset < length; offset++)
                {
                    if (schedule.Person.FixedDays[startDay + offset] && !schedule.Person.FixedUnassigned[startDay + offset])
                    {
                        int baseIndex = (startDay + offset) * shiftCount;
                        for (int other = 0; other < shiftCount; other++)
                        {
                            if (schedule.Person.FixedShifts[baseIndex + other] && other != shift)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Group form of CanMoveOne: every shift must be active and workable, or fixed on each day.
        /// Every shift fixed on a fixed, not fixed-unassigned day must be in the group. No shift in
        /// the array is exempt from the activity test.
        /// </summary>
        internal bool CanMoveGroup(int[] shifts, EmployeeSchedule schedule, int startDay, int length)
        {
            int shiftCount = schedule.Context.problem.ShiftTypeCount();
            if (hasNonEditableDays)
            {
                for (int index = 0; index < shifts.Length; index++)
                {
                    int shift = shifts[index];
                    if (!schedule.Context.problem.GetShiftType(shift).IsActive)
                    {
                        return false;
                    }
                }
            }
            for (int index = 0; index < shifts.Length; index++)
            {
                int shift = shifts[index];
                if (!schedule.Person.CanWorkDay(shift))
                {
                    for (int offset = 0; offset < length; offset++)
                    {
                        int baseIndex = (startDay + offset) * shiftCount;
                        if (!schedule.Person.FixedShifts[baseIndex + shift])
                        {
                            return false;
                        }
                    }
                }
            }
            if (employeeHasLockedDays[schedule.Person.EmployeeIndex])
            {
                for (int offset = 0; offset < length; offset++)
                {
                    if (schedule.Person.FixedDays[startDay + offset] && !schedule.Person.FixedUnassigned[startDay + offset])
                    {
                        int baseIndex = (startDay + offset) * shiftCount;
                        for (int other = 0; other < shiftCount; other++)
                        {
                            if (schedule.Person.FixedShifts[baseIndex + other] && !ContainsDayArray(shifts, other))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Linear membership test over the array.
        /// </summary>
        internal static bool ContainsDayArray(int[] values, int value)
        {
            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] == value)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Linear membership test; a null list, which the optimizers use for an unassigned day,
        /// contains nothing.
        /// </summary>
        internal static bool ContainsDayList(List<int> values, int value)
        {
            if (values == null)
            {
                return false;
            }
            for (int index = 0; index < values.Count; index++)
            {
                if (values[index] == value)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
