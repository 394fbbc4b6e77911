namespace Scheduling
{
    using System.Collections.Generic;
    using App.Rules;
    using Constraints;

    /// <summary>
    /// One employee as the problem file defines it: id, name, contract group, skills, requests,
    /// fixed assignments, exclusions and the tasks the employee may not take.
    /// </summary>
    internal class ModelContext
    {
        internal readonly string Id;
        internal string Name;
        internal int Index;
        internal readonly SchedulingPeriod Period;
        internal readonly ScheduleContext Context;

        /// <summary>
        /// Fixed assignments: task to shift id (null when the task has none).
        /// </summary>
        internal readonly Dictionary<TimeBlock, string> FixedAssignments = new Dictionary<TimeBlock, string>();

        /// <summary>
        /// Tasks named by NotTask or NotShift.
        /// </summary>
        internal readonly HashSet<TimeBlock> Exclusions = new HashSet<TimeBlock>();

        /// <summary>
        /// Tasks inside a NoShift window or needing a skill the employee lacks.
        /// </summary>
        internal readonly HashSet<TimeBlock> BlockedTasks = new HashSet<TimeBlock>();

        private readonly Dictionary<int, ResourceEntry> skills = new Dictionary<int, ResourceEntry>();
        private readonly List<ConstraintBase> ownConstraints = new List<ConstraintBase>();
        private ShiftTypeOnOffConstraint onOffConstraint;

        internal ModelContext(string id, SchedulingPeriod period, ScheduleContext context)
        {
            Id = id;
            Name = id;
            Period = period;
            Context = context;
        }

        internal string ContractIds
        {
            get { return Context == null ? "" : string.Join(", ", Context.Labels); }
        }

        /// <summary>
        /// Every constraint of the employee: the contract group's, then the employee's own requests
        /// and weighted skills. The settings that are only shown come first.
        /// </summary>
        internal ConstraintDefinitionBase[] Constraints
        {
            get
            {
                List<ConstraintDefinitionBase> list = new List<ConstraintDefinitionBase>();
                ScheduleContext c = Context;
                if (c != null)
                {
                    if (c.Teachers != null) { list.Add(c.Teachers); }
                    list.Add(new Scheduling.MultipleShiftsPerDayConstraint());
                    list.Add(new MultipleTasksPerShiftConstraint());
                    ConstraintDefinitionBase[] scored = { c.Groups, c.Rooms, c.Courses, c.Periods, c.Subjects, c.Sections, c.Terms, c.Slots, c.Shifts, c.Rules, c.Blocks, c.Campuses, c.Buildings };
                    foreach (ConstraintDefinitionBase item in scored)
                    {
                        if (item != null) { list.Add(item); }
                    }
                }
                if (onOffConstraint != null) { list.Add(onOffConstraint); }
                list.AddRange(ownConstraints);
                return list.ToArray();
            }
        }

        internal Dictionary<int, ResourceEntry> GetSkills()
        {
            return skills;
        }

        internal void AddConstraint(ConstraintBase constraint)
        {
            ownConstraints.Add(constraint);
        }

        internal void InitializeSkills()
        {
            foreach (ConstraintBase constraint in ownConstraints)
            {
                WeightedSkillsConstraint weighted = constraint as WeightedSkillsConstraint;
                if (weighted != null) { weighted.LoadSkills(this); }
            }
        }

        internal ShiftTypeOnOffConstraint GetOnOffConstraint()
        {
            return onOffConstraint;
        }

        internal void SetOnOffConstraint(ShiftTypeOnOffConstraint constraint)
        {
            onOffConstraint = constraint;
        }

        internal ShiftStartEndConstraint GetShiftWindows()
        {
            return Context == null ? null : Context.Blocks;
        }

        internal void Assign(TimeBlock task, string shiftId)
        {
            FixedAssignments[task] = shiftId;
        }

        internal void Exclude(TimeBlock task)
        {
            Exclusions.Add(task);
        }

        internal void AddBlockedTask(TimeBlock task)
        {
            BlockedTasks.Add(task);
        }

        /// <summary>
        /// True when a task of the day is fixed to the employee or excluded from the employee, as
        /// freezing a day does.
        /// </summary>
        internal bool IsDayFixed(int day)
        {
            foreach (TimeBlock task in FixedAssignments.Keys)
            {
                if (task.Index == day) { return true; }
            }
            foreach (TimeBlock task in Exclusions)
            {
                if (task.Index == day) { return true; }
            }
            return false;
        }

        /// <summary>
        /// True when the employee holds every skill the task requires.
        /// </summary>
        internal bool HasSkillsFor(TimeBlock task)
        {
            foreach (int skill in task.Indices)
            {
                if (!skills.ContainsKey(skill)) { return false; }
            }
            return true;
        }
    }
}
