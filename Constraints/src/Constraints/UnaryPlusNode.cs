/*
 * Unary plus over a NumberNode: Evaluate returns the operand's value unchanged and
 * Expression.UnaryPlus compiles to the same identity, while terms and text pass through with a
 * leading +.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class UnaryPlusNode : NumberNode
{
 private NumberNode operand;

 internal UnaryPlusNode(NumberNode inner)
    {
     operand = inner;
 }

 internal override double Evaluate(Roster roster)
    {
     return operand.Evaluate(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.UnaryPlus(operand.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "+" + operand.ToString();
 }
}
}
