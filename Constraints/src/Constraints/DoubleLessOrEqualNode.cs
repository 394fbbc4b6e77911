/*
 * Numeric less-or-equal test between two NumberNode operands. Test and the compiled expression
 * both pass the two values to Dbl.LE, so the interpreted and compiled results use the same
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class DoubleLessOrEqualNode : BoolNode
{
 private NumberNode left, right;

 internal DoubleLessOrEqualNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override bool Test(Roster roster)
    {
     return Dbl.LE(left.Evaluate(roster), right.Evaluate(roster));
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // The reflection lookup must match Dbl.LE's exact (double, double) signature; if no such
     // overload exists, GetMethod returns null and Expression.Call throws.
     return Expression.Call(typeof(Dbl).
    GetMethod("LE", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " le " + right.ToString() + ")";
 }
}
}
