/*
 * Stores a shift's allowed length, start and end ranges as TimeSpan tick counts and tests a
 * proposed shift against all three.
 */
using System;

namespace Scheduling {
    internal class ShiftTimeLimits {
        internal readonly long MinLengthTicks;

        internal readonly long MaxLengthTicks;

        internal readonly long MinStartTicks;

        internal readonly long MaxStartTicks;

        internal readonly long MinEndTicks;

        internal readonly long MaxEndTicks;

        internal ShiftTimeLimits(TimeSpan minLength, TimeSpan maxLength, TimeSpan minStart, TimeSpan maxStart, TimeSpan minEnd, TimeSpan maxEnd) {
            this.MinLengthTicks = minLength.Ticks;
            this.MaxLengthTicks = maxLength.Ticks;
            this.MinStartTicks = minStart.Ticks;
            this.MaxStartTicks = maxStart.Ticks;
            this.MinEndTicks = minEnd.Ticks;
            this.MaxEndTicks = maxEnd.Ticks;
        }

        /// <summary>
        /// Check start time, length, and end time against the constraints given.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        internal bool Fits(long start, long end, long length) {
            // Bounds are inclusive, and length is taken as passed, not derived from end minus
            // start; with a length range of 4 to 8 hours, a 9 hour length fails before start or
            // end is checked.
            if (length < this.MinLengthTicks || length > this.MaxLengthTicks) { return false; }
            if (start < this.MinStartTicks || start > this.MaxStartTicks) { return false; }
            if (end < this.MinEndTicks || end > this.MaxEndTicks) { return false; }
            return true;
        }
    }
}
