/*
 * Abstract base giving each constraint two undo pairs, Relax with Restore and TryTighten with
 * Revert. It also holds a relaxed flag that only SetRelaxed changes, plus string helpers for the
 * constraint-kind and objective enums.
 */
namespace Rostering2
{
  internal abstract class RosterConstraint
  {
    private bool relaxed;

    internal abstract bool Relax(double weight);

    internal abstract void Restore();

    internal abstract bool TryTighten(double threshold);

    internal abstract void Revert();

    internal bool IsRelaxed()
    {
      return relaxed;
    }

    internal void SetRelaxed(bool value)
    {
      relaxed = value;
    }

    internal static string DescribeKind(ConstraintKind kind)
    {
      switch (kind) {
        case ConstraintKind.Linear:
          return "Linear";
        case ConstraintKind.Quadratic:
          return "Quadratic";
        case ConstraintKind.Constant:
          return "Constant";
        case ConstraintKind.Constraint:
          return "Constraint";
        case ConstraintKind.ConditionalVar:
          return "ConditionalVar";
        // Unlisted values give an empty string.
        default:
          return "";
      }
    }

    internal static string DescribeObjective(OptimizationSense sense)
    {
      // Any value other than Minimize reads as Max.
      if (sense != OptimizationSense.Minimize) {
        return "Max";
      }
      return "Min";
    }

    internal enum ConstraintKind
    {
      Linear = 0,
      Quadratic = 1,
      Constant = 2,
      Constraint = 3,
      ConditionalVar = 4,
    }

    internal enum OptimizationSense
    {
      Maximize = 0,
      Minimize = 1,
    }
  }
}
