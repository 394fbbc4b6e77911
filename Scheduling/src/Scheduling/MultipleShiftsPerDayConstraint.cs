/*
 * Names the multiple-shifts-per-day rule and reports, as its "allowed" value, the employee's
 * Definition.Context.IsLocked flag in one HTML paragraph.
 */
using App.Rules;

namespace Scheduling
{
    internal class MultipleShiftsPerDayConstraint : ConstraintDefinitionBase
    {
        internal override string Name() { return "MultipleShiftsPerDay"; }

        internal override string Title() { return "MultipleShiftsPerDay"; }

        internal MultipleShiftsPerDayConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            // The bool goes through ToString, so the text reads True or False.
            return "<p style=\"padding-top:2px;\">Multiple shifts per day allowed = " + employee.Definition.Context.IsLocked.ToString() + "</p>";
        }
    }
}
