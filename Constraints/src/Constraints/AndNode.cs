/*
 * Logical conjunction of two boolean subexpressions, available both as a direct Test and as a
 * compiled AndAlso tree. Terms are gathered from both sides, left first.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
	class AndNode : BoolNode
	{
		private BoolNode left;

		private BoolNode right;

		internal AndNode(
			BoolNode arg1,
			BoolNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override bool Test(Roster parameter)
		{
			// Short-circuits: when left is false the right subtree is never tested. AndAlso gives
			// the compiled tree the same behaviour.
			return left.Test(parameter) && right.Test(parameter);
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.AndAlso(left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + left.ToString() + " and " + right.ToString() + ")";
		}
	}
}
