using System.Threading.Tasks;
using CoverGrid;
using Optimization;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewerLib
{
    /// <summary>
    /// The parts of the main window that hold the roster panels, the loader, the menu strip and
    /// the toolbar: opening, solving, saving and closing the roster shown.
    /// </summary>
    public partial class RosterViewerWindow
    {
        internal SimpleMenuStrip menuStrip;
        internal RosterToolBar toolBar;
        internal RosterTabBase currentRosterPanel;
        internal RosterLoader solutionComparisonHelper;

        /// <summary>
        /// Adds the menu strip to row 0 and the toolbar to row 1 of the layout.
        /// </summary>
        private void AddBars(SimpleGrid layout)
        {
            menuStrip = new SimpleMenuStrip(this);
            toolBar = new RosterToolBar(this);
            solutionComparisonHelper = new RosterLoader(this);
            layout.SetCellContent(0, 0, menuStrip);
            layout.SetCellContent(0, 1, toolBar);
            menuStrip.UpdateRecentRostersMenuStrip();
        }

        /// <summary>
        /// Lets the menu strip rebuild its recent rosters list.
        /// </summary>
        private void RecentRostersChanged()
        {
            menuStrip.UpdateRecentRostersMenuStrip();
        }

        /// <summary>
        /// Hands the chosen files to the loader method for their kind; an unknown kind starts none
        /// (null).
        /// </summary>
        private Task<bool> StartLoad(RosterFileKind kind, IFile file, IFile problemFile, SearchResultKindN resultKind)
        {
            switch (kind)
            {
                case RosterFileKind.AutoRosterProblem:
                    return solutionComparisonHelper.LoadAutoRosterFileAsync(file, file.FileName, resultKind);
                case RosterFileKind.AutoRosterSolution:
                    return solutionComparisonHelper.LoadAutoRosterSolutionAsync(file, problemFile, resultKind);
                case RosterFileKind.ShiftSolverProblem:
                    return solutionComparisonHelper.LoadShiftSolverFileAsync(file, file.FileName, resultKind);
                case RosterFileKind.ShiftSolverSolution:
                    return solutionComparisonHelper.LoadShiftSolverSolutionAsync(file, problemFile, resultKind);
                case RosterFileKind.ScheduleSolverProblem:
                    return solutionComparisonHelper.LoadScheduleSolverFileAsync(file, file.FileName, resultKind);
                case RosterFileKind.ScheduleSolverSolution:
                    return solutionComparisonHelper.LoadScheduleSolverSolutionAsync(file, problemFile, resultKind);
            }
            return null;
        }

        internal bool OpenRoster(SearchSpaceItem roster, SearchModeKind mode)
        {
            return ShowRoster(new SolutionComparer(this, roster, mode), SearchPhaseKind.First);
        }

        internal bool OpenRoster(SolverAdapter roster, SearchModeKind mode)
        {
            return ShowRoster(new SolutionComparison(this, roster, mode), SearchPhaseKind.Second);
        }

        internal bool OpenRoster(ClonedRosterState roster, SearchModeKind mode)
        {
            return ShowRoster(new AssignmentHost(this, roster, mode), SearchPhaseKind.Third);
        }

        private bool ShowRoster(RosterTabBase panel, SearchPhaseKind phase)
        {
            currentRosterPanel = panel;
            MainPanel.SetCellContent(0, 0, panel.GetTabControl());
            menuStrip.RosterSettingsPanelVisible = phase;
            menuStrip.AllowSolutionExtract(true);
            toolBar.ViewMode = phase;
            SetActiveView(panel.GetSettings());
            Title = ProgramTitle + " - " + panel.GetDisplayName();
            Refresh();
            return true;
        }

        internal void CloseRoster()
        {
            CloseRoster(false);
        }

        /// <summary>
        /// Closes the roster shown; the start page comes back unless another roster is about to be
        /// opened in its place.
        /// </summary>
        internal void CloseRoster(bool openingAnother)
        {
            if (currentRosterPanel != null)
            {
                currentRosterPanel.ClearSelectionBoxes();
                currentRosterPanel = null;
            }
            menuStrip.RosterSettingsPanelVisible = SearchPhaseKind.Fourth;
            menuStrip.AllowSolutionExtract(false);
            toolBar.ViewMode = SearchPhaseKind.Fourth;
            if (!openingAnother)
            {
                openedFile = null;
                openedProblemFile = null;
                ShowStartPage();
                Refresh();
            }
        }

        internal async void Solve()
        {
            if (currentRosterPanel != null)
            {
                await currentRosterPanel.ReloadAsync();
            }
        }

        internal async Task SaveSolutionAsAsync()
        {
            if (currentRosterPanel != null)
            {
                await currentRosterPanel.ExportSolutionAsync();
            }
        }

        /// <summary>
        /// The edit buttons work on the roster grid, so they are enabled while its tab is shown.
        /// </summary>
        internal void UpdateDispatcher(bool rosterTabShown)
        {
            menuStrip.RosterVisible = rosterTabShown;
            toolBar.SetButtonsEnabled(rosterTabShown, rosterTabShown, rosterTabShown);
        }
    }
}
