using System.Threading;
using System.Threading.Tasks;
using BranchAndPrice;
using Rostering;
using RosterViewer.Tests.Constraints;

namespace RosterViewer.Tests.BranchAndPrice
{
    /// <summary>
    /// The viewer's "Branch &amp; Price (0.5 beta)": RosterSolver runs the local search, then branch
    /// and price over the column generation, on the roster it is given.
    /// </summary>
    [Collection("AutoRoster engine")]
    public class BranchAndPriceTests
    {
        private static RosterSolver NewSolver()
        {
            RosterSolver solver = new RosterSolver();
            solver.TimeLimitMs = 20000;
            return solver;
        }

        [Fact]
        public void BranchAndPriceFindsTheOptimumOfASmallInstance()
        {
            RosterFiles.CaptureLog();
            // 230: E1 works its day off (30) and Monday misses 2 of 3 D (200). The best roster puts
            // both on D: 30 + 100.
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", LowerBoundTests.ThreeOnMonday), "E1:0D");
            double start = roster.GetTotalPenalty();
            Assert.Equal(230.0, start, 6);

            string summary = NewSolver().Solve(roster);

            Assert.StartsWith("Solver finished", summary);
            Assert.Contains("Lower bound: 130", summary);
            Assert.Contains("Solution is optimal", summary);
            Assert.True(roster.GetTotalPenalty() <= start);
            Assert.Equal(130.0, roster.GetTotalPenalty(), 6);
            Assert.Equal("D------", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal('D', RosterFiles.Shifts(roster, "E2")[0]);
        }

        [Fact]
        public void HardConstraintsRelaxedForTheSearchAreRestoredAndMet()
        {
            RosterFiles.CaptureLog();
            // Monday must have one D (hard); E1 asks Monday off (weight 30), so E2 should take it.
            string sections = "<DayOffRequests><DayOff weight=\"30\"><EmployeeID>E1</EmployeeID><Day>0</Day></DayOff></DayOffRequests>" +
                "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min>1</Min></Cover></CoverReq></CoverRequirements>";
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", sections), "E1:2D");
            roster.EvaluateWithDetails(false);
            Assert.False(roster.IsFeasible());

            string summary = NewSolver().Solve(roster);

            Assert.Contains("Solution feasible", summary);
            roster.EvaluateWithDetails(false);
            Assert.True(roster.IsFeasible());
            Assert.Equal(0.0, roster.GetTotalPenalty(), 6);
            Assert.Equal('D', RosterFiles.Shifts(roster, "E2")[0]);
            // The cover is hard again: an empty roster breaks it.
            Roster empty = new Roster(roster.problem);
            empty.EvaluateWithDetails(false);
            Assert.False(empty.IsFeasible());
        }

        [Fact]
        public async Task CancellingTheTokenStopsTheRun()
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", LowerBoundTests.ThreeOnMonday), "E1:0D");
            RosterSolver solver = NewSolver();
            solver.UseTimeLimit = false;
            CancellationTokenSource cancel = new CancellationTokenSource();
            // The first progress report cancels the run.
            solver.ProgressChanged += (sender, e) => cancel.Cancel();

            Task<string> run = solver.SolveAsync(roster, cancel.Token);
            string summary = await run.WaitAsync(System.TimeSpan.FromSeconds(20));

            Assert.True(cancel.IsCancellationRequested);
            Assert.Contains("(stopped by user)", summary);
            Assert.True(roster.GetTotalPenalty() <= 230.0);
        }
    }
}
