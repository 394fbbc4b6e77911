/*
 * True when the left numeric subexpression is at least the right one, as decided by Dbl.GE. The
 * compiled form calls the same Dbl.GE method through reflection, so interpreted and compiled
 * results match.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
	class GreaterOrEqualNode : BoolNode
	{
		private NumberNode left;

		private NumberNode right;

		internal GreaterOrEqualNode(
			NumberNode arg1,
			NumberNode arg2)
		{
			left = arg1;
			right = arg2;
		}

		internal override bool Test(Roster parameter)
		{
			// Both operands are evaluated on every test, left first, and their comparison goes
			// through Dbl.GE rather than the >= operator.
			return Dbl.GE(left.Evaluate(parameter), right.Evaluate(parameter));
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			return Expression.Call(typeof(Dbl).GetMethod("GE", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(p), right.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			left.CollectTerms(pool);
			right.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "(" + left.ToString() + " ge " + right.ToString() + ")";
		}
	}
}
