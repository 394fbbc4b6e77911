/*
 * Configuration-only constraint: it never adds a penalty or reports a violation, and only carries
 * a list of sequence constraints used for its HTML text and for MaxWeight. With an empty list the
 * report says the employee is always used.
 */
using System.Collections.Generic;
using System.Text;
using App.Rules;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace Constraints
{
    class UseIfNeededConstraint : ConstraintBase
    {
        internal readonly List<SequenceConstraint> Constraints = new List<SequenceConstraint>();
        #region Internal Methods
        internal UseIfNeededConstraint(List<SequenceConstraint> constraints)
        {
            // The passed list replaces the initializer's empty list and is kept by reference, so
            // later changes by the caller are seen here.
            this.Constraints = constraints;
        }
        #endregion Internal Methods

        #region Interface Implementations
        internal override string GetHtmlReport(Employee employee)
        {
            if (this.Constraints.Count == 0)
            {
                return @"<p style=""padding-top:2px;"">Always use this employee.</p>";
            }

            StringBuilder htmlResult = new StringBuilder();

            htmlResult.Append(@"<p style=""padding-top:2px;"">Only use this employee when breaking the following constraints can improve the solution:<br/>");
            foreach (SequenceConstraint constraint in this.Constraints)
            {
                // Weight uses the default double ToString, so its format follows the current
                // culture.
                htmlResult.Append(constraint.Label + ". (Weight=" + constraint.Weight.ToString() + ")");
                htmlResult.Append("<br/>");
            }

            htmlResult.Append(@"</p>");

            return htmlResult.ToString();
        }

        internal override Constraint GetViolation(Employee employee, bool includeAll)
        {
            // No violation is ever reported.
            return null;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Title()
        {
            return "UseIfNeeded";
        }

        internal override ComputeResult Evaluate(Employee employee)
        {
            return this.EvaluateRange(employee, 0, employee.Solution.Problem.DayCount - 1, true);
        }

        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit)
        {
            return this.EvaluateRange(employee, first, last, commit, false, 0, 0);
        }

        internal override ComputeResult EvaluateRange(Employee employee, int first, int last, bool commit, bool incremental, double bound, int step)
        {
            // Every range scores zero penalty and zero hard violations, whatever the arguments.
            return new ComputeResult(0, 0, false);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        internal override string Name()
        {
            return "UseIfNeeded";
        }
        #endregion Interface Implementations

        #region Internal Methods

        /// <summary>
        /// Returns the largest weight among the constraints, or 0 for an empty list or when none is
        /// above 0; for weights 3, 7 and 5 it returns 7.
        /// </summary>
        internal double MaxWeight()
        {
            double weight = 0;
            foreach (SequenceConstraint constraint in this.Constraints)
            {
                if (FloatComparer.IsGreaterThan(constraint.Weight, weight))
                {
                    weight = constraint.Weight;
                }
            }

            return weight;
        }
        #endregion Internal Methods
    }
}
