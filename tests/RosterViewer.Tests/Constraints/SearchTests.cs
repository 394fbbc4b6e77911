using Rostering;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class SearchTests
    {
        [Fact]
        public void SwapSearchLowersThePenaltyOfAPoorRoster()
        {
            RosterFiles.CaptureLog();
            string cover = "<CoverRequirements>";
            foreach (string day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday" })
            {
                cover += "<CoverReq><Day>" + day + "</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq>";
            }
            cover += "</CoverRequirements>";
            // E1 works all five D against at most 2: 3 * 10 over; E2 is idle.
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>", cover), "E1:0D 1D 2D 3D 4D");
            Assert.Equal(30.0, roster.GetTotalPenalty(), 6);
            SwapOptimizer search = new SwapOptimizer(new StandardSolver(), new SwapFeasibilityChecker(roster.problem), null);
            search.verboseLogging = false;

            search.ImproveSimple(roster, "swap", false);

            // Five D shared by two employees leave one over a limit of 2 at best.
            Assert.Equal(10.0, roster.GetTotalPenalty(), 6);
            Assert.Equal(10.0, roster.Recalculate(), 6);
            Assert.Equal(5, (RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2")).Replace("-", "").Length);
        }

        [Fact]
        public void SwapSearchKeepsARosterWithNoBetterSwap()
        {
            RosterFiles.CaptureLog();
            // Every swap would give E2 a D on a requested day off or leave E1 over its limit.
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>",
                "<DayOffRequests><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>0</Day></DayOff><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>1</Day></DayOff><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>2</Day></DayOff></DayOffRequests>"),
                "E1:0D 1D 2D");
            Assert.Equal(10.0, roster.GetTotalPenalty(), 6);
            SwapOptimizer search = new SwapOptimizer(new StandardSolver(), new SwapFeasibilityChecker(roster.problem), null);
            search.verboseLogging = false;

            search.ImproveSimple(roster, "swap", false);

            Assert.Equal(10.0, roster.GetTotalPenalty(), 6);
            Assert.Equal("DDD----", RosterFiles.Shifts(roster, "E1"));
        }
    }
}
