/*
 * Constant boolean node that always passes: Test returns true, the compiled form is a true
 * constant, and it contributes no schedule variables.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class TrueNode : BoolNode
{
 internal TrueNode()
    {
 }

 internal override bool Test(Roster roster)
    {
     return true;
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Constant(true, typeof(bool));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
 }

 public override string ToString()
    {
     return "true";
 }
}
}
