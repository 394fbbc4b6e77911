using Rostering;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class ScoringTests
    {
        private const string CoverMinD = "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">2</Min></Cover></CoverReq></CoverRequirements>";
        private const string CoverMaxE = "<CoverRequirements><CoverReq><Day>1</Day><Cover><Shift>E</Shift><Max function=\"Quadratic\" weight=\"3\">0</Max></Cover></CoverReq></CoverRequirements>";
        private const string MaxTwoD = "<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>";
        private const string MinTwoOn = "<MinTot value=\"2\" shift=\"$\" weight=\"4\"/>";
        private const string NoDD = "<Patterns><Match><Max><Count>0</Count><Weight>7</Weight></Max><Pattern><Shift>D</Shift><Shift>D</Shift></Pattern></Match></Patterns>";
        private const string Requests =
            "<DayOffRequests><DayOff weight=\"5\"><EmployeeID>E1</EmployeeID><Day>1</Day></DayOff></DayOffRequests>" +
            "<ShiftOnRequests><ShiftOn weight=\"3\"><Shift>E</Shift><EmployeeID>E2</EmployeeID><Day>2</Day></ShiftOn></ShiftOnRequests>";
        // Tuesday 02:00-03:00 lies in Monday's night shift N (22-06), not in Tuesday's.
        internal const string OneInTuesdaysNight = "<CoverRequirements><CoverReq><Day>Tuesday</Day><Cover><TimePeriod><Start>02:00:00</Start><End>03:00:00</End></TimePeriod><Min weight=\"10\">1</Min></Cover></CoverReq></CoverRequirements>";
        private const string FewD = "<Rules><Rule penalty=\"4\" label=\"few\">[E1][0-6][D] &lt;= 1</Rule></Rules>";

        [Theory]
        // Cover: 1 of 2 D on Monday, linear weight 100: (2 - 1) * 100.
        [InlineData("", CoverMinD, "E1:0D", 100.0, "<Shift>D</Shift><Label></Label><Count>1</Count><Penalty>100</Penalty><Cell>0</Cell>")]
        // Cover: 2 E on day 1 against at most 0, quadratic weight 3: 2 * 2 * 3.
        [InlineData("", CoverMaxE, "E1:1E|E2:1E", 12.0, "<Count>2</Count><Penalty>12</Penalty><Cell>1</Cell>")]
        // Workload: 5 D against at most 2, weight 10: (5 - 2) * 10.
        [InlineData(MaxTwoD, "", "E1:0D 1D 2D 3D 4D", 30.0, "<Count minmax=\"Max\" tgt=\"2\">5</Count><WeightFunction weight=\"10\">Linear</WeightFunction><Penalty>30</Penalty>")]
        // Workload: E2 works 1 day against at least 2, weight 4: (2 - 1) * 4; E1 has enough.
        [InlineData(MinTwoOn, "", "E1:0D 1D|E2:3E", 4.0, "<Count minmax=\"Min\" tgt=\"2\">1</Count>")]
        // Runs: 4 days on in a row against MaxSeq 3 (one run of 4, weight 6), and a run of 1
        // against MinSeq 2 (weight 5).
        [InlineData("<MaxSeq value=\"3\" shift=\"$\" weight=\"6\"/>", "", "E1:0D 1D 2D 3D", 6.0, "<Penalty>6</Penalty>")]
        [InlineData("<MinSeq value=\"2\" shift=\"$\" weight=\"5\"/>", "", "E1:3D", 5.0, "<Penalty>5</Penalty>")]
        // Pattern: "D D" at most 0 times; days 0-1 and 1-2 match, weight 7: 2 * 7.
        [InlineData(NoDD, "", "E1:0D 1D 2D", 14.0, "<Count minmax=\"Max\" tgt=\"0\">2</Count>")]
        // Requests: E1 works its day off (5), E2 misses its E on day 2 (3).
        [InlineData("", Requests, "E1:1D", 8.0, "<ID>E</ID><Label>ShiftOn</Label><Penalty>3</Penalty><Cell>2</Cell>")]
        // Rule: E1 works 3 D, the rule allows 1, penalty 4.
        [InlineData("", FewD, "E1:0D 1D 2D", 4.0, "<Label>few</Label><Penalty>4</Penalty>")]
        public void RosterIsScoredPerConstraintFamily(string contract, string sections, string assignments, double penalty, string violation)
        {
            RosterFiles.CaptureLog();

            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, sections), assignments);

            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
            Assert.True(roster.IsFeasible());
            Assert.Contains(violation, roster.GetRosterString(true, false));
        }

        [Theory]
        // A list of shifts counts both: 2 of 3, weight 10.
        [InlineData("<Shift>D,E</Shift><Min weight=\"10\">3</Min>", "", "E1:0D|E2:0E", 10.0)]
        // 15:00-16:00 lies in D (08-16) and in E (14-22): 2 of 2.
        [InlineData("<TimePeriod><Start>15:00:00</Start><End>16:00:00</End></TimePeriod><Min weight=\"10\">2</Min>", "", "E1:0D|E2:0E", 0.0)]
        // 07:00-09:00 lies in neither shift.
        [InlineData("<TimePeriod><Start>07:00:00</Start><End>09:00:00</End></TimePeriod><Min weight=\"10\">1</Min>", "", "E1:0D|E2:0E", 10.0)]
        // Only E1 has the skill, and only E2 works D.
        [InlineData("<Skill>Nurse</Skill><Shift>D</Shift><Min weight=\"10\">1</Min>", "", "E2:0D", 10.0)]
        [InlineData("<Skill>Nurse</Skill><Shift>D</Shift><Min weight=\"10\">1</Min>", "", "E1:0D", 0.0)]
        // Block "D D" from Monday: E1 works it, E2 works only its first day: 1 of 2.
        [InlineData("<ShiftBlock>B</ShiftBlock><Min weight=\"10\">2</Min>", "<ShiftBlocks><ShiftBlock ID=\"B\"><Shift>D</Shift><Shift>D</Shift></ShiftBlock></ShiftBlocks>", "E1:0D 1D|E2:0D", 10.0)]
        public void CoverCountsTheEmployeesThatMatchItsTarget(string cover, string blocks, string assignments, double penalty)
        {
            RosterFiles.CaptureLog();
            string problem = RosterFiles.Problem("", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover>" + cover + "</Cover></CoverReq></CoverRequirements>")
                .Replace("<Contracts>", blocks + "<Contracts>")
                .Replace("<Employee ID=\"E1\"><ContractID>C</ContractID>", "<Employee ID=\"E1\"><ContractID>C</ContractID><Skills><Skill>Nurse</Skill></Skills>");

            Roster roster = RosterFiles.Schedule(problem, assignments);

            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
        }

        [Fact]
        public void NightShiftCoversTheNextDaysEarlyPeriod()
        {
            RosterFiles.CaptureLog();
            string problem = RosterFiles.Problem("", OneInTuesdaysNight).Replace("</ShiftTypes>", RosterFiles.NightShift + "</ShiftTypes>");
            Roster roster = RosterFiles.Schedule(problem, "E1:1N");
            Assert.Equal(10.0, roster.GetTotalPenalty(), 6);
            Assert.Equal(0.0, RosterFiles.Schedule(problem, "E1:0N").GetTotalPenalty(), 6);

            roster.PinShift("E2", "N", 0);
            Assert.Equal(0.0, roster.Recalculate(), 6);
            roster.ClearDay("E2", 0);
            Assert.Equal(10.0, roster.Recalculate(), 6);
        }

        [Theory]
        // A limit without weight is hard: breaking it leaves the penalty alone but the roster
        // infeasible.
        [InlineData("<MaxTot value=\"2\" shift=\"D\"/>", "", "E1:0D 1D 2D", false)]
        [InlineData("<MaxTot value=\"2\" shift=\"D\"/>", "", "E1:0D 1D", true)]
        [InlineData("", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min>1</Min></Cover></CoverReq></CoverRequirements>", "E2:1D", false)]
        [InlineData("", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min>1</Min></Cover></CoverReq></CoverRequirements>", "E2:0D", true)]
        public void HardConstraintsDecideFeasibility(string contract, string sections, string assignments, bool feasible)
        {
            RosterFiles.CaptureLog();

            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, sections), assignments);
            // The full evaluation also counts each employee's hard violations.
            roster.EvaluateWithDetails(false);

            Assert.Equal(feasible, roster.IsFeasible());
            Assert.Equal(0.0, roster.GetTotalPenalty());
        }

        [Fact]
        public void ReassignedRosterIsRescored()
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(MaxTwoD, CoverMinD), "E1:0D 1D 2D");
            Assert.Equal(110.0, roster.GetTotalPenalty(), 6);

            // Moving E1's day-2 D to E2 on Monday meets the cover and the workload limit.
            roster.ClearDay("E1", 2);
            roster.PinShift("E2", "D", 0);

            Assert.Equal(0.0, roster.Recalculate(), 6);
            Assert.Equal(0.0, roster.GetTotalPenalty(), 6);
        }
    }
}
