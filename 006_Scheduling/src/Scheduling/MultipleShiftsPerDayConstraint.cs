using App.Rules;

namespace Scheduling
{
    internal class MultipleShiftsPerDayConstraint : ConstraintDefinitionBase
    {
        internal override string ConstraintNameAccessor() { return "MultipleShiftsPerDay"; }

        internal override string ConstraintNameText() { return "MultipleShiftsPerDay"; }

        internal MultipleShiftsPerDayConstraint() { }

        internal override string GetHtmlReport(Employee employee)
        {
            // Shows the employee's settings flag; nothing is evaluated here.
            return "<p style=\"padding-top:2px;\">Multiple shifts per day allowed = " + employee.GetSettings().Options.AllowMultipleShiftsPerDay.ToString() + "</p>";
        }
    }
}
