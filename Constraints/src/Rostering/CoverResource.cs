using System.Collections.Generic;

namespace Rostering {
  internal class CoverResource {
    internal string ResourceId;
    internal Dictionary<Employee2, double> Weights;
    internal CoverResource(string id) {
      ResourceId = id;
      Weights = new Dictionary<Employee2, double>();
    }
    /// <summary>
    /// The first weight given for a shift is kept and later ones are ignored.
    /// </summary>
    internal void AddWeight(Employee2 shift, double dbl) {
      if (shift == null) {
        return;
      }
      if (!Weights.ContainsKey(shift)) {
        Weights.Add(shift, dbl);
      }
    }
  }
}
