/*
 * Records a labelled rule violation with its penalty. Two instances are equivalent when Penalty
 * matches through Dbl.NE and Label matches ordinally.
 */
using System;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class RuleViolation : Violation {
		internal string Label = "";

		internal double Penalty;

		internal RuleViolation(string label,
		            double penalty) {
			Label = label;
			Penalty = penalty;
		}

		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			RuleViolation violation;
			if (other is RuleViolation) {
				violation = (RuleViolation)other;
			} else return false;

			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;

			return true;
		}

		/// <summary>
		/// Renders only Label and Penalty, with Penalty in current-culture format.
		/// </summary>
		internal override string ToMarkup() {
			return
				@"<span class=""elmntNme"">RuleViolation</span>" +
				@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Label + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Penalty</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Penalty.ToString() + @"</span><span class=""quot"">&quot;</span>";
		}
	}
}
