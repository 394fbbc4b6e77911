/*
 * Rounds one numeric subexpression down to a whole value. Evaluate uses Dbl.Floor, and
 * BuildExpression compiles a call to that same method. Term collection and printing delegate to
 * the operand.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
	class FloorNode : NumberNode
	{
		private NumberNode operand;

		internal FloorNode(
			NumberNode arg)
		{
			operand = arg;
		}

		internal override double Evaluate(Roster parameter)
		{
			return Dbl.Floor(operand.Evaluate(parameter));
		}

		internal override Expression BuildExpression(ParameterExpression p)
		{
			// The Floor(double) method is resolved by reflection across public and non-public
			// statics, so both evaluation paths share one routine.
			return Expression.Call(typeof(Dbl).GetMethod("Floor", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double), }, null), operand.BuildExpression(p));
		}

		internal override void CollectTerms(List<SchedulePattern> pool)
		{
			operand.CollectTerms(pool);
		}

		public override string ToString()
		{
			return "floor(" + operand.ToString() + ")";
		}
	}
}
