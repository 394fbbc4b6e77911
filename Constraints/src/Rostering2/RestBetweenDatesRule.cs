/*
 * Checks every RestConstraint in the person's RuleList for a long enough gap between worked shifts
 * inside each rule's time window, and charges soft rules their weight when no such gap exists.
 * PenaltyUpTo evaluates only the rules whose days touch the requested range and reuses cached
 * penalties for the rest. It stores each outcome in the schedule's ConstraintResults, where true
 * in Satisfied means the rule was not met. ViolationCount, RenderHtml and CollectViolations all
 * read that cache, so a penalty pass with update=true has to run before them; CollectViolations
 * runs one itself.
 */
namespace Rostering2 {
    using System;
    using System.Text;
    using Rostering;
    using Constraints;

    internal class RestBetweenDatesRule : ConstraintBase {
        [System.Runtime.CompilerServices.SpecialName]
        internal override string DisplayName() {
            return "RestBetweenDates";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Name() {
            return "RestBetweenDates";
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal override string Category() {
            return "Other";
        }

        internal RestBetweenDatesRule(ScheduleModel model) {
        }

        internal override int ViolationCount(EmployeeSchedule schedule) {
            // Counts hard rules flagged in the cache; the value is only as current as the last
            // PenaltyUpTo run with update=true.
            return schedule.CoverCosts.CountHardViolations(schedule.Person.Constraints.RuleList);
        }

        internal override string RenderHtml(EmployeeSchedule schedule) {
            ScheduleModel model = schedule.Person.Constraints;
            // A person with no rest rules gets an empty string instead of an empty table.
            if (model.RuleList.Length == 0) {
                return "";
            } else {
                ConstraintResults results = schedule.CoverCosts;
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"");
                stringBuilder.Append(">");
                stringBuilder.Append("<tr class=\"cnstHdr\">");
                stringBuilder.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Satisfied</td>");
                stringBuilder.Append("<td style=\"border-width: 1px; border-style: solid; border-color: #E0E0E0; text-align:center\">Constraint</td>");
                stringBuilder.Append("</tr>");

                for (int i = 0; i < model.RuleList.Length; ++i) {
                    RestConstraint rule = model.RuleList[i];
                    stringBuilder.Append("<tr>");
                    // A true cached flag means the rule was not met, so it shows the cross icon.
                    bool violated = results.Satisfied[i];
                    stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\">");
                    if (violated) {
                        stringBuilder.Append("<span class=\"cnstCross\"></span>");
                    } else {
                        stringBuilder.Append("<span class=\"cnstTick\"></span>");
                    }

                    stringBuilder.Append("</td>");
                    stringBuilder.Append("<td class=\"ptrnTblCell\">");
                    // The label line is written only when the label is non-empty.
                    if (rule.Label != null && rule.Label != "") {
                        stringBuilder.Append("<i>" + rule.Label + "</i><br/>");
                    }

                    stringBuilder.AppendLine("<span style=\"\" class=\"\">" + rule.Describe(model.Calendar) + "</span>");
                    // A hard rule adds nothing to the penalty when broken, so only soft rules show
                    // a weight.
                    if (rule.IsHard) {
                        stringBuilder.Append("<br/>[Hard constraint].");
                    } else {
                        stringBuilder.Append("<br/>[Soft constraint, weight=" + Calendar.Format(rule.Weight) + "].<br/>");
                    }

                    stringBuilder.Append("</td>");
                    stringBuilder.Append("</tr>");
                }

                stringBuilder.Append("</table>");
                return stringBuilder.ToString();
            }
        }

        internal override double Penalty(EmployeeSchedule schedule) {
            return this.PenaltyForRange(schedule, 0, schedule.Person.Calendar.DayCount - 1, true);
        }

        internal override double PenaltyForRange(EmployeeSchedule schedule, int firstDay, int lastDay, bool update) {
            return this.PenaltyUpTo(schedule, firstDay, lastDay, update, false, 0.0D);
        }

        /// <summary>
        /// For each rule the walk starts with lastEnd at the window start and tracks the end of the
        /// latest non-rest shift. The rule is met once some non-rest shift starts at least MinRest
        /// ticks after lastEnd, or once the gap up to EndTime is long enough. Example with MinRest
        /// 24h, StartTime 54h, EndTime 120h: a day-2 shift at 08:00-16:00 starts at 56h, a gap of
        /// 2h, so lastEnd becomes 64h; day 3 is off; a day-4 shift starting at 08:00 (104h) leaves
        /// a gap of 40h, so the rule is met.
        /// </summary>
        internal override double PenaltyUpTo(EmployeeSchedule schedule, int firstDay, int lastDay, bool update, bool stopEarly, double limit) {
            RestConstraint[] rules = schedule.Person.Constraints.RuleList;
            ConstraintResults results = schedule.CoverCosts;
            double total = 0.0D;
            Calendar calendar = schedule.Person.Calendar;
            bool multiShift = schedule.Person.HasCombinationRules;

            for (int index = 0; index < rules.Length; ++index) {
                RestConstraint rule = rules[index];
                int previousDay = rule.FromDay - 1;
                // The day before FromDay is included because a shift on that day can run into the
                // window.
                if (lastDay >= previousDay && firstDay <= rule.ToDay) {
                    bool satisfied = false;
                    double penalty = 0.0D;
                    long lastEnd = rule.StartTime.Ticks;
                    // A non-rest shift on the previous day pushes lastEnd forward only if it ends
                    // after the window start.
                    if (previousDay >= 0) {
                        int assigned = schedule.Assignments[previousDay];
                        if (assigned != schedule.Context.unassignedShift) {
                            if (!multiShift) {
                                if (!rule.ContainsRestShift(assigned)) {
                                    long end = calendar.GetShiftType(assigned).GetLastEnd().Ticks + TimeSpan.TicksPerDay * (long)previousDay;
                                    if (end > lastEnd) {
                                        lastEnd = end;
                                    }
                                }
                            } else {
                                int offset = previousDay * calendar.ShiftTypeCount();

                                // Only the highest-index assigned non-rest shift is examined; the
                                // loop breaks after it whether or not lastEnd moved.
                                for (int shift = calendar.ShiftTypeCount() - 1; shift >= 0; --shift) {
                                    if (schedule.AssignedFlags[offset + shift] && !rule.ContainsRestShift(shift)) {
                                        long end = calendar.GetShiftType(shift).GetLastEnd().Ticks + TimeSpan.TicksPerDay * (long)previousDay;
                                        if (end <= lastEnd) {
                                            break;
                                        }

                                        lastEnd = end;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // ToDay is excluded from this loop and handled separately below, because on
                    // that day only shifts starting before EndTime count. Both bounds are clamped
                    // to the calendar.
                    int endDay = rule.ToDay < calendar.DayCount ? rule.ToDay : calendar.DayCount;
                    int day = rule.FromDay >= 0 ? rule.FromDay : 0;

                    for (; day < endDay && !satisfied; ++day) {
                        int assigned = schedule.Assignments[day];
                        if (assigned != schedule.Context.unassignedShift) {
                            if (!multiShift) {
                                if (!rule.ContainsRestShift(assigned)) {
                                    // Shift times are offsets within a day, so day * TicksPerDay
                                    // puts them on the same absolute tick scale as the window.
                                    if ((calendar.GetShiftType(assigned).GetFirstStart().Ticks + TimeSpan.TicksPerDay * day) - lastEnd >= rule.MinRest) {
                                        satisfied = true;
                                    } else {
                                        // A gap that is too short restarts the rest measurement
                                        // from the end of this shift.
                                        lastEnd = calendar.GetShiftType(assigned).GetLastEnd().Ticks + TimeSpan.TicksPerDay * day;
                                    }
                                }
                            } else {
                                int offset = day * calendar.ShiftTypeCount();

                                for (int shift = 0; shift < calendar.ShiftTypeCount(); ++shift) {
                                    if (schedule.AssignedFlags[offset + shift] && !rule.ContainsRestShift(shift)) {
                                        if ((calendar.GetShiftType(shift).GetFirstStart().Ticks + TimeSpan.TicksPerDay * day) - lastEnd >= rule.MinRest) {
                                            satisfied = true;
                                            break;
                                        }

                                        lastEnd = calendar.GetShiftType(shift).GetLastEnd().Ticks + TimeSpan.TicksPerDay * day;
                                    }
                                }
                            }
                        }
                    }

                    // On ToDay only shifts that start before EndTime can close a gap; a later
                    // start falls outside the window.
                    if (!satisfied && rule.ToDay < calendar.DayCount && schedule.Assignments[rule.ToDay] != schedule.Context.unassignedShift) {
                        if (!multiShift) {
                            int assigned = schedule.Assignments[rule.ToDay];
                            if (!rule.ContainsRestShift(assigned)) {
                                long start = calendar.GetShiftType(assigned).GetFirstStart().Ticks + TimeSpan.TicksPerDay * (long)rule.ToDay;
                                if (start < rule.EndTime.Ticks) {
                                    if (start - lastEnd >= rule.MinRest) {
                                        satisfied = true;
                                    } else {
                                        lastEnd = calendar.GetShiftType(assigned).GetLastEnd().Ticks + TimeSpan.TicksPerDay * (long)rule.ToDay;
                                    }
                                }
                            }
                        } else {
                            int offset = rule.ToDay * calendar.ShiftTypeCount();

                            for (int shift = 0; shift < calendar.ShiftTypeCount(); ++shift) {
                                if (schedule.AssignedFlags[offset + shift] && !rule.ContainsRestShift(shift)) {
                                    long start = calendar.GetShiftType(shift).GetFirstStart().Ticks + TimeSpan.TicksPerDay * (long)rule.ToDay;
                                    // The first flagged non-rest shift that starts at or after
                                    // EndTime ends the scan of ToDay.
                                    if (start >= rule.EndTime.Ticks) {
                                        break;
                                    }

                                    if (start - lastEnd >= rule.MinRest) {
                                        satisfied = true;
                                        break;
                                    }

                                    lastEnd = calendar.GetShiftType(shift).GetLastEnd().Ticks + TimeSpan.TicksPerDay * (long)rule.ToDay;
                                }
                            }
                        }
                    }

                    // Any remaining rest after the last shift counts, up to EndTime. A broken hard
                    // rule leaves penalty at 0 but is still flagged.
                    if (!satisfied) {
                        if (rule.EndTime.Ticks - lastEnd >= rule.MinRest) {
                            satisfied = true;
                        } else if (!rule.IsHard) {
                            penalty = rule.Weight;
                            total += penalty;
                        }
                    }

                    // The flag is stored inverted, so true means violated; this matches how
                    // ConstraintResults and the reports read it.
                    if (update) {
                        results.Penalties[index] = penalty;
                        results.Satisfied[index] = !satisfied;
                    }
                } else {
                    // Rules outside the range keep their cached penalty, so the total covers every
                    // rule only if the cache was filled by an earlier full pass.
                    total += results.Penalties[index];
                }

                // Returns as soon as the running total reaches limit. Any later rules are then
                // neither added nor updated.
                if (stopEarly && total >= limit) {
                    return total;
                }
            }

            return total;
        }

        internal override string CollectViolations(EmployeeSchedule schedule, bool collect) {
            // Refreshes the cache over the full range before it is read, even when collect is
            // false.
            this.Penalty(schedule);
            if (!collect) {
                return null;
            } else {
                StringBuilder builder = new StringBuilder();
                Calendar calendar = schedule.Person.Calendar;
                RestConstraint[] rules = schedule.Person.Constraints.RuleList;
                ConstraintResults results = schedule.CoverCosts;

                for (int i = 0; i < rules.Length; ++i) {
                    RestConstraint rule = rules[i];
                    if (results.Satisfied[i]) {
                        builder.Append("<Violation><Constraint>" + this.Name() + "</Constraint><Label>" + XmlText.EscapeXml(rule.Label) + "</Label><Count>1</Count><WeightFunction>" + (rule.IsHard ? RosterConstraint.DescribeKind(RosterConstraint.ConstraintKind.Constraint) : RosterConstraint.DescribeKind(RosterConstraint.ConstraintKind.Constant)) + "</WeightFunction><Penalty>" + Calendar.Format(results.Penalties[i]) + "</Penalty><Cells>");
                        // Listed cells run from FromDay clamped to 0 up to ToDay clamped to the
                        // last calendar day.
                        int lastCell = rule.ToDay < calendar.DayCount ? rule.ToDay : calendar.DayCount - 1;

                        for (int day = rule.FromDay >= 0 ? rule.FromDay : 0; day <= lastCell; ++day) {
                            builder.Append("<Cell>" + day + "</Cell>");
                        }

                        builder.AppendLine("</Cells></Violation>");
                    }
                }

                return builder.ToString();
            }
        }
    }
}
