/*
 * Records a workload violation for one employee: label, weight function, a numeric count and a
 * penalty. It has the same fields as the pattern violation except that Count is a double and there
 * are no days or bounds. Equivalence compares Count and Penalty through Dbl.NE and Label and
 * WeightFunction ordinally; Employee is left out.
 */
using System;
using System.Linq;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class WorkloadViolation : Violation {
		internal string Employee = "";
		internal string Label = "";
		internal double Penalty;
		internal string WeightFunction = "";
		internal double Count;

		/// <summary>
		/// Takes the fields without checking them, so null strings replace the empty-string
		/// defaults.
		/// </summary>
		internal WorkloadViolation(string employee,
		            string label,
		            double count,
		            string weightFunction,
		            double penalty) {
			Employee = employee;
			Label = label;
			Count = count;
			WeightFunction = weightFunction;
			Penalty = penalty;
		}

		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			WorkloadViolation violation;
			if (other is WorkloadViolation) {
				violation = (WorkloadViolation)other;
			} else return false;

			if (Dbl.NE(Count, violation.Count)) return false;
			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;
			if (String.CompareOrdinal(WeightFunction, violation.WeightFunction) != 0) return false;

			return true;
		}

		/// <summary>
		/// Emits Employee, Label, WeightFunction, Count and Penalty in that order, with the numbers
		/// in current-culture format.
		/// </summary>
		internal override string ToMarkup() {
			return
				@"<span class=""elmntNme"">WorkloadViolation</span>" +
				@" <span class=""attrNme"">Employee</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Employee + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Label + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">WeightFunction</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				WeightFunction + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Count</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Count.ToString() + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Penalty</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Penalty.ToString() + @"</span><span class=""quot"">&quot;</span>";
		}
	}
}
