/*
 * Records a violated request of one employee, with its id, label, cell and penalty, and renders it
 * as span-wrapped attribute markup. Equivalence compares Cell, Penalty through Dbl.NE, and Id and
 * Label ordinally, leaving Employee out.
 */
using System;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class RequestViolation : Violation {
		internal string Employee = "";
		internal string Id = "";
		internal string Label = "";

		internal double Penalty;
		internal int Cell;

		internal RequestViolation(string employee,
		             string id,
		             string label,
		             double penalty,
		             int cell) {
			Employee = employee;
			Id = id;
			Label = label;
			Penalty = penalty;
			Cell = cell;
		}

		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			RequestViolation violation;
			if (other is RequestViolation) {
				violation = (RequestViolation)other;
			} else return false;

			// The int Cell is checked before the double and string comparisons.
			if (Cell != violation.Cell) return false;
			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(Id, violation.Id) != 0) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;

			return true;
		}

		/// <summary>
		/// Attribute order is Employee, ID, Label, Cell, Penalty; each one is written even when its
		/// value is empty, and numbers use the current culture.
		/// </summary>
		internal override string ToMarkup() {
			return
				@"<span class=""elmntNme"">RequestViolation</span>" +
				@" <span class=""attrNme"">Employee</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Employee + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">ID</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Id + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Label + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Cell</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Cell.ToString() + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Penalty</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Penalty.ToString() + @"</span><span class=""quot"">&quot;</span>";
		}
	}
}
