/*
 * Power and rounding nodes over NumberNode operands. PowerNode raises a base to an exponent
 * through Dbl.Pow and replaces any infinite or NaN result with 0. RoundNode rounds through
 * Dbl.Round with midpoints away from zero. Each pairs an interpreted Evaluate with a compiled
 * expression that applies the same rule, and CollectTerms gathers variables from every operand.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class PowerNode : NumberNode
{
 private NumberNode baseValue, exponent;

 internal PowerNode(NumberNode lhs, NumberNode rhs)
    {
     baseValue = lhs;
     exponent = rhs;
 }

 internal override double Evaluate(Roster roster)
    {
     double v = Dbl.Pow(baseValue.Evaluate(roster), exponent.Evaluate(roster));
     // Unlike the logarithm nodes, positive infinity is also mapped to 0, so every non-finite
     // power result becomes 0.
     if (double.IsNegativeInfinity(v) || double.IsPositiveInfinity(v) || double.IsNaN(v))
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
     // A block-local variable stores the power once, so both subtrees and Dbl.Pow run a single
     // time and the three checks and the result all read it.
     ParameterExpression varValue = Expression.Variable(typeof(double), "value");
     BinaryExpression assign = Expression.Assign(
         varValue,
         Expression.Call(
             typeof(Dbl).GetMethod("Pow", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(double) }, null),
             baseValue.BuildExpression(roster), exponent.BuildExpression(roster)
         )
     );
     // Nested OrElse tests negative infinity, then positive infinity, then NaN, stopping at the
     // first match and choosing 0.0.
     ConditionalExpression cond = Expression.Condition(
         Expression.OrElse(
             Expression.OrElse(
                     Expression.Call(typeof(double).GetMethod("IsNegativeInfinity", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue),
                     Expression.Call(typeof(double).GetMethod("IsPositiveInfinity", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue)
                 ),
                 Expression.Call(typeof(double).GetMethod("IsNaN", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(double) }, null), varValue)
         ),
         Expression.Constant(0.0, typeof(double)),
         varValue);
     return Expression.Block(new ParameterExpression[] { varValue }, assign, cond);
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     baseValue.CollectTerms(varlist);
     exponent.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "pow(" + baseValue.ToString() + "," + exponent.ToString() + ")";
 }
}
 internal class RoundNode : NumberNode
{
 private NumberNode operand;

 internal RoundNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     // MidpointRounding.AwayFromZero is the mode that sends halves away from zero, so 2.5 is meant
     // to become 3 and -2.5 to become -3.
     return Dbl.Round(operand.Evaluate(roster), MidpointRounding.AwayFromZero);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // The lookup needs the (double, MidpointRounding) overload of Dbl.Round, and the mode is
     // passed as a constant so the compiled result matches Evaluate.
     return Expression.Call(typeof(Dbl).
    GetMethod("Round", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof(double), typeof(MidpointRounding) }, null), operand.BuildExpression(roster), Expression.Constant(MidpointRounding.AwayFromZero, typeof(MidpointRounding)));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "round(" + operand.ToString() + ")";
 }
}
}
