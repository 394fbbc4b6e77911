/*
 * True when two boolean subexpressions agree, so it works as logical equivalence. The compiled
 * form uses Expression.Equal on the two bool trees.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
	class BoolEqualNode : BoolNode
	{
		private BoolNode left;

		private BoolNode right;

		internal BoolEqualNode(
			BoolNode arg1,
			BoolNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override bool Test(Roster parameter)
		{
			// Both sides are always tested. For example, false == false gives true and true ==
			// false gives false.
			return left.Test(parameter) == right.Test(parameter);
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Equal(left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + left.ToString() + " == " + right.ToString() + ")";
		}
	}
}
