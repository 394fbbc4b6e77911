/*
 * Base for a panel host that lays out a three-row grid: the active view on top, a splitter in the
 * middle, and a constraints browser below whose height is kept in settings. Subclasses supply the
 * default tab, the view for each tab, the model and the window. InitializeLayout must run first,
 * because it creates the grid, checks the toolbar tab and builds the first view. ShowTab rebuilds
 * the whole grid whenever the tab changes. Deactivate saves the layout and the bottom row height,
 * then calls OnClose.
 */
using System;
using ConstraintsBrowser;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    internal abstract class IHost
    {
        protected abstract void OnClose();

        protected abstract void OnViewLoaded();

        internal SimpleFrameworkElement Content
        {
            get
            {
                return this.grid;
            }
        }

        protected void InitializeLayout()
        {
            this.grid = new SimpleGrid(1, 3);
            SearchScopeKind defaultTab = this.GetDefaultTab();
            this.Window.toolBar.SetCheckedTab(defaultTab);
            this.SwitchToTab(defaultTab);
        }

        /// <summary>
        /// Does nothing when tab equals CurrentTab. Otherwise it saves the old view's layout,
        /// clears the grid and copies the old view's grid-line setting. It then builds a new
        /// ConstraintsBrowserPanel and border each time, so panel state does not carry across tabs.
        /// OnViewLoaded runs after DataPanel exists but before the new view is created, so it sees
        /// the new panel together with the old ActiveView.
        /// </summary>
        internal void ShowTab(SearchScopeKind tab)
        {
            if (this.CurrentTab != tab)
            {
                GridBuilder activeView = this.ActiveView;
                if (activeView != null)
                {
                    activeView.SaveLayout();
                }
                this.grid.RemoveAllContent();
                GridBuilder previousView = this.ActiveView;
                this.grid.ShowGridLines = (previousView != null && previousView.ShowGridLines);
                this.grid.SetColWidth(0, 0.0, new SimpleGridLength(1.0, SimpleGridUnitType.Star));
                // Row 0 fills the remaining space with a minimum of 120. Row 1 is fixed at the
                // splitter thickness. Row 2 starts at the saved constraint grid height with a
                // minimum of 20.
                this.grid.SetRowHeight(0, 120.0, new SimpleGridLength(1.0, SimpleGridUnitType.Star));
                this.grid.SetRowHeight(1, 0.0, new SimpleGridLength(Theme.Current.GridSplitterThickness));
                this.grid.SetRowHeight(2, 20.0, new SimpleGridLength(RosterViewerWindow.Settings.EmployeeConstraintGridHeight));
                this.DataPanel = new ConstraintsBrowserPanel();
                this.DataPanel.employeeSelector.Items.Clear();
                this.border = new SimpleBorder
                {
                    Child = this.DataPanel.ConstraintGridView,
                    Thickness = this.borderThickness
                };
                this.OnViewLoaded();
                HorizontalGridSplitter splitter = new HorizontalGridSplitter(Theme.Current.GridSplitterBrush, Theme.Current.GridSplitterThickness);
                this.grid.SetCellContent(0, 1, splitter);
                this.grid.SetCellContent(0, 2, this.border);
                this.ActiveView = this.CreateView(tab);
                this.grid.SetCellContent(0, 0, this.ActiveView.GetGrid);
                this.CurrentTab = tab;
                this.grid.Refresh();
            }
        }

        internal void OnShown()
        {
        }

        /// <summary>
        /// Reads ActiveView, so it only works after a tab has been shown.
        /// </summary>
        internal int GetItemCount()
        {
            return this.ActiveView.GetOffset();
        }

        internal void RefreshContent()
        {
            this.ActiveView.RedrawAll();
            this.Window.SetActiveView(this.Model);
            this.Window.MainPanel.Refresh();
            this.DataPanel.Refresh();
        }

        internal void ReloadModel()
        {
            this.Model.Reset();
        }

        internal void RestoreTab()
        {
            this.SwitchToTab(this.CurrentTab);
        }

        /// <summary>
        /// Resetting CurrentTab to Zero makes ShowTab rebuild even when tab is the one already
        /// shown, as long as tab is not Zero itself.
        /// </summary>
        internal void SwitchToTab(SearchScopeKind tab)
        {
            this.CurrentTab = SearchScopeKind.Zero;
            this.ShowTab(tab);
        }

        internal void Deactivate()
        {
            GridBuilder activeView = this.ActiveView;
            if (activeView != null)
            {
                activeView.SaveLayout();
            }
            if (this.grid != null)
            {
                // Clamped to at least 20, matching row 2's minimum, so a collapsed row is never
                // saved smaller than that.
                RosterViewerWindow.Settings.EmployeeConstraintGridHeight = Math.Max(20.0, this.grid.GetRowHeight(2));
            }
            this.OnClose();
        }

        internal virtual void OnNotified(ICommand command)
        {
        }

        internal abstract SearchScopeKind GetDefaultTab();

        internal abstract GridBuilder CreateView(SearchScopeKind tab);

        internal abstract IRosterProgress Model { get; }

        internal abstract RosterViewerWindow Window { get; }

        internal GridBuilder ActiveView;

        internal SearchScopeKind CurrentTab;

        internal ConstraintsBrowserPanel DataPanel;

        private SimpleGrid grid;

        private SimpleBorder border;

        private double borderThickness = 1.0;
    }
}
