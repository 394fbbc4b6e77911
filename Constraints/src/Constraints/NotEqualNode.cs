/*
 * Inequality nodes: NotEqualNode compares two boolean subtrees, and DoubleNotEqualNode compares
 * two numeric ones through Dbl.NE. Each has an interpreted test and a matching compiled
 * expression. The printed forms differ, using != for booleans and ne for numbers.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;


namespace Constraints
{
 internal class NotEqualNode : BoolNode
{
 private BoolNode left, right;

 internal NotEqualNode(BoolNode lhs, BoolNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override bool Test(Roster roster)
    {
     // For booleans this is exclusive-or: true when exactly one side holds, so true and false
     // gives true while true and true gives false; both sides are always tested.
     return !(left.Test(roster) == right.Test(roster));
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // Expression.NotEqual on two bool operands gives the same exclusive-or result without
     // short-circuiting.
     return Expression.NotEqual(left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " != " + right.ToString() + ")";
 }
}
 internal class DoubleNotEqualNode : BoolNode
{
 private NumberNode left, right;

 internal DoubleNotEqualNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override bool Test(Roster roster)
    {
     // Deciding numeric inequality is left entirely to Dbl.NE, in the same way as in the compiled
     // form.
     return Dbl.NE(left.Evaluate(roster), right.Evaluate(roster));
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Call(typeof(Dbl).
    GetMethod("NE", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] { typeof(double), typeof(double) }, null), left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " ne " + right.ToString() + ")";
 }
}
}
