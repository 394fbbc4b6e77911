/*
 * Pairwise maximum and minimum of two NumberNode operands, computed by a direct comparison in
 * Evaluate and by calls to Dbl.Max and Dbl.Min in the compiled expression.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class MaxNode : NumberNode
{
 private NumberNode left, right;

 internal MaxNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override double Evaluate(Roster roster)
    {
     // Both operands are always evaluated, left first, before they are compared.
     double v0 = left.Evaluate(roster), v1 = right.Evaluate(roster);
     // Strict comparison: on a tie the right value is returned, so 4 and 4 gives the right-hand 4;
     // if either value is NaN the comparison is false and the right value is returned.
     if (v0 > v1)
     {
         return v0;
     }
     else
     {
         return v1;
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Call(typeof(Dbl).
    GetMethod("Max", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "max(" + left.ToString() + "," + right.ToString() + ")";
 }
}
 internal class MinNode : NumberNode
{
 private NumberNode left, right;

 internal MinNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override double Evaluate(Roster roster)
    {
     double v0 = left.Evaluate(roster), v1 = right.Evaluate(roster);
     // Mirrors MaxNode: ties and NaN comparisons return the right operand's value, while 2 and 5
     // returns the left 2.
     if (v0 < v1)
     {
         return v0;
     }
     else
     {
         return v1;
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Call(typeof(Dbl).
    GetMethod("Min", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "min(" + left.ToString() + "," + right.ToString() + ")";
 }
}
}
