using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using App.Rules;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using RosterViewer.Tests.MenuToolbar;
using RosterViewer.Tests.Viewer;
using RosterViewerLib.SimpleFramework.Controls;
using Scheduling;
using static RosterViewer.Tests.Scheduling.ProblemFiles;

namespace RosterViewer.Tests.ScheduleSolverApp
{
    /// <summary>
    /// The ScheduleSolver roster panel's jobs: trying an assignment the search found on a copy,
    /// assigning a task from the cell menu and previewing a found assignment (both in the main
    /// window), exporting a solution.
    /// </summary>
    [Collection("SimpleFramework")]
    public class ScheduleSolverPanelTests
    {
        private static ClonedRosterState Open(string tasks, string contract = "")
        {
            string log;
            SchedulingPeriod period = Load(Problem(contract, tasks, "", "", "", true), out log);
            return new ClonedRosterState(new Solution(new ScheduleSolution(period)));
        }

        /// <summary>
        /// The search rates a move by the score it would give; the candidate it offers changes
        /// only the copy it is applied to, and the copy then scores as rated.
        /// </summary>
        [Fact]
        public void AFoundAssignmentIsAppliedToACopyOnly()
        {
            ClonedRosterState state = Open(Task("T1", 0, "08:00", "16:00", 1000));
            ScheduleSolution roster = state.GetRoster();
            TimeBlock task = roster.Problem.FindTask("T1");
            Assert.Equal(1000, roster.Score, 6);

            Assignment change = ScheduleTableView.BuildAssignmentChange(roster.Employees[1], task);
            Assert.True(change.IsActive);
            Assert.Equal(0, change.Weight, 6);
            Assert.False(roster.IsAssigned(task.Rank));

            AssignmentCandidate candidate = new AssignmentCandidate(change, change.Weight - roster.Score, change.Priority - roster.ViolationCount, 1);
            Assert.Equal(-1000, candidate.GetScore(), 6);
            ClonedRosterState copy = state.Clone();
            candidate.Apply(copy);

            Assert.True(copy.GetRoster().IsAssigned(task.Rank));
            Assert.Same(copy.GetRoster().Employees[1], copy.GetRoster().EmployeeForTask(task));
            Assert.Equal(0, copy.Solution.Penalty, 6);
            Assert.False(roster.IsAssigned(task.Rank));
            Assert.Equal(1000, state.Solution.Penalty, 6);
        }

        /// <summary>
        /// A feasible assignment chosen in the cell menu goes where the trial found it best; one
        /// the employee may not take is still made (the user asked for it): into the day's first
        /// shift, or a new one. Either way the running totals equal those of a copy scored from scratch.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public async Task AssigningFromTheCellMenu(bool excluded, bool dayHasShift)
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            string problem = Problem("", Task("T1", 0, "08:00", "12:00", 1000) + Task("T2", 0, "13:00", "16:00", 1000), "", "", "", true);
            Assert.True(await main.Window.OpenFileAsync(ViewerFiles.Write(ViewerFiles.TempDir(), "p.xml", problem), null, SearchResultKindN.Default));
            AssignmentSearchPresenter presenter = (AssignmentSearchPresenter)main.Window.currentRosterPanel.GetDocument();
            ScheduleTableView grid = (ScheduleTableView)presenter.ActiveView.RosterBody;
            ScheduleSolution roster = presenter.Content().GetRoster();
            Employee employee = roster.Employees[0];
            TimeBlock task = roster.Problem.FindTask("T2");
            if (dayHasShift)
            {
                main.CellMenu(grid, 0, 0, "T1");
            }
            if (excluded)
            {
                employee.Definition.Exclude(task);
            }
            Assert.Equal(!excluded, ScheduleTableView.BuildAssignmentChange(employee, task).IsActive);

            main.CellMenu(grid, 0, 0, "T2");

            Assert.True(roster.IsAssigned(task.Rank));
            TaskChain chain = employee.FindChain(task);
            Assert.NotNull(chain);
            if (excluded && dayHasShift)
            {
                Assert.Same(employee.DayChains[0][0], chain);
                Assert.Equal(2, chain.Count);
            }
            ScheduleSolution scratch = presenter.Content().Clone().GetRoster();
            Assert.Equal(scratch.Score, roster.Score, 6);
            Assert.Equal(scratch.ViolationCount, roster.ViolationCount);
        }

        /// <summary>
        /// The exported file names the problem and reads back, through the engine's solution
        /// reader, to the same assignments and penalty.
        /// </summary>
        [Fact]
        public void AnExportedSolutionReadsBack()
        {
            ClonedRosterState state = Open(Task("T1", 0, "08:00", "16:00", 1000) + Task("T2", 2, "08:00", "16:00", 1000));
            ScheduleSolution roster = state.GetRoster();
            TimeBlock task = roster.Problem.FindTask("T2");
            ScheduleTableView.ApplyAssignment(ScheduleTableView.BuildAssignmentChange(roster.Employees[1], task), roster.Employees[1], task);

            string xml = AssignmentHost.BuildSolutionXml(roster, "week.xml");
            ShiftAssigner assigner = new ScheduleReader().LoadText(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml))));
            Assert.Equal("week.xml", assigner.Name);
            ScheduleSolution reread = new ScheduleSolution(roster.Problem);
            assigner.Assign(reread);

            Assert.Same(reread.Employees[1], reread.EmployeeForTask(task));
            Assert.False(reread.IsAssigned(roster.Problem.FindTask("T1").Rank));
            Assert.Equal(roster.Score, reread.Score, 6);
        }

        /// <summary>
        /// Preview on the assignment that Find assignments... (cell menu) lists compares the roster
        /// with it: each employee and day whose tasks differ, both sides named; the roster shown
        /// stays as it was.
        /// </summary>
        [Fact]
        public async Task ComparingListsTheChangedDays()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            string problem = Problem("", Task("T1", 0, "08:00", "16:00", 1000) + Task("T2", 1, "08:00", "16:00", 1000));
            Assert.True(await main.Window.OpenFileAsync(ViewerFiles.Write(ViewerFiles.TempDir(), "p.xml", problem), null, SearchResultKindN.Default));
            AssignmentSearchPresenter presenter = (AssignmentSearchPresenter)main.Window.currentRosterPanel.GetDocument();
            main.CellMenu((ScheduleTableView)presenter.ActiveView.RosterBody, 0, 1, "Find assignments");
            ReadOnlyTable found = MainWindowUnderMouse.All(await main.Shown<AssignmentsWindow>()).OfType<ReadOnlyTable>().Single();
            (double left, double right) = found.GetColumnContentBounds(5);

            // the Preview link of the one assignment found (E1 takes T2)
            main.Click(found.Body, (left + right) / 2, found.Body.GetYCoord(1) / 2);

            ReadOnlyTable changes = MainWindowUnderMouse.All(await main.Shown<SolutionDifferencesWindow>()).OfType<ReadOnlyTable>().First();
            Assert.Equal(1, changes.tableDataSource.RowSets[1].RowCount);
            Assert.Equal(new[] { "E1", "2024-01-02", "No tasks", "T2" }, Enumerable.Range(0, 4).Select(c => changes.tableDataSource.RowSets[1].GetCellContent(0, c).ToString()));
            Assert.False(presenter.Content().GetRoster().IsAssigned(presenter.Content().GetRoster().Problem.FindTask("T2").Rank));
        }
    }

    /// <summary>
    /// The constraints browser shows a constraint's report as a table: the report's first row
    /// gives the titles, ticks and crosses read Yes and No.
    /// </summary>
    [Collection("SimpleFramework")]
    public class ConstraintReportTests
    {
        private readonly RosterViewer.Tests.SimpleFrameworkCore.TestSurface surface = new RosterViewer.Tests.SimpleFrameworkCore.TestSurface();

        [Fact]
        public void AReportBecomesATable()
        {
            string log;
            string tasks = Task("T1", 0, "08:00", "16:00") + Task("T2", 1, "08:00", "18:00");
            SchedulingPeriod period = Load(Problem("<ShiftLengths><Max><Length units=\"ShiftLength\">540</Length><Weight>10</Weight></Max></ShiftLengths>", tasks), out log);
            ScheduleSolution roster = new ScheduleSolution(period);
            Employee employee = roster.Employees[0];
            foreach (string id in new[] { "T1", "T2" })
            {
                TimeBlock task = period.FindTask(id);
                ScheduleTableView.ApplyAssignment(ScheduleTableView.BuildAssignmentChange(employee, task), employee, task);
            }
            ShiftLengthConstraint constraint = null;
            foreach (ConstraintDefinitionBase item in employee.Definition.Constraints)
            {
                constraint = constraint ?? item as ShiftLengthConstraint;
            }
            Assert.NotNull(constraint);

            ScrollableTable table = ConstraintParser.Parse(constraint.GetHtmlReport(employee));

            TextTableDataSource source = Assert.IsType<TextTableDataSource>(table.Table.tableDataSource);
            Assert.Equal(new[] { "Satisfied", "Constraint", "Length" }, System.Array.ConvertAll(source.ColumnSet.Columns, c => c.HeaderTitle));
            Assert.Equal(2, source.bodyRowSet.RowCount);
            Assert.Equal("Yes", source.bodyRowSet.GetCellContent(0, 0).ToString());
            Assert.Equal("No", source.bodyRowSet.GetCellContent(1, 0).ToString());
        }

        [Theory]
        [InlineData("<table class=\"cnstTbl\"></table>")]
        [InlineData("<table><tr></tr></table>")]
        public void AReportWithoutCellsIsNotParsed(string report)
        {
            Assert.Null(ConstraintParser.Parse(report));
        }
    }
}
