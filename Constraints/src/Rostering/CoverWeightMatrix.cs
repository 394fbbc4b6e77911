/*
 * Builds a sparse day-by-shift weight table for one objective and employee: each day's tag picks
 * one of the employee's cover resources, and that resource's nonzero weights land at the shift
 * type's Index. Values stays null if nothing is written, and days with no weight keep a null row.
 */
using System;
using System.Collections.Generic;

using Core = ELTERO.NRP.Core;

namespace Rostering {
  internal class CoverWeightMatrix {
    internal double[][] Values;
    internal CoverWeightMatrix(Calendar c, Objective s, Employee s_0) {
      int qty_days = c.DayCount;
      int qty_shifts = c.ShiftTypeCount();
      for (int i = 0; i < qty_days; i++) {
        string cr_0 = s.GetTag(i);
        if (cr_0 != null) {
          CoverResource r = s_0.FindCoverResource(cr_0);
          if (r != null) {
            foreach (KeyValuePair<ShiftType, double> keyValuePair in r.Weights) {
              double di = keyValuePair.Value;
              if (Core.Dbl.NE(di, 0)) {
                int s_1 = keyValuePair.Key.Index;
                if (Values == null) {
                  Values = new double[qty_days][];
                }
                if (Values[i] == null) {
                  Values[i] = new double[qty_shifts];
                }
                Values[i][s_1] = di;
              }
            }
          }
        }
      }
    }
  }
}
