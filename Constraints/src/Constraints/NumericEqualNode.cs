/*
 * True when two numeric subexpressions are equal according to Dbl.EQ. The compiled tree calls the
 * same two-argument EQ method found by reflection, so both paths agree.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
	class NumericEqualNode : BoolNode
	{
		private NumberNode left;

		private NumberNode right;

		internal NumericEqualNode(
			NumberNode arg1,
			NumberNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override bool Test(Roster parameter)
		{
			// Equality goes through Dbl.EQ instead of the == operator, and both operands are
			// evaluated every time.
			return Dbl.EQ(left.Evaluate(parameter), right.Evaluate(parameter));
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Call(typeof(Dbl).GetMethod("EQ", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + left.ToString() + " eq " + right.ToString() + ")";
		}
	}
}
