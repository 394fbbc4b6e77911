/*
 * Wraps a TimeWindow with a fixed index and exposes its label, start and end times. CompareTo
 * orders entries by start time alone, so two entries with the same start compare equal whatever
 * their end or index. ToXml writes the start and end as Start and End elements through
 * TimeWindow.FormatTime.
 */
using System;
namespace Rostering {
    internal class SlotEntry: IComparable<SlotEntry> {
        internal readonly int Index = -1;
        private TimeWindow window;
        internal SlotEntry(int index, TimeWindow window) {
            Index = index;
            this.window = window;
        }
        public int CompareTo(SlotEntry other) {
            return TimeSpan.Compare(this.Start, other.Start);
        }
        internal string Label {
            get {
                return window.Display;
            }
        }
        internal TimeSpan Start {
            get {
                return window.Start;
            }
        }
        internal TimeSpan End {
            get {
                return window.End;
            }
        }
        internal TimeWindow Slot {
            get {
                return window;
            }
        }
        internal string ToXml() {
            return "<Start>" + TimeWindow.FormatTime(this.Start) + "</Start>" + "<End>" + TimeWindow.FormatTime(this.End) + "</End>";
        }
    }
}
