using System.Diagnostics;
using Rostering;
using Rostering2;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class StandardSolverTests
    {
        // D needed once a day (hard); with MaxFour E1 and E2 should work at most four days. The
        // empty roster is infeasible with penalty 0, a feasible roster with penalty 0 exists.
        private const string HardD = "<Cover><Shift>D</Shift><Min function=\"Constraint\">1</Min></Cover>";
        private const string MaxFour = "<MaxTot value=\"4\" shift=\"$\" weight=\"10\"/>";

        /// <summary>
        /// The week of RosterFiles with the same cover every day, loaded from a file.
        /// </summary>
        private static Roster Load(string contract, string dailyCover)
        {
            RosterFiles.CaptureLog();
            string cover = "<CoverRequirements>";
            foreach (string day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" })
            {
                cover += "<CoverReq><Day>" + day + "</Day>" + dailyCover + "</CoverReq>";
            }
            string path = RosterFiles.WriteTemp("week.xml", RosterFiles.Problem(contract, cover + "</CoverRequirements>"));
            return new ScheduleLoader().ParseProblem(path);
        }

        [Fact]
        public async Task SolveFromAnEmptyRosterEndsFeasibleAndNoWorse()
        {
            Roster roster = Load(MaxFour, HardD);
            double start = roster.GetTotalPenalty();
            Assert.False(roster.IsFeasible());
            StandardSolver solver = new StandardSolver { TimeoutMillisecs = 60000 };
            solver.SetRandomSeed(1);

            string summary = await solver.BuildAsync(roster, CancellationToken.None);

            Assert.StartsWith("Solver finished", summary);
            Assert.True(roster.IsFeasible(), RosterFiles.Shifts(roster, "E1") + " " + RosterFiles.Shifts(roster, "E2"));
            Assert.True(roster.GetTotalPenalty() <= start);
        }

        [Fact]
        public void TheSameSeedGivesTheSameRoster()
        {
            string[] results = new string[2];
            for (int run = 0; run < 2; run++)
            {
                // Either employee may take D or E; the seeded order of the searches decides which.
                Roster roster = Load("", "<Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover><Cover><Shift>E</Shift><Min weight=\"100\">1</Min></Cover>");
                StandardSolver solver = new StandardSolver { TimeoutMillisecs = 60000, UseConstructionHeuristics = false };
                solver.SetRandomSeed(4);
                solver.Build(roster);
                results[run] = RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2") + roster.GetTotalPenalty();
            }

            Assert.Equal(results[0], results[1]);
        }

        [Theory]
        [InlineData(true, "(stopped by user)")]
        [InlineData(false, "(time limit reached)")]
        public async Task ACancelledTokenOrAZeroTimeLimitStopsPromptlyWithAValidRoster(bool cancel, string reason)
        {
            Roster roster = Load(MaxFour, HardD);
            double start = roster.GetTotalPenalty();
            StandardSolver solver = new StandardSolver { TimeoutMillisecs = cancel ? 60000 : 0 };
            CancellationTokenSource source = new CancellationTokenSource();
            if (cancel)
            {
                source.Cancel();
            }
            Stopwatch watch = Stopwatch.StartNew();

            string summary = await solver.BuildAsync(roster, source.Token);

            Assert.True(watch.ElapsedMilliseconds < 5000);
            Assert.Contains(reason, summary);
            // The kept penalty matches a full evaluation of the same assignments, and is no worse.
            Assert.Equal(roster.Clone().GetTotalPenalty(), roster.GetTotalPenalty(), 6);
            Assert.True(roster.GetTotalPenalty() <= start);
        }
    }
}
