/*
 * Records a pattern violation for one employee: label, weight function, count, penalty, the day
 * indexes involved, and the bounds and aggregate as text. Only Count, Penalty, Label and
 * WeightFunction take part in equivalence. Only Employee, Label, WeightFunction, Count and Penalty
 * appear in the markup, so DayIndexes, the bounds and Aggregate are stored but read by neither
 * method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class PatternViolation : Violation {
		internal string Employee = "";
		internal string Label = "";
		internal double Penalty;
		internal string WeightFunction = "";
		internal int Count;
		internal List<int> DayIndexes = new List<int>();
		internal string LowerBound = "";
		internal string UpperBound = "";
		internal string Aggregate = "";

		internal PatternViolation(string employee,
		            string label,
		            int count,
		            string weightFunction,
		            double penalty,
		            List<int> dayIndexes,
		            string lowerBound,
		            string upperBound,
		            string aggregate) {
			Employee = employee;
			Label = label;
			Count = count;
			WeightFunction = weightFunction;
			Penalty = penalty;
			// Keeps the caller's list itself, so later changes to that list show up here.
			DayIndexes = dayIndexes;
			// Null bounds default to "0" and a null aggregate to "Min", so these three fields are
			// never null after construction.
			LowerBound = lowerBound == null ? @"0" : lowerBound;
			UpperBound = upperBound == null ? @"0" : upperBound;
			Aggregate = aggregate == null ? @"Min" : aggregate;
		}

		/// <summary>
		/// Employee is not compared, so the same violation for two employees counts as equivalent.
		/// </summary>
		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			PatternViolation violation;
			if (other is PatternViolation) {
				violation = (PatternViolation)other;
			} else return false;

			if (Count != violation.Count) return false;
			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;
			if (String.CompareOrdinal(WeightFunction, violation.WeightFunction) != 0) return false;
			return true;
		}

		/// <summary>
		/// Count and Penalty are formatted with the current culture.
		/// </summary>
		internal override string ToMarkup() {
			return
				@"<span class=""elmntNme"">PatternViolation</span>" +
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
