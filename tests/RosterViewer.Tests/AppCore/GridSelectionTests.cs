using System;
using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using Rostering;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.MenuToolbar;
using RosterViewer.Tests.Viewer;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewer.Tests.AppCore
{
    /// <summary>
    /// The mouse on the roster grids of the harness's main window that opened a week for three
    /// employees E1..E3 (rows 0..2); days 3 and on lie past the employee count.
    /// </summary>
    [Collection("SimpleFramework")]
    public class GridSelectionTests : IDisposable
    {
        private const string Employees = "<Employees><Employee ID=\"E1\"><ContractID>C</ContractID></Employee><Employee ID=\"E2\"><ContractID>C</ContractID></Employee>"
            + "<Employee ID=\"E3\"><ContractID>C</ContractID></Employee></Employees>";

        private readonly MainWindowUnderMouse main = new MainWindowUnderMouse();

        public void Dispose() => main.Dispose();

        private async Task<ActionQueue> OpenAsync(string problem, string solution)
        {
            string dir = ViewerFiles.TempDir();
            Assert.True(await main.Window.OpenFileAsync(ViewerFiles.Write(dir, "p.xml", problem), ViewerFiles.Write(dir, "s.xml", solution), SearchResultKindN.Default));
            return main.Window.currentRosterPanel.GetDocument().ActiveView.RosterBody;
        }

        /// <summary>
        /// E1 works D on Monday.
        /// </summary>
        private Task<ActionQueue> OpenAutoRosterAsync()
        {
            return OpenAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SchedulingPeriod ID=\"t\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>"
                + "<ShiftTypes><Shift ID=\"D\"><StartTime>08:00:00</StartTime><EndTime>16:00:00</EndTime></Shift></ShiftTypes>"
                + "<Contracts><Contract ID=\"C\"></Contract></Contracts>" + Employees + "</SchedulingPeriod>",
                "<Roster><SchedulingPeriodFile>p.xml</SchedulingPeriodFile><Employee ID=\"E1\"><Assign><Day>0</Day><Shift>D</Shift></Assign></Employee></Roster>");
        }

        private static string Selected()
        {
            TableSelectionBox box = (TableSelectionBox)SelectionBoxManager.Current.Box;
            return string.Join(",", box.Rows) + " x " + box.FirstColumn + ".." + box.LastColumn;
        }

        /// <summary>
        /// A click selects the cell under the mouse; a drag the cells between the press and the mouse.
        /// </summary>
        private void ClickAndDrag(ActionQueue grid)
        {
            SPoint cell = MainWindowUnderMouse.Cell(grid, 1, 4);
            main.Surface.Input.Press(cell.X, cell.Y);
            main.Surface.Input.Release(cell.X, cell.Y);
            Assert.Equal("1 x 4..4", Selected());

            SPoint from = MainWindowUnderMouse.Cell(grid, 0, 5), to = MainWindowUnderMouse.Cell(grid, 2, 1);
            main.Surface.Input.Drag(from.X, from.Y, to.X, to.Y);
            main.Surface.Input.Release(to.X, to.Y);
            Assert.Equal("0,1,2 x 1..5", Selected());
        }

        [Fact]
        public async Task AutoRosterGridSelectsTheCellsUnderTheMouse()
        {
            ClickAndDrag(await OpenAutoRosterAsync());
        }

        [Fact]
        public async Task ScheduleSolverGridSelectsTheCellsUnderTheMouse()
        {
            ClickAndDrag(await OpenAsync("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ScheduleSolver ID=\"x\" InfoLabel=\"Demo\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>"
                + "<ShiftTypes><Shift ID=\"E\"><Color>LightBlue</Color></Shift></ShiftTypes><Tasks>"
                + "<Task ID=\"T1\"><Start>2024-01-01T07:00:00</Start><End>2024-01-01T15:00:00</End><ShiftType>E</ShiftType><UnassignedWeight>1000</UnassignedWeight></Task></Tasks>"
                + "<Contracts><Contract ID=\"C\"><MinRestTime>60</MinRestTime></Contract></Contracts>" + Employees + "</ScheduleSolver>",
                "<Schedule><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift ID=\"T1\" shiftID=\"E\"/></Employee></Schedule>"));
        }

        /// <summary>
        /// No AutoRoster move takes a shift to another cell, so a drag that starts on E1's Monday
        /// shift selects the cells up to E3's Thursday, as one from an empty cell does, and moves nothing.
        /// </summary>
        [Fact]
        public async Task AutoRosterDragFromAShiftSelectsTheCells()
        {
            ActionQueue grid = await OpenAutoRosterAsync();
            SPoint shift = MainWindowUnderMouse.Cell(grid, 0, 0, 14, 16), target = MainWindowUnderMouse.Cell(grid, 2, 3);

            main.Surface.Input.Drag(shift.X, shift.Y, target.X, target.Y);
            main.Surface.Input.Release(target.X, target.Y);

            Assert.Equal("0,1,2 x 0..3", Selected());
            Roster roster = ((Scheduler)grid).GetRoster();
            Assert.Equal("D------", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E2"));
        }

        /// <summary>
        /// The cell menu's "Find assignments..." lists every single-shift move of the clicked day:
        /// D for each of the three employees, all off on Friday.
        /// </summary>
        [Fact]
        public async Task AutoRosterDayMenuListsTheMovesOfTheDay()
        {
            ActionQueue grid = await OpenAutoRosterAsync();

            main.CellMenu(grid, 1, 4, "Find assignments...");

            AssignmentsWindow found = main.Window.children.OfType<AssignmentsWindow>().Single();
            RowSet moves = ((ScrollableTable)found.children.OfType<SimpleBorder>().Single().Child).Table.tableDataSource.RowSets[1];
            string friday = new DateTime(2024, 1, 5).ToString("d");
            Assert.Equal(new[] { "E1", "E2", "E3" }.Select(e => e + Environment.NewLine + "Assign D on " + friday),
                Enumerable.Range(0, moves.RowCount).Select(r => (string)moves.GetCellContent(r, 0).Object).OrderBy(t => t));
        }

        /// <summary>
        /// Preview on a move that "Find assignments..." lists (a shift on Monday for an empty roster,
        /// no working time allowed) does the move, reports it and undoes it: the roster keeps its penalty of 0.
        /// </summary>
        [Fact]
        public async Task AutoRosterPreviewOfAMoveLeavesTheRosterItsPenalty()
        {
            ActionQueue grid = await OpenAsync(RosterFiles.Problem("<Workload><TimeUnits><Max><Count>0</Count><Weight>1</Weight></Max></TimeUnits></Workload>"), RosterFiles.Solution("E1:"));
            main.CellMenu(grid, 0, 0, "Find assignments...");
            ReadOnlyTable moves = MainWindowUnderMouse.All(await main.Shown<AssignmentsWindow>()).OfType<ReadOnlyTable>().Single();
            (double left, double right) = moves.GetColumnContentBounds(5);

            main.Click(moves.Body, (left + right) / 2, moves.Body.GetYCoord(1) / 2);

            await main.Shown<SolutionDifferencesWindow>();
            Assert.Equal(0.0, ((Scheduler)grid).GetRoster().GetTotalPenalty(), 6);
        }
    }
}
