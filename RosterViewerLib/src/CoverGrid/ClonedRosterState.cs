using Scheduling;

namespace CoverGrid
{
	/// <summary>
	/// The roster state of a ScheduleSolver roster panel: the solution shown and edited, scored
	/// live. Edits go to the solution; Clone gives an independent copy to try a change on.
	/// </summary>
	internal class ClonedRosterState : Optimization.IRosterProgress
	{
		internal readonly Solution Solution;

		internal ClonedRosterState(Solution solution)
		{
			this.Solution = solution;
		}

		internal ScheduleSolution GetRoster()
		{
			return this.Solution.Solver;
		}

		internal ClonedRosterState Clone()
		{
			return new ClonedRosterState(this.Solution.Clone());
		}

		/// <summary>
		/// Unassign all: every shift that holds no fixed or locked task leaves its employee; frozen
		/// work stays. The roster is then scored from scratch.
		/// </summary>
		internal static void UnassignAll(ClonedRosterState state)
		{
			ScheduleSolution roster = state.GetRoster();
			foreach (Employee employee in roster.Employees)
			{
				for (int day = 0; day < employee.DayChains.Length; day++)
				{
					System.Collections.Generic.List<TaskChain> chains = employee.DayChains[day];
					// Backwards, so a removal does not move the chains still to visit.
					for (int i = chains.Count - 1; i >= 0; i--)
					{
						if (employee.IsRemovable(chains[i]))
						{
							roster.RemoveShift(employee, chains[i]);
						}
					}
				}
			}
			state.Reset();
		}

		/// <summary>
		/// The penalty of the solution, shown in the status line.
		/// </summary>
		public double GetTimeLimitSeconds()
		{
			return this.Solution.Penalty;
		}

		public bool IsStopRequested()
		{
			return this.GetRoster().IsFeasible();
		}

		public void Reset()
		{
			this.GetRoster().Evaluate();
		}

		public string GetLabel()
		{
			return "Hard violations: " + this.Solution.Overlaps;
		}
	}
}
