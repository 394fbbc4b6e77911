/*
 * Checks how the AutoRoster loaders turn problem and solution XML into a Roster. The cases cover
 * fixed assignments that are applied and scored, harmless mistakes that are logged while the rest
 * still loads, a reversed period that is rejected, and solution assignments that cannot be placed.
 * Each test first sends the engine's log to a string writer through RosterFiles.CaptureLog. It
 * then asserts on the logged warnings, on E1's or E2's shift string with one character per day,
 * and on the total penalty.
 */
using System.IO;
using Rostering;
using Rostering2;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class LoadingTests
    {
        /// <summary>
        /// E1 asks for day 2 off with weight 5 but is fixed to D on day 2, and E2 is fixed to "-"
        /// on day 0, so later tests get one fixed shift and one fixed day off.
        /// </summary>
        private const string FixedDayOff =
            "<DayOffRequests><DayOff weight=\"5\"><EmployeeID>E1</EmployeeID><Day>2</Day></DayOff></DayOffRequests>" +
            "<FixedAssignments><Employee><EmployeeID>E1</EmployeeID><Assign><Shift>D</Shift><Day>2</Day></Assign></Employee>" +
            "<Employee><EmployeeID>E2</EmployeeID><Assign><Shift>-</Shift><Day>0</Day></Assign></Employee></FixedAssignments>";

        [Fact]
        public void ProblemFileLoadsWithFixedAssignmentsAppliedAndScored()
        {
            RosterFiles.CaptureLog();
            string path = RosterFiles.WriteTemp("problem.xml", RosterFiles.Problem("", FixedDayOff));

            // ParseProblem is given a path on disk, whereas TryParseProblem below is given the XML
            // text itself.
            Roster roster = new ScheduleLoader().ParseProblem(path);

            Assert.Equal("--D----", RosterFiles.Shifts(roster, "E1"));
            // FixedDays marks E1's fixed D on day 2, and FixedUnassigned marks E2's fixed day off
            // on day 0.
            Assert.True(roster.FindEmployee("E1").Person.FixedDays[2]);
            Assert.True(roster.FindEmployee("E2").Person.FixedUnassigned[0]);
            // The fixed D falls on E1's requested day off: one request of weight 5 is broken.
            Assert.Equal(5.0, roster.GetTotalPenalty());
            // The broken request is a weighted soft request, so the roster stays feasible.
            Assert.True(roster.IsFeasible());
        }

        [Theory]
        // A shift id the file never defines: the assignment is dropped, the rest is loaded.
        [InlineData("<FixedAssignments><Employee><EmployeeID>E1</EmployeeID><Assign><Shift>X</Shift><Day>0</Day></Assign><Assign><Shift>D</Shift><Day>1</Day></Assign></Employee></FixedAssignments>",
            "ShiftType ID: 'X' in FixedAssignments not defined", "-D-----")]
        // A request for a day outside the period is left out.
        [InlineData("<DayOffRequests><DayOff weight=\"5\"><EmployeeID>E1</EmployeeID><Day>9</Day></DayOff></DayOffRequests>",
            "Unable to request day off. Day : 9", "-------")]
        // Cover for an unknown shift adds no requirement.
        [InlineData("<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>Q</Shift><Min weight=\"100\">1</Min></Cover></CoverReq></CoverRequirements>",
            "Unknown ShiftType: Q", "-------")]
        public void HarmlessMistakeIsReportedAndTheRestLoaded(string section, string warning, string e1Shifts)
        {
            StringWriter log = RosterFiles.CaptureLog();

            // Despite the warning, a roster comes back; a null here would mean the mistake stopped
            // the whole load.
            Roster roster = new ScheduleLoader().TryParseProblem(RosterFiles.Problem("", section));

            Assert.NotNull(roster);
            Assert.Contains(warning, log.ToString());
            Assert.Equal(e1Shifts, RosterFiles.Shifts(roster, "E1"));
            // The faulty part adds nothing to score: the dropped X, the day-9 request and the Q
            // cover all leave the penalty at 0.
            Assert.Equal(0.0, roster.GetTotalPenalty());
        }

        [Fact]
        public void EndDateBeforeStartDateIsRejected()
        {
            StringWriter log = RosterFiles.CaptureLog();
            string xml = RosterFiles.Problem("").Replace("<EndDate>2024-01-07</EndDate>", "<EndDate>2023-12-30</EndDate>");

            // For a reversed period TryParseProblem returns null instead of a roster, and the
            // reason goes to the log.
            Assert.Null(new ScheduleLoader().TryParseProblem(xml));
            Assert.Contains("End date is earlier than start date", log.ToString());
        }

        [Fact]
        public void ParserLoadsASecondFileWithItsOwnContracts()
        {
            RosterFiles.CaptureLog();
            RosterParser parser = new RosterParser();
            // The first file's contract C allows at most 2 D, at weight 10 for each extra one.
            parser.LoadFromFile(RosterFiles.WriteTemp("first.xml", RosterFiles.Problem("<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>")));
            ScheduleSolution solution = new ScheduleReader().Load(System.Xml.XmlReader.Create(new StringReader(RosterFiles.Solution("E1:0D 1D 2D 3D 4D"))));

            // The solution, read on its own, is applied to the roster of the second file loaded by
            // the same parser.
            solution.Apply(parser.LoadFromFile(RosterFiles.WriteTemp("second.xml", RosterFiles.Problem(""))));

            // The second file's contract C has no limit, so the 5 D cost nothing.
            Assert.Equal(0.0, solution.Roster().GetTotalPenalty());
        }

        [Fact]
        public void SolutionFileLoadsOntoTheProblem()
        {
            RosterFiles.CaptureLog();
            string problem = RosterFiles.WriteTemp("problem.xml", RosterFiles.Problem("", FixedDayOff));
            string solution = RosterFiles.WriteTemp("solution.xml", RosterFiles.Solution("E1:0E 1D|E2:3E 4E"));

            // ParseSchedule takes the paths of both files and lays the solution's shifts onto the
            // loaded problem.
            Roster roster = new ScheduleLoader().ParseSchedule(problem, solution);

            // The fixed D on day 2 stays with the solution's shifts.
            Assert.Equal("EDD----", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal("---EE--", RosterFiles.Shifts(roster, "E2"));
            Assert.Equal(5.0, roster.GetTotalPenalty());
        }

        [Theory]
        [InlineData("E3:0D", "Unknown EmployeeID: E3")]
        [InlineData("E1:0Z", "Unknown ShiftTypeID: Z")]
        [InlineData("E1:9D", "Day : '9' outside of scheduling range")]
        // E1's day 2 is fixed to D, so a second shift that day is refused.
        [InlineData("E1:2E", "cannot work multiple shifts per day")]
        // E2's day 0 is a fixed day off.
        [InlineData("E2:0D", "because the day is a fixed day off")]
        public void SolutionAssignmentThatCannotBePlacedIsReported(string assignments, string warning)
        {
            StringWriter log = RosterFiles.CaptureLog();

            // The assignment that cannot be placed is dropped, so E1 keeps only the fixed D and E2
            // stays empty.
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", FixedDayOff), assignments);

            Assert.Contains(warning, log.ToString());
            Assert.Equal("--D----", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E2"));
        }
    }
}
