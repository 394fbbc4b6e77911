namespace Rostering {
	/// <summary>
	/// Cover of one shift block starting on Day: at least Minimum employees should work the block.
	/// </summary>
	internal class CoverRequirement {
		internal int Index;
		internal ShiftBlock Block;
		internal int Day;
		internal bool HasMinimum;
		internal double Minimum;
		internal Objective.FunctionKind Function;
		internal double Weight;
		internal string Label;
		internal Objective.Coupling Mode;
		internal string SkillName;
		private bool relaxed;

		/// <summary>
		/// Turns a hard requirement into a linear one of the given weight; returns 1 if it was
		/// turned, else 0. Restore undoes it.
		/// </summary>
		internal int Relax(double weight) {
			if (Function != Objective.FunctionKind.Constraint) return 0;
			Function = Objective.FunctionKind.Linear;
			Weight = weight;
			relaxed = true;
			return 1;
		}

		internal void Restore() {
			if (!relaxed) return;
			Function = Objective.FunctionKind.Constraint;
			relaxed = false;
		}
	}
}
