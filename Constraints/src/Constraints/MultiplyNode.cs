/*
 * Numeric product of two NumberNode operands, interpreted with the * operator and compiled with
 * Expression.Multiply.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;

namespace Constraints
{
 internal class MultiplyNode : NumberNode
{
 private NumberNode left, right;

 internal MultiplyNode(NumberNode lhs, NumberNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override double Evaluate(Roster roster)
    {
     // Plain double multiplication with no overflow check: large factors give infinity rather than
     // an exception, and 0 times infinity gives NaN.
     return left.Evaluate(roster)*right.Evaluate(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Multiply(left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " * " + right.ToString() + ")";
 }
}
}
