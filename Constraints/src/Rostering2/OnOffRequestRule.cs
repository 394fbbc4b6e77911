/*
 * Scores an employee's day-on/day-off, shift-on/shift-off and shift-group requests. The
 * constructor folds every request into a day-by-assignment cost table, so in the usual
 * one-shift-per-day case a day's cost is a single lookup. PenaltyForRange works by difference
 * against the per-day values and the running total kept in the schedule's ScoreTracker. When the
 * person has combination rules and a day holds more than one shift, that day is costed from the
 * raw request arrays instead. CollectViolations rebuilds each unmet request as an XML Violation
 * line.
 */
namespace Rostering2 {
    using System;
    using System.Text;
    using ELTERO.NRP.Core;
    using Rostering;
    using Constraints;

    internal class OnOffRequestRule : ConstraintBase {
        /// <summary>
        /// Penalties[day][a] is the cost of assignment a on that day. Columns 0..shiftCount-1 are
        /// shift types, and the extra column shiftCount collects costs that apply when no shift is
        /// worked (day-on, shift-on and group requests).
        /// </summary>
        internal double[][] Penalties;

        [System.Runtime.CompilerServices.SpecialName]
        internal override string DisplayName() {
            return "Requested days and shifts on and off";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Name() {
            return "Requests";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Category() {
            return "Requests";
        }

        internal OnOffRequestRule(Employee employee) {
            int dayCount = employee.Calendar.DayCount;
            int shiftCount = employee.Calendar.ShiftTypeCount();
            this.Penalties = new double[dayCount][];

            for (int day = 0; day < this.Penalties.Length; day++) {
                // The extra column is needed because PenaltyForRange indexes with Assignments[day]
                // directly, so that value may equal shiftCount.
                this.Penalties[day] = new double[shiftCount + 1];
            }

            // Each kind of request adds into the same table, so costs from different requests on
            // the same cell accumulate. The order of these calls does not change the result.
            if (employee.TargetTotals != null) {
                this.AddDayOffRequests(employee);
            }

            if (employee.MinTotals != null) {
                this.AddDayOnRequests(employee);
            }

            if (employee.TargetDays != null) {
                this.AddShiftOffRequests(employee);
            }

            if (employee.MinDays != null) {
                this.AddShiftOnRequests(employee);
            }

            if (employee.Shifts != null && employee.Shifts.Length != 0) {
                this.AddShiftGroupRequests(employee);
            }
        }

        /// <summary>
        /// For each request, every shift type outside the group and the off column get the request
        /// weight, and shifts inside the group get nothing. Two requests on the same day therefore
        /// stack on the shifts that fall outside either group.
        /// </summary>
        private void AddShiftGroupRequests(Employee employee) {
            int shiftCount = employee.Calendar.ShiftTypeCount();

            for (int request = 0; request < employee.Shifts.Length; request++) {
                ShiftGroup group = employee.Shifts[request].Shift;
                int day = employee.Shifts[request].Slot;
                double weight = employee.Shifts[request].Weight;

                // Slot is used directly as the day row, so it must lie within 0..DayCount-1.
                for (int shift = 0; shift < shiftCount; shift++) {
                    ShiftType shiftType = employee.Calendar.GetShiftType(shift);
                    if (!group.ContainsShift(shiftType)) {
                        this.Penalties[day][shift] += weight;
                    }
                }

                this.Penalties[day][shiftCount] += weight;
            }
        }

        /// <summary>
        /// Shift-on requests for a day are costed together. Working one requested shift leaves the
        /// other requests on that day unmet, and being off leaves all of them unmet.
        /// </summary>
        private void AddShiftOnRequests(Employee employee) {
            int dayCount = employee.Calendar.DayCount;
            int shiftCount = employee.Calendar.ShiftTypeCount();

            for (int day = 0; day < dayCount; day++) {
                // Example: requests A=2 and B=3 on one day give requestTotal 5, so the off column
                // gets +5, A gets +3, B gets +2 and every other shift gets +5.
                double requestTotal = 0.0D;

                for (int shift = 0; shift < shiftCount; shift++) {
                    // MinDays and TargetDays are flat day-major arrays of DayCount*shiftCount
                    // entries.
                    int cell = day * shiftCount + shift;
                    if (employee.MinDays != null && ELTERO.NRP.Core.Dbl.NE(employee.MinDays[cell], 0.0D)) {
                        requestTotal += employee.MinDays[cell];
                    }
                }

                this.Penalties[day][shiftCount] += requestTotal;

                for (int shift = 0; shift < shiftCount; shift++) {
                    int cell = day * shiftCount + shift;
                    if (employee.MinDays != null && ELTERO.NRP.Core.Dbl.NE(employee.MinDays[cell], 0.0D)) {
                        this.Penalties[day][shift] += requestTotal - employee.MinDays[cell];
                    } else {
                        this.Penalties[day][shift] += requestTotal;
                    }
                }
            }
        }

        /// <summary>
        /// A shift-off request costs its weight only in that shift's own cell. Entries that Dbl.NE
        /// reports equal to zero are skipped here and in the other builders.
        /// </summary>
        private void AddShiftOffRequests(Employee employee) {
            int dayCount = employee.Calendar.DayCount;
            int shiftCount = employee.Calendar.ShiftTypeCount();
            if (employee.TargetDays != null) {
                for (int day = 0; day < dayCount; day++) {
                    for (int shift = 0; shift < shiftCount; shift++) {
                        int cell = day * shiftCount + shift;
                        if (ELTERO.NRP.Core.Dbl.NE(employee.TargetDays[cell], 0.0D)) {
                            this.Penalties[day][shift] += employee.TargetDays[cell];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A day-on request is broken only by being off, so only the off column is charged.
        /// </summary>
        private void AddDayOnRequests(Employee employee) {
            int dayCount = employee.Calendar.DayCount;
            int shiftCount = employee.Calendar.ShiftTypeCount();
            if (employee.MinTotals != null) {
                for (int day = 0; day < dayCount; day++) {
                    if (ELTERO.NRP.Core.Dbl.NE(employee.MinTotals[day], 0.0D)) {
                        this.Penalties[day][shiftCount] += employee.MinTotals[day];
                    }
                }
            }
        }

        /// <summary>
        /// A day-off request is broken by any shift, so its weight goes on every shift column of
        /// that day and the off column stays untouched.
        /// </summary>
        private void AddDayOffRequests(Employee employee) {
            int dayCount = employee.Calendar.DayCount;
            int shiftCount = employee.Calendar.ShiftTypeCount();
            if (employee.TargetTotals != null) {
                for (int day = 0; day < dayCount; day++) {
                    if (ELTERO.NRP.Core.Dbl.NE(employee.TargetTotals[day], 0.0D)) {
                        for (int shift = 0; shift < shiftCount; shift++) {
                            this.Penalties[day][shift] += employee.TargetTotals[day];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This rule reports no countable violations; its cost appears only through the penalty
        /// methods.
        /// </summary>
        internal override int ViolationCount(EmployeeSchedule schedule) {
            return 0;
        }

        internal override string RenderHtml(EmployeeSchedule schedule) {
            return "<p>Requested days and shifts on and off.</p>";
        }

        /// <summary>
        /// Full recomputation over every day, with update=true so the tracker is refreshed.
        /// </summary>
        internal override double Penalty(EmployeeSchedule schedule) {
            return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount - 1, true);
        }

        /// <summary>
        /// stopEarly and limit are ignored; the whole range is always evaluated.
        /// </summary>
        internal override double PenaltyUpTo(EmployeeSchedule schedule, int firstDay, int lastDay, bool update, bool stopEarly, double limit) {
            return this.PenaltyForRange(schedule, firstDay, lastDay, update);
        }

        /// <summary>
        /// Returns the new total for the whole schedule, not just for the range. It starts from
        /// tracker.TotalPenalty and, for each day in firstDay..lastDay, swaps the stored day value
        /// for the fresh one. The tracker must already hold consistent per-day values and a total,
        /// as after Reset (all zero) followed by Penalty.
        /// </summary>
        internal override double PenaltyForRange(EmployeeSchedule schedule, int firstDay, int lastDay, bool update) {
            ScoreTracker tracker = schedule.SpanTracker;
            double total;
            int day;
            if (!schedule.Person.HasCombinationRules) {
                total = tracker.TotalPenalty;
                for (day = firstDay; day <= lastDay; ++day) {
                    int assigned = schedule.Assignments[day];
                    double penalty = this.Penalties[day][assigned];
                    // Example: a total of 10, a stored day value of 4 and a new lookup of 1 give
                    // 10 - (4 - 1) = 7.
                    total -= tracker.DayPenalties[day] - penalty;
                    if (update) {
                        tracker.DayPenalties[day] = penalty;
                    }
                }
                // With update=false the tracker is left as it was, so callers can test a change
                // without committing it.
                if (update) {
                    tracker.TotalPenalty = total;
                }
                return total;
            } else {
                int shiftCount = schedule.Context.problem.ShiftTypeCount();
                double rangeTotal = tracker.TotalPenalty;
                for (day = firstDay; day <= lastDay; ++day) {
                    double dayPenalty = 0.0D;
                    // With at most one shift the precomputed table is still valid, so it is
                    // indexed by Assignments[day].
                    if (schedule.CountShiftsOnDay(day) <= 1) {
                        int assigned = schedule.Assignments[day];
                        dayPenalty = this.Penalties[day][assigned];
                    } else {
                        // With several shifts the day is worked, so a day-off request applies once
                        // and a day-on request can never be broken.
                        if (schedule.Person.TargetTotals != null && Dbl.NE(schedule.Person.TargetTotals[day], 0.0D)) {
                            dayPenalty += schedule.Person.TargetTotals[day];
                        }

                        // Each flagged shift that has a shift-off request adds its weight.
                        if (schedule.Person.TargetDays != null) {
                            int offset = day * shiftCount;
                            for (int shift = 0; shift < shiftCount; ++shift) {
                                int cell = offset + shift;
                                if (schedule.AssignedFlags[cell] && Dbl.NE(schedule.Person.TargetDays[cell], 0.0D)) {
                                    dayPenalty += schedule.Person.TargetDays[cell];
                                }
                            }
                        }

                        // Each requested shift that is not flagged adds its weight, independent of
                        // the other requests on the day.
                        if (schedule.Person.MinDays != null) {
                            int offset = day * shiftCount;
                            for (int shift = 0; shift < shiftCount; ++shift) {
                                int cell = offset + shift;
                                if (!schedule.AssignedFlags[cell] && Dbl.NE(schedule.Person.MinDays[cell], 0.0D)) {
                                    dayPenalty += schedule.Person.MinDays[cell];
                                }
                            }
                        }

                        // Group requests come from ShiftsByDay here, not from Shifts as in the
                        // constructor. A request is met as soon as any shift type in the group is
                        // flagged.
                        if (schedule.Person.ShiftsByDay != null && schedule.Person.ShiftsByDay[day] != null) {
                            for (int request = 0; request < schedule.Person.ShiftsByDay[day].Length; ++request) {
                                ShiftWeight shiftWeight = schedule.Person.ShiftsByDay[day][request];
                                int offset = day * shiftCount;
                                bool worked = false;
                                for (int member = 0; member < shiftWeight.Shift.ShiftTypes.Length && !worked; ++member) {
                                    int index = shiftWeight.Shift.ShiftTypes[member].Index;
                                    if (schedule.AssignedFlags[offset + index]) {
                                        worked = true;
                                    }
                                }

                                if (!worked) {
                                    dayPenalty += shiftWeight.Weight;
                                }
                            }
                        }
                    }
                    // Same bookkeeping as the single-shift branch: new total = old total - (stored
                    // day value - fresh day value).
                    rangeTotal -= tracker.DayPenalties[day] - dayPenalty;
                    if (update) {
                        tracker.DayPenalties[day] = dayPenalty;
                    }
                }
                if (update) {
                    tracker.TotalPenalty = rangeTotal;
                }

                return rangeTotal;
            }
        }

        /// <summary>
        /// Returns null when collect is false. Otherwise it emits one XML Violation line per unmet
        /// request, in day order and then group requests, with Cell set to the day index and ID set
        /// to the shift code or group id.
        /// </summary>
        internal override string CollectViolations(EmployeeSchedule schedule, bool collect) {
            if (!collect) {
                return null;
            } else {
                int shiftCount = schedule.Context.problem.ShiftTypeCount();
                // unassignedShift is the Assignments value that means the day is off.
                int offIndex = schedule.Context.unassignedShift;
                int dayCount = schedule.Person.Calendar.DayCount;
                StringBuilder stringBuilder = new StringBuilder();

                for (int day = 0; day < dayCount; ++day) {
                    double penalty;
                    // A day-off request is broken by any assignment, and a day-on request by being
                    // off. Both leave ID empty.
                    if (schedule.Person.TargetTotals != null && Dbl.NE(schedule.Person.TargetTotals[day], 0.0D) && schedule.Assignments[day] != offIndex) {
                        penalty = schedule.Person.TargetTotals[day];
                        stringBuilder.AppendLine("<Violation><ID></ID><Label>CellOff</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
                    }

                    if (schedule.Person.MinTotals != null && Dbl.NE(schedule.Person.MinTotals[day], 0.0D) && schedule.Assignments[day] == offIndex) {
                        penalty = schedule.Person.MinTotals[day];
                        stringBuilder.AppendLine("<Violation><ID></ID><Label>CellOn</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
                    }

                    // In single-shift mode only the assigned shift's cell is checked. With
                    // combination rules every flagged shift on the day can yield its own ShiftOff
                    // line.
                    if (schedule.Person.TargetDays != null && schedule.Assignments[day] != offIndex) {
                        if (!schedule.Person.HasCombinationRules) {
                            int assigned = schedule.Assignments[day];
                            int cell = day * shiftCount + assigned;
                            if (Dbl.NE(schedule.Person.TargetDays[cell], 0.0D)) {
                                penalty = schedule.Person.TargetDays[cell];
                                string id = schedule.Context.problem.GetShiftType(assigned).Code;
                                stringBuilder.AppendLine("<Violation><ID>" + id + "</ID><Label>ShiftOff</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
                            }
                        } else {
                            int offset = day * shiftCount;
                            for (int shift = 0; shift < shiftCount; ++shift) {
                                int cell = offset + shift;
                                if (schedule.AssignedFlags[cell] && Dbl.NE(schedule.Person.TargetDays[cell], 0.0D)) {
                                    penalty = schedule.Person.TargetDays[cell];
                                    string id = schedule.Context.problem.GetShiftType(shift).Code;
                                    stringBuilder.AppendLine("<Violation><ID>" + id + "</ID><Label>ShiftOff</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
                                }
                            }
                        }
                    }

                    // A shift-on request is broken when the day is off, when the single assignment
                    // is a different shift, or, with combination rules, when its flag is not set.
                    if (schedule.Person.MinDays != null) {
                        for (int shift = 0; shift < shiftCount; ++shift) {
                            int cell = day * shiftCount + shift;
                            if (Dbl.NE(schedule.Person.MinDays[cell], 0.0D)) {
                                bool violated = false;
                                if (schedule.Assignments[day] == offIndex) {
                                    violated = true;
                                } else if (!schedule.Person.HasCombinationRules) {
                                    if (schedule.Assignments[day] != shift) {
                                        violated = true;
                                    }
                                } else if (!schedule.AssignedFlags[cell]) {
                                    violated = true;
                                }

                                if (violated) {
                                    penalty = schedule.Person.MinDays[cell];
                                    string id = schedule.Context.problem.GetShiftType(shift).Code;
                                    stringBuilder.AppendLine("<Violation><ID>" + id + "</ID><Label>ShiftOn</Label><Penalty>" + Calendar.Format(penalty) + "</Penalty><Cell>" + day + "</Cell></Violation>");
                                }
                            }
                        }
                    }
                }

                // A group request in single-shift mode is broken when the day is off or its one
                // shift is outside the group. With combination rules it is broken when no group
                // member is flagged; an off day leaves worked false.
                if (schedule.Person.Shifts != null) {
                    for (int request = 0; request < schedule.Person.Shifts.Length; ++request) {
                        ShiftGroup group = schedule.Person.Shifts[request].Shift;
                        int day = schedule.Person.Shifts[request].Slot;
                        string entry;
                        double weight;
                        if (!schedule.Person.HasCombinationRules) {
                            if (schedule.Assignments[day] == offIndex || !group.ContainsShiftIndex(schedule.Assignments[day])) {
                                weight = schedule.Person.Shifts[request].Weight;
                                entry = "<Violation><ID>" + group.Id + "</ID><Label>ShiftGroupOn</Label><Penalty>" + Calendar.Format(weight) + "</Penalty><Cell>" + day + "</Cell></Violation>";
                                stringBuilder.AppendLine(entry);
                            }
                        } else {
                            bool worked = false;
                            if (schedule.Assignments[day] != offIndex) {
                                int offset = day * shiftCount;
                                for (int member = 0; member < group.ShiftTypes.Length && !worked; ++member) {
                                    int index = group.ShiftTypes[member].Index;
                                    if (schedule.AssignedFlags[offset + index]) {
                                        worked = true;
                                    }
                                }
                            }

                            if (!worked) {
                                weight = schedule.Person.Shifts[request].Weight;
                                entry = "<Violation><ID>" + group.Id + "</ID><Label>ShiftGroupOn</Label><Penalty>" + Calendar.Format(weight) + "</Penalty><Cell>" + day + "</Cell></Violation>";
                                stringBuilder.AppendLine(entry);
                            }
                        }
                    }
                }

                return stringBuilder.ToString();
            }
        }
    }
}
