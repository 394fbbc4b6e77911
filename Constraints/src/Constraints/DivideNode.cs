/*
 * Divides one numeric subexpression by another, and gives 0 instead of dividing when Dbl.EQ judges
 * the denominator equal to zero. Evaluate and the compiled expression follow the same order: the
 * denominator is computed first, and the numerator only when the denominator is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
	class DivideNode : NumberNode
	{
		private NumberNode numerator;

		private NumberNode denominator;

		internal DivideNode(
			NumberNode arg1,
			NumberNode arg2)
		{
			numerator = arg1;
			denominator = arg2;
		}

		internal override double Evaluate(Roster parameter)
		{
			double denom = denominator.Evaluate(parameter);
			// Example: 6 / 0 yields 0, while 6 / 3 yields 2. When the result is 0, the numerator
			// subtree is never evaluated.
			if (Dbl.EQ(denom, 0))
			{
				return 0;
			}

			return numerator.Evaluate(parameter) / denom;
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			// A block-local variable holds the denominator, so in compiled code its subtree runs
			// once and serves both the zero test and the division.
			ParameterExpression varExp = Expression.Variable(typeof(double), "value");
			Expression assExp = Expression.Assign(varExp, denominator.BuildExpression(p));
			// The numerator tree sits only in the false branch of the condition, which mirrors the
			// early return in Evaluate.
			ConditionalExpression condExp = Expression.Condition(
				Expression.Call(typeof(Dbl).GetMethod("EQ", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), varExp, Expression.Constant((double)0, typeof(double))),
				Expression.Constant((double)0, typeof(double)), Expression.Divide(numerator.BuildExpression(p), varExp));

			return Expression.Block(
				new ParameterExpression[] { varExp },
				new Expression[] { assExp, condExp });
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			numerator.CollectTerms(pool);
			denominator.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + numerator.ToString() + " / " + denominator.ToString() + ")";
		}
	}
}
