namespace Scheduling
{
    using App.Rules;

    /// <summary>
    /// A constraint as the employee's definition lists it: its name, title and HTML description.
    /// One that is only shown, and never scored, raises no violation.
    /// </summary>
    internal abstract class ConstraintDefinitionBase
    {
        internal abstract string Name();

        internal abstract string Title();

        internal abstract string GetHtmlReport(Employee employee);

        /// <summary>
        /// The violations of this constraint for the employee, or null when there are none (or,
        /// with includeAll, an entry even then).
        /// </summary>
        internal virtual Constraint GetViolation(Employee employee, bool includeAll)
        {
            return null;
        }
    }

    /// <summary>
    /// A scored constraint. Its per-employee state lives on the Employee; EvaluateRange with commit
    /// stores the new values of the days in range, without commit it only returns the totals the
    /// change would give. With stopEarly the evaluation may stop as soon as the totals can no
    /// longer beat the given bounds (the result then says it was exceeded).
    /// </summary>
    internal abstract class ConstraintBase : ConstraintDefinitionBase
    {
        internal abstract ComputeResult Evaluate(Employee employee);

        internal abstract ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit);

        internal abstract ComputeResult EvaluateRange(Employee employee, int firstDay, int lastDay, bool commit, bool stopEarly, double penaltyBound, int violationBound);
    }

    /// <summary>
    /// Penalty and hard-violation count of an evaluation, and whether it stopped at a bound.
    /// </summary>
    internal class ComputeResult
    {
        private readonly double penalty;
        private readonly int hardCount;
        private readonly bool exceeded;

        internal ComputeResult(double penalty, int hardCount, bool exceeded)
        {
            this.penalty = penalty;
            this.hardCount = hardCount;
            this.exceeded = exceeded;
        }

        internal double GetPenalty()
        {
            return penalty;
        }

        internal int GetHardCount()
        {
            return hardCount;
        }

        internal bool IsExceeded()
        {
            return exceeded;
        }
    }
}
