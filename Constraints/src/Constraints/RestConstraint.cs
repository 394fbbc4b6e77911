/*
 * Holds one rest requirement: at least MinRest ticks of unbroken rest inside a window that runs
 * from StartTime to EndTime, both measured from the calendar start and spanning days FromDay to
 * ToDay. RestBetweenDatesRule skips shifts listed in RestShiftIds when it measures that rest, and
 * Describe turns the settings into readable text for its HTML report.
 */
namespace Constraints {
    using System;
    using System.Text;
    using Rostering;

    internal class RestConstraint : Rostering2.WeightedRule {
        internal string Label;
        internal long MinRest;
        internal int[] RestShiftIds;
        internal TimeSpan StartTime;
        internal TimeSpan EndTime;
        internal int FromDay;
        internal int ToDay;

        internal RestConstraint(int fromDay, int toDay, TimeSpan startTime, TimeSpan endTime, double weight, string label, int[] restShiftIds, long minRest, bool isHard) {
            this.FromDay = fromDay;
            this.ToDay = toDay;
            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Weight = weight;
            this.Label = label;
            this.RestShiftIds = restShiftIds;
            this.MinRest = minRest;
            this.IsHard = isHard;
        }

        /// <summary>
        /// Linear scan of RestShiftIds, so an empty array gives false for every index.
        /// </summary>
        internal bool ContainsRestShift(int shiftIndex) {
            for (int i = 0; i < this.RestShiftIds.Length; ++i) {
                if (this.RestShiftIds[i] == shiftIndex) {
                    return true;
                }
            }

            return false;
        }

        internal string Describe(Calendar calendar) {
            string[] parts = new string[10];
            // MinRest holds ticks, and only the minute count is printed, e.g. 36 hours of ticks
            // prints as 2160.
            parts[0] = TimeSpan.FromTicks(this.MinRest).TotalMinutes.ToString();
            parts[1] = " minutes consecutive rest between ";
            // StartTime and EndTime are offsets that are added to the calendar start date and then
            // formatted with the parser's culture.
            parts[2] = calendar.GetStartDate().Add(this.StartTime).ToString("G", Rostering2.RosterParser.Culture);
            parts[3] = " (";
            parts[4] = this.FromDay.ToString();
            parts[5] = ") to ";
            parts[6] = calendar.GetStartDate().Add(this.EndTime).ToString("G", Rostering2.RosterParser.Culture);
            parts[7] = " (";
            parts[8] = this.ToDay.ToString();
            parts[9] = ")";
            var builder = new StringBuilder(string.Concat(parts));
            // The code list is appended only when there is at least one rest shift; codes are
            // joined by ", " in array order.
            if (this.RestShiftIds.Length != 0) {
                builder.Append(" (rest shifts= '");

                for (int i = 0; i < this.RestShiftIds.Length; ++i) {
                    if (i > 0) {
                        builder.Append(", ");
                    }

                    builder.Append(calendar.GetShiftType(this.RestShiftIds[i]).Code);
                }

                builder.Append("')");
            }

            return builder.ToString();
        }
    }
}
