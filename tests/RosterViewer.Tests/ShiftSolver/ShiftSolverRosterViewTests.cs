using System;
using System.Linq;
using System.Threading.Tasks;
using CoverGrid;
using Optimization;
using RosterViewer.Tests.Viewer;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewer.Tests.MenuToolbar;

namespace RosterViewer.Tests.ShiftSolverEdits
{
    /// <summary>
    /// A ShiftSolver roster opened as the program opens it (window -> RosterLoader -> roster tab),
    /// shown in each of the three views the toolbar offers.
    /// </summary>
    [Collection("SimpleFramework")]
    public class ShiftSolverRosterViewTests : IDisposable
    {
        // Two days of four one-hour slots from 08:00, Desk wanted by one person in every slot
        // (weight 10); E1 works Desk all of day 0, E2 does not work.
        private const string Problem = "<ShiftSolverProblem><StartDate>2024-01-01</StartDate><Days>2</Days><DayStart>08:00</DayStart><SlotsPerDay>4</SlotsPerDay><SlotMinutes>60</SlotMinutes>"
            + "<Tasks><Task ID=\"T1\" Label=\"Desk\"/></Tasks><Contracts><Contract ID=\"C\"/></Contracts><Employees><Employee ID=\"E1\" Contract=\"C\"/><Employee ID=\"E2\" Contract=\"C\"/></Employees>"
            + "<Cover><Requirement Task=\"T1\" Day=\"0\" From=\"0\" To=\"3\" Min=\"1\" Weight=\"10\"/><Requirement Task=\"T1\" Day=\"1\" From=\"0\" To=\"3\" Min=\"1\" Weight=\"10\"/></Cover></ShiftSolverProblem>";

        private const string Solution = "<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1 T1 T1 T1\"/></Employee></ShiftSolverSolution>";

        private readonly MainWindowUnderMouse main = new MainWindowUnderMouse();

        public void Dispose() => main.Dispose();

        private async Task<RosterViewModel> OpenAsync(string problem = Problem, string solution = Solution)
        {
            string dir = ViewerFiles.TempDir();
            ViewerFiles.Write(dir, "p.xml", problem);
            Assert.True(await main.Window.OpenFileAsync(ViewerFiles.Write(dir, "s.xml", solution), null, SearchResultKindN.Default));
            return ((SolutionComparison)main.Window.currentRosterPanel).GetRosterView();
        }

        /// <summary>
        /// Shows a view through its toolbar button.
        /// </summary>
        private void ShowView(string label) => main.ClickCentre(main.Window.toolBar.Items.OfType<ToolBarButton>().Single(b => b.Label == label && b.IsVisible));

        private static string[] Row(RowSet rows, int row, int columns) => Enumerable.Range(0, columns).Select(c => (string)rows.GetCellContent(row, c).Object).ToArray();

        // Activities per slot, times per day (Shift Types, shift types per day, builds the same
        // grids). The employee grid beside every view: id, hours, days worked, days off,
        // paid minutes (twice), then the totals row; the timeline's cover grid has one line per
        // task (both days' Desk requirements) plus totals, the day views' cover grid one summary
        // line. A shift with a break ("-", a stretch of the unassigned pseudo-activity that the
        // timeline drawn at opening draws too) lists the same: its hours count the break.
        [Theory]
        [InlineData("Activities", 2)]
        [InlineData("Times", 1)]
        [InlineData("Times", 1, "T1 - T1 T1")]
        public async Task EachViewListsTheEmployeesWithTheirTotals(string tab, int coverLines, string tasks = "T1 T1 T1 T1")
        {
            RosterViewModel view = await OpenAsync(Problem, Solution.Replace("T1 T1 T1 T1", tasks));

            ShowView(tab);

            RowSet employees = view.ActiveView.EmployeeData.RowSets[1];
            Assert.Equal(3, employees.RowCount);
            Assert.Equal(new[] { "E1", "4", "1", "1", "240", "240" }, Row(employees, 0, 6));
            Assert.Equal(new[] { "E2", "0", "0", "2", "0", "0" }, Row(employees, 1, 6));
            Assert.Equal(new[] { "Totals", "4", "1", "3", "240", "240" }, Row(employees, 2, 6));
            Assert.Equal(coverLines, view.ActiveView.CoverData.RowSets[1].RowCount);
        }

        // The day views have one column per day, whatever the number of employees (three
        // employees over two days here), and one row per employee.
        [Fact]
        public async Task TheDayViewHasAColumnPerDayAndARowPerEmployee()
        {
            RosterViewModel view = await OpenAsync(Problem.Replace("</Employees>", "<Employee ID=\"E3\" Contract=\"C\"/></Employees>"));

            ShowView("Times");

            ITableLayout layout = view.ActiveView.TableLayout;
            App.Solver.Dialogs.ActionQueue days = view.ActiveView.RosterBody;
            Assert.Equal(2 * layout.RowHeight + layout.LeftOffset, days.TableWidth);
            Assert.Equal(3 * layout.ColumnWidth, days.TableHeight);
        }

        // Sorting the timeline's cover grid by its staff-hours column sorts as numbers (16 before
        // 8, where text would put "8" first) and keeps the totals line last; each shown line still
        // maps back to its cover line (GetValue, which the cover tooltips read).
        [Fact]
        public async Task SortingTheCoverGridByHoursSortsNumbersAndKeepsTheTotalsLast()
        {
            string post = "<Requirement Task=\"T2\" Day=\"0\" From=\"0\" To=\"3\" Min=\"2\" Weight=\"10\"/><Requirement Task=\"T2\" Day=\"1\" From=\"0\" To=\"3\" Min=\"2\" Weight=\"10\"/>";
            RosterViewModel view = await OpenAsync(Problem.Replace("<Task ID=\"T1\" Label=\"Desk\"/>", "<Task ID=\"T1\" Label=\"Desk\"/><Task ID=\"T2\" Label=\"Post\"/>").Replace("</Cover>", post + "</Cover>"));
            ShowView("Activities");
            CoverGridBase cover = view.ActiveView.CoverData;
            RowSet lines = cover.RowSets[1];
            Assert.Equal(new[] { "Desk", "8", "Post", "16", "", "24" }, Enumerable.Range(0, 3).SelectMany(r => Row(lines, r, 3).Skip(1)).ToArray());

            cover.SortColumn(2, TableColumn.SortOrder.Decscending);

            Assert.Equal(new[] { "Post", "16", "Desk", "8", "", "24" }, Enumerable.Range(0, 3).SelectMany(r => Row(lines, r, 3).Skip(1)).ToArray());
            Assert.Equal(new[] { 1, 0, 2 }, Enumerable.Range(0, 3).Select(cover.GetValue).ToArray());
        }

        // Choosing a task in the timeline's context menu (ActivityMenuItem -> RowProvider.
        // AssignActivityToSelection) gives the selected slots that task: E2 then works day 1, the
        // cover is met and the status penalty drops to 0.
        [Fact]
        public async Task AssigningATaskToSelectedSlotsMakesAShift()
        {
            RosterViewModel view = await OpenAsync();
            ShowView("Activities");
            App.Solver.Dialogs.RowProvider timeline = (App.Solver.Dialogs.RowProvider)view.ActiveView.RosterBody;
            ShiftSolver.RuleSet e2 = view.GetSolver().GetSchedule().RuleSets[1];
            Assert.Equal(40, view.Model.GetTimeLimitSeconds());

            main.Select(timeline, 1, 4, 7);
            main.CellMenu(timeline, 1, 5, "T1");

            Assert.Equal(new[] { 0, 0, 0, 0 }, e2.ColumnActivities.Skip(4).ToArray());
            Assert.NotNull(e2.DayAssignments[1]);
            Assert.Equal(0, view.Model.GetTimeLimitSeconds());
            Assert.False(SelectionBoxManager.Current.IsVisible);
        }

        // "No activity" in the timeline's context menu (NoActivityMenuItem -> RowProvider.
        // TableContext) unassigns the selected slots only: E1 keeps 08:00 and 11:00 of day 0.
        [Fact]
        public async Task NoActivityUnassignsOnlyTheSelectedSlots()
        {
            RosterViewModel view = await OpenAsync();
            ShowView("Activities");
            App.Solver.Dialogs.RowProvider timeline = (App.Solver.Dialogs.RowProvider)view.ActiveView.RosterBody;
            ShiftSolver.RuleSet e1 = view.GetSolver().GetSchedule().RuleSets[0];
            int off = view.GetSolver().GetSchedule().UnassignedIndex;

            main.Select(timeline, 0, 1, 2);
            main.CellMenu(timeline, 0, 2, "No activity");

            Assert.Equal(new[] { 0, off, off, 0 }, e1.ColumnActivities.Take(4).ToArray());
            Assert.NotNull(e1.DayAssignments[0]);
        }

        // "Unassign all" in the day view (ClearRosterMenuItem -> ShiftMenuActions.ClearDragState)
        // unassigns every day but those frozen through the Freeze menu item (ResetVisualState);
        // Unfreeze (RedrawVisuals) lets it go again. The grid and the status penalty follow.
        [Theory]
        [InlineData(false, false, 80, "0")]
        [InlineData(true, false, 40, "4")]
        [InlineData(true, true, 80, "0")]
        public async Task UnassignAllInTheDayViewKeepsOnlyFrozenDays(bool freeze, bool unfreeze, double penalty, string hours)
        {
            RosterViewModel view = await OpenAsync();
            ShowView("Times");
            App.Solver.Dialogs.ActionQueue days = view.ActiveView.RosterBody;
            Assert.Equal(40, view.Model.GetTimeLimitSeconds());
            if (freeze)
            {
                main.Select(days, 0, 0, 0);
                main.CellMenu(days, 0, 0, "Freeze");
            }
            if (unfreeze)
            {
                main.Select(days, 0, 0, 0);
                main.CellMenu(days, 0, 0, "Unfreeze");
            }

            main.CellMenu(days, 1, 1, "Unassign all");

            Assert.Equal(penalty, view.Model.GetTimeLimitSeconds());
            Assert.Equal(new[] { "Totals", hours }, Row(view.ActiveView.EmployeeData.RowSets[1], 2, 2));
        }

        // A shift saved as fixed in the solution file (E1, day 1) freezes its day: the view draws
        // it frozen (RowProvider / ShiftMenuActions.CreateRowVisual; with 48-slot days the timeline
        // drawn at opening does not reach day 1) and "Unassign all" keeps it.
        [Theory]
        [InlineData("Activities", 4)]
        [InlineData("Times", 48)]
        public async Task AShiftFixedInTheSolutionFileStaysThroughUnassignAll(string tab, int slots)
        {
            RosterViewModel view = await OpenAsync(Problem.Replace("<SlotsPerDay>4</SlotsPerDay><SlotMinutes>60</SlotMinutes>", "<SlotsPerDay>" + slots + "</SlotsPerDay><SlotMinutes>15</SlotMinutes>"),
                Solution.Replace("Day=\"0\" Start=\"0\" Tasks=\"T1 T1 T1 T1\"", "Day=\"1\" Start=\"0\" Tasks=\"T1 T1 T1 T1\" Fixed=\"true\""));
            ShowView(tab);
            ShiftSolver.RuleSet e1 = view.GetSolver().GetSchedule().RuleSets[0];

            main.CellMenu(view.ActiveView.RosterBody, 1, 0, "Unassign all");

            Assert.Equal(Enumerable.Range(0, 2 * slots).Select(slot => slot >= slots), e1.Flags.Frozen);
            Assert.NotNull(e1.DayAssignments[1]);
        }

        // The solve dialog's max shift length is in minutes: 60 on half-hour slots lets the solver
        // cover day 1 with a shift of two slots (not sixty, which the four-slot day would cap at four).
        [Fact]
        public async Task TheSolversMaxShiftLengthIsInMinutes()
        {
            RosterViewModel view = await OpenAsync(Problem.Replace("<SlotMinutes>60</SlotMinutes>", "<SlotMinutes>30</SlotMinutes>"));

            main.ClickCentre(main.Window.toolBar.Items[10]);
            App.Solver.Dialogs.SolverSettingsDialog settings = await main.Shown<App.Solver.Dialogs.SolverSettingsDialog>();
            settings.TimeLimitBox.Text = "10";
            settings.SeedBox.Text = "1";
            settings.MaxShiftLengthBox.Text = "60";
            main.ClickButton(settings, "OK");
            await main.Shown<MessageDialog>();

            Assert.Equal(2, view.GetSolver().GetSchedule().RuleSets.Single(r => r.DayAssignments[1] != null).DayAssignments[1].GetColumnCount());
        }

        // Removing the selected shifts in the day view (RemoveShiftsMenuItem ->
        // DeleteSelectedAssignments) unassigns them, slots and all, and rescores.
        [Fact]
        public async Task RemovingTheSelectedShiftFreesItsSlots()
        {
            RosterViewModel view = await OpenAsync();
            ShowView("Shift Types");
            App.Solver.Dialogs.ShiftMenuActions days = (App.Solver.Dialogs.ShiftMenuActions)view.ActiveView.RosterBody;
            ShiftSolver.RuleSet e1 = view.GetSolver().GetSchedule().RuleSets[0];

            main.Select(days, 0, 0, 1);
            main.CellMenu(days, 0, 1, "Remove shift");

            Assert.Null(e1.DayAssignments[0]);
            Assert.All(e1.ColumnActivities, task => Assert.Equal(view.GetSolver().GetSchedule().UnassignedIndex, task));
            Assert.Equal(80, view.Model.GetTimeLimitSeconds());
        }
    }
}
