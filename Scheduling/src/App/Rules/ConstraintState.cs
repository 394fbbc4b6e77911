namespace App.Rules
{
	/// <summary>
	/// Used to store the state of a weekendworked constraint
	/// </summary>
	internal class ConstraintState
	{
		/// <value>Total cost of weekend work constraints.</value>
		internal double TotalPenalty;
		/// <value>Cost due to individual weekend work constraint.</value>
		internal double[] RulePenalties;
		/// <value>True if the weekend is worked</value>
		internal bool[][] SlotSatisfied;

		/// <summary>
		/// Construct the state information for weekend worked objects.
		/// </summary>
		/// <param name="workedWkendRes">Content constraints objects.</param>
		internal ConstraintState(Constraints.WeekendWorkConstraint workedWkendRes)
		{
			// Sizes follow the rules' slot counts, so BuildWeekends must have run first; all flags
			// start false and penalties zero.
			TotalPenalty = 0;
			RulePenalties = new double[workedWkendRes.WeekendRules.Length];
			SlotSatisfied = new bool[workedWkendRes.WeekendRules.Length][];
			for (int index = 0; index < SlotSatisfied.Length; ++index)
			{
				SlotSatisfied[index] = new bool[workedWkendRes.WeekendRules[index].Weekends.Length];
			}
		}

		/// <summary>
		/// Initialise the costs.
		/// </summary>
		internal void Reset()
		{
			TotalPenalty = 0;
			for (int i = 0; i < RulePenalties.Length; i++)
			{
				RulePenalties[i] = 0;
				for (int j = 0; j < SlotSatisfied[i].Length; j++)
				{
					SlotSatisfied[i][j] = false;
				}
			}
		}
	}
}
