/*
 * Holds the stored frontiers, one per day boundary (DayCount + 1), each starting with only the
 * root, plus the hard-violation count that CollectViolations sets.
 */
namespace Rostering2
{
	internal class WorkloadCostTracker
	{
		internal WorkloadCostTracker(PatternCache cache)
		{
			this.Frontiers = new PatternCache.Frontier[cache.Source.Calendar.DayCount + 1];
			for (int i = 0; i < this.Frontiers.Length; i++)
			{
				PatternCache.Frontier frontier = new PatternCache.Frontier(cache.GetStateCount(), cache.RequirementCount);
				frontier.States[0] = cache.GetRootState();
				frontier.Size = 1;
				frontier.StateHash = 0;
				this.Frontiers[i] = frontier;
			}
		}

		internal PatternCache.Frontier[] Frontiers;

		internal int HardViolations;
	}
}
