/*
 * Sign of a NumberNode value as -1, 0 or 1, with zero decided by Dbl.EQ rather than exact
 * equality, in both the interpreted and the compiled form.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class SignNode : NumberNode
{
 private NumberNode operand;

 internal SignNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     double v = operand.Evaluate(roster);
     // Zero is tested first through Dbl.EQ, and only values it does not treat as zero reach the
     // plain < 0 test, so -3 gives -1.0 and 7 gives 1.0.
     if (Dbl.EQ(v, 0.0))
     {
         return 0;
     }
     else
     {
         if (v < 0.0)
         {
             return -1.0;
         }
         else
         {
             return 1.0;
         }
     }
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // The operand is stored in a block-local variable so its subtree runs once before the two
     // comparisons.
     ParameterExpression varValue = Expression.Variable(typeof(double), "value");
     BinaryExpression assign = Expression.Assign(varValue, operand.BuildExpression(roster));
     ConditionalExpression cond =
         Expression.Condition(Expression.Call(
         typeof(Dbl).GetMethod("EQ", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] { typeof(double), typeof(double) }, null), varValue, Expression.Constant(0.0, typeof(double))),
         Expression.Constant(0.0, typeof(double)),
         Expression.Condition(Expression.LessThan(varValue, Expression.Constant(0.0, typeof(double))),
     Expression.Constant(-1.0, typeof(double)),
     Expression.Constant(1.0, typeof(double))));
     return Expression.Block(new ParameterExpression[] { varValue }, assign, cond);
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "sign(" + operand.ToString() + ")";
 }
}
}
