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

        [Theory]
        // Every swap would give E2 a D on a requested day off or leave E1 over its limit.
        [InlineData("<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>",
            "<DayOffRequests><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>0</Day></DayOff><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>1</Day></DayOff><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>2</Day></DayOff></DayOffRequests>",
            "E1:0D 1D 2D", 10.0, "DDD----")]
        // 12 hours of rest a day (midnight day start) unless D follows: E1's day 2 breaks it (10)
        // and is a requested day off (5). Giving day 2 to E2 costs 20, as E1's day 1 then breaks
        // it too; E2 asks for day 1 off (50).
        [InlineData("<DailyRest weight=\"10\" nextDayException=\"D\">720</DailyRest>",
            "<DayOffRequests><DayOff weight=\"5\"><EmployeeID>E1</EmployeeID><Day>2</Day></DayOff><DayOff weight=\"50\"><EmployeeID>E2</EmployeeID><Day>1</Day></DayOff></DayOffRequests>",
            "E1:1D 2D", 15.0, "-DD----")]
        public void SwapSearchKeepsARosterWithNoBetterSwap(string contract, string sections, string assignments, double penalty, string shifts)
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, sections), assignments);
            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
            SwapOptimizer search = new SwapOptimizer(new StandardSolver(), new SwapFeasibilityChecker(roster.problem), null);
            search.verboseLogging = false;

            search.ImproveSimple(roster, "swap", false);

            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
            Assert.Equal(shifts, RosterFiles.Shifts(roster, "E1"));
        }
    }
}
