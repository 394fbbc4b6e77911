/*
 * Holds a cover resource's weight per shift type; AddWeight ignores a null shift type and keeps
 * only the first weight given for each shift type.
 */
using System.Collections.Generic;

namespace Rostering {
  internal class CoverResource {
    internal string ResourceId;
    internal Dictionary<ShiftType, double> Weights;
    internal CoverResource(string id) {
      ResourceId = id;
      Weights = new Dictionary<ShiftType, double>();
    }
    internal void AddWeight(ShiftType shift, double dbl) {
      if (shift == null) {
        return;
      }
      if (!Weights.ContainsKey(shift)) {
        Weights.Add(shift, dbl);
      }
    }
  }
}
