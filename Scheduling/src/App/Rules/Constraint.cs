/*
 * Stores a constraint's name, weight and the SessionRecord items it applies to. The constructor
 * routes each argument through the internal setters, and the public getters return the stored
 * values, handing out the items array itself rather than a copy.
 */
namespace App.Rules {
    using System;

    public class Constraint {
        private String name;

        private double weight;

        private Scheduling.SessionRecord[] items;

        [Obsolete("This field is no longer used and may be removed in future versions. Use ConstraintName instead.")]
        public String ObsoleteName => GetName();

        public String GetName() {
            return this.name;
        }

        internal void SetName(String value) {
            this.name = value;
        }

        public double GetWeight() {
            return this.weight;
        }

        internal void SetWeight(double value) {
            this.weight = value;
        }

        public Scheduling.SessionRecord[] GetItems() {
            return this.items;
        }

        internal void SetItems(Scheduling.SessionRecord[] value) {
            this.items = value;
        }

        internal Constraint(String name, double weight, Scheduling.SessionRecord[] items) {
            SetName(name);
            SetWeight(weight);
            SetItems(items);
        }
    }
}
