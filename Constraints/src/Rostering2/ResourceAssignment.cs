/*
 * Plain data holder for a titled, keyed assignment option with a cost, a primary shift type and a
 * list of alternative shift types.
 */
using System.Collections.Generic;
using Rostering;

namespace Rostering2
{
  internal class ResourceAssignment
  {
    internal string Title;
    internal string Key;
    internal double Cost;
    internal ShiftType Primary;
    internal List<ShiftType> Alternatives;

    internal ResourceAssignment(string title, string key, ShiftType primary,
                                List<ShiftType> alternatives, double cost)
    {
      Title = title;
      Key = key;
      Primary = primary;
      Alternatives = alternatives;
      Cost = cost;
    }
  }
}
