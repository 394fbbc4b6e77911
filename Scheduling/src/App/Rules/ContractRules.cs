namespace App.Rules
{
    using System;
    using Scheduling;

    /// <summary>
    /// A daily rest rule: every day, counted from DayStart, must hold one rest of at least
    /// RestTicks. Rest shift types count as rest. The day is exempt when the next day's shift type
    /// is one of the exceptions, or the next day is off and ExceptionIncludesOff is set.
    /// </summary>
    internal class DayOff : ConstraintResultBase
    {
        internal readonly TimeSpan DayStart;
        internal readonly int[] RestShiftTypes;
        internal readonly long RestTicks;
        internal readonly int[] ExceptionShiftTypes;
        internal readonly bool IsHard;
        internal readonly bool ExceptionIncludesOff;

        internal DayOff(TimeSpan dayStart, double weight, string label, int[] restShiftTypes, long restTicks, int[] exceptionShiftTypes, bool isHard, bool exceptionIncludesOff)
        {
            DayStart = dayStart;
            Weight = weight;
            Label = label;
            Function = TaskCategory.Neutral;
            RestShiftTypes = restShiftTypes;
            RestTicks = restTicks;
            ExceptionShiftTypes = exceptionShiftTypes;
            IsHard = isHard;
            ExceptionIncludesOff = exceptionIncludesOff;
        }
    }

    /// <summary>
    /// A minimum or maximum shift length in minutes, for one day or every day without its own.
    /// </summary>
    internal class Qualification : LengthConstraint
    {
        internal Qualification(int dayIndex, double length, TaskLabel kind, double weight, TaskCategory function, string label, bool isHard)
            : base(dayIndex, length, kind, weight, function, label, isHard)
        {
        }
    }

    /// <summary>
    /// A shift start and end window (times of day) for one day, or with a negative DayIndex for
    /// every day from FirstDay to LastDay (either may be -1 for open) without its own window.
    /// </summary>
    internal class ManualAssignment
    {
        internal readonly int DayIndex;
        internal readonly TimeSpan MinStart;
        internal readonly TimeSpan MaxStart;
        internal readonly TimeSpan MinEnd;
        internal readonly TimeSpan MaxEnd;
        internal readonly int FirstDay;
        internal readonly int LastDay;

        internal ManualAssignment(int dayIndex, TimeSpan minStart, TimeSpan maxStart, TimeSpan minEnd, TimeSpan maxEnd, int firstDay, int lastDay)
        {
            DayIndex = dayIndex;
            MinStart = minStart;
            MaxStart = maxStart;
            MinEnd = minEnd;
            MaxEnd = maxEnd;
            FirstDay = firstDay;
            LastDay = lastDay;
        }
    }
}
