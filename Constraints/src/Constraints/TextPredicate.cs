/*
 * A boolean leaf that holds only text. It tests true for every roster, compiles to the constant
 * true, adds no terms and prints its stored text unchanged.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
	class TextPredicate : BoolNode
	{
		private string text;

		internal TextPredicate(string value)
		{
			text = value;
		}

		internal override bool Test(Roster parameter)
		{
			return true;
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Constant(true);
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
		}

		public override string ToString()
		{
			return text;
		}
	}
}
