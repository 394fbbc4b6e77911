using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CoverGrid;
using ShiftSolver;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using Xunit;
using App.Solver.Dialogs;
using RosterViewer.Tests.MenuToolbar;
using RosterViewer.Tests.Viewer;

namespace RosterViewer.Tests.ShiftSolverFiles
{
    /// <summary>
    /// One day of four one-hour slots from 08:00; the Desk task needs one person in every slot
    /// (weight 10); a shift is 2 to 3 slots long (weight 5 per slot off). Penalties whose
    /// label starts with "Max" make up the solver's summary.
    /// </summary>
    internal static class ShiftFiles
    {
        internal const string Problem = "<ShiftSolverProblem><StartDate>2024-01-01</StartDate><Days>1</Days><DayStart>08:00</DayStart><SlotsPerDay>4</SlotsPerDay><SlotMinutes>60</SlotMinutes>"
            + "<PenaltyLabelPrefix>Max</PenaltyLabelPrefix><Tasks><Task ID=\"T1\" Label=\"Desk\"/></Tasks>"
            + "<Contracts><Contract ID=\"C\" MinShiftLength=\"2\" MaxShiftLength=\"3\" Weight=\"5\"/></Contracts>"
            + "<Employees><Employee ID=\"E1\" Contract=\"C\"/><Employee ID=\"E2\" Contract=\"C\"/></Employees>"
            + "<Cover><Requirement Task=\"T1\" Day=\"0\" From=\"0\" To=\"3\" Min=\"1\" Weight=\"10\" Label=\"Desk cover\"/></Cover></ShiftSolverProblem>";

        /// <summary>E1 works all four slots: one slot over its shift limit, cover met.</summary>
        internal const string OneLongShift = "<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1 T1 T1 T1\"/></Employee></ShiftSolverSolution>";

        /// <summary>Nobody works: the Desk is uncovered in all four slots.</summary>
        internal const string Empty = "<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile></ShiftSolverSolution>";

        private static StreamReader Reader(string xml) => new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        /// <summary>The roster as RosterLoader builds it: problem, solution applied, then prepared and initialised.</summary>
        internal static RosterDataSet Load(string solutionXml)
        {
            RosterDays days = new ShiftProblemReader().Read(Reader(Problem));
            ShiftSolution solution = new ShiftSolutionReader().Read(Reader(solutionXml));
            RosterDataSet dataSet = new RosterDataSet(days);
            solution.ApplyTo(dataSet);
            dataSet.PrepareData();
            dataSet.Initialise();
            return dataSet;
        }

        internal static string Cell(TextTableDataSource table, int row, int column) => TextTableDataSource.BodyRowSet.CellText(table.bodyRowSet.rows[row], column);
    }

    [Collection("SimpleFramework")]
    public class ShiftSolverComparisonTests
    {
        // Tools > Compare Saved Solutions... on two files, the first of a problem one day longer (the
        // day both have is compared): E1's shift grows from three slots to four: the Desk at 11:00
        // is covered (removed) and E1 breaks MaxShiftLength (added); E2's one-slot shift breaks
        // MinShiftLength in both (neither).
        [Fact]
        public async Task ComparingTwoSolutionsListsEachViolationAddedOrRemovedOnce()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            string dir = ViewerFiles.TempDir();
            ViewerFiles.Write(dir, "p.xml", ShiftFiles.Problem);
            ViewerFiles.Write(dir, "p2.xml", ShiftFiles.Problem.Replace("<Days>1</Days>", "<Days>2</Days>"));
            string e2 = "<Employee ID=\"E2\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1\"/></Employee></ShiftSolverSolution>";
            DiskFile first = ViewerFiles.Write(dir, "first.xml", ShiftFiles.OneLongShift.Replace("p.xml", "p2.xml").Replace("T1 T1 T1 T1", "T1 T1 T1").Replace("</ShiftSolverSolution>", e2));
            DiskFile second = ViewerFiles.Write(dir, "second.xml", ShiftFiles.OneLongShift.Replace("</ShiftSolverSolution>", e2));
            Assert.True(await main.Window.OpenFileAsync(first, null, SearchResultKindN.Default));

            main.ClickCentre(main.Window.menuStrip.Items[2]);
            main.ClickMenuItem("Compare Saved Solutions");
            CompareSolutionsWindow dialog = await main.Shown<CompareSolutionsWindow>();
            dialog.SolutionOneTextBox.Text = first.FileName;
            dialog.SolutionTwoTextBox.Text = second.FileName;
            main.ClickButton(dialog, "OK");
            SolutionDifferencesWindow differences = await main.Shown<SolutionDifferencesWindow>();

            // The wait dialog has closed again; the differences window stays open over the main window.
            Assert.DoesNotContain(main.Window.children, c => c is ProgressDialog);
            TextTableDataSource[] tables = MainWindowUnderMouse.All(differences).OfType<ReadOnlyTable>().Select(t => (TextTableDataSource)t.tableDataSource).ToArray();
            Assert.Equal(new[] { 1, 1, 1 }, tables.Select(t => t.bodyRowSet.RowCount));
            Assert.Equal(new[] { "E1", "MaxShiftLength" }, new[] { ShiftFiles.Cell(tables[1], 0, 0), ShiftFiles.Cell(tables[1], 0, 1) });
            Assert.Equal("2024-01-01T11:00:00 to 2024-01-01T12:00:00", ShiftFiles.Cell(tables[2], 0, 3));
        }

        // Tools > Compare Saved Solutions... or Compare to a Saved Solution... with a first path typed
        // that is not there: the load error is shown, the wait dialog closes and every engine's log
        // writer the load redirected is given back.
        [Theory]
        [InlineData("Compare Saved Solutions")]
        [InlineData("Compare to a Saved Solution")]
        public async Task ComparingWithASolutionThatIsNotThereShowsTheErrorAndGivesTheLogsBack(string item)
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            string dir = ViewerFiles.TempDir();
            ViewerFiles.Write(dir, "p.xml", ShiftFiles.Problem);
            DiskFile first = ViewerFiles.Write(dir, "first.xml", ShiftFiles.OneLongShift);
            Assert.True(await main.Window.OpenFileAsync(first, null, SearchResultKindN.Default));
            TextWriter autoRoster = Rostering2.Logger.Output, shiftSolver = ShiftSolverLog.Output, scheduleSolver = App.Rules.Log.Output;

            main.ClickCentre(main.Window.menuStrip.Items[2]);
            main.ClickMenuItem(item);
            CompareSolutionsWindow dialog = await main.Shown<CompareSolutionsWindow>();
            dialog.SolutionOneTextBox.Text = Path.Combine(dir, "missing.xml");
            dialog.SolutionTwoTextBox.Text = first.FileName;
            main.ClickButton(dialog, "OK");
            await main.Shown<MessageDialog>();

            Assert.DoesNotContain(main.Window.children, c => c is ProgressDialog);
            Assert.Same(autoRoster, Rostering2.Logger.Output);
            Assert.Same(shiftSolver, ShiftSolverLog.Output);
            Assert.Same(scheduleSolver, App.Rules.Log.Output);
        }

        [Fact]
        public void TheViolationsTableListsEmployeeRulesFirstThenCoverWithTaskAndTimes()
        {
            SolverInput longShift = new SolverInput(ShiftFiles.Load(ShiftFiles.OneLongShift));
            SolverInput empty = new SolverInput(ShiftFiles.Load(ShiftFiles.Empty));

            TextTableDataSource employees = SolutionComparison.BuildViolationsTable(longShift.GetEmployeeIds().Select(longShift.GetEmployeeViolations), longShift.GetCoverViolations(), -1).tableDataSource;
            TextTableDataSource cover = SolutionComparison.BuildViolationsTable(empty.GetEmployeeIds().Select(empty.GetEmployeeViolations), empty.GetCoverViolations(), -1).tableDataSource;

            Assert.Equal(1, employees.bodyRowSet.RowCount);
            Assert.Equal("E1", ShiftFiles.Cell(employees, 0, 0));
            Assert.Equal("MaxShiftLength", ShiftFiles.Cell(employees, 0, 1));
            Assert.Equal("Day 0", ShiftFiles.Cell(employees, 0, 3));
            Assert.Equal(RosterViewerWindow.FormatNumber(5), ShiftFiles.Cell(employees, 0, 4));
            Assert.Equal(4, cover.bodyRowSet.RowCount);
            Assert.Equal("-", ShiftFiles.Cell(cover, 0, 0));
            Assert.Equal("2024-01-01T08:00:00 to 2024-01-01T09:00:00", ShiftFiles.Cell(cover, 0, 3));
            Assert.Equal("Task: Desk", ShiftFiles.Cell(cover, 0, 8));
            Assert.Equal("Desk cover", ShiftFiles.Cell(cover, 0, 11));
        }

        [Theory]
        [InlineData(4, 4, false)]
        [InlineData(3, 3, true)]
        public void TheOtherViolationsStopAtTheLimitAndSayWhenMoreExist(int maxRows, int rows, bool more)
        {
            SolverInput empty = new SolverInput(ShiftFiles.Load(ShiftFiles.Empty));

            (TextTableDataSource table, bool hasMore) = SolutionComparison.BuildViolationsTable(empty.GetEmployeeIds().Select(empty.GetEmployeeViolations), empty.GetCoverViolations(), maxRows);

            Assert.Equal(rows, table.bodyRowSet.RowCount);
            Assert.Equal(more, hasMore);
        }

        [Fact]
        public void ThePenaltySummarySumsOnlyPrefixedLabelsAndEndsWithTheTotal()
        {
            // E1's four slots break MaxShiftLength (5); E2's one-slot shift breaks MinShiftLength
            // (5), whose label does not start with "Max".
            RosterDataSet roster = ShiftFiles.Load("<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1 T1 T1 T1\"/></Employee>"
                + "<Employee ID=\"E2\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1\"/></Employee></ShiftSolverSolution>");

            ValueLabel summary = SolutionComparison.BuildPenaltySummary(new SolverInput(roster));

            string amount = "£" + 5.0.ToString("#,##0.00");
            Assert.Equal(5, summary.weight);
            Assert.Equal("ShiftLength  " + amount + "\n" + "Total" + new string(' ', 8) + amount + "\n", summary.label.Replace("\r\n", "\n"));
        }
    }
}
