/*
 * Stores one course section's descriptive fields, times, credits, hours, tags and day indexes
 * behind public getters and internal setters, and decides whether two sections describe the same
 * offering. Matches checks the scalar fields first and returns false at the first difference, then
 * compares tags and day indexes as unordered collections. Because that comparison sorts both
 * records' arrays in place, calling Matches reorders the arrays returned by GetTags and
 * GetDayIndexes on both objects.
 */
using System;
using NORRELIX.ScheduleSolver.Core;

namespace Scheduling {
    public class SectionRecord {
        private string title;
        private string department;
        private DateTime startTime;
        private DateTime endTime;
        private string room;
        private string instructor;
        private double credits;
        private string term;
        private string campus;
        private string subject;
        private string section;
        private double hours;
        private string[] tags;
        private int[] dayIndexes;

        internal SectionRecord() {
            // Sets the title to null explicitly; every other field keeps its default value.
            SetTitle((String)null);
        }

        [Obsolete("This field is no longer used and may be removed in future versions. Use ConstraintName instead.")]
        public string LegacyTitle => GetTitle();


        public String GetTitle() {
            return title;
        }

        /// <summary>
        /// Setters are internal, so only code in this assembly can change a section after it is
        /// created.
        /// </summary>
        internal void SetTitle(String value) {
            title = value;
        }

        public String GetDepartment() {
            return department;
        }

        internal void SetDepartment(string value) {
            this.department = value;
        }

        public DateTime GetStartTime() {
            return startTime;
        }

        internal void SetStartTime(DateTime value) {
            this.startTime = value;
        }

        public DateTime GetEndTime() {
            return endTime;
        }

        internal void SetEndTime(DateTime value) {
            this.endTime = value;
        }

        public String GetRoom() {
            return room;
        }

        internal void SetRoom(String value) {
            this.room = value;
        }

        public String GetInstructor() {
            return instructor;
        }

        internal void SetInstructor(string value) {
            this.instructor = value;
        }

        public double GetCredits() {
            return this.credits;
        }

        internal void SetCredits(double value) {
            this.credits = value;
        }

        public String GetTerm() {
            return this.term;
        }

        internal void SetTerm(String value) {
            this.term = value;
        }

        public String GetCampus() {
            return this.campus;
        }

        internal void SetCampus(String value) {
            this.campus = value;
        }

        public String GetSubject() {
            return this.subject;
        }

        internal void SetSubject(String value) {
            this.subject = value;
        }

        public String GetSection() {
            return section;
        }

        internal void SetSection(String value) {
            section = value;
        }

        public double GetHours() {
            return this.hours;
        }

        internal void SetHours(double value) {
            this.hours = value;
        }

        public String[] GetTags() {
            return tags;
        }

        internal void SetTags(String[] value) {
            tags = value;
        }

        public int[] GetDayIndexes() {
            return dayIndexes;
        }

        internal void SetDayIndexes(int[] value) {
            dayIndexes = value;
        }

        internal bool Matches(SectionRecord other) {
            // A null argument never matches.
            if (other == null) {
                return false;
            }

            // Start and end times are compared by Ticks, so equal clock times with a different
            // DateTimeKind still match.
            if (this.GetStartTime().Ticks != other.GetStartTime().Ticks) {
                return false;
            }

            if (this.GetEndTime().Ticks != other.GetEndTime().Ticks) {
                return false;
            }

            // Ordinal comparison is case-sensitive; two null strings compare equal, while a null
            // and a non-null string do not.
            if (String.CompareOrdinal(GetSubject(), other.GetSubject()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(GetSection(), other.GetSection()) != 0) {
                return false;
            }

            // Credits and hours match when they differ by less than 1e-6, e.g. 3.0 and 3.0000004.
            if (FloatComparer.AreNotEqual(GetCredits(), other.GetCredits())) {
                return false;
            }

            if (FloatComparer.AreNotEqual(GetHours(), other.GetHours())) {
                return false;
            }

            // Title, department, room, instructor, campus and term follow the same ordinal rule as
            // subject and section.
            if (String.CompareOrdinal(GetTitle(), other.GetTitle()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(this.GetDepartment(), other.GetDepartment()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(this.GetRoom(), other.GetRoom()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(GetInstructor(), other.GetInstructor()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(GetCampus(), other.GetCampus()) != 0) {
                return false;
            }

            if (String.CompareOrdinal(GetTerm(), other.GetTerm()) != 0) {
                return false;
            }
            // Tag arrays must both be null or both non-null; one null and one not is a mismatch.
            if (GetTags() != null && other.GetTags() == null) {
                return false;
            }

            if (GetTags() == null && other.GetTags() != null) {
                return false;
            }

            if (GetTags() != null && other.GetTags() != null) {
                // Checking the lengths first keeps the element loop within both arrays.
                if (GetTags().Length != other.GetTags().Length) {
                    return false;
                }

                // Sorting both arrays in place makes order irrelevant, so tags {"b","a"} and
                // {"a","b"} match, and duplicates must occur the same number of times.
                Array.Sort(GetTags(), (h, i) => String.CompareOrdinal(h, i));
                Array.Sort(other.GetTags(), (h, i) => String.CompareOrdinal(h, i));
                for (int j = 0; j < GetTags().Length; j++) {
                    if (String.CompareOrdinal(GetTags()[j], other.GetTags()[j]) != 0) {
                        return false;
                    }
                }
            }
            // Day indexes follow the same null rules as tags: both null matches, and exactly one
            // null does not.
            if (GetDayIndexes() != null && other.GetDayIndexes() == null) {
                return false;
            }

            if (GetDayIndexes() == null && other.GetDayIndexes() != null) {
                return false;
            }

            if (GetDayIndexes() != null && other.GetDayIndexes() != null) {
                if (GetDayIndexes().Length != other.GetDayIndexes().Length) {
                    return false;
                }

                // Day indexes are sorted ascending in place the same way, so {5, 1} matches {1,
                // 5}.
                Array.Sort(GetDayIndexes(), (h, i) => h - i);
                Array.Sort(other.GetDayIndexes(), (h, i) => h - i);
                for (int k = 0; k < GetDayIndexes().Length; k++) {
                    if (GetDayIndexes()[k] != other.GetDayIndexes()[k]) {
                        return false;
                    }
                }
            }
            // Reached only when every field, tag and day index agreed.
            return true;
        }


    }
}
