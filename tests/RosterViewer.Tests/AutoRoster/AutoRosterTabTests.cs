/*
 * Tests of the AutoRoster tab. AutoRosterTab builds a window and a SolutionComparer straight from
 * a RosterFiles week, for checks that need no mouse. The other tests open a roster through
 * MainWindowUnderMouse and drive it like a user: they open the menu at menuStrip.Items[1], pick an
 * item by its text, await each dialog with Shown<T> and check the same Roster object afterwards.
 * Penalties follow the cover weights: an empty roster misses both Ds, 100 + 50 = 150, and a roster
 * with only Monday's D costs 50.
 */
using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using Rostering;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.MenuToolbar;
using RosterViewer.Tests.SimpleFrameworkCore;
using RosterViewer.Tests.Viewer;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;

namespace RosterViewer.Tests.AutoRoster
{
    /// <summary>
    /// The AutoRoster tab (SolutionComparer) on a main window, with the week of RosterFiles: one
    /// D cover of 1 on Monday (weight 100) and on Tuesday (weight 50).
    /// </summary>
    internal class AutoRosterTab
    {
        /// <summary>
        /// Each missing D costs its weight, so Monday and Tuesday give the 150 and 50 penalties
        /// asserted below.
        /// </summary>
        internal const string Cover =
            "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq>" +
            "<CoverReq><Day>Tuesday</Day><Cover><Shift>D</Shift><Min weight=\"50\">1</Min></Cover></CoverReq></CoverRequirements>";

        internal readonly RosterViewerWindow Window;
        internal readonly SolutionComparer Tab;

        internal AutoRosterTab(string contract, string assignments)
        {
            // The surface is constructed before the window, and the instance is not stored.
            new TestSurface();
            Window = new RosterViewerWindow();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, Cover), assignments);
            // The roster is given to the tab inside a SearchSpaceItem, in Primary mode.
            Tab = new SolutionComparer(Window, new SearchSpaceItem(roster), SearchModeKind.Primary);
        }

        /// <summary>
        /// The roster the tab shows, as GetTabControl returns it.
        /// </summary>
        internal Roster Roster => Tab.GetTabControl();
    }

    [Collection("SimpleFramework")]
    public class AutoRosterTabTests
    {
        /// <summary>
        /// A weighted MaxTot is soft, so it adds penalty but leaves the roster feasible.
        /// </summary>
        private const string Contract = "<MaxTot value=\"5\" shift=\"$\" weight=\"10\"/>";

        /// <summary>
        /// Hard contract rules (no weight) and a D wanted each day: E1 DDD--D-, E2 ---DD-D keeps them all.
        /// </summary>
        [Theory]
        [InlineData(0, "Algorithm : VDS 3.11")]
        [InlineData(1, "Solution is optimal")]
        public async Task SolveDialogRunsTheChosenSolverAndCopiesItsFeasibleRosterBack(int algorithm, string solverName)
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            // Seven days at weight 100 each, so an empty roster starts at 7 × 100 = 700.
            string cover = "<CoverRequirements>" + string.Concat(new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" }.Select(day =>
                "<CoverReq><Day>" + day + "</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq>")) + "</CoverRequirements>";
            // The three rules have no weight, so they are hard. With two employees the seven Ds
            // fit: E1 DDD--D- works 4 days with a longest run of 3, and E2 ---DD-D works 3.
            GridBuilder grid = await main.OpenAsync("", "<MaxTot value=\"4\" shift=\"$\"/><MaxSeq value=\"3\" shift=\"$\"/><MinTot value=\"1\" shift=\"$\"/>", cover);
            Roster roster = ((Scheduler)grid.RosterBody).GetRoster();
            Assert.Equal(700, roster.GetTotalPenalty());

            main.ClickCentre(main.Window.menuStrip.Items[1]);
            main.ClickMenuItem("Solve");
            SolverSettingsWindow settings = await main.Shown<SolverSettingsWindow>();
            // Each algorithm index is paired with a text that its finish message must contain.
            settings.AlgorithmComboBox.SelectedItem = settings.AlgorithmComboBox.Items[algorithm];
            settings.TimeLimitTextBox.Text = "10";
            // A fixed seed and a short time limit keep the run repeatable; hard violations are
            // weighted 1000.
            settings.RandomSeedTextBox.Text = "1";
            settings.HardWeightTextBox.Text = "1000";
            main.ClickButton(settings, "OK");
            // The finish message only appears once the run has ended, so the roster checks below
            // see its result.
            MessageDialog finished = await main.Shown<MessageDialog>();

            // The roster read before the run now reads 0, so the result was copied into that
            // object, not into a new one.
            Assert.Equal(0, roster.GetTotalPenalty());
            Assert.True(roster.IsFeasible());
            Assert.Contains(solverName, finished.GetMessage());
        }

        [Fact]
        public async Task LowerBoundDialogReportsTheBoundOfAFeasibleRoster()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            Roster roster = ((Scheduler)(await main.OpenAsync("E1:0D")).RosterBody).GetRoster();
            // A fresh empty folder becomes the working folder, so any file the bound writes would
            // show up in the check below.
            string folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            System.IO.Directory.SetCurrentDirectory(folder);

            main.ClickCentre(main.Window.menuStrip.Items[1]);
            main.ClickMenuItem("Lower Bound");
            ColumnGenerationDialog dialog = await main.Shown<ColumnGenerationDialog>();
            dialog.MaxColumnsBox.Text = "10";
            dialog.MaxPricingProblemsBox.Text = "4";
            main.ClickButton(dialog, "OK");
            MessageDialog finished = await main.Shown<MessageDialog>();

            // The bound is 0 even though the shown roster costs 50: Tuesday's D at weight 50 is
            // still missing.
            Assert.Contains("(lower bound) = 0", finished.GetMessage());
            // The viewer's bound writes no result files into the working folder.
            Assert.Empty(System.IO.Directory.GetFileSystemEntries(folder));
            // The bound leaves the shown roster as it was.
            Assert.Equal(50, roster.GetTotalPenalty());
        }

        [Fact]
        public async Task LowerBoundIsRefusedForAnInfeasibleRoster()
        {
            // A MaxTot without weight is hard; the load counts the hard violations.
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            string dir = ViewerFiles.TempDir();
            // E1 works a D on Monday, so this hard MaxTot of 0 is broken.
            ViewerFiles.Write(dir, "p.xml", RosterFiles.Problem("<MaxTot value=\"0\" shift=\"D\"/>", AutoRosterTab.Cover));
            // Only the solution path is passed; the problem was written as p.xml into the same
            // folder just before.
            Assert.True(await main.Window.OpenFileAsync(ViewerFiles.Write(dir, "s.xml", RosterFiles.Solution("E1:0D")), null, SearchResultKindN.Default));

            main.ClickCentre(main.Window.menuStrip.Items[1]);
            main.ClickMenuItem("Lower Bound");
            main.ClickButton(await main.Shown<ColumnGenerationDialog>(), "OK");

            MessageDialog error = await main.Shown<MessageDialog>();
            Assert.Contains("not feasible", error.GetMessage());
            // The refusal comes before any progress window is opened.
            Assert.DoesNotContain(main.Window.children, c => c is SolverProgressWindow);
        }

        [Fact]
        public async Task ShiftMenuAssignsTheSelectedCellsAsOneUndoableEdit()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            ActionQueue grid = (await main.OpenAsync("")).RosterBody;
            Roster roster = ((Scheduler)grid).GetRoster();

            // Days 0 and 1 of row 0 are selected, so one menu pick fills both cover days and the
            // penalty drops from 150 to 0.
            main.Select(grid, 0, 0, 1);
            main.CellMenu(grid, 0, 0, "D");
            Assert.Equal("DD-----", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal(0, roster.GetTotalPenalty());

            // A single Ctrl+Z clears both cells and brings back the full 100 + 50 penalty, so the
            // two assignments form one edit.
            main.Surface.Input.CtrlKey(SKey.Z);
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal(150, roster.GetTotalPenalty());

            // Redo is reached through the cell menu, which needs a selection under the click.
            main.Select(grid, 0, 0, 1);
            main.CellMenu(grid, 0, 0, "Redo");
            Assert.Equal("DD-----", RosterFiles.Shifts(roster, "E1"));
        }

        [Fact]
        public void SummaryGridsCountTheShownRoster()
        {
            // E1 works Monday only; E2 has no shifts.
            AutoRosterTab tab = new AutoRosterTab(Contract, "E1:0D");
            ShiftSolverPresenter presenter = tab.Tab.GetPresenter();
            ScheduleViewModel view = (ScheduleViewModel)presenter.ActiveView;
            RowSet employees = view.EmployeeData.RowSets[1];
            // The row is looked up through the presenter rather than assumed to be 0.
            int e1 = presenter.FindItem("E1").Index;

            // Days on, days off: per employee and in the totals row after the two employees.
            Assert.Equal(new[] { "1", "6" }, new[] { employees.GetCellContent(e1, 2).Object, employees.GetCellContent(e1, 3).Object });
            // The totals row comes after the two employee rows: 1 day on, and 14 − 1 = 13 days
            // off.
            Assert.Equal(new[] { "Totals", "1", "13" }, new[] { employees.GetCellContent(2, 0).Object, employees.GetCellContent(2, 2).Object, employees.GetCellContent(2, 3).Object });

            // Cover rows: Monday's D is met, Tuesday's is one short and flagged.
            CoverGridSource cover = (CoverGridSource)view.CoverData;
            // The requirement cells are read through the table that the view uses.
            RequirementGridSource cells = new RequirementGridSource(view.Table(), cover);
            Assert.Equal(2, cells.Length);
            Assert.All(Enumerable.Range(0, 2).Select(r => cells.TryReadText(r, 0)), c => Assert.Equal(("1", false), c));
            Assert.Contains(Enumerable.Range(0, 2).Select(r => cells.TryReadText(r, 1)), c => c == ("0", true));
            // Row 2, column 2 of the cover summary holds 50, the weight of the one missing Tuesday
            // D.
            Assert.Equal("50", cover.RowSets[1].GetCellContent(2, 2).Object);
        }

        [Fact]
        public void ExportWritesASolutionFileThatLoadsBackToTheSameRoster()
        {
            // E1 works D on Monday and E on Thursday; E2 works D on Tuesday.
            AutoRosterTab tab = new AutoRosterTab(Contract, "E1:0D 3E|E2:1D");
            string path = RosterFiles.WriteTemp("solution.xml", "");

            // The second argument becomes the SchedulingPeriodFile entry in the written file.
            tab.Tab.ExportSolution(path, "p.xml");

            // The file is read back with a separate loader from the problem text and the written
            // file, so the check does not go through the tab.
            Roster loaded = new Rostering2.ScheduleLoader().TryParseSchedule(RosterFiles.Problem(Contract, AutoRosterTab.Cover), System.IO.File.ReadAllText(path));
            Assert.Equal("D--E---", RosterFiles.Shifts(loaded, "E1"));
            Assert.Equal("-D-----", RosterFiles.Shifts(loaded, "E2"));
            Assert.Contains("<SchedulingPeriodFile>p.xml</SchedulingPeriodFile>", System.IO.File.ReadAllText(path));
        }
    }
}
