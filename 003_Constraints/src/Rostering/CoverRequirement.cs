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
	}
}
