using System.Collections.Generic;

namespace Rostering {
	/// <summary>
	/// A run of days; each day lists the shift types that match it, and a single null entry marks
	/// a day off.
	/// </summary>
	internal class ShiftBlock {
		internal readonly string Id = "";
		internal ShiftType[][] ShiftsByDay = new ShiftType[0][];

		internal ShiftBlock(string id) {
			Id = id;
		}

		internal void SetDays(List<List<ShiftType>> days) {
			ShiftsByDay = new ShiftType[days.Count][];
			for (int i = 0; i < days.Count; ++i) {
				ShiftsByDay[i] = days[i].ToArray();
			}
		}
	}
}
