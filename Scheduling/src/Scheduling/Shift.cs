using App.Rules;
using System.Collections.Generic;
using System.Text;

namespace Scheduling {
    internal class Shift : IndexedItem {
        private int index = -1;

        internal readonly string Name = "";

        internal string Color = "#FFFFFF";

        internal ShiftTimeLimits TimeLimits;

        internal List<ShiftRecord> DayPatterns;

        /// <summary>
        /// Values per key, one for each day.
        /// </summary>
        private Dictionary<int, double[]> dayValues;

        internal string ShortName = "";

        internal Shift(string name) { Name = name; ShortName = name; }

        /// <summary>
        /// Set the value of every day for the given key.
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="emp"></param>
        /// <param name="val"></param>
        internal void SetAllValues(SchedulingPeriod cp, int emp, double val) {
            if (this.dayValues == null) {
                this.dayValues = new Dictionary<int, double[]>();
            }
            double[] array;
            if (this.dayValues.TryGetValue(emp, out array)) {
                for (int i = 0; i < array.Length; i++) {
                    array[i] = val;
                }
                return;
            }
            double[] array2 = new double[cp.DayCount];
            for (int i = 0; i < array2.Length; i++) {
                array2[i] = val;
            }
            this.dayValues.Add(emp, array2);
        }

        /// <summary>
        /// Set the value of one day for the given key.
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="emp"></param>
        /// <param name="day"></param>
        /// <param name="val"></param>
        internal void SetValue(SchedulingPeriod cp, int emp, int day, double val) {
            if (this.dayValues == null) {
                this.dayValues = new Dictionary<int, double[]>();
            }
            if (this.dayValues.TryGetValue(emp, out var array)) {
                array[day] = val;
                return;
            }
            double[] array2 = new double[cp.DayCount];
            // The other days of a new array stay 0.
            array2[day] = val;
            this.dayValues.Add(emp, array2);
        }

        /// <summary>
        /// Returns false only when the key was never set. An unset day of a known key returns true
        /// with 0.
        /// </summary>
        internal bool TryGetValue(int emp, int day, out double val) {
            if (this.dayValues != null && this.dayValues.TryGetValue(emp, out var array)) {
                val = array[day];
                return true;
            }
            val = 0;
            return false;
        }

        /// <summary>
        /// Returns a description of the day patterns, for the GUI.
        /// The scheduling period is used to retrieve the names from the index.
        /// </summary>
        /// <param name="cp"></param>
        /// <returns></returns>
        internal string Describe(SchedulingPeriod cp) {
            if (this.DayPatterns == null || this.DayPatterns.Count == 0) {
                return "";
            }
            StringBuilder stringBuilder = new StringBuilder("");
            int j = 0;
            foreach (ShiftRecord item in this.DayPatterns) {
                if (j++ > 0) {
                    stringBuilder.Append(", ");
                }
                string str;
                // The default kind means the pattern applies on all days.
                if (item.Kind == default(ShiftRecord.ShiftKind)) {
                    str = "All days";
                } else if (item.Kind == ShiftRecord.ShiftKind.Second) {
                    str = item.Day + "s";
                } else {
                    str = "Day: " + item.Priority;
                }
                stringBuilder.Append(cp.GetResourceName(item.Index) + "=" + item.Hours + " [" + str + "]");
            }
            return stringBuilder.ToString();
        }

        internal override int Index {
            get { return index; }
            set { index = value; }
        }
    }
}
