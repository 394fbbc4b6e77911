/*
 * Numeric negation of one NumberNode, interpreted with unary minus and compiled with
 * Expression.Negate; the operand's schedule variables are passed through unchanged.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class NegateNode : NumberNode
{
 private NumberNode operand;

 internal NegateNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     return -operand.Evaluate(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Negate(operand.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     // No parentheses are added around the operand text.
     return "-" + operand.ToString();
 }
}
}
