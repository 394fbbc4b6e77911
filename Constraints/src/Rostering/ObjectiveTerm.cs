/*
 * Holds one objective's per-day values together with a copy of its scope, name, coupling mode,
 * annotation flag, sorted index, contract index and argument source. When the calendar has block
 * cover, a baseline array is kept beside the values and NetValue returns value minus baseline;
 * otherwise NetValue returns the raw value.
 */
using System;
namespace Rostering {
    internal class ObjectiveTerm {
        internal double[] Values;
        internal double[] Baselines;
        internal Objective.Scope Level;
        internal Objective.Coupling CouplingMode;
        internal string Label;
        internal readonly bool IsFixed;
        internal readonly int Group;
        internal readonly int Position;
        internal Objective.ArgumentSource ArgSource;
        internal int ArgIndex;
        internal ObjectiveTerm(Calendar calendar, Objective objective) {
            Level = objective.ScopeLevel;
            Label = objective.Name;
            CouplingMode = objective.Mode;
            IsFixed = objective.HasAnnotations;
            // Group copies the objective's sorted Index, so terms must be built after
            // ObjectiveBuilder.BuildObjectives has numbered the objectives.
            Group = objective.Index;
            Position = objective.ContractIndex;
            ArgSource = objective.Source;
            ArgIndex = objective.SourceIndex;
            Values = new double[calendar.DayCount];
            if (calendar.HasBlockCover) {
                Baselines = new double[calendar.DayCount];
            }
        }
        internal double NetValue(int day) {
            if (Baselines != null) {
                return Values[day] - Baselines[day];
            }
            return Values[day];
        }
    }
}
