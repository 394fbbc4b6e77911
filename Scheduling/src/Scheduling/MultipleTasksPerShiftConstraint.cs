/*
 * Names the multiple-tasks-per-shift rule and reports, as its "allowed" value, the employee's
 * Definition.Context.IsValid flag in one HTML paragraph.
 */
using App.Rules;

namespace Scheduling
{
    internal class MultipleTasksPerShiftConstraint : ConstraintDefinitionBase
    {
        internal override string Name() { return "MultipleTasksPerShift"; }

        internal override string Title() { return "MultipleTasksPerShift"; }

        internal MultipleTasksPerShiftConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            // The bool goes through ToString, so the text reads True or False.
            return "<p style=\"padding-top:2px;\">Multiple tasks per shift allowed = " + employee.Definition.Context.IsValid.ToString() + "</p>";
        }
    }
}
