/*
 * Adds two numeric subexpressions. Evaluate adds left and right against the same roster, and
 * BuildExpression emits the matching Expression.Add. CollectTerms visits left before right, so the
 * left operand's terms enter the pool first.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
	class AddNode : NumberNode
	{
		private NumberNode left;

		private NumberNode right;

		internal AddNode(
			NumberNode arg1,
			NumberNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override double Evaluate(Roster parameter)
		{
			return left.Evaluate(parameter) + right.Evaluate(parameter);
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Add(left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			// The sum is always wrapped in parentheses, so nested sums print unambiguously, for
			// example ((a + b) + c).
			return "(" + left.ToString() + " + " + right.ToString() + ")";
		}
	}
}
