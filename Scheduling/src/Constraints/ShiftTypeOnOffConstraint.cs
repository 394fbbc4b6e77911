/*
 * Scores requests that an employee work or not work a day, work a shift type on a day, or work at
 * least one shift of a group on a day, each with a positive weight. The static Add methods
 * register requests on one shared instance held by the ModelContext, storing them in flat per-day
 * or per-day-and-type arrays. Accumulate must run after all requests are added, folding them into
 * DayCosts, the cost of an empty day, and CostMatrix, the cost of working exactly one given type.
 * EvaluateRange uses those tables for days with zero or one type and recomputes from the raw
 * arrays when several types are worked, keeping per-day and total penalties in the employee's
 * CostAccumulator. GetViolation lists each unmet request.
 */
using System;
using System.Collections.Generic;
using App.Rules;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
    /// <summary>
    /// Penalises unmet day and shift type on and off requests.
    /// </summary>
    class ShiftTypeOnOffConstraint : ConstraintBase
    {
        /// <summary>
        /// Weight per day, charged when the employee works any shift that day; null until a day-on
        /// request is added.
        /// </summary>
        internal double[] DayOnCosts;
        /// <summary>
        /// Weight per day, charged when the day has no shift.
        /// </summary>
        internal double[] DayOffCosts;
        /// <summary>
        /// Weights indexed by day * ShiftTypeCount + shift index, charged when that shift type is
        /// worked that day.
        /// </summary>
        internal double[] ShiftOnCosts;
        /// <summary>
        /// Same layout as ShiftOnCosts, but each weight is charged when that shift type is not
        /// worked that day.
        /// </summary>
        internal double[] ShiftOffCosts;
        /// <summary>
        /// Group requests indexed by day, kept in step with Groups by AddGroupEntry; EvaluateRange
        /// reads this form.
        /// </summary>
        internal GroupPenalty[][] GroupsByDay;
        /// <summary>
        /// Built by Accumulate: CostMatrix[day][type] is the full request penalty for a day on
        /// which only that type is worked.
        /// </summary>
        internal double[][] CostMatrix;
        /// <summary>
        /// Built by Accumulate: the full request penalty for a day with no shift.
        /// </summary>
        internal double[] DayCosts;
        /// <summary>
        /// Starts as an empty array, so a constraint with no group requests skips AccumulateGroups
        /// and reports no group records.
        /// </summary>
        internal GroupPenalty[] Groups = new GroupPenalty[0];

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ShiftTypeOnOffConstraint"/> class.
        /// </summary>
        internal ShiftTypeOnOffConstraint()
        {
        }
        #endregion Public Constructors

        #region Internal Methods
        /// <summary>
        /// Rebuilds both lookup tables from scratch, so it can be rerun after more requests are
        /// added; it must run before evaluation, since days with zero or one type read only these
        /// tables.
        /// </summary>
        internal void Accumulate(SchedulingPeriod period)
        {
            // One row per day and one column per shift type, all zeros before any request is
            // folded in.
            this.CostMatrix = new double[period.DayCount][];
            for (int row = 0; row < this.CostMatrix.Length; row++)
            {
                this.CostMatrix[row] = new double[period.ShiftTypeCount];
            }

            this.DayCosts = new double[period.DayCount];

            if (this.DayOnCosts != null)
            {
                this.AccumulateDayOn(period);
            }

            if (this.DayOffCosts != null)
            {
                this.AccumulateDayOff(period);
            }

            if (this.ShiftOnCosts != null)
            {
                this.AccumulateShiftOn(period);
            }

            if (this.ShiftOffCosts != null)
            {
                this.AccumulateShiftOff(period);
            }

            if (this.Groups != null && this.Groups.Length > 0)
            {
                this.AccumulateGroups(period);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// For each group, every shift type outside the group gets the weight added on the group's
        /// day, and so does the empty day, because working only an outside type or nothing leaves
        /// the request unmet. Example: group {0, 2} on day 4 with weight 5 and three types adds 5
        /// to CostMatrix[4][1] and to DayCosts[4].
        /// </summary>
        private void AccumulateGroups(SchedulingPeriod period)
        {
            int numberOfSchedulingPeriods = period.ShiftTypeCount;
            for (int x = 0; x < this.Groups.Length; x++)
            {
                ShiftSet shiftGroup = this.Groups[x].Group;
                int employeeIndex = this.Groups[x].DayIndex;
                double penalty = this.Groups[x].Weight;

                for (int day = 0; day < numberOfSchedulingPeriods; day++)
                {
                    Shift schedulingPeriod = period.ShiftTypeAt(day);
                    if (!shiftGroup.Contains(schedulingPeriod))
                    {
                        this.CostMatrix[employeeIndex][day] += penalty;
                    }
                }

                this.DayCosts[employeeIndex] += penalty;
            }
        }

        /// <summary>
        /// A shift-off weight is charged whenever its type is not worked, so on an empty day all of
        /// them are charged, and when only type c is worked all except c's own are. Example:
        /// weights 2 and 3 for types 0 and 1 on a day give DayCosts += 5, CostMatrix[day][0] += 3
        /// and CostMatrix[day][1] += 2.
        /// </summary>
        private void AccumulateShiftOff(SchedulingPeriod period)
        {
            int numberOfSchedulingPeriods = period.ShiftTypeCount;
            for (int row = 0; row < period.DayCount; row++)
            {
                double total = 0;
                for (int day = 0; day < numberOfSchedulingPeriods; day++)
                {
                    int index = row * numberOfSchedulingPeriods + day;
                    if (this.ShiftOffCosts != null && FloatComparer.AreNotEqual(this.ShiftOffCosts[index], 0))
                    {
                        total += this.ShiftOffCosts[index];
                    }
                }

                this.DayCosts[row] += total;
                for (int column = 0; column < numberOfSchedulingPeriods; column++)
                {
                    int cell = row * numberOfSchedulingPeriods + column;
                    if (this.ShiftOffCosts != null && FloatComparer.AreNotEqual(this.ShiftOffCosts[cell], 0))
                    {
                        this.CostMatrix[row][column] += total - this.ShiftOffCosts[cell];
                    }
                    else
                    {
                        this.CostMatrix[row][column] += total;
                    }
                }
            }
        }

        /// <summary>
        /// Adds each nonzero shift-on weight only to the cell of its own type, since it is charged
        /// only when that type is worked.
        /// </summary>
        private void AccumulateShiftOn(SchedulingPeriod period)
        {
            if (this.ShiftOnCosts == null)
            {
                return;
            }

            int numberOfSchedulingPeriods = period.ShiftTypeCount;
            for (int row = 0; row < period.DayCount; row++)
            {
                for (int day = 0; day < numberOfSchedulingPeriods; day++)
                {
                    int index = row * numberOfSchedulingPeriods + day;
                    if (FloatComparer.AreNotEqual(this.ShiftOnCosts[index], 0))
                    {
                        this.CostMatrix[row][day] += this.ShiftOnCosts[index];
                    }
                }
            }
        }

        /// <summary>
        /// A day-off weight goes only into DayCosts, charged when the day is empty.
        /// </summary>
        private void AccumulateDayOff(SchedulingPeriod period)
        {
            if (this.DayOffCosts == null)
            {
                return;
            }

            for (int row = 0; row < period.DayCount; row++)
            {
                if (FloatComparer.AreNotEqual(this.DayOffCosts[row], 0))
                {
                    this.DayCosts[row] += this.DayOffCosts[row];
                }
            }
        }

        /// <summary>
        /// A day-on weight is added to every type's cell on its day, because working any single
        /// type meets its charging condition.
        /// </summary>
        private void AccumulateDayOn(SchedulingPeriod period)
        {
            if (this.DayOnCosts == null)
            {
                return;
            }

            int numberOfSchedulingPeriods = period.ShiftTypeCount;
            for (int row = 0; row < period.DayCount; row++)
            {
                if (FloatComparer.AreNotEqual(this.DayOnCosts[row], 0))
                {
                    for (int day = 0; day < numberOfSchedulingPeriods; day++)
                    {
                        this.CostMatrix[row][day] += this.DayOnCosts[row];
                    }
                }
            }
        }
        #endregion Private Methods

        #region Interface Implementations

        /// <summary>
        /// Returns an empty string, so this constraint adds nothing to the HTML report.
        /// </summary>
        internal override string GetHtmlReport(Employee employee)
        {
            return "";
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Title()
        {
            return "ShiftTypes on and off constraints";
        }

        internal override ComputeResult Evaluate(Employee employee)
        {
            return this.EvaluateRange(employee, 0, employee.Definition.Period.DayCount - 1, true);
        }

        /// <summary>
        /// Recomputes the penalty of days first to last inclusive and returns the employee's
        /// whole-period total, adjusted by each day's change; nothing is stored unless commit is
        /// true.
        /// </summary>
        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit)
        {
            CostAccumulator shiftTypesOnOffDeviation = employee.OnOffCosts;
            int numberOfShiftTypes = employee.Solution.Problem.ShiftTypeCount;
            // Starts from the committed whole-period total, so days outside first..last keep their
            // stored penalties.
            double total = shiftTypesOnOffDeviation.TotalPenalty;
            for (int i = first; i <= last; i++)
            {
                double unmet = 0.0;
                List<int> shiftTypes = employee.ShiftTypesByDay[i];
                int typesCount = shiftTypes.Count;
                // An empty day or a one-type day is a table lookup; the several-types branch below
                // recomputes each kind of request directly and must charge by the same rules as
                // Accumulate for the tables and this branch to agree.
                if (typesCount == 0)
                {
                    unmet = this.DayCosts[i];
                }
                else if (typesCount == 1)
                {
                    // With a single type the table cell already includes the day-on, shift-on,
                    // shift-off and group weights for that type.
                    int onlyType = shiftTypes[0];
                    unmet = this.CostMatrix[i][onlyType];
                }
                else
                {
                    // Each day-on weight is charged once, however many types are worked.
                    if (this.DayOnCosts != null && FloatComparer.AreNotEqual(this.DayOnCosts[i], 0))
                    {
                        unmet += this.DayOnCosts[i];
                    }

                    if (this.ShiftOnCosts != null)
                    {
                        foreach (int at in shiftTypes)
                        {
                            int index = i * numberOfShiftTypes + at;
                            if (FloatComparer.AreNotEqual(this.ShiftOnCosts[index], 0))
                            {
                                unmet += this.ShiftOnCosts[index];
                            }
                        }
                    }

                    if (this.ShiftOffCosts != null)
                    {
                        int iOffset = i * numberOfShiftTypes;
                        for (int at = 0; at < numberOfShiftTypes; at++)
                        {
                            int index = iOffset + at;
                            // Only types absent from the day's list add their shift-off weight.
                            if (FloatComparer.AreNotEqual(this.ShiftOffCosts[index], 0) && !shiftTypes.Contains(at))
                            {
                                unmet += this.ShiftOffCosts[index];
                            }
                        }
                    }

                    // A group is met as soon as any of its shifts is among the day's types; only
                    // unmet groups add their weight.
                    if (this.GroupsByDay != null && this.GroupsByDay[i] != null)
                    {
                        for (int at = 0; at < this.GroupsByDay[i].Length; at++)
                        {
                            GroupPenalty group = this.GroupsByDay[i][at];
                            bool requested = false;
                            for (var k = 0; k < group.Group.Shifts.Length; k++)
                            {
                                int shiftId = group.Group.Shifts[k].Index;
                                if (shiftTypes.Contains(shiftId))
                                {
                                    requested = true;
                                    break;
                                }
                            }

                            if (!requested)
                            {
                                unmet += group.Weight;
                            }
                        }
                    }
                }

                // Replaces the day's stored penalty by the new one in the running total: for
                // example a total of 10 with day 3 going from 4 to 1 becomes 7.
                total -= shiftTypesOnOffDeviation.DayPenalties[i] - unmet;
                if (commit)
                {
                    shiftTypesOnOffDeviation.DayPenalties[i] = unmet;
                }
            }

            if (commit)
            {
                shiftTypesOnOffDeviation.TotalPenalty = total;
            }

            // This constraint never reports hard violations.
            return new ComputeResult(total, 0, false);
        }

        /// <summary>
        /// The incremental, bound and step arguments are ignored.
        /// </summary>
        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit, bool incremental, double bound, int step)
        {
            return this.EvaluateRange(employee, first, last, commit);
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            // Evaluate commits, so the employee's CostAccumulator is refreshed as a side effect;
            // the returned total becomes the constraint's reported penalty.
            double minUnmet = this.Evaluate(employee).GetPenalty();
            if (!includeAll && FloatComparer.AreEqual(minUnmet, 0))
            {
                return null;
            }

            var diagnosisCommon = new List<SessionRecord>();
            int numberOfShiftTypes = employee.Solution.Problem.ShiftTypeCount;
            int dayCount = employee.Definition.Period.DayCount;
            for (var day = 0; day < dayCount; day++)
            {
                List<int> types = employee.ShiftTypesByDay[day];
                int typesCount = types.Count;

                // Each branch below emits one record per unmet request, under the same condition
                // EvaluateRange charges it; here a day-on weight on a day with at least one shift.
                if (this.DayOnCosts != null && FloatComparer.AreNotEqual(this.DayOnCosts[day], 0) && typesCount > 0)
                {
                    double penalty = this.DayOnCosts[day];
                    var record = new SessionRecord();
                    record.SetIndex(day);
                    record.SetSequence(day);
                    record.SetDays(new[] { day });
                    record.SetWeight(penalty);
                    record.SetCode(Format.Text(TaskCategory.Highlight));
                    record.SetKind("DayOff");
                    record.SetLabel(Format.Text(TaskLabel.Unassigned));
                    record.SetBuilding("0");
                    record.SetOrigin("1");
                    record.SetNotes("");
                    record.SetLimit(penalty);
                    diagnosisCommon.Add(record);
                }

                // A day-off weight, reported when the day is empty.
                if (this.DayOffCosts != null && FloatComparer.AreNotEqual(this.DayOffCosts[day], 0) && typesCount == 0)
                {
                    double penalty = this.DayOffCosts[day];
                    var record = new SessionRecord();
                    record.SetIndex(day);
                    record.SetSequence(day);
                    record.SetDays(new[] { day });
                    record.SetWeight(penalty);
                    record.SetCode(Format.Text(TaskCategory.Highlight));
                    record.SetKind("DayOn");
                    record.SetLabel(Format.Text(TaskLabel.Unassigned));
                    record.SetBuilding("1");
                    record.SetOrigin("0");
                    record.SetNotes("");
                    record.SetLimit(penalty);
                    diagnosisCommon.Add(record);
                }

                // One record per worked type carrying a shift-on weight.
                if (this.ShiftOnCosts != null && typesCount > 0)
                {
                    int iOffset = day * numberOfShiftTypes;
                    for (int l = 0; l < typesCount; l++)
                    {
                        int at = types[l];
                        int index = iOffset + at;
                        if (FloatComparer.AreNotEqual(this.ShiftOnCosts[index], 0))
                        {
                            double penalty = this.ShiftOnCosts[index];
                            var record = new SessionRecord();
                            record.SetIndex(day);
                            record.SetSequence(day);
                            record.SetDays(new[] { day });
                            record.SetWeight(penalty);
                            record.SetCode(Format.Text(TaskCategory.Highlight));
                            record.SetKind("ShiftOff");
                            record.SetLabel(Format.Text(TaskLabel.Unassigned));
                            record.SetBuilding("0");
                            record.SetOrigin("1");
                            record.SetNotes("");
                            record.SetLimit(penalty);
                            diagnosisCommon.Add(record);
                        }
                    }
                }

                if (this.ShiftOffCosts != null)
                {
                    int numberOfShiftTypesMinusOne = numberOfShiftTypes - 1;
                    for (var at = 0; at <= numberOfShiftTypesMinusOne; at++)
                    {
                        int index = day * numberOfShiftTypes + at;
                        // A shift-off weight is reported when its type is not worked, which
                        // includes every type on an empty day; the typesCount check only shortcuts
                        // that case.
                        if (FloatComparer.AreNotEqual(this.ShiftOffCosts[index], 0) && (typesCount == 0 || !types.Contains(at)))
                        {
                            double penalty = this.ShiftOffCosts[index];
                            var record = new SessionRecord();
                            record.SetIndex(day);
                            record.SetSequence(day);
                            record.SetDays(new[] { day });
                            record.SetWeight(penalty);
                            record.SetCode(Format.Text(TaskCategory.Highlight));
                            record.SetKind("ShiftOn");
                            record.SetLabel(Format.Text(TaskLabel.Unassigned));
                            record.SetBuilding("1");
                            record.SetOrigin("0");
                            record.SetNotes("");
                            record.SetLimit(penalty);
                            diagnosisCommon.Add(record);
                        }
                    }
                }
            }

            // Shift Group On
            if (this.Groups != null)
            {
                // Walks the flat Groups list rather than GroupsByDay; the two hold the same
                // entries because AddGroupEntry writes both.
                for (int i = 0; i < this.Groups.Length; i++)
                {
                    ShiftSet shiftGroup = this.Groups[i].Group;
                    int employeeIndex = this.Groups[i].DayIndex;
                    List<int> types = employee.ShiftTypesByDay[employeeIndex];
                    bool requested = false;
                    // An empty day leaves requested false, so the group is reported.
                    if (types.Count > 0)
                    {
                        for (var at = 0; at < shiftGroup.Shifts.Length; at++)
                        {
                            int id = shiftGroup.Shifts[at].Index;
                            if (types.Contains(id))
                            {
                                requested = true;
                                break;
                            }
                        }
                    }

                    if (requested)
                    {
                        continue;
                    }

                    double penalty = this.Groups[i].Weight;
                    var record = new SessionRecord();
                    record.SetIndex(employeeIndex);
                    record.SetSequence(employeeIndex);
                    record.SetDays(new[] { employeeIndex });
                    record.SetWeight(penalty);
                    record.SetCode(Format.Text(TaskCategory.Highlight));
                    record.SetKind("ShiftGroupOn");
                    record.SetLabel(Format.Text(TaskLabel.Unassigned));
                    record.SetBuilding("1");
                    record.SetOrigin("0");
                    record.SetNotes("");
                    record.SetLimit(penalty);
                    diagnosisCommon.Add(record);
                }
            }

            // Returns null when no request is unmet, even if includeAll is set.
            return diagnosisCommon.Count == 0 ? null : new Constraint(this.Name(), minUnmet, diagnosisCommon.ToArray());
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Name()
        {
            return "Requests";
        }
        #endregion Interface Implementations

        #region Static Methods
        /// <summary>
        /// Adds a day on request.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddDayOn(ModelContext context, int dayIndex, double weight)
        {
            // Nonpositive weights are rejected with false, and nothing is created.
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            // The constraint is created lazily on the context, so every Add method shares one
            // instance.
            if (context.GetOnOffConstraint() == null)
            {
                context.SetOnOffConstraint(new ShiftTypeOnOffConstraint());
            }

            ShiftTypeOnOffConstraint constraint = context.GetOnOffConstraint();
            // Only the first request for a day is kept: while the slot holds a nonzero weight,
            // later calls return false and leave it unchanged.
            if (constraint.DayOnCosts == null || FloatComparer.AreEqual(constraint.DayOnCosts[dayIndex], 0))
            {
                if (constraint.DayOnCosts == null)
                {
                    // The array is sized to the period's DayCount at first use, so a dayIndex
                    // outside that range throws.
                    constraint.DayOnCosts = new double[context.Period.DayCount];
                }

                constraint.DayOnCosts[dayIndex] = weight;
                // The accepted weight widens the period's weight range through UpdateWeightRange.
                context.Period.UpdateWeightRange(weight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a day off request.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddDayOff(ModelContext context, int dayIndex, double weight)
        {
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            if (context.GetOnOffConstraint() == null)
            {
                context.SetOnOffConstraint(new ShiftTypeOnOffConstraint());
            }

            ShiftTypeOnOffConstraint constraint = context.GetOnOffConstraint();
            // Same first-request-wins rule as AddDayOn, applied to day-off weights.
            if (constraint.DayOffCosts == null || FloatComparer.AreEqual(constraint.DayOffCosts[dayIndex], 0))
            {
                if (constraint.DayOffCosts == null)
                {
                    constraint.DayOffCosts = new double[context.Period.DayCount];
                }

                constraint.DayOffCosts[dayIndex] = weight;
                context.Period.UpdateWeightRange(weight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a shift on request.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddShiftOn(ModelContext context, Shift shift, int dayIndex, double weight)
        {
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            if (context.GetOnOffConstraint() == null)
            {
                context.SetOnOffConstraint(new ShiftTypeOnOffConstraint());
            }

            ShiftTypeOnOffConstraint constraint = context.GetOnOffConstraint();
            // Flat index into the day-by-type array; for example day 2, shift index 1 and three
            // shift types give 7.
            int index = dayIndex * context.Period.ShiftTypeCount + shift.Index;
            if (constraint.ShiftOnCosts == null || FloatComparer.AreEqual(constraint.ShiftOnCosts[index], 0))
            {
                if (constraint.ShiftOnCosts == null)
                {
                    // Allocated at DayCount * ShiftTypeCount, one slot per day and type.
                    constraint.ShiftOnCosts = new double[context.Period.DayCount * context.Period.ShiftTypeCount];
                }

                constraint.ShiftOnCosts[index] = weight;
                context.Period.UpdateWeightRange(weight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a shift off request.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddShiftOff(ModelContext context, Shift shift, int dayIndex, double weight)
        {
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            if (context.GetOnOffConstraint() == null)
            {
                context.SetOnOffConstraint(new ShiftTypeOnOffConstraint());
            }

            ShiftTypeOnOffConstraint constraint = context.GetOnOffConstraint();
            // Same indexing and first-request-wins rule as AddShiftOn.
            int index = dayIndex * context.Period.ShiftTypeCount + shift.Index;
            if (constraint.ShiftOffCosts == null || FloatComparer.AreEqual(constraint.ShiftOffCosts[index], 0))
            {
                if (constraint.ShiftOffCosts == null)
                {
                    constraint.ShiftOffCosts = new double[context.Period.DayCount * context.Period.ShiftTypeCount];
                }

                constraint.ShiftOffCosts[index] = weight;
                context.Period.UpdateWeightRange(weight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shift Group On.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddGroupWithCheck(ModelContext context, ShiftSet group, int dayIndex, double weight)
        {
            // Only the weight is checked; the group and day are stored as given, and repeated
            // calls add separate entries that are each charged.
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            // The group is recorded through AddGroupEntry, which also creates the constraint if
            // needed.
            AddGroupEntry(context, new GroupPenalty(group, dayIndex, weight));
            return true;
        }

        /// <summary>
        /// Shift Group On.
        /// </summary>
        /// <returns>
        /// A value indicating success.
        /// </returns>
        internal static bool AddGroupFromShifts(ModelContext context, List<Shift> shifts, int dayIndex, double weight)
        {
            if (FloatComparer.IsLessOrEqual(weight, 0))
            {
                return false;
            }

            // An empty list is rejected as well; otherwise a new ShiftSet with an empty name is
            // filled with the given shifts.
            if (shifts.Count == 0)
            {
                return false;
            }

            var group = new ShiftSet(String.Empty);
            foreach (Shift s in shifts)
            {
                group.AddShift(s);
            }

            AddGroupEntry(context, new GroupPenalty(group, dayIndex, weight));
            return true;
        }

        /// <summary>
        /// Adds a shift group on request.
        /// </summary>
        internal static void AddGroupEntry(ModelContext context, GroupPenalty entry)
        {
            if (context.GetOnOffConstraint() == null)
            {
                context.SetOnOffConstraint(new ShiftTypeOnOffConstraint());
            }
            ShiftTypeOnOffConstraint constraint = context.GetOnOffConstraint();

            // Every entry goes into both the flat Groups array, read by Accumulate and
            // GetViolation, and GroupsByDay, read by EvaluateRange, so the two must stay in step.
            ArrayHelper.Append<GroupPenalty>(ref constraint.Groups, entry);

            if (constraint.GroupsByDay == null)
            {
                // Sized to the period's DayCount when the first group is added; an entry's
                // DayIndex must fall within it.
                constraint.GroupsByDay = new GroupPenalty[context.Period.DayCount][];
            }

            int dayIndex = entry.DayIndex;
            if (constraint.GroupsByDay[dayIndex] == null)
            {
                constraint.GroupsByDay[dayIndex] = new[]
                              {
                                  entry
                              };
            }
            else
            {
                // Grows the day's array by one slot and puts the entry last, preserving insertion
                // order.
                Array.Resize(ref constraint.GroupsByDay[dayIndex], constraint.GroupsByDay[dayIndex].Length + 1);
                constraint.GroupsByDay[dayIndex][constraint.GroupsByDay[dayIndex].Length - 1] = entry;
            }

            context.Period.UpdateWeightRange(entry.Weight);
        }
        #endregion Static Methods
    }
}
