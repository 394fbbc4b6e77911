/*
 * Defines a single minimum-rest value, kept in minutes and in ticks, and reports it as a
 * hard-constraint paragraph. The parameterless constructor leaves both values at zero.
 */
using System;
using System.Linq;
using System.Text;
using App.Rules;

namespace Scheduling
{
    internal class MinRestTimeConstraint : ConstraintDefinitionBase
    {
        /// <summary>
        /// Holds the constructor's minutes argument unchanged; the report labels it as minutes.
        /// </summary>
        internal readonly double MinRestHours;

        internal readonly long MinRestTicks;

        internal override string Name() { return "MinRestTime"; }

        internal override string Title() { return "MinRestTime"; }

        internal MinRestTimeConstraint(double minutes)
        {
            MinRestHours = minutes;
            // Example: 30 minutes × 600,000,000 = 18,000,000,000 ticks.
            MinRestTicks = (long)(minutes * TimeSpan.TicksPerMinute);
        }

        internal MinRestTimeConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            StringBuilder s = new StringBuilder("<p>Min rest time = " + Format.Number(MinRestHours) + " minutes (" + Format.Duration(MinRestHours) + ").");
            s.Append("<br/>[Hard Constraint]</p>");

            return s.ToString();
        }
    }
}
