/*
 * Wraps a boolean constraint tree and a numeric tree, compiling each once into a delegate so that
 * Evaluate and Compute run compiled code. The constructor collects the condition's and the numeric
 * tree's schedule variables separately. It then derives dimensions from the Employees in the
 * condition variables' Shifts. ReplaceNumeric swaps in a constant node with a caller-made
 * delegate, and RestoreNumeric returns to the constructor's tree and delegate.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Constraints;
using Rostering;

namespace Rostering2
{
 internal class Formula
{
 internal const bool alwaysTrue = true;
 internal string description = "";
 internal int rowCount;
 internal int[] indices = new int[0];
 private BoolNode condition;
 internal NumberNode currentNumeric;
 private NumberNode originalNumeric;
 internal Employee[] dimensions;
 internal SchedulePattern[] variables, numericVariables;
 private System.Func<Roster, bool> testFunc;
 private System.Func<Roster, double> computeFunc, originalComputeFunc;

 internal Formula(BoolNode conditionNode, NumberNode numericNode)
    {
     condition = conditionNode;
     currentNumeric = numericNode;

     originalNumeric = numericNode;

     List<SchedulePattern> lsVarList = new List<SchedulePattern>();
     List<SchedulePattern> lsNumericVarList = new List<SchedulePattern>();
     List<Employee> lsFuncList = new List<Employee>();
     conditionNode.CollectTerms(lsVarList);
     currentNumeric.CollectTerms(lsNumericVarList);

     // Only condition variables feed dimensions. Each Employee is added once, using List.Contains
     // equality, and the list is then ordered by Employee.CompareById.
     for (int i = 0; i < lsVarList.Count; i++)
     {
         SchedulePattern var = lsVarList[i];
         for (int j = 0; j < var.Shifts.Length; j++)
         {
             Employee func = var.Shifts[j];
             if (!lsFuncList.Contains(func))
             {
                 lsFuncList.Add(func);
             }
         }
     }
     lsFuncList.Sort(Employee.CompareById);
     variables = lsVarList.ToArray();
     numericVariables = lsNumericVarList.ToArray();
     dimensions = lsFuncList.ToArray();

     ParameterExpression roster;

     {
         // Each lambda gets its own parameter, and each tree must be built against the parameter
         // of the lambda that holds it.
         roster = Expression.Parameter(typeof(Roster), "roster");
         var lambda = Expression.Lambda<System.Func<Roster, bool>>(conditionNode.BuildExpression(roster), roster);
         testFunc = lambda.Compile();
     }
     {
         roster = Expression.Parameter(typeof(Roster), "roster");
         var lambda = Expression.Lambda<System.Func<Roster, double>>(numericNode.BuildExpression(roster), roster);
         computeFunc = lambda.Compile();
         originalComputeFunc = computeFunc;
     }

 }

 internal bool Evaluate(Roster roster) { return testFunc(roster); }
 internal double Compute(Roster roster) { return computeFunc(roster); }

 public override string ToString() { return condition.ToString(); }


 internal void ReplaceNumeric(ConstantNode value, System.Func<Roster, double> func)
    {
     // Nothing ties func to value: Compute runs func, while currentNumeric only records the node.
     currentNumeric = value;
     computeFunc = func;
 }

 internal void RestoreNumeric()
    {
     currentNumeric = originalNumeric;
     computeFunc = originalComputeFunc;
 }
}
}
