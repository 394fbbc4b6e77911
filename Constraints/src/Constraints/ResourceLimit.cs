/*
 * Holds one resource limit rule over an inclusive day range: comparison, threshold, weight, kind,
 * an optional shift filter and a variable id. Relax, TryTighten, Revert and Restore switch its
 * kind between hard and soft forms.
 */
using System;
using System.Linq.Expressions;
using ELTERO.NRP.Core;
using Rostering;
using Rostering2;

namespace Constraints
{
	class ResourceLimit : RosterConstraint
	{
		internal int FromDay;
		internal int ToDay;

		private bool relaxed;

		internal ShiftFilterMode FilterMode;

		/// <summary>
		/// Returns the shift filter group set through SetShiftFilter, or null when every shift
		/// counts.
		/// </summary>
		internal ShiftGroup IsRelaxed()
		{
			return shiftFilter;
		}

		/// <summary>
		/// Keeps FilterMode in step with the group: a null group gives AllShifts, and any other
		/// group gives ShiftFiltered.
		/// </summary>
		internal void SetShiftFilter(ShiftGroup value)
		{
			shiftFilter = value;

			if (shiftFilter != null)
			{
				FilterMode = ShiftFilterMode.ShiftFiltered;
			}
			else
			{
				FilterMode = ShiftFilterMode.AllShifts;
			}
		}

		internal double Weight = 1000.0;
		internal ConstraintKind Kind = ConstraintKind.Constraint;
		internal OptimizationSense Comparison;
		internal double Threshold;
		internal string Label = "";
		internal string ResourceName;
		private ConstraintKind previousKind;
		internal string VariableId = string.Empty;
		private ShiftGroup shiftFilter;

		internal int ResourceId;

		internal ResourceLimit(
			int fromDay,
			int toDay)
		{
			FromDay = fromDay;
			ToDay = toDay;
		}

		/// <summary>
		/// Turns a hard rule into a Linear soft one with the given weight and records this, so
		/// Restore can make it hard again. A rule that is already soft is left as it is, and the
		/// flag is cleared.
		/// </summary>
		internal override bool Relax(double weight)
		{
			if (Kind == ConstraintKind.Constraint)
			{
				Kind = ConstraintKind.Linear;
				Weight = weight;
				relaxed = true;
				return true;
			}

			relaxed = false;

			return false;
		}

		internal override bool TryTighten(double limit)
		{
			// The kind is saved before any change, so Revert undoes only the latest TryTighten,
			// including a call that changed nothing.
			previousKind = Kind;

			// Example: Weight 1000 with limit 500 makes a Linear rule hard again, while Weight 100
			// leaves it soft.
			if (Dbl.GT(Weight, limit))
			{
				if (Kind == ConstraintKind.Quadratic
					|| Kind == ConstraintKind.Linear
					|| Kind == ConstraintKind.Constant)
				{
					Kind = ConstraintKind.Constraint;
					return true;
				}
			}

			return false;
		}

		internal override void Revert()
		{
			Kind = previousKind;
		}

		internal override void Restore()
		{
			if (relaxed)
			{
				Kind = ConstraintKind.Constraint;
			}
		}

		internal enum ShiftFilterMode
		{
			AllShifts,
			ShiftFiltered,
		}
	}
}
