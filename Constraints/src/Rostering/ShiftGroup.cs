/*
 * A named set of shift types that keeps no duplicates; its members are matched by object, or by
 * the Index each holds.
 */
using System;
using Rostering2;

namespace Rostering {
	/// <summary>
	/// A named set of shift types; Index is its position in the calendar.
	/// </summary>
	internal class ShiftGroup {
		internal readonly string Id = "";
		internal int Index = -1;
		internal ShiftType[] ShiftTypes = new ShiftType[0];

		internal ShiftGroup(string id) {
			Id = id;
		}

		internal void AddShiftType(ShiftType shift) {
			// Null and shifts already found by ContainsShift are skipped silently.
			if (shift == null || ContainsShift(shift)) return;
			ArrayHelper<ShiftType>.AppendItem(ref ShiftTypes, shift);
		}

		internal bool ContainsShift(ShiftType shift) {
			return Array.IndexOf(ShiftTypes, shift) >= 0;
		}

		/// <summary>
		/// Compares Index values, so the answer follows any renumbering of the shift types.
		/// </summary>
		internal bool ContainsShiftIndex(int index) {
			for (int i = 0; i < ShiftTypes.Length; ++i)
				if (ShiftTypes[i].Index == index) return true;
			return false;
		}

		internal string Describe() {
			// Display names joined with ", "; an empty group gives an empty string.
			string text = "";
			for (int i = 0; i < ShiftTypes.Length; ++i) {
				if (i > 0) text += ", ";
				text += ShiftTypes[i].DisplayName;
			}
			return text;
		}

		public override string ToString() {
			// The Id, which is also the name FindShiftGroup matches on.
			return Id;
		}
	}
}
