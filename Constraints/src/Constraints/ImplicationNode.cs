/*
 * Boolean implication node: a roster passes when the premise fails or the conclusion holds, both
 * when interpreted by Test and when compiled by BuildExpression.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;


namespace Constraints
{
 internal class ImplicationNode : BoolNode
{
 private BoolNode premise, conclusion;

 internal ImplicationNode(BoolNode lhs, BoolNode rhs)
    {
     premise = lhs;
     conclusion = rhs;
 }

 internal override bool Test(Roster roster)
    {
     return !premise.Test(roster) || conclusion.Test(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // Condition(premise, conclusion, true) equals !premise || conclusion: a false premise gives
     // true without evaluating the conclusion, and a true premise returns the conclusion.
     return Expression.Condition(premise.BuildExpression(roster), conclusion.BuildExpression(roster), Expression.Constant(true, typeof(bool)));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     premise.CollectTerms(varlist);
     conclusion.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "if " + premise.ToString() + " then " + conclusion.ToString();
 }
}
}
