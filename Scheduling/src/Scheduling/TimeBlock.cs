/*
 * Holds the data classes behind scheduling. TimeBlock is a time interval stored as ticks. It also
 * carries a cost, a weight, scores, skill indices and per-id numeric values, and can format itself
 * for reports. Overlap checks treat intervals as half-open, so blocks that only touch do not
 * overlap. Score lookups by context fall back to a single default score. Revision, ObjectiveTerm
 * and ResourceEntry are plain holders of values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Scheduling {
    public class Revision {
        private int number;
        public int Number {
            get { return this.number; }
            set { this.number = value; }
        }
    } // end class Revision

    internal class TimeBlock {
        internal string Name;

        internal string Tag;

        internal int Index;
        private double cost;
        internal double GetCost {
            get { return this.cost; }
            set { this.cost = value; }
        }
        private double weight;
        internal double GetWeight {
            get { return this.weight; }
            set { this.weight = value; }
        }

        internal int Rank;

        /// <summary>
        /// Captured once in the constructor. Start, End and Duration are rebuilt from these ticks
        /// on every read.
        /// </summary>
        internal readonly long durationTicks;
        internal readonly long startTicks;
        internal readonly long endTicks;

        internal System.DateTime Start {
            // The DateTime(long) constructor yields DateTimeKind.Unspecified, whatever kind the
            // original start had.
            get { return new System.DateTime(this.startTicks); }
        }

        internal System.DateTime End {
            get { return new System.DateTime(this.endTicks); }
        }

        internal System.TimeSpan Duration {
            get { return System.TimeSpan.FromTicks(this.durationTicks); }
        }

        /// <summary>
        /// Starts as an empty list, so FormatIndices works on a new block without any setup.
        /// </summary>
        private List<int> indices = new List<int>();
        internal List<int> Indices {
            get { return indices; }
            set { indices = value; }
        }
        private bool locked;
        internal bool IsLocked {
            get { return this.locked; }
            set { this.locked = value; }
        }
        private TaskLink crew;
        internal TaskLink GetCrew {
            get { return this.crew; }
            set { this.crew = value; }
        }
        /// <summary>
        /// -1 is the initial position.
        /// </summary>
        private int linkPosition = -1;
        internal int LinkPosition {
            get { return this.linkPosition; }
            set { this.linkPosition = value; }
        }
        internal TimeBlock(System.DateTime start, System.DateTime end) {
            this.startTicks = start.Ticks;
            this.endTicks = end.Ticks;
            // Duration is end minus start, fixed at construction. For example, 09:00 to 10:30
            // stores ninety minutes of ticks.
            this.durationTicks = (end - start).Ticks;
        }

        internal string Color {
            get {
                // Returns the same constant for every block.
                return "cyan";
            }
        }
        private List<ObjectiveTerm> segments;
        internal List<ObjectiveTerm> Segments {
            get { return this.segments; }
            set { this.segments = value; }
        }
        private double score;
        internal double GetScore {
            get { return this.score; }
            set { this.score = value; }
        }
        private Dictionary<App.Rules.ScheduleContext, double> scoresByContext;
        internal Dictionary<App.Rules.ScheduleContext, double> GetScoreByKey {
            get { return this.scoresByContext; }
            set { this.scoresByContext = value; }
        }
        private Shift location;
        internal Shift GetLocation {
            get { return this.location; }
            set { this.location = value; }
        }
        /// <summary>
        /// Stays null until the first SetValueAt call. The readers check for null, so a block with
        /// no values reads as empty.
        /// </summary>
        private Dictionary<int, double> values;

        /// <summary>
        /// Creates the dictionary on first use; a repeated id overwrites the earlier value instead
        /// of throwing.
        /// </summary>
        internal void SetValueAt(int id, double val) {
            if (this.values == null) {
                this.values = new Dictionary<int, double>();
            }
            if (this.values.ContainsKey(id)) {
                this.values[id] = val;
            } else {
                this.values.Add(id, val);
            }
        }

        internal bool TryGetValueAt(int id, out double val) {
            if (this.values == null) {
                // No stored values reports a miss with 0, the same as an absent id.
                val = 0;
        return false;
            }

            return this.values.TryGetValue(id, out val);
        }

        /// <summary>
        /// Returns the context-specific score if one is stored. Otherwise, or when there is no
        /// per-context map at all, it returns GetScore.
        /// </summary>
        internal double GetScoreFor(App.Rules.ScheduleContext sc) {
            if (this.GetScoreByKey == null) {
                return this.GetScore;
            }
            double ret;
            if (this.GetScoreByKey.TryGetValue(sc, out ret)) {
                return ret;
            }

            return this.GetScore;
        }

        internal string FormatIndices(SchedulingPeriod solution) {
            StringBuilder ret = new StringBuilder("");
            // Joins skill names with ", ". For example, indices [2, 5] give the name for 2, then
            // ", ", then the name for 5.
            for (int i = 0; i < this.Indices.Count; i++) {
                if (i != 0) {
                    ret.Append(", ");
                }

                ret.Append(solution.GetSkillName(this.Indices[i]));
            }
            return ret.ToString();
        }

        internal string FormatValues(SchedulingPeriod solution) {
            if (this.values == null) {
                return "";
            }
            StringBuilder ret = new StringBuilder("");
            int i = 0;
            // Entries appear in dictionary enumeration order, each as resource name, "=" and the
            // double's default string form.
            foreach (KeyValuePair<int, double> kvp in this.values) {
                if (i++ != 0) {
                    ret.Append(", ");
                }
                ret.Append(solution.GetResourceName(kvp.Key) + "=" + kvp.Value);
            }
            return ret.ToString();
        }

        public override string ToString() {
            return this.Name;
        }

        internal bool OverlapsWith(TimeBlock other) {
            return this.Intersects(other.startTicks, other.endTicks);
        }

        internal bool OverlapsPeriod(System.DateTime start, System.DateTime end) {
            return this.Intersects(start.Ticks, end.Ticks);
        }

        /// <summary>
        /// Half-open test. For a block from 09:00 to 10:00 and a query from 10:00 to 11:00,
        /// endTicks (10:00) &lt;= s (10:00) gives false, so touching blocks never overlap.
        /// </summary>
        private bool Intersects(long s, long e) {
            if (e <= this.startTicks) {
                return false;
            } else if (this.endTicks <= s) {
                return false;
            }

            return true;
        }

        internal static int CompareByEnd(TimeBlock task1, TimeBlock task2) {
            // Only the sign of the long difference is returned, so large tick gaps never overflow
            // the int result. This suits List.Sort with a Comparison.
            long result = task1.endTicks - task2.endTicks;

            if (result < 0) {
                return -1;
            } else if (result > 0) {
                return 1;
            } else {
                return 0;
            }
        }

        internal string GetDisplayName() {
            string tag;
            // With no location or an empty short name, the tag is a single space.
            if (this.GetLocation == null || string.IsNullOrEmpty(this.GetLocation.ShortName)) {
                tag = " ";
            } else if (this.GetLocation.ShortName.Length > 3) {
                // Names longer than three characters are cut to three plus an ellipsis. For
                // example, "Lobby" gives "Name (Lob…) 09:00 - 10:00".
                tag = " (" + this.GetLocation.ShortName.Substring(0, 3) + "…) ";
            } else {
                tag = " (" + this.GetLocation.ShortName.Substring(0, this.GetLocation.ShortName.Length) + ") ";
            }

            // HH:mm is the 24-hour clock, so 14:05 stays "14:05".
            return this.Name + tag + this.Start.ToString("HH:mm") + " - " + this.End.ToString("HH:mm");
        }
    }

    /// <summary>
    /// Pairs a numeric objective value with its label text.
    /// </summary>
    internal class ObjectiveTerm {
        internal double Value;
        internal string Text;
        internal ObjectiveTerm(double val, string name) {
            this.Value = val;
            this.Text = name;
        }
    }

    internal class Reserved {}

    internal class ResourceEntry {
        internal string ResourceName;
        internal double Minimum;
        internal double Maximum;
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        internal int Order;
        internal ResourceEntry(string name, double minimum, double maximum) {
            this.ResourceName = name;
            this.Minimum = minimum;
            this.Maximum = maximum;
        }
    }
} // end namespace Scheduling
