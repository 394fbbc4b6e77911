/*
 * Boolean if-then-else node of the constraint tree: Test interprets it against a Roster,
 * BuildExpression emits the matching expression tree, CollectTerms gathers the schedule variables
 * of all three parts, and ToString prints it.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class ConditionalNode : BoolNode
{
 private BoolNode condition, whenTrue, whenFalse;

 internal ConditionalNode(BoolNode test, BoolNode thenNode, BoolNode elseNode)
    {
     condition = test;
     whenTrue = thenNode;
     whenFalse = elseNode;
 }

 internal override bool Test(Roster roster)
    {
     // Only the chosen branch is tested, so the other branch is never evaluated for this roster.
     if (condition.Test(roster))
     {
         return whenTrue.Test(roster);
     }
     return whenFalse.Test(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Condition(condition.BuildExpression(roster), whenTrue.BuildExpression(roster), whenFalse.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     // Terms come from both branches even though any one roster uses only one of them.
     condition.CollectTerms(varlist);
     whenTrue.CollectTerms(varlist);
     whenFalse.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "if " + condition.ToString() + " then " + whenTrue.ToString() + " else " + whenFalse.ToString();
 }
}
}
