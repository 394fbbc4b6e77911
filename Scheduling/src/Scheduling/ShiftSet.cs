/*
 * Holds a named, ordered set of Shift objects with a display label. AddShift appends a shift only
 * when Contains finds no equal one, then rebuilds Label from the members' short names. Static
 * helpers test list membership by reference and describe shift indices by short name.
 */
using App.Rules;
using System.Collections.Generic;

namespace Scheduling {
    internal class ShiftSet : IndexedItem {
        private int index = -1;

        internal readonly string Name = "";

        internal Shift[] Shifts = new Shift[0];

        private string label = "";

        internal ShiftSet(string name) { Name = name; }

        /// <summary>
        /// Label is rebuilt from every short name after each add, so shifts named D and N give "D
        /// or N"; a duplicate is only logged and leaves Shifts and Label unchanged.
        /// </summary>
        internal void AddShift(Shift task) {
            if (this.Contains(task)) {
                Log.Write("Warning: ShiftSet: '" + this.Name + "' already contains Shift " + task.Name + ".");
            } else {
                ArrayHelper.Append<Shift>(ref this.Shifts, task);
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(this.Shifts[0].ShortName);
                for (int i = 1; i < this.Shifts.Length; i++) {
                    stringBuilder.Append(" or " + this.Shifts[i].ShortName);
                }
                this.Label = stringBuilder.ToString();
            }
        }

        internal string Label {
            get { return this.label; }
            private set { this.label = value; }
        }

        /// <summary>
        /// Matches by Index, not by the object itself.
        /// </summary>
        internal bool ContainsIndex(int shift) => System.Array.Exists<Shift>(this.Shifts, task => task.Index == shift);

        internal bool Contains(Shift task) => System.Array.Exists<Shift>(this.Shifts, t => t.Equals(task));

        internal static bool ListContains(List<Shift> shifts, Shift sh) {
            if (shifts != null) { for (int i = 0; i < shifts.Count; i++) { if (shifts[i] == sh) return true; } }
            return false;
        }

        /// <summary>
        /// Joins the short names of the shift types at the given indices with commas; null or empty
        /// input gives an empty string.
        /// </summary>
        internal static string DescribeShifts(SchedulingPeriod cp, int[] shiftIDs) {
            if (shiftIDs == null || shiftIDs.Length == 0) { return ""; }
            var sb = new System.Text.StringBuilder(cp.ShiftTypeAt(shiftIDs[0]).ShortName);
            for (int i = 1; i < shiftIDs.Length; i++) { sb.Append(", " + cp.ShiftTypeAt(shiftIDs[i]).ShortName); }
            return sb.ToString();
        }

        internal override int Index {
            get { return this.index; }
            set { this.index = value; }
        }
    }
}
