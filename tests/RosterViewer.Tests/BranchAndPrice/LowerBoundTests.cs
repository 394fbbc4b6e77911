using System.Globalization;
using BranchAndPrice;
using Rostering;
using RosterViewer.Tests.Constraints;

namespace RosterViewer.Tests.BranchAndPrice
{
    /// <summary>
    /// The viewer's lower bound: LowerBoundSolver solves the root LP of the column
    /// generation over the problem of a roster.
    /// </summary>
    [Collection("AutoRoster engine")]
    public class LowerBoundTests
    {
        // Monday needs 3 D (weight 100 per missing one) and E1 asks Monday off (weight 30). With
        // two employees the best roster has both on D: one missing (100) plus the request (30).
        internal const string ThreeOnMonday =
            "<DayOffRequests><DayOff weight=\"30\"><EmployeeID>E1</EmployeeID><Day>0</Day></DayOff></DayOffRequests>" +
            "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">3</Min></Cover></CoverReq></CoverRequirements>";

        // Only E1 is a nurse, so only E1 counts for the cover of 2 nurses: 100 + 30 again, where
        // counting E2 too would allow 30.
        private const string TwoNursesOnMonday =
            "<DayOffRequests><DayOff weight=\"30\"><EmployeeID>E1</EmployeeID><Day>0</Day></DayOff></DayOffRequests>" +
            "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Skill>Nurse</Skill><Shift>D</Shift><Min weight=\"100\">2</Min></Cover></CoverReq></CoverRequirements>";

        // 15:00-16:00 lies in D (08-16) and in E (14-22): E1 on D and E2 on E meet the 2.
        private const string TwoInTheAfternoon =
            "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><TimePeriod><Start>15:00:00</Start><End>16:00:00</End></TimePeriod><Min weight=\"10\">2</Min></Cover></CoverReq></CoverRequirements>";

        internal static string Nurses(string problem)
        {
            return problem.Replace("<Employee ID=\"E1\"><ContractID>C</ContractID>", "<Employee ID=\"E1\"><ContractID>C</ContractID><Skills><Skill>Nurse</Skill></Skills>");
        }

        private static double BoundOf(NameValuePair result)
        {
            string marker = "(lower bound) = ";
            string text = result.Key.Substring(result.Key.IndexOf(marker) + marker.Length);
            return double.Parse(text.Substring(0, text.IndexOf('\n')).Trim(), CultureInfo.CurrentCulture);
        }

        [Theory]
        [InlineData(ThreeOnMonday, "E1:0D|E2:0D", 130.0)]
        [InlineData(TwoNursesOnMonday, "E1:0D|E2:0D", 130.0)]
        [InlineData(TwoInTheAfternoon, "E1:0D|E2:0E", 0.0)]
        [InlineData(ScoringTests.OneInTuesdaysNight, "E1:0N", 0.0, RosterFiles.NightShift)]
        public void LowerBoundIsNeverAboveAKnownSolution(string sections, string known, double optimum, string addedShift = "")
        {
            RosterFiles.CaptureLog();
            string problem = Nurses(RosterFiles.Problem("", sections)).Replace("</ShiftTypes>", addedShift + "</ShiftTypes>");
            Roster solution = RosterFiles.Schedule(problem, known);
            Assert.Equal(optimum, solution.GetTotalPenalty(), 6);
            Roster start = RosterFiles.Schedule(problem, "E2:3E");
            LowerBoundSolver solver = new LowerBoundSolver();
            solver.SaveResults = false;

            NameValuePair result = solver.Solve(start);

            Assert.Contains("LP relaxation solved.", result.Key);
            double bound = BoundOf(result);
            Assert.True(bound <= solution.GetTotalPenalty() + 1e-6);
            // All instances are tight: the relaxation meets the best roster.
            Assert.Equal(optimum, bound, 6);
            Assert.Contains("E1\t|", result.Value);
            Assert.Contains("E2\t|", result.Value);
        }

        [Theory]
        [InlineData("", "<Rules><Rule penalty=\"4\" label=\"few\">[E1][0-6][D] &lt;= 1</Rule></Rules>", "Rules")]
        [InlineData("", "<CoverRequirements><CoverReq><Day>1</Day><Cover><Shift>E</Shift><Max function=\"Quadratic\" weight=\"3\">0</Max></Cover></CoverReq></CoverRequirements>", "Cover constraints with quadratic penalty function")]
        [InlineData("<ShiftBlocks><ShiftBlock ID=\"B\"><Shift>D</Shift><Shift>D</Shift></ShiftBlock></ShiftBlocks>", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><ShiftBlock>B</ShiftBlock><Min weight=\"10\">1</Min></Cover></CoverReq></CoverRequirements>", "ShiftBlock cover")]
        public void ConstraintsTheBoundIgnoresAreReported(string blocks, string sections, string reported)
        {
            RosterFiles.CaptureLog();
            string problem = RosterFiles.Problem("", sections).Replace("<Contracts>", blocks + "<Contracts>");
            Roster roster = RosterFiles.Schedule(problem, "E1:0D");

            Assert.Contains(reported, LowerBoundSolver.FindUnsupportedConstraints(roster.problem));
            Assert.Empty(LowerBoundSolver.FindMultipleShiftViolations(roster.problem));
        }

        [Theory]
        // Several shifts a day do not fit the one-shift-per-day columns.
        [InlineData("<MultipleShiftsPerDay/>", "", "E1:0D", true)]
        // A roster that breaks a hard cover is no feasible start.
        [InlineData("", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min>1</Min></Cover></CoverReq></CoverRequirements>", "E1:1D", false)]
        public void ColumnGenerationRefusesToStart(string contract, string sections, string assignments, bool multipleShifts)
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, sections), assignments);
            roster.EvaluateWithDetails(false);
            LowerBoundSolver solver = new LowerBoundSolver();
            solver.SaveResults = false;

            NameValuePair result = solver.Solve(roster);

            Assert.Equal("Unable to start column generation algorithm", result.Key);
            Assert.Equal(multipleShifts, LowerBoundSolver.FindMultipleShiftViolations(roster.problem).Count > 0);
        }
    }
}
