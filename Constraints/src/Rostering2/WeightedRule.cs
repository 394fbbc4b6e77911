/*
 * Adds hardness and weight to RosterConstraint and implements its undo pairs by remembering, in
 * two private flags, whether Relax or TryTighten changed IsHard.
 */
using ELTERO.NRP.Core;

namespace Rostering2
{
  internal class WeightedRule : RosterConstraint
  {
    private bool relaxedFromHard;
    private bool wasSoft;

    internal bool IsHard;
    internal double Weight;

    internal override bool Relax(double weight)
    {
      if (IsHard) {
        IsHard = false;
        Weight = weight;
        relaxedFromHard = true;
        return true;
      }
      relaxedFromHard = false;
      return false;
    }

    internal override bool TryTighten(double threshold)
    {
      // wasSoft is saved before tightening, so Revert returns a formerly soft rule to soft: weight
      // 5 over threshold 3 becomes hard, and Revert undoes it.
      wasSoft = !IsHard;
      if (Dbl.GT(Weight, threshold) && !IsHard) {
        IsHard = true;
        return true;
      }
      return false;
    }

    internal override void Revert()
    {
      if (wasSoft) {
        IsHard = false;
      }
    }

    internal override void Restore()
    {
      if (relaxedFromHard) {
        IsHard = true;
      }
    }
  }
}
