/*
 * Logarithm nodes, one through Dbl.Log10 and one through Dbl.Log, turn a NumberNode result into
 * its logarithm and replace a negative-infinity or NaN result with 0. Each class pairs an
 * interpreted Evaluate with a BuildExpression that compiles the same guard into an expression
 * block. CollectTerms and ToString simply pass through to the operand.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class Log10Node : NumberNode
{
 private NumberNode operand;

 internal Log10Node(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     double v = Dbl.Log10(operand.Evaluate(roster));
     // Only negative infinity and NaN are mapped to 0; positive infinity from the logarithm is
     // returned as is.
     if (double.IsNegativeInfinity(v) || double.IsNaN(v))
     {
         return 0;
     }
     else
     {
         return v;
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // A block-scoped local holds the logarithm, so the operand subtree and the Dbl.Log10 call run
     // once and the same value feeds both checks and the result.
     ParameterExpression varValue = Expression.Variable(typeof(double), "value");
     BinaryExpression assign = Expression.Assign(
         varValue,
         Expression.Call(
             typeof(Dbl).GetMethod("Log10", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null),
             operand.BuildExpression(roster)
         )
     );
     // OrElse skips the NaN check when the value is already negative infinity; either case yields
     // the constant 0.0.
     ConditionalExpression cond = Expression.Condition(
         Expression.OrElse(
             Expression.Call(typeof(double).GetMethod("IsNegativeInfinity", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue),
             Expression.Call(typeof(double).GetMethod("IsNaN", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue)
         ),
         Expression.Constant(0.0, typeof(double)),
         varValue);
     // Declaring varValue as a block variable scopes it to this block, so nested log nodes each
     // get their own variable even though every one is named value.
     return Expression.Block(new ParameterExpression[] { varValue }, assign, cond);
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "log10(" + operand.ToString() + ")";
 }
}
 internal class LogNode : NumberNode
{
 private NumberNode operand;

 internal LogNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     // Same rule as Log10Node, applied to Dbl.Log: negative infinity or NaN becomes 0, and any
     // other value is returned unchanged.
     double v = Dbl.Log(operand.Evaluate(roster));
     if (double.IsNegativeInfinity(v) || double.IsNaN(v))
     {
         return 0;
     }
     else
     {
         return v;
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     ParameterExpression varValue = Expression.Variable(typeof(double), "value");
     BinaryExpression assign = Expression.Assign(
         varValue,
         Expression.Call(
             typeof(Dbl).GetMethod("Log", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null),
             operand.BuildExpression(roster)
         )
     );
     ConditionalExpression cond = Expression.Condition(
         Expression.OrElse(
             Expression.Call(typeof(double).GetMethod("IsNegativeInfinity", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue),
             Expression.Call(typeof(double).GetMethod("IsNaN", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue)
         ),
         Expression.Constant(0.0, typeof(double)),
         varValue);
     return Expression.Block(new ParameterExpression[] { varValue }, assign, cond);
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "log(" + operand.ToString() + ")";
 }
}
}
