/*
 * Abstract base for numeric rule nodes that produce a double through Evaluate, along with
 * SubtractNode, its binary difference.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;
using Rostering2;

namespace Constraints
{
	abstract class NumberNode : RuleNode
	{
		internal abstract double Evaluate(Roster parameter);
	}

	/// <summary>
	/// Subtracts the right subexpression from the left, both interpreted and compiled. Terms are
	/// collected left then right.
	/// </summary>
	class SubtractNode : NumberNode
	{
		private NumberNode left;

		private NumberNode right;

		internal SubtractNode(
			NumberNode arg1,
			NumberNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override double Evaluate(Roster parameter)
		{
			// Order matters: left minus right, so 5 and 3 give 2, while 3 and 5 give -2.
			return left.Evaluate(parameter) - right.Evaluate(parameter);
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Subtract(left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + left.ToString() + " - " + right.ToString() + ")";
		}
	}
}
