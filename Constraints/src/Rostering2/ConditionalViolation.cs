/*
 * Records a labelled violation for one employee with its penalty, and renders it as span-wrapped
 * attribute markup. Equivalence looks only at Penalty, through Dbl.NE, and at Label, compared
 * ordinally; Employee is not compared.
 */
using System;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class ConditionalViolation : Violation {
		internal string Label = "";

		internal double Penalty;
		internal string Employee = "";

		internal ConditionalViolation(string employee,
		            string label,
		            double penalty) {
			Employee = employee;
			Label = label;
			Penalty = penalty;
		}

		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			ConditionalViolation violation;
			if (other is ConditionalViolation) {
				violation = (ConditionalViolation)other;
			} else return false;

			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;

			return true;
		}

		/// <summary>
		/// Emits three attributes, Employee, Label and Penalty; Penalty is formatted with the
		/// current culture.
		/// </summary>
		internal override string ToMarkup() {
			return
				@"<span class=""elmntNme"">ConditionalViolation</span>" +
				@" <span class=""attrNme"">Employee</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Employee + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Label + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Penalty</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Penalty.ToString() + @"</span><span class=""quot"">&quot;</span>";
		}
	}
}
