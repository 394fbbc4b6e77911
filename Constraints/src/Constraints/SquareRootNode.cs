/*
 * Square root of a NumberNode value, with negative inputs clamped to a result of 0, applied the
 * same way by Evaluate and by the compiled block.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class SquareRootNode : NumberNode
{
 private NumberNode operand;

 internal SquareRootNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     double v = operand.Evaluate(roster);
     // Negatives return 0 instead of reaching Dbl.Sqrt: -4 gives 0, while 9 goes on to Dbl.Sqrt.
     // NaN fails the < 0 test and is passed on.
     if (v < 0)
     {
         return 0;
     }
     else
     {
         return Dbl.Sqrt(v);
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // A block-local variable keeps the operand value, so the subtree runs once for both the test
     // and the root.
     ParameterExpression varValue = Expression.Variable(typeof(double), "value");
     BinaryExpression assign = Expression.Assign(varValue, operand.BuildExpression(roster));
     ConditionalExpression cond = Expression.Condition(Expression.LessThan(varValue, Expression.Constant(0.0, typeof(double))),
     Expression.Constant(0.0, typeof(double)),
     Expression.Call(
         typeof(Dbl).GetMethod("Sqrt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] { typeof(double) }, null), varValue));
     return Expression.Block(new ParameterExpression[] { varValue }, assign, cond);
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "sqrt(" + operand.ToString() + ")";
 }
}
}
