using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using Rostering;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.SimpleFrameworkCore;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewer.Tests.AutoRoster
{
    /// <summary>
    /// The AutoRoster tab (SolutionComparer) on a main window, with the week of RosterFiles: one
    /// D cover of 1 on Monday (weight 100) and on Tuesday (weight 50).
    /// </summary>
    internal class AutoRosterTab
    {
        internal const string Cover =
            "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq>" +
            "<CoverReq><Day>Tuesday</Day><Cover><Shift>D</Shift><Min weight=\"50\">1</Min></Cover></CoverReq></CoverRequirements>";

        internal readonly RosterViewerWindow Window;
        internal readonly SolutionComparer Tab;

        internal AutoRosterTab(string contract, string assignments)
        {
            new TestSurface();
            Window = new RosterViewerWindow();
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(contract, Cover), assignments);
            Tab = new SolutionComparer(Window, new SearchSpaceItem(roster), SearchModeKind.Primary);
        }

        internal Roster Roster => Tab.GetTabControl();

        internal T Dialog<T>() where T : SimpleWindow
        {
            return Window.children.OfType<T>().Last();
        }

        /// <summary>
        /// Answers "Close" to each message the run shows (some of them it awaits) until it ends;
        /// returns their texts in order. The run adds its windows from a worker thread, so a read
        /// that meets a change is retried.
        /// </summary>
        internal async Task<List<string>> CloseMessages(Task run)
        {
            List<string> messages = new List<string>();
            HashSet<MessageDialog> seen = new HashSet<MessageDialog>();
            for (int i = 0; i < 6000 && !run.IsCompleted; i++)
            {
                MessageDialog open = Open().FirstOrDefault(d => !seen.Contains(d));
                if (open != null)
                {
                    seen.Add(open);
                    messages.Add(open.GetMessage());
                    open.Close(WindowResult.Cancel);
                }
                await Task.Delay(10);
            }
            await run;
            messages.AddRange(Open().Where(d => !seen.Contains(d)).Select(d => d.GetMessage()));
            return messages;
        }

        private MessageDialog[] Open()
        {
            while (true)
            {
                try
                {
                    return Window.children.OfType<MessageDialog>().ToArray();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }

    [Collection("SimpleFramework")]
    public class AutoRosterTabTests
    {
        private const string Contract = "<MaxTot value=\"5\" shift=\"$\" weight=\"10\"/>";

        [Theory]
        [InlineData(0, "Algorithm : VDS 3.11")]
        [InlineData(1, "Solution is optimal")]
        public async Task SolveDialogRunsTheChosenSolverAndCopiesItsRosterBack(int algorithm, string solverName)
        {
            AutoRosterTab tab = new AutoRosterTab(Contract, "");
            Assert.Equal(150, tab.Roster.GetTotalPenalty());

            Task run = tab.Tab.ReloadAsync();
            SolverSettingsWindow settings = tab.Dialog<SolverSettingsWindow>();
            settings.AlgorithmComboBox.SelectedItem = settings.AlgorithmComboBox.Items[algorithm];
            settings.TimeLimitTextBox.Text = "10";
            settings.RandomSeedTextBox.Text = "1";
            settings.HardWeightTextBox.Text = "1000";
            settings.Close(WindowResult.OK);
            await run;

            Assert.Equal(0, tab.Roster.GetTotalPenalty());
            MessageDialog finished = tab.Dialog<MessageDialog>();
            Assert.Contains(solverName, finished.GetMessage());
        }

        [Fact]
        public async Task LowerBoundDialogReportsTheBoundOfAFeasibleRoster()
        {
            AutoRosterTab tab = new AutoRosterTab(Contract, "E1:0D");
            string saved = System.IO.Directory.GetCurrentDirectory();
            string folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            System.IO.Directory.SetCurrentDirectory(folder);

            Task run = tab.Tab.RunColumnGenerationAsync();
            ColumnGenerationDialog dialog = tab.Dialog<ColumnGenerationDialog>();
            dialog.MaxColumnsBox.Text = "10";
            dialog.MaxPricingProblemsBox.Text = "4";
            dialog.Close(WindowResult.OK);
            List<string> messages = await tab.CloseMessages(run);
            System.IO.Directory.SetCurrentDirectory(saved);

            Assert.Contains(messages, m => m.Contains("(lower bound) = 0"));
            // The viewer's bound writes no result files into the working folder.
            Assert.Empty(System.IO.Directory.GetFileSystemEntries(folder));
            // The bound leaves the shown roster as it was.
            Assert.Equal(50, tab.Roster.GetTotalPenalty());
        }

        [Fact]
        public async Task LowerBoundIsRefusedForAnInfeasibleRoster()
        {
            // A MaxTot without weight is hard; the tab's reload counts the hard violations.
            AutoRosterTab tab = new AutoRosterTab("<MaxTot value=\"0\" shift=\"D\"/>", "E1:0D");
            tab.Tab.Save().ReloadModel();
            Assert.False(tab.Roster.IsFeasible());

            Task run = tab.Tab.RunColumnGenerationAsync();
            tab.Dialog<ColumnGenerationDialog>().Close(WindowResult.OK);
            await run;

            MessageDialog error = tab.Dialog<MessageDialog>();
            Assert.Contains("not feasible", error.GetMessage());
            Assert.DoesNotContain(tab.Window.children, c => c is SolverProgressWindow);
        }

        [Fact]
        public void ShiftMenuAssignsTheSelectedCellsAsOneUndoableEdit()
        {
            AutoRosterTab tab = new AutoRosterTab(Contract, "");
            ShiftSolverPresenter presenter = tab.Tab.Save();
            ScheduleViewModel view = (ScheduleViewModel)presenter.ActiveView;
            Scheduler grid = (Scheduler)view.GetPane;
            int e1 = presenter.FindItem("E1").Index;
            SelectionBoxManager.Current.ShowSelectionBox(new TableSelectionBox(default, default, 0, 1, 0, grid) { Rows = { e1 } });

            new ShiftMenuItem(grid, tab.Roster.problem.FindShiftType("D")).OnClick(0);
            Assert.Equal("DD-----", RosterFiles.Shifts(tab.Roster, "E1"));
            Assert.Equal(0, tab.Roster.GetTotalPenalty());

            grid.Undo();
            Assert.Equal("-------", RosterFiles.Shifts(tab.Roster, "E1"));
            Assert.Equal(150, tab.Roster.GetTotalPenalty());

            new ActionMenuItem("Redo", grid).OnClick(0);
            Assert.Equal("DD-----", RosterFiles.Shifts(tab.Roster, "E1"));
        }

        [Fact]
        public void SummaryGridsCountTheShownRoster()
        {
            AutoRosterTab tab = new AutoRosterTab(Contract, "E1:0D");
            ShiftSolverPresenter presenter = tab.Tab.Save();
            ScheduleViewModel view = (ScheduleViewModel)presenter.ActiveView;
            RowSet employees = view.GetNavigator.RowSets[1];
            int e1 = presenter.FindItem("E1").Index;

            // Days on, days off: per employee and in the totals row after the two employees.
            Assert.Equal(new[] { "1", "6" }, new[] { employees.GetCellContent(e1, 2).Object, employees.GetCellContent(e1, 3).Object });
            Assert.Equal(new[] { "Totals", "1", "13" }, new[] { employees.GetCellContent(2, 0).Object, employees.GetCellContent(2, 2).Object, employees.GetCellContent(2, 3).Object });

            // Cover rows: Monday's D is met, Tuesday's is one short and flagged.
            CoverGridSource cover = (CoverGridSource)view.GetSelection;
            RequirementGridSource cells = new RequirementGridSource(view.Table(), cover);
            Assert.Equal(2, cells.Length);
            Assert.All(Enumerable.Range(0, 2).Select(r => cells.TryReadText(r, 0)), c => Assert.Equal(("1", false), c));
            Assert.Contains(Enumerable.Range(0, 2).Select(r => cells.TryReadText(r, 1)), c => c == ("0", true));
            Assert.Equal("50", cover.RowSets[1].GetCellContent(2, 2).Object);
        }

        [Fact]
        public void ExportWritesASolutionFileThatLoadsBackToTheSameRoster()
        {
            AutoRosterTab tab = new AutoRosterTab(Contract, "E1:0D 3E|E2:1D");
            string path = RosterFiles.WriteTemp("solution.xml", "");

            tab.Tab.ExportSolution(path, "p.xml");

            Roster loaded = new Rostering2.ScheduleLoader().TryParseSchedule(RosterFiles.Problem(Contract, AutoRosterTab.Cover), System.IO.File.ReadAllText(path));
            Assert.Equal("D--E---", RosterFiles.Shifts(loaded, "E1"));
            Assert.Equal("-D-----", RosterFiles.Shifts(loaded, "E2"));
            Assert.Contains("<SchedulingPeriodFile>p.xml</SchedulingPeriodFile>", System.IO.File.ReadAllText(path));
        }
    }
}
