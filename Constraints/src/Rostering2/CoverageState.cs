/*
 * Per-schedule cache for CoverageConstraint, sized from its Windows at construction. Each window
 * gets a pending penalty, a total and one value per day of the window; for example, days 5-7 give
 * three cells.
 */
using System.Linq.Expressions;

namespace Rostering2
{
	class CoverageState
	{
		internal double[] PendingPenalty, WindowTotals;
		internal double[][] CellValues;
		internal int ViolationCount;

		internal CoverageState(CoverageConstraint caller)
		{
			int n = caller.Windows.Length;

			PendingPenalty = new double[n];
			WindowTotals = new double[n];
			CellValues = new double[n][];

			for (int i = 0; i < n; ++i)
			{
				CoverageConstraint.CoverageWindow ctInfo = caller.Windows[i];
				CellValues[i] = new double[ctInfo.EndDay - ctInfo.StartDay + 1];
			}
		}
	}
}
