/*
 * Turns numbers, minute counts and limit kinds into the invariant text used in the constraint
 * reports.
 */
namespace App.Rules
{
    using System;
    using System.Globalization;
    using Scheduling;

    /// <summary>
    /// Text forms of numbers, durations and limit kinds used in the reports.
    /// </summary>
    internal static class Format
    {
        internal static string Number(double value)
        {
            // At most two decimals with a point whatever the culture: 3.14159 gives "3.14" and 2.5
            // gives "2.5".
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Minutes as hours and minutes, for example 570 gives "9:30".
        /// </summary>
        internal static string Duration(double minutes)
        {
            long total = (long)Math.Round(minutes);
            string sign = total < 0 ? "-" : "";
            // The sign is taken before the absolute value, so -75 gives "-1:15" and not "-1:-15".
            total = Math.Abs(total);
            return sign + (total / 60).ToString(CultureInfo.InvariantCulture) + ":" + (total % 60).ToString("00", CultureInfo.InvariantCulture);
        }

        internal static string Text(TaskLabel kind)
        {
            // Assigned reads as a maximum; any other kind as a minimum.
            return kind == TaskLabel.Assigned ? "Max" : "Min";
        }

        internal static string Text(TaskCategory function)
        {
            // The names match the penalty shapes in ConstraintResultBase.ComputePenalty for the
            // same values.
            switch (function)
            {
                case TaskCategory.Warning:
                    return "Quadratic";
                case TaskCategory.Highlight:
                    return "Constant";
                default:
                    return "Linear";
            }
        }
    }
}
