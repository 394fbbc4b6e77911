/*
 * Checks that a roster loaded from problem and solution files keeps its penalty and shifts after
 * RosterWriter.SaveRoster and ScheduleLoader.ParseSchedule, and that GetRosterXml writes one
 * Employee element per employee with an Assign for each working day.
 */
using System.IO;
using Rostering;
using Rostering2;

namespace RosterViewer.Tests.Constraints
{
    [Collection("AutoRoster engine")]
    public class WriterTests
    {
        private const string Cover = "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">2</Min></Cover></CoverReq></CoverRequirements>";

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WrittenRosterReadsBackToTheSamePenalty(bool includeViolations)
        {
            RosterFiles.CaptureLog();
            string problem = RosterFiles.WriteTemp("problem.xml", RosterFiles.Problem("<MaxTot value=\"2\" shift=\"D\" weight=\"10\"/>", Cover));
            string solution = RosterFiles.WriteTemp("solution.xml", RosterFiles.Solution("E1:0D 1D 2D 3D|E2:5E"));
            Roster roster = new ScheduleLoader().ParseSchedule(problem, solution);
            // 120 is the short Monday cover (one D of two, weight 100) plus E1's two D shifts over
            // MaxTot 2 at weight 10 each; E2's E on day 5 counts for neither.
            Assert.Equal(120.0, roster.GetTotalPenalty(), 6);
            // An empty file, written only to get a temp path that SaveRoster then writes into.
            string written = RosterFiles.WriteTemp("written.xml", "");

            // The third argument is stored as the SchedulingPeriodFile text; the read-back passes
            // the problem path directly, so that text is not followed here.
            Assert.True(RosterWriter.SaveRoster(roster, written, "problem.xml", includeViolations));
            Roster back = new ScheduleLoader().ParseSchedule(problem, written);

            string text = File.ReadAllText(written);
            Assert.Contains("<SchedulingPeriodFile>problem.xml</SchedulingPeriodFile>", text);
            Assert.Contains("<Penalty>120</Penalty>", text);
            Assert.Equal(includeViolations, text.Contains("<Violations>"));
            Assert.Equal(roster.GetTotalPenalty(), back.GetTotalPenalty(), 6);
            Assert.Equal("DDDD---", RosterFiles.Shifts(back, "E1"));
            Assert.Equal("-----E-", RosterFiles.Shifts(back, "E2"));
        }

        [Fact]
        public void RosterXmlListsEveryAssignment()
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(""), "E1:0D 6E|E2:3D");

            Assert.Equal(
                "<Employee ID=\"E1\"><Assign><Day>0</Day><Shift>D</Shift></Assign><Assign><Day>6</Day><Shift>E</Shift></Assign></Employee>" +
                "<Employee ID=\"E2\"><Assign><Day>3</Day><Shift>D</Shift></Assign></Employee>",
                roster.GetRosterXml());
        }
    }
}
