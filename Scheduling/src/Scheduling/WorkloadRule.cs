using App.Rules;

namespace Scheduling
{
	/// <summary>
	/// Schedule condition class for the resource Workload constraint type
	/// </summary>
	internal class WorkloadRule : ConstraintResultBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="startDay">Condition start day.</param>
		/// <param name="endDay">Condition end day.</param>
		internal WorkloadRule(int startDay, int endDay)
		{
			FirstDay = startDay;
			LastDay = endDay;
		}

		/// <summary>
		/// Copy
		/// </summary>
		/// <returns>Condition.</returns>
		internal WorkloadRule Clone()
		{
			// Note is not copied, so a clone has a null Note.
			WorkloadRule wkload = new WorkloadRule(FirstDay, LastDay);
			wkload.Limit = this.Limit;
			wkload.Kind = this.Kind;
			wkload.ByShiftEnd = this.ByShiftEnd;
			wkload.Measure = this.Measure;
			wkload.Label = this.Label;
			wkload.Weight = this.Weight;
			wkload.Function = this.Function;
			wkload.IsHard = this.IsHard;
			wkload.ResourceIndex = this.ResourceIndex;
			return wkload;
		}

		/// <value> Start day.</value>
		internal int FirstDay;
		/// <value> End day.</value>
		internal int LastDay;
		/// <value> Workload target minimum/maximum.</value>
		internal double Limit;
		/// <value>Workload measure.</value>
		internal WorkloadMeasure Measure = WorkloadMeasure.WorkTime;
		/// <value>Whether Min/Max/Target is used.</value>
		internal TaskLabel Kind;
		/// <value> Whether using end time of a shift to determine which day the shift is attributed to.</value>
		internal bool ByShiftEnd;
		internal string Note;
		/// <value>Hard constraint.</value>
		internal bool IsHard;
		/// <value>Resource index for ResourceID</value>
		internal int ResourceIndex = -1;

		/// <summary>
		/// Description string
		/// </summary>
		/// <param name="measure">Workload measure</param>
		/// <returns>Names.</returns>
		internal static string MeasureName(WorkloadRule.WorkloadMeasure measure)
		{
			switch (measure)
			{
				case WorkloadMeasure.ShiftLength:
					return "ShiftLength";
				case WorkloadMeasure.WorkTime:
					return "WorkTime";
				default:
					break;
			}
			// Measures without a name give an empty string.
			return "";
		}

		/// <summary>
		/// Enumeration
		/// </summary>
		internal enum WorkloadMeasure
		{
			ShiftLength,
			WorkTime
		}
	}
}
