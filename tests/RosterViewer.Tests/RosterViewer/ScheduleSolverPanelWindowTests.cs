using System;
using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewer.Tests.MenuToolbar;
using Scheduling;

namespace RosterViewer.Tests.Viewer
{
    /// <summary>
    /// The ScheduleSolver roster panel as the window opens it (problem and solution through the
    /// loader): freezing and unfreezing a day from the cell menu, Unassign all (ClearDragState),
    /// and solving through the time limit dialog and the progress window.
    /// </summary>
    [Collection("SimpleFramework")]
    public class ScheduleSolverPanelWindowTests : IDisposable
    {
        private readonly MainWindowUnderMouse main = new MainWindowUnderMouse();

        public void Dispose() => main.Dispose();

        /// <summary>
        /// Monday: T1 07-15 (E1 works it), T2 16-20 unassigned, on Monday (secondDay 1) or a later
        /// day; both cost 1000 when unassigned. E1 works one shift a day, one task a shift.
        /// </summary>
        private async Task<(ScheduleTableView View, CoverRowItem Row, ScheduleSolution Roster)> OpenAsync(int secondDay = 1)
        {
            string dir = ViewerFiles.TempDir();
            DiskFile problem = ViewerFiles.Write(dir, "p.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ScheduleSolver ID=\"x\" InfoLabel=\"Demo\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>"
                + "<ShiftTypes><Shift ID=\"E\"><Color>LightBlue</Color></Shift></ShiftTypes><Tasks>"
                + "<Task ID=\"T1\"><Start>2024-01-01T07:00:00</Start><End>2024-01-01T15:00:00</End><ShiftType>E</ShiftType><UnassignedWeight>1000</UnassignedWeight></Task>"
                + "<Task ID=\"T2\"><Start>2024-01-0" + secondDay + "T16:00:00</Start><End>2024-01-0" + secondDay + "T20:00:00</End><ShiftType>E</ShiftType><UnassignedWeight>1000</UnassignedWeight></Task>"
                + "</Tasks><Contracts><Contract ID=\"FT\"><MinRestTime>60</MinRestTime></Contract></Contracts>"
                + "<Employees><Employee ID=\"E1\"><ContractID>FT</ContractID></Employee></Employees></ScheduleSolver>");
            DiskFile solution = ViewerFiles.Write(dir, "s.xml", "<Schedule><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift ID=\"T1\" shiftID=\"a\"/></Employee></Schedule>");
            Assert.True(await main.Window.OpenFileAsync(problem, solution, SearchResultKindN.Default));
            AssignmentHost host = Assert.IsType<AssignmentHost>(main.Window.currentRosterPanel);
            AssignmentSearchPresenter presenter = (AssignmentSearchPresenter)host.GetDocument();
            ScheduleTableView view = Assert.IsType<ScheduleTableView>(presenter.ActiveView.RosterBody);
            return (view, presenter.rows[0], presenter.Content().GetRoster());
        }

        /// <summary>
        /// Freezing the day fixes the tasks E1 works on it and keeps the others off E1, so
        /// neither may be changed; unfreezing gives both back.
        /// </summary>
        [Fact]
        public async Task FreezingADayFixesItsTasks()
        {
            var (view, row, roster) = await OpenAsync();
            TimeBlock worked = roster.Problem.FindTask("T1");
            TimeBlock open = roster.Problem.FindTask("T2");

            main.CellMenu(view, 0, 0, "Freeze");

            Assert.True(row.Record.Definition.FixedAssignments.ContainsKey(worked));
            Assert.Contains(open, row.Record.Definition.Exclusions);
            Assert.True(row.Record.Definition.IsDayFixed(0));
            Assert.False(row.Record.CanTakeTask(open));
            Assert.False(row.Record.IsRemovable(row.Record.FindChain(worked)));

            main.CellMenu(view, 0, 0, "Unfreeze");

            Assert.Empty(row.Record.Definition.FixedAssignments);
            Assert.Empty(row.Record.Definition.Exclusions);
        }

        /// <summary>
        /// Unassign all takes every shift off the roster but a frozen one, and the penalty the
        /// roster keeps is the one it scores from scratch.
        /// </summary>
        [Theory]
        [InlineData(false, 2000)]
        [InlineData(true, 1000)]
        public async Task UnassignAllKeepsFrozenShifts(bool frozen, double penalty)
        {
            var (view, row, roster) = await OpenAsync();
            Assert.Equal(1000, roster.Score, 6);
            if (frozen)
            {
                main.CellMenu(view, 0, 0, "Freeze");
            }

            main.CellMenu(view, 0, 3, "Unassign all");

            Assert.Equal(frozen, roster.IsAssigned(roster.Problem.FindTask("T1").Rank));
            Assert.Equal(penalty, roster.Score, 6);
            roster.Evaluate();
            Assert.Equal(penalty, roster.Score, 6);
        }

        /// <summary>
        /// Solver > Solve asks for the time limit and seed in the time limit dialog; with T2 on
        /// Tuesday the run ends as soon as nothing is left unassigned, and its result is the roster shown.
        /// </summary>
        [Fact]
        public async Task SolvingThroughTheTimeLimitDialogAssignsTheOpenTask()
        {
            var (_, _, roster) = await OpenAsync(2);

            main.ClickCentre(main.Window.menuStrip.Items[1]);
            main.ClickMenuItem("Solve");
            TimeLimitDialog dialog = await main.Shown<TimeLimitDialog>();
            dialog.TimeLimitBox.Text = "600";
            dialog.SeedBox.Text = "1";
            main.ClickButton(dialog, "OK");
            await main.Shown<MessageDialog>();

            Assert.Equal(0, roster.Score, 6);
            Assert.DoesNotContain(main.Window.children, c => c is SolverProgressWindow);
        }

        /// <summary>
        /// E1 can work only one of the two Monday tasks, so the run (toolbar Solve) would use its
        /// whole time limit; Cancel in the progress window stops it (the run ends within the wait)
        /// and closes the window.
        /// </summary>
        [Fact]
        public async Task CancelInTheProgressWindowStopsTheRun()
        {
            await OpenAsync();

            main.ClickCentre(main.Window.toolBar.Items[10]);
            TimeLimitDialog dialog = await main.Shown<TimeLimitDialog>();
            dialog.TimeLimitBox.Text = "600";
            main.ClickButton(dialog, "OK");
            SolverProgressWindow progress = await main.Shown<SolverProgressWindow>();
            // A stop asked for before the solver has started is lost; its first status shows it has.
            for (int i = 0; i < 3000 && progress.textTotal.Text == null; i++)
            {
                await Task.Delay(10);
            }
            main.ClickButton(progress, "Cancel");
            await main.Shown<MessageDialog>();

            Assert.DoesNotContain(main.Window.children, c => c is SolverProgressWindow);
        }
    }
}
