/*
 * A constant false leaf. Test and the compiled tree both give false, it adds nothing to the term
 * pool, and it prints as false.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
	class FalseNode : BoolNode
	{
		internal FalseNode()
		{
		}

		internal override bool Test(Roster parameter)
		{
			return false;
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Constant(false, typeof(bool));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
		}

		public override string ToString()
		{
			return "false";
		}
	}
}
