/*
 * Returns the absolute value of one numeric subexpression. Evaluate computes it directly, and
 * BuildExpression builds an expression tree that calls Dbl.Abs. Term collection and text rendering
 * pass straight through to the operand.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
	class AbsoluteNode : NumberNode
	{
		private NumberNode operand;

		internal AbsoluteNode(
			NumberNode arg)
		{
			operand = arg;
		}

		internal override double Evaluate(Roster parameter)
		{
			return Dbl.Abs(operand.Evaluate(parameter));
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			// Finds the static Abs(double) overload on Dbl by reflection, public or not, so the
			// compiled tree calls the same routine that Evaluate uses.
			return Expression.Call(typeof(Dbl).GetMethod("Abs", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double), }, null), operand.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			operand.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "abs(" + operand.ToString() + ")";
		}
	}
}
