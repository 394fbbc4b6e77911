using CoverGrid;
using Optimization;
using Rostering;
using RosterViewer.Tests.Constraints;

namespace RosterViewer.Tests.FindImprovements
{
    /// <summary>
    /// Find improvements (CoverGrid.IProgressSink, as SolutionComparer runs it) on the one-week
    /// AutoRoster problem of RosterFiles: the moves found are offered, best first, and the roster
    /// searched is left as it was.
    /// </summary>
    [Collection("AutoRoster engine")]
    public class FindImprovementsTests
    {
        private const string CoverMondayD = "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq></CoverRequirements>";

        private static IProgressSink Sink(int maxChanges)
        {
            return new IProgressSink { MaxChanges = maxChanges, UseTimeLimit = false };
        }

        // Monday uncovered: the depth-one search assigns D (one change). E1 works Monday against a
        // requested day off: only the exchange with E2 (two changes) keeps Monday covered.
        [Theory]
        [InlineData("", "E1:", 1, 100.0, -100.0, 1, "</b> (N)<br/>Assign D on day 0</li>")]
        [InlineData("<DayOffRequests><DayOff weight=\"10\"><EmployeeID>E1</EmployeeID><Day>0</Day></DayOff></DayOffRequests>", "E1:0D", 2, 10.0, -10.0, 2, "<li><b>E1</b>  (V)<br/>Unassign D on day 0<br/><b>E2</b><br/>Assign D on day 0</li>")]
        public void FindsTheImprovingMoveAndLeavesTheRosterUnchanged(string requests, string assignments, int maxChanges, double penalty, double gain, int changes, string described)
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", CoverMondayD + requests), assignments);
            string before = RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2");
            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);

            TopNCollector found = Sink(maxChanges).Evaluate(roster, 100);

            Assert.NotEmpty(found.Items);
            ImprovingMoveRecord best = (ImprovingMoveRecord)found.Items[0];
            Assert.Equal(gain, best.GetScore(), 6);
            Assert.Equal(changes, best.GetLevel());
            Assert.Contains(described, best.Describe());
            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
            Assert.Equal(before, RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2"));

            // The summary does the move, scores it and undoes it.
            ScanOptions info = best.ComputeInfo();
            Assert.True(info.Enabled);
            Assert.Equal(gain, info.Weight, 6);
            Assert.Equal(changes, info.Offset);
            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
            Assert.Equal(before, RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2"));

            // "Assign" applies the move to the roster on screen (found by employee id), which is
            // then evaluated again.
            SearchSpaceItem onScreen = new SearchSpaceItem(roster.Clone());
            best.Apply(onScreen);
            onScreen.Reset();
            Assert.Equal(penalty + gain, onScreen.roster.GetTotalPenalty(), 6);
            Assert.Equal(penalty, roster.GetTotalPenalty(), 6);
        }

        // Monday needs exactly one D and one E. E1 (D) would rather work E, E2 (E) rather be off,
        // E3 (off) rather work D; every single change breaks the cover and every exchange of two
        // employees costs more. Only the chain over all three (90 -> 0) improves: the
        // variable-depth search finds it.
        [Fact]
        public void VariableDepthSearchFindsAChainOfMoves()
        {
            RosterFiles.CaptureLog();
            string employees = "<Employees><Employee ID=\"E1\"><ContractID>C</ContractID></Employee><Employee ID=\"E2\"><ContractID>C</ContractID></Employee>" +
                "<Employee ID=\"E3\"><ContractID>C</ContractID></Employee></Employees>";
            string cover = "<CoverRequirements><CoverReq><Day>Monday</Day>" +
                "<Cover><Shift>D</Shift><Min weight=\"100\">1</Min><Max weight=\"100\">1</Max></Cover>" +
                "<Cover><Shift>E</Shift><Min weight=\"100\">1</Min><Max weight=\"100\">1</Max></Cover></CoverReq></CoverRequirements>";
            string requests =
                "<DayOnRequests><DayOn weight=\"100\"><EmployeeID>E1</EmployeeID><Day>0</Day></DayOn><DayOn weight=\"30\"><EmployeeID>E3</EmployeeID><Day>0</Day></DayOn></DayOnRequests>" +
                "<ShiftOffRequests><ShiftOff weight=\"30\"><Shift>D</Shift><EmployeeID>E1</EmployeeID><Day>0</Day></ShiftOff>" +
                "<ShiftOff weight=\"30\"><Shift>E</Shift><EmployeeID>E2</EmployeeID><Day>0</Day></ShiftOff><ShiftOff weight=\"100\"><Shift>D</Shift><EmployeeID>E2</EmployeeID><Day>0</Day></ShiftOff>" +
                "<ShiftOff weight=\"100\"><Shift>E</Shift><EmployeeID>E3</EmployeeID><Day>0</Day></ShiftOff></ShiftOffRequests>";
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", cover + requests).Replace(RosterFiles.Employees, employees), "E1:0D|E2:0E");
            Assert.Equal(90.0, roster.GetTotalPenalty(), 6);

            TopNCollector found = Sink(8).Evaluate(roster, 100);

            ImprovingMoveRecord best = (ImprovingMoveRecord)found.Items[0];
            Assert.Equal(-90.0, best.GetScore(), 6);
            Assert.Equal(3, best.GetLevel());
            ScanOptions info = best.ComputeInfo();
            Assert.True(info.Enabled);
            Assert.Equal(-90.0, info.Weight, 6);
            Assert.Equal(3, info.Offset);
            Assert.Contains("<b>E3</b><br/>Assign D on ", info.Label);
            Assert.Equal(90.0, roster.GetTotalPenalty(), 6);
            Assert.Equal("D------E------", RosterFiles.Shifts(roster, "E1") + RosterFiles.Shifts(roster, "E2"));
        }

        // A hard cover counts nothing in the penalty; for the search it weighs PenaltyCap, so the
        // move that meets it is found, and afterwards the cover is hard again.
        [Fact]
        public void HardConstraintsWeighThePenaltyCapDuringTheSearchOnly()
        {
            RosterFiles.CaptureLog();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem("", "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min>1</Min></Cover></CoverReq></CoverRequirements>"), "E1:");
            Assert.Equal(0.0, roster.GetTotalPenalty(), 6);
            Assert.False(roster.IsFeasible());
            IProgressSink sink = Sink(1);
            sink.PenaltyCap = 400;

            TopNCollector found = sink.Evaluate(roster, 100);

            Assert.Equal(-400.0, found.Items[0].GetScore(), 6);
            Assert.Equal(0.0, roster.GetTotalPenalty(), 6);
            Assert.False(roster.IsFeasible());
            roster.ApplyAssignments(roster.FindEmployee("E1"), new[] { 0 }, 0);
            Assert.Equal(0.0, roster.EvaluateWithDetails(false), 6);
            Assert.True(roster.IsFeasible());
        }
    }
}
