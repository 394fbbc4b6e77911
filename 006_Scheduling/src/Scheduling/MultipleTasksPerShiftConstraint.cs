using App.Rules;

namespace Scheduling
{
    internal class MultipleTasksPerShiftConstraint : ConstraintDefinitionBase
    {
        internal override string ConstraintNameAccessor() { return "MultipleTasksPerShift"; }

        internal override string ConstraintNameText() { return "MultipleTasksPerShift"; }

        internal MultipleTasksPerShiftConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            // Shows the employee's settings flag; nothing is evaluated here.
            return "<p style=\"padding-top:2px;\">Multiple tasks per shift allowed = " + employee.GetSettings().Options.AllowMultipleTasksPerShift.ToString() + "</p>";
        }
    }
}
