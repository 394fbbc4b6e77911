/*
 * Records a cover violation for one day: the skill or skill group, shift or shift group, time
 * period and label it concerns, plus a count and a penalty. IsEquivalentTo compares every field.
 * ToMarkup renders the fields as span-wrapped attribute markup.
 */
using System;
using System.Linq;
using System.Text;
using ELTERO.NRP.Core;

namespace Rostering2 {
	internal class CoverViolation : Violation {
		internal string Skill = "";
		internal string SkillGroup = "";
		internal string ShiftId = "";
		internal string ShiftGroupId = "";
		internal string ShiftGroupCode = "";
		internal string TimePeriod = "";
		internal string Label = "";
		internal double Count;
		internal double Penalty;
		internal int Day;

		/// <summary>
		/// Takes the fields in declaration order without checking them, so a null argument replaces
		/// the empty-string default with null.
		/// </summary>
		internal CoverViolation(string skill,
		            string skillGroup,
		            string shiftId,
		            string shiftGroupId,
		            string shiftGroupCode,
		            string timePeriod,
		            string label,
		            double count,
		            double penalty,
		            int day) {
			Skill = skill;
			SkillGroup = skillGroup;
			ShiftId = shiftId;
			ShiftGroupId = shiftGroupId;
			ShiftGroupCode = shiftGroupCode;
			TimePeriod = timePeriod;
			Label = label;
			Count = count;
			Penalty = penalty;
			Day = day;
		}

		/// <summary>
		/// The cheapest checks run first: the int Day, then the two doubles through Dbl.NE, then
		/// ordinal string comparisons. Under ordinal comparison, two null strings match each other,
		/// but null does not match an empty string.
		/// </summary>
		internal override bool IsEquivalentTo(Violation other) {
			if (other == null) return false;
			CoverViolation violation;
			if (other is CoverViolation) {
				violation = (CoverViolation)other;
			} else return false;

			if (Day != violation.Day) return false;
			if (Dbl.NE(Count, violation.Count)) return false;
			if (Dbl.NE(Penalty, violation.Penalty)) return false;
			if (String.CompareOrdinal(ShiftId, violation.ShiftId) != 0) return false;
			if (String.CompareOrdinal(Skill, violation.Skill) != 0) return false;
			if (String.CompareOrdinal(SkillGroup, violation.SkillGroup) != 0) return false;
			if (String.CompareOrdinal(ShiftGroupId, violation.ShiftGroupId) != 0) return false;
			if (String.CompareOrdinal(ShiftGroupCode, violation.ShiftGroupCode) != 0) return false;
			if (String.CompareOrdinal(TimePeriod, violation.TimePeriod) != 0) return false;
			if (String.CompareOrdinal(Label, violation.Label) != 0) return false;

			return true;
		}

		/// <summary>
		/// Text attributes appear only when non-empty, in a fixed order. Label is always written,
		/// with an empty value when missing, and Day, Count and Penalty always come last.
		/// </summary>
		internal override string ToMarkup() {
			StringBuilder sb = new StringBuilder(
				@"<span class=""elmntNme"">CoverViolation</span>");
			if (!String.IsNullOrEmpty(Skill))
				sb.Append(
					@" <span class=""attrNme"">Skill</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					Skill + @"</span><span class=""quot"">&quot;</span>");
			if (!String.IsNullOrEmpty(SkillGroup))
				sb.Append(
					@" <span class=""attrNme"">SkillGroup</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					SkillGroup + @"</span><span class=""quot"">&quot;</span>");

			if (!String.IsNullOrEmpty(ShiftId))
				sb.Append(
					@" <span class=""attrNme"">ShiftID</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					ShiftId + @"</span><span class=""quot"">&quot;</span>");
			if (!String.IsNullOrEmpty(ShiftGroupId))
				sb.Append(
					@" <span class=""attrNme"">ShiftGroupID</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					ShiftGroupId + @"</span><span class=""quot"">&quot;</span>");

			if (!String.IsNullOrEmpty(ShiftGroupCode))
				sb.Append(
					@" <span class=""attrNme"">ShiftGroupID</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					ShiftGroupCode + @"</span><span class=""quot"">&quot;</span>");
			if (!String.IsNullOrEmpty(TimePeriod))
				sb.Append(
					@" <span class=""attrNme"">TimePeriod</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					TimePeriod + @"</span><span class=""quot"">&quot;</span>");

			if (!String.IsNullOrEmpty(Label))
				sb.Append(
					@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
					Label + @"</span><span class=""quot"">&quot;</span>");
			else
				sb.Append(
					@" <span class=""attrNme"">Label</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal""></span><span class=""quot"">&quot;</span>");
			// Count and Penalty are formatted with the current culture, so decimal separators
			// follow the machine's settings.
			sb.Append(
				@" <span class=""attrNme"">Day</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Day.ToString() + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Count</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Count.ToString() + @"</span><span class=""quot"">&quot;</span>" +
				@" <span class=""attrNme"">Penalty</span><span class=""eq"">=</span><span class=""quot"">&quot;</span><span class=""attrVal"">" +
				Penalty.ToString() + @"</span><span class=""quot"">&quot;</span>");
			return sb.ToString();
		}
	}
}
