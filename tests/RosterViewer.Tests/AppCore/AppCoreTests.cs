using System.Linq;
using CoverGrid;
using Optimization;
using Xunit;

namespace RosterViewer.Tests.AppCore
{
    /// <summary>
    /// The list of possible improvements (TopNCollector over ICommand moves, as the Find-improvements
    /// search fills it and AssignmentsWindow shows it).
    /// </summary>
    public class ImprovementListTests
    {
        private static ImprovingMoveRecord Move(double score, int changes)
        {
            return new ImprovingMoveRecord(null, ImprovingMoveRecord.ImprovingMoveKind.Single, score, changes);
        }

        /// <summary>
        /// Offered as the search offers them (only after CanAccept): a full list keeps the best
        /// moves, the best score is tracked and SortItems puts the best first.
        /// </summary>
        [Fact]
        public void KeepsTheBestMovesInOrder()
        {
            TopNCollector collector = new TopNCollector(2);
            foreach (ImprovingMoveRecord move in new[] { Move(-5, 2), Move(-1, 1), Move(-9, 3), Move(-2, 1) })
            {
                if (collector.CanAccept(move.GetScore(), move.GetCategory()))
                {
                    collector.Offer(move);
                }
            }
            collector.SortItems();

            Assert.Equal(new[] { -9.0, -5.0 }, collector.Items.Select(m => m.GetScore()).ToArray());
            Assert.Equal(new[] { 3, 2 }, collector.Items.Select(m => m.GetLevel()).ToArray());
            Assert.Equal(-9.0, collector.BestTie);
        }

        [Fact]
        public void ANonPositiveCapacityAcceptsNothing()
        {
            Assert.False(new TopNCollector(0).CanAccept(-100));
        }

        /// <summary>
        /// A move equal to the worst kept one is not an improvement on it and is refused.
        /// </summary>
        [Fact]
        public void AFullListRefusesATie()
        {
            TopNCollector collector = new TopNCollector(1);
            collector.Offer(Move(-3, 1));

            Assert.False(collector.CanAccept(-3));
            Assert.True(collector.CanAccept(-4));
        }
    }
}
