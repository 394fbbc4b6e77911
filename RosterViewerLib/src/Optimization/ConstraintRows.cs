/*
 * Builds the single-column constraint table, 300 wide. Rows for the Scheduling employee's
 * constraints come first, then the rule set's rules, then the employee schedule's validation
 * rules; a null source is skipped. Each row is one clickable-text cell wrapping a
 * ConstraintMenuItem. That item carries only the source the row came from, the constraint's name
 * and its display text.
 */
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    /// <summary>
    /// The constraint list of the constraints browser: one clickable row per constraint of the
    /// item shown (a ShiftSolver rule set, a ScheduleSolver employee or an AutoRoster employee
    /// schedule; sources left null add nothing). A scored constraint shows its penalty.
    /// </summary>
    internal class ConstraintRows : TextTableDataSource
    {
        internal ConstraintRows(ShiftSolver.RuleSet ruleSet, Rostering.EmployeeSchedule teamConstraints, Scheduling.Employee constraintBlock, ConstraintsBrowser.ConstraintsBrowserPanel browserPanel)
            : base(new TableColumn("Constraint", 300, 0))
        {
            if (constraintBlock != null)
            {
                foreach (Scheduling.ConstraintDefinitionBase constraint in constraintBlock.Definition.Constraints)
                {
                    Scheduling.ConstraintBase scored = constraint as Scheduling.ConstraintBase;
                    // Only constraints that are ConstraintBase are evaluated against
                    // constraintBlock; the others show their title alone, without a penalty.
                    string text = scored == null ? constraint.Title() : constraint.Title() + " (" + RosterViewerWindow.FormatNumber(scored.Evaluate(constraintBlock).GetPenalty()) + ")";
                    Add(new ConstraintMenuItem(null, null, constraintBlock, constraint.Name(), text, browserPanel));
                }
            }
            if (ruleSet != null)
            {
                foreach (ShiftSolver.RuleItem rule in ruleSet.Flags.Rules)
                {
                    ShiftSolver.RuleExpression expression = rule as ShiftSolver.RuleExpression;
                    // Likewise, only a RuleExpression shows a value, and that value is computed on
                    // the whole rule set.
                    string text = expression == null ? rule.Name() : rule.Name() + " (" + RosterViewerWindow.FormatNumber(expression.Value(ruleSet)) + ")";
                    Add(new ConstraintMenuItem(ruleSet, null, null, rule.Name(), text, browserPanel));
                }
            }
            if (teamConstraints != null)
            {
                foreach (Rostering2.ConstraintBase rule in teamConstraints.Person.ValidationRules)
                {
                    // Every validation rule shows its penalty for this schedule. The row is
                    // labelled by DisplayName, while Name is what the item keeps.
                    string text = rule.DisplayName() + " (" + RosterViewerWindow.FormatNumber(rule.Penalty(teamConstraints)) + ")";
                    Add(new ConstraintMenuItem(null, teamConstraints, null, rule.Name(), text, browserPanel));
                }
            }
        }

        private void Add(ConstraintMenuItem item)
        {
            bodyRowSet.AddRow(new ContentAndStyle(new CellContent(CellContent.ContentType.ClickableText, item), null));
        }
    }
}
