/*
 * Turns the collected DayRule requests into a sorted array of Objective records, each with one
 * weight slot per calendar day. BuildObjectives makes two passes over Requests: weekday rules
 * first, applied to each matching date, then index rules for single days, which may overwrite a
 * day's weight on a matching objective. FindOrCreate either returns an objective that matches a
 * requirement line on every key field or appends a new one. The finished array is then sorted and
 * renumbered, and the remaining methods pass one call on to every objective.
 */
using System;
using System.Collections.Generic;
using ELTERO.NRP.Core;
using Rostering2;

namespace Rostering
{
    internal class ObjectiveBuilder
    {
        private Calendar calendar;
        internal List<DayRule> Requests = new List<DayRule>();
        internal Objective[] Objectives = new Objective[0];
        internal ObjectiveBuilder(Calendar calendar) {
            this.calendar = calendar;
        }
        internal void AddRequest(DayRule request) {
            if (request != null) {
                Requests.Add(request);
            }
        }
        internal void BuildObjectives() {
            // Starting from an empty array makes each call rebuild from Requests instead of adding
            // to an earlier result.
            Objectives = new Objective[0];
            foreach (DayRule request in Requests) {
                if (request.Selector == DayRule.Kind.ByWeekday) {
                    // The date advances by one day on every iteration, matched or not, so day
                    // stays the offset from the calendar's start. A calendar starting on Monday
                    // with Weekday set to Wednesday gives days 2, 9, 16 and so on.
                    DateTime date = calendar.GetStartDate();
                    for (int day = 0; day < calendar.DayCount; day++) {
                        if (request.Weekday == date.DayOfWeek) {
                            foreach (RequirementLine line in request.Entries) {
                                int position = 0;
                                int sourceIndex = -1;
                                // position holds a shift type index for Global scope, a shift
                                // group index for Personal scope, and a slot index found from
                                // Range for Daily scope. Only Daily scope also gets a source
                                // index.
                                if (line.TargetSort == Objective.Scope.Global) {
                                    position = calendar.FindShiftType(line.TargetName).Index;
                                } else if (line.TargetSort == Objective.Scope.Personal) {
                                    position = calendar.FindShiftGroup(line.TargetName).Index;
                                } else if (line.TargetSort == Objective.Scope.Daily) {
                                    position = calendar.FindSlot(line.Range).Index;
                                    sourceIndex = this.ResolveSourceIndex(line);
                                }
                                // overwrite is false in this pass. An objective whose weight for
                                // this day is already set is not reused, and a new one is created
                                // instead.
                                Objective objective = this.FindOrCreate(line, position, day, false, sourceIndex);
                                // A line with a negative threshold still finds or creates its
                                // objective but leaves that day's weight at -1. Because of the
                                // tolerance, a threshold of -0.0000005 counts as zero and is
                                // written.
                                if (Dbl.GE(line.Threshold, 0)) {
                                    objective.Weights[day] = line.Threshold;
                                    objective.SetLabel(day, line.Heading);
                                    objective.SetTag(day, line.Note);
                                    objective.Function = line.Strategy;
                                    // Value also sets the base value, and the line's strategy
                                    // replaces the function of a reused objective.
                                    objective.Value = line.Amount;
                                    if (line.Strategy != Objective.FunctionKind.Constraint) {
                                        // Only soft lines report their amount to the calendar as a
                                        // weight.
                                        calendar.RegisterWeight(line.Amount);
                                    }
                                }
                            }
                        }
                        date = date.AddDays(1);
                    }
                }
            }
            // Index rules run after all weekday rules. With overwrite true they reuse a matching
            // objective even when its day is already set, so their threshold replaces the weekday
            // one.
            foreach (DayRule request in Requests) {
                if (request.Selector == DayRule.Kind.ByIndex) {
                    // The day is taken as given and must lie inside the calendar's range to index
                    // Weights.
                    int day = request.Index;
                    foreach (RequirementLine line in request.Entries) {
                        int position = 0;
                        int sourceIndex = -1;
                        if (line.TargetSort == Objective.Scope.Global) {
                            position = calendar.FindShiftType(line.TargetName).Index;
                        } else if (line.TargetSort == Objective.Scope.Personal) {
                            position = calendar.FindShiftGroup(line.TargetName).Index;
                        } else if (line.TargetSort == Objective.Scope.Daily) {
                            position = calendar.FindSlot(line.Range).Index;
                            sourceIndex = this.ResolveSourceIndex(line);
                        }
                        Objective objective = this.FindOrCreate(line, position, day, true, sourceIndex);
                        if (Dbl.GE(line.Threshold, 0)) {
                            objective.Weights[day] = line.Threshold;
                            objective.SetLabel(day, line.Heading);
                            objective.SetTag(day, line.Note);
                            objective.Function = line.Strategy;
                            objective.Value = line.Amount;
                            if (line.Strategy != Objective.FunctionKind.Constraint) {
                                calendar.RegisterWeight(line.Amount);
                            }
                        }
                    }
                }
            }
            // Sorting uses Objective.CompareTo, and Index is assigned afterwards so that it
            // reflects the sorted position.
            Array.Sort(Objectives);
            for (int index = 0; index < Objectives.Length; index++) {
                Objectives[index].Index = index;
            }
        }
        private Objective FindOrCreate(RequirementLine line, int position, int day, bool overwrite, int sourceIndex) {
            Objective created;
            for (int index = 0; index < Objectives.Length; index++) {
                Objective existing = Objectives[index];
                // An objective is reused only when its scope, contract index, direction and
                // function all match the line.
                if (existing.ScopeLevel == line.TargetSort && existing.ContractIndex == position && existing.Direction == line.Classification && existing.Function == line.Strategy) {
                    // Hard constraints match whatever their value; soft ones need amounts that are
                    // equal within Dbl.EPSILON.
                    if (Dbl.EQ(existing.Value, line.Amount) || existing.Function == Objective.FunctionKind.Constraint) {
                        if (existing.Mode == line.ValueType && existing.Name == line.LabelText) {
                            if (overwrite || existing.Weights[day] < 0) {
                                // Because && binds tighter than ||, objectives outside Daily scope
                                // pass here, while Daily ones also need the same argument source
                                // and source index.
                                if (existing.ScopeLevel != Objective.Scope.Daily || existing.Source == line.RangeBound && existing.SourceIndex == sourceIndex) {
                                    string tag = existing.GetTag(day);
                                    // The notes must agree. A line without a note joins only an
                                    // objective without annotations. A line with a note joins only
                                    // an annotated objective whose tag for this day is empty or
                                    // equal by ordinal comparison. As a result, noted and un-noted
                                    // lines never share an objective.
                                    if (line.Note == null && !existing.HasAnnotations || line.Note != null && existing.HasAnnotations && (tag == null || tag.Equals(line.Note, StringComparison.Ordinal))) {
                                        return existing;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // A new objective starts with every day at -1 and the Constraint function. The caller
            // replaces the function when the line's threshold is not negative.
            created = new Objective(line.TargetSort, calendar, line.Classification, position);
            created.Name = line.LabelText;
            created.Mode = line.ValueType;
            created.Source = line.RangeBound;
            created.SourceIndex = sourceIndex;
            // The array grows by one for each new objective and keeps creation order until the
            // final sort.
            Array.Resize(ref Objectives, Objectives.Length + 1);
            Objectives[Objectives.Length - 1] = created;
            return created;
        }
        private int ResolveSourceIndex(RequirementLine line) {
            if (line.RangeBound == Objective.ArgumentSource.Variable) {
                return calendar.FindShiftType(line.TargetName).Index;
            }
            if (line.RangeBound == Objective.ArgumentSource.VariableList) {
                return calendar.FindShiftGroup(line.TargetName).Index;
            }
            // -1 marks a line with no argument source.
            return -1;
        }
        /// <summary>
        /// Returns how many hard objectives were turned into linear ones carrying the given weight.
        /// </summary>
        internal int CountActive(double weight) {
            int count = 0;
            for (int index = 0; index < Objectives.Length; index++) {
                count += Objectives[index].Activate(weight);
            }
            return count;
        }
        internal void DeactivateAll() {
            for (int index = 0; index < Objectives.Length; index++) {
                Objectives[index].Deactivate();
            }
        }
        internal void SetAllValues(double value) {
            // Only current values change; base values stay, so ResetAllValues can bring them back.
            for (int index = 0; index < Objectives.Length; index++) {
                Objectives[index].SetCurrentValue(value);
            }
        }
        internal void ResetAllValues() {
            for (int index = 0; index < Objectives.Length; index++) {
                Objectives[index].ResetValue();
            }
        }
    }
}
