using System;

namespace Scheduling {
    internal class ShiftTimeLimits {
        /// <summary>
        /// All bounds are TimeSpan ticks.
        /// </summary>
        internal readonly long MinStartTicks;

        internal readonly long MaxStartTicks;

        internal readonly long MinLengthTicks;

        internal readonly long MaxLengthTicks;

        internal readonly long MinRestTicks;

        internal readonly long MaxRestTicks;

        internal ShiftTimeLimits(TimeSpan minStart, TimeSpan maxStart, TimeSpan minLength, TimeSpan maxLength, TimeSpan minRest, TimeSpan maxRest) {
            this.MinStartTicks = minStart.Ticks;
            this.MaxStartTicks = maxStart.Ticks;
            this.MinLengthTicks = minLength.Ticks;
            this.MaxLengthTicks = maxLength.Ticks;
            this.MinRestTicks = minRest.Ticks;
            this.MaxRestTicks = maxRest.Ticks;
        }

        /// <summary>
        /// Check start time, length, and end time against the constraints given.
        /// </summary>
        /// <param name="st"></param>
        /// <param name="len"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        internal bool Fits(long st, long len, long end) {
            // Every bound is inclusive at both ends.
            if (end < this.MinStartTicks || end > this.MaxStartTicks) { return false; }
            if (st < this.MinLengthTicks || st > this.MaxLengthTicks) { return false; }
            if (len < this.MinRestTicks || len > this.MaxRestTicks) { return false; }
            return true;
        }
    }
}
