/*
 * Leaf node that reads one schedule variable's value from the roster, plus a boolean OrNode that
 * short-circuits on its left side.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 internal class VariableNode : NumberNode
{
 private SchedulePattern variable;

 internal VariableNode(SchedulePattern v)
    {
     variable = v;
 }

 internal override double Evaluate(Roster roster)
    {
     // The value is read from roster.VarValues at the pattern's Id, so Id must be a valid index
     // into that array.
     return roster.VarValues[variable.Id];
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     // Expression.ArrayIndex needs VarValues to be a one-dimensional array member of Roster; the
     // Id is fixed as a constant when the tree is built.
     return Expression.ArrayIndex(Expression.PropertyOrField(roster, "VarValues"), Expression.Constant(variable.Id, typeof(int)));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     // Duplicates are detected by Id, not by reference, and the list keeps first-seen order.
     for (int i = 0; i < varlist.Count; i++)
     {
         if (varlist[i].Id == variable.Id)
         {
             return;
         }
     }
     varlist.Add(variable);
 }

 public override string ToString()
    {
     return variable.ToString();
 }
}
 internal class OrNode : BoolNode
{
 private BoolNode left, right;

 internal OrNode(BoolNode lhs, BoolNode rhs)
    {
     left = lhs;
     right = rhs;
 }

 internal override bool Test(Roster roster)
    {
     // Right is tested only when left is false, and OrElse keeps this behaviour in compiled code.
     return left.Test(roster) || right.Test(roster);
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.OrElse(left.BuildExpression(roster), right.BuildExpression(roster));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
     left.CollectTerms(varlist);
     right.CollectTerms(varlist);
 }

 public override string ToString()
    {
     return "(" + left.ToString() + " or " + right.ToString() + ")";
 }
}
}
