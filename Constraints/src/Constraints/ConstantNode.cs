using System.Collections.Generic;
using System.Linq.Expressions;
using Rostering;

namespace Constraints
{
 /// <summary>
 /// Fixed number that does not depend on the roster and adds no terms.
 /// </summary>
 internal class ConstantNode : NumberNode
{
 private double value;

 internal ConstantNode(double v)
    {
     value = v;
 }

 internal override double Evaluate(Roster roster)
    {
     return value;
 }

 internal override Expression BuildExpression(ParameterExpression roster)
    {
     return Expression.Constant(value, typeof(double));
 }

 internal override void CollectTerms(List<SchedulePattern> varlist)
    {
 }

 /// <summary>
 /// Calendar decides the text form, so the printed value may not show every digit of the
 /// double.
 /// </summary>
 public override string ToString()
    {
     return Calendar.Format(value);
 }
}
}
