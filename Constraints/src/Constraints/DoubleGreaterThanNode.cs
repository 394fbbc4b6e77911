/*
 * Numeric greater-than test between two NumberNode operands. Test and the compiled expression both
 * pass the two values to Dbl.GT, so the interpreted and compiled results use the same comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class DoubleGreaterThanNode : BoolNode
{
 private NumberNode left, right;

 internal DoubleGreaterThanNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override bool Test(Roster roster)
    {
     return Dbl.GT(left.Evaluate(roster), right.Evaluate(roster));
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // GetMethod looks up the static Dbl.GT(double, double) overload, public or not; if it were
     // missing, GetMethod would return null and Expression.Call would throw.
     return Expression.Call(typeof(Dbl).
    GetMethod("GT", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " gt " + right.ToString() + ")";
 }
}
}
