/*
 * Models an if-then rule over boolean variables: a condition tree, a consequence tree, a hard flag
 * and a weight. The rule is checked as an implication, so it holds whenever the condition is
 * false. Bind turns variable names into indices before either Evaluate method reads a values
 * array. It also records which indices the rule touches.
 */
using System;
using System.Collections.Generic;
using Rostering2;

namespace Constraints
{
  internal class ConditionalRule : WeightedRule
  {
    internal ConditionExpression Condition;
    internal ConditionExpression Consequence;
    /// <summary>
    /// Indices from the last Bind map that appear in the condition or the consequence; null until
    /// Bind runs.
    /// </summary>
    internal int[] MatchedIndices;
    internal string Label = "";

    internal ConditionalRule(ConditionExpression condition, ConditionExpression consequence,
                             bool isHard, double weight, string label)
    {
      Condition = condition;
      Consequence = consequence;
      IsHard = isHard;
      Weight = weight;
      Label = label;
    }

    /// <summary>
    /// Builds a new rule from deep clones of both trees, with the same hardness, weight and label.
    /// MatchedIndices is not passed to the constructor, so it stays null on the copy.
    /// </summary>
    internal new ConditionalRule IsRelaxed()
    {
      ConditionExpression condition = Condition.Clone();
      ConditionExpression consequence = Consequence.Clone();
      return new ConditionalRule(condition, consequence, IsHard, Weight, Label);
    }

    internal bool Evaluate(bool[] values)
    {
      // Implication: a false condition makes the rule hold without evaluating the consequence.
      if (!Condition.Evaluate(values)) {
        return true;
      }
      return Consequence.Evaluate(values);
    }

    internal ConditionExpression.TriState EvaluateTriState(ConditionExpression.TriState[] values)
    {
      ConditionExpression.TriState condition = Condition.EvaluateTriState(values);
      // Three-valued implication. For example, a Satisfied condition with a Violated consequence
      // gives Violated, but an Undetermined condition with a Violated consequence gives
      // Undetermined.
      if (condition == ConditionExpression.TriState.Violated) {
        return ConditionExpression.TriState.Satisfied;
      }
      ConditionExpression.TriState consequence = Consequence.EvaluateTriState(values);
      if (consequence == ConditionExpression.TriState.Satisfied) {
        return ConditionExpression.TriState.Satisfied;
      }
      if (consequence == ConditionExpression.TriState.Undetermined) {
        return ConditionExpression.TriState.Undetermined;
      }
      if (condition == ConditionExpression.TriState.Satisfied) {
        return ConditionExpression.TriState.Violated;
      }
      return ConditionExpression.TriState.Undetermined;
    }

    /// <summary>
    /// MatchedIndices is computed from VariableIndex values on the leaves after this call binds
    /// them, so the list reflects the new map.
    /// </summary>
    internal bool Bind(Dictionary<string, int> variables)
    {
      // The && short-circuits, so if any condition variable is unknown the consequence is not
      // bound at all, yet MatchedIndices is still rebuilt from the map.
      bool bound = Condition.Bind(variables) && Consequence.Bind(variables);

      List<int> matched = new List<int>(variables.Count);
      foreach (KeyValuePair<string, int> kp in variables) {
        int index = kp.Value;
        if (this.UsesVariable(index)) {
          matched.Add(index);
        }
      }
      MatchedIndices = matched.ToArray();

      return bound;
    }

    public override string ToString()
    {
      string condition;
      if (Condition == null) {
        condition = string.Empty;
      }
      else {
        condition = Condition.ToString();
      }
      string consequence;
      if (Consequence == null) {
        consequence = string.Empty;
      }
      else {
        consequence = Consequence.ToString();
      }
      return "IF " + condition + " THEN " + consequence;
    }

    internal bool UsesVariable(int index)
    {
      if (Condition.UsesVariable(index)) {
        return true;
      }
      return Consequence.UsesVariable(index);
    }
  }
}
