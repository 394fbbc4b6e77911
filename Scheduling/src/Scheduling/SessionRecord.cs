/*
 * Stores one session's index, sequence, days, weight, limit and several text fields behind public
 * getters and internal setters, and tests whether two sessions are equal field by field. Matches
 * compares the integer fields exactly, weight and limit within a 1e-6 tolerance, and seven strings
 * ordinally, returning false at the first difference.
 */
namespace Scheduling {
    using System;
    using NORRELIX.ScheduleSolver.Core;

    public class SessionRecord {
        private int index;
        private int sequence;
        private int[] days;
        private String code;
        private double weight;
        private String building;
        private String label;
        private String kind;
        private String notes;
        private String origin;
        private double limit;
        private String key;

        internal SessionRecord() {
            // Sets the key to null explicitly; every other field keeps its default.
            SetKey((string)null);
        }

        public int GetIndex() {
            return index;
        }

        internal void SetIndex(int value) {
            index = value;
        }

        public int GetSequence() {
            return this.sequence;
        }

        internal void SetSequence(int value) {
            this.sequence = value;
        }

        public int[] GetDays() {
            // Returns the stored array itself, so changes the caller makes to its elements are
            // seen by this record.
            return days;
        }

        internal void SetDays(int[] value) {
            days = value;
        }

        public String GetCode() {
            return code;
        }

        internal void SetCode(String value) {
            code = value;
        }

        public double GetWeight() {
            return weight;
        }

        internal void SetWeight(double value) {
            weight = value;
        }

        public String GetBuilding() {
            return building;
        }

        internal void SetBuilding(String value) {
            building = value;
        }

        public String GetLabel() {
            return label;
        }

        internal void SetLabel(String value) {
            label = value;
        }

        public String GetKind() {
            return this.kind;
        }

        internal void SetKind(string value) {
            this.kind = value;
        }

        public String GetNotes() {
            return this.notes;
        }

        internal void SetNotes(string value) {
            this.notes = value;
        }

        public String GetOrigin() {
            return this.origin;
        }

        internal void SetOrigin(string value) {
            this.origin = value;
        }

        public double GetLimit() {
            return this.limit;
        }

        internal void SetLimit(double value) {
            this.limit = value;
        }

        public String GetKey() {
            return this.key;
        }

        internal void SetKey(string value) {
            this.key = value;
        }

        internal bool Matches(SessionRecord other) {
            // A null argument never matches.
            if (other == null) {
                return false;
            }

            // Index and sequence must be exactly equal.
            if (this.GetIndex() != other.GetIndex()) {
                return false;
            }

            if (this.GetSequence() != other.GetSequence()) {
                return false;
            }

            // Weight and limit count as equal when they differ by less than 1e-6, so 2.0 and
            // 2.0000005 match.
            if (FloatComparer.AreNotEqual(this.GetWeight(), other.GetWeight())) {
                return false;
            }

            if (FloatComparer.AreNotEqual(this.GetLimit(), other.GetLimit())) {
                return false;
            }

            // Each comparison is ordinal and case-sensitive, with two nulls treated as equal;
            // label, kind, notes, key, origin, code and building must all agree, and && stops at
            // the first mismatch.
            return string.CompareOrdinal(GetLabel(), other.GetLabel()) == 0 && string.CompareOrdinal(GetKind(), other.GetKind()) == 0 && string.CompareOrdinal(GetNotes(), other.GetNotes()) == 0 && string.CompareOrdinal(GetKey(), other.GetKey()) == 0 && string.CompareOrdinal(GetOrigin(), other.GetOrigin()) == 0 && string.CompareOrdinal(this.GetCode(), other.GetCode()) == 0 && string.CompareOrdinal(this.GetBuilding(), other.GetBuilding()) == 0;
        }

    }
}
