/*
 * Logical negation of one BoolNode; Expression.Not on a bool operand compiles to the same logical
 * not that Test applies.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class NotNode : BoolNode
{
 private BoolNode operand;

 internal NotNode(BoolNode inner)
    {
     operand = inner;
 }

 internal override bool Test(Roster roster)
    {
     return !operand.Test(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Not(operand.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     operand.CollectTerms(varlist);
 }

 public override string ToString()
    {
     // Printed as (! operand), with its own enclosing parentheses.
     return "(! " + operand.ToString() + ")";
 }
}
}
