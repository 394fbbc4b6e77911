/*
 * Builds and drives the roster window's toolbar: a reload button, cut/copy/paste buttons, three
 * view-switching buttons, and a solve control that is either a plain button or a drop-down menu.
 * The constructor creates every item and adds it to Items in display order. It leaves the
 * clipboard buttons disabled and the view buttons and solve controls hidden or disabled. After
 * that, callers set the state: ViewMode picks the solve control and calls ApplyViewMode to show
 * and relabel the view buttons, SetButtonsEnabled toggles the clipboard buttons, and SetCheckedTab
 * marks the active view. Click handlers forward to the owning window and its current roster panel.
 */
using System;
using System.Collections.Generic;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;

namespace CoverGrid
{
    internal class RosterToolBar : ToolBarBase
    {
        private ToolBarButton reloadButton;

        private ToolBarSeparator editSeparator;

        private ToolBarButton cutButton;

        private ToolBarButton copyButton;

        private ToolBarButton pasteButton;

        private ToolBarSeparator viewSeparator;

        private ToolBarButton activitiesButton;

        private ToolBarButton timesButton;

        private ToolBarButton shiftTypesButton;

        private ToolBarSeparator solveSeparator;

        private ToolBarButton solveButton;

        private ToolBarMenuButton solveMenuButton;

        private bool isBusy;

        /// <summary>
        /// Starts at Fourth, so assigning Fourth to ViewMode before any other value returns early
        /// without calling ApplyViewMode, and the constructor's hidden and disabled setup stays in
        /// force.
        /// </summary>
        private SearchPhaseKind viewMode = SearchPhaseKind.Fourth;

        private RosterViewerWindow window;

        /// <summary>
        /// Icon buttons get 2-unit side padding and text buttons get 4. Each item's place on the
        /// bar follows the order of the Items.Add calls, and separators split the reload,
        /// clipboard, view and solve groups.
        /// </summary>
        internal RosterToolBar(RosterViewerWindow c)
        {
            this.window = c;
            double iconLeftPadding = 2.0;
            double iconRightPadding = 2.0;
            this.reloadButton = new ToolBarButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            this.reloadButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.OnReloadClick);
            // Every icon comes from the window's static imageProvider, so the window's provider
            // must exist before a toolbar is built.
            this.reloadButton.Image = RosterViewerWindow.imageProvider.ReloadIcon();
            this.Items.Add(this.reloadButton);
            this.editSeparator = new ToolBarSeparator(this);
            this.Items.Add(this.editSeparator);
            this.cutButton = new ToolBarButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            // The clipboard buttons hold no target of their own; each click goes to
            // SimpleInputManager, which applies it to whatever it currently routes input to.
            this.cutButton.Click += (sender, args) => SimpleInputManager.Cut();
            this.cutButton.Image = RosterViewerWindow.imageProvider.CutIcon();
            this.Items.Add(this.cutButton);
            this.copyButton = new ToolBarButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            this.copyButton.Click += (sender, args) => SimpleInputManager.Copy();
            this.copyButton.Image = RosterViewerWindow.imageProvider.CopyIcon();
            this.Items.Add(this.copyButton);
            this.pasteButton = new ToolBarButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            this.pasteButton.Click += (sender, args) => SimpleInputManager.Paste();
            this.pasteButton.Image = RosterViewerWindow.imageProvider.PasteIcon();
            this.Items.Add(this.pasteButton);
            this.viewSeparator = new ToolBarSeparator(this);
            this.Items.Add(this.viewSeparator);
            double labelLeftPadding = 4.0;
            double labelRightPadding = 4.0;
            // The "Tasks" label set here is replaced by "Activities" the first time ApplyViewMode
            // runs.
            this.activitiesButton = new ToolBarButton(this)
            {
                Label = "Tasks",
                LeftPadding = labelLeftPadding,
                RightPadding = labelRightPadding
            };
            this.activitiesButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.OnActivitiesClick);
            this.Items.Add(this.activitiesButton);
            this.timesButton = new ToolBarButton(this)
            {
                Label = "Times",
                LeftPadding = labelLeftPadding,
                RightPadding = labelRightPadding
            };
            this.timesButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.OnTimesClick);
            this.Items.Add(this.timesButton);
            this.shiftTypesButton = new ToolBarButton(this)
            {
                Label = "Shift Types",
                LeftPadding = labelLeftPadding,
                RightPadding = labelRightPadding
            };
            this.shiftTypesButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.OnShiftTypesClick);
            this.Items.Add(this.shiftTypesButton);
            this.solveSeparator = new ToolBarSeparator(this);
            this.Items.Add(this.solveSeparator);
            this.solveButton = new ToolBarButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            this.solveButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.OnSolveClick);
            this.solveButton.Image = RosterViewerWindow.imageProvider.SolveIcon();
            this.Items.Add(this.solveButton);
            // The menu button uses the same solve icon as the plain button. Its drop-down offers
            // Solve, List Possible Improvements and Lower Bound, and each item is wired to its own
            // handler below.
            this.solveMenuButton = new ToolBarMenuButton(this)
            {
                LeftPadding = iconLeftPadding,
                RightPadding = iconRightPadding
            };
            this.solveMenuButton.Click += new EventHandler<SimpleRoutedEventArgs>(this.MenuItem_Click);
            this.solveMenuButton.Image = RosterViewerWindow.imageProvider.SolveIcon();
            this.solveMenuButton.ShowMenuDropDownArrow = true;
            List<SimpleMenuItem> menuItems = new List<SimpleMenuItem>();
            SimpleMenuItem solveItem = new SimpleMenuItem();
            solveItem.Header = "Solve";
            solveItem.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnSolveMenuClick);
            menuItems.Add(solveItem);
            SimpleMenuItem improvementsItem = new SimpleMenuItem();
            improvementsItem.Header = "List Possible Improvements";
            improvementsItem.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnListImprovementsMenuClick);
            menuItems.Add(improvementsItem);
            SimpleMenuItem lowerBoundItem = new SimpleMenuItem();
            lowerBoundItem.Header = "Lower Bound";
            lowerBoundItem.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnLowerBoundMenuClick);
            menuItems.Add(lowerBoundItem);
            // The list is handed to the menu button's items field whole, so the drop-down shows
            // entries in the order they were added.
            this.solveMenuButton.items = menuItems;
            this.Items.Add(this.solveMenuButton);
            // Chained assignments: all three clipboard buttons start disabled and stay so until
            // SetButtonsEnabled is called.
            this.cutButton.IsEnabled = (this.copyButton.IsEnabled = (this.pasteButton.IsEnabled = false));
            // The view separator and the three view buttons stay hidden until ApplyViewMode shows
            // them for the Second or Third mode.
            this.viewSeparator.IsVisible = (this.activitiesButton.IsVisible = (this.timesButton.IsVisible = (this.shiftTypesButton.IsVisible = false)));
            this.solveButton.IsEnabled = false;
            this.solveMenuButton.IsEnabled = false;
            // Both solve controls start disabled and the menu variant hidden, so the plain solve
            // button is visible but cannot be clicked until ViewMode changes.
            this.solveMenuButton.IsVisible = false;
        }

        /// <summary>
        /// Clears all three checks, then checks the button that matches the scope: Three checks
        /// activities, Two checks times, One checks shift types. Any other scope, such as Zero,
        /// leaves none checked. Refresh then redraws the bar so the change shows.
        /// </summary>
        internal void SetCheckedTab(SearchScopeKind c)
        {
            this.activitiesButton.IsChecked = (this.timesButton.IsChecked = (this.shiftTypesButton.IsChecked = false));
            if (c == SearchScopeKind.Three)
            {
                this.activitiesButton.IsChecked = true;
            }
            else if (c == SearchScopeKind.Two)
            {
                this.timesButton.IsChecked = true;
            }
            else if (c == SearchScopeKind.One)
            {
                this.shiftTypesButton.IsChecked = true;
            }
            this.Refresh();
        }

        /// <summary>
        /// Switches the current roster panel's document to the scope, then selects that panel's
        /// body tab. It relies on window.currentRosterPanel being set.
        /// </summary>
        private void ShowScope(SearchScopeKind c)
        {
            this.window.currentRosterPanel.GetDocument().ShowTab(c);
            this.window.currentRosterPanel.SelectBodyTab();
        }

        /// <summary>
        /// Assigning the current value does nothing. A new mode first runs ApplyViewMode, then
        /// picks the solve control. First shows the enabled menu button and hides the plain one.
        /// Every other mode shows the plain button, enabled only for Second and Third, so Fourth
        /// shows it disabled.
        /// </summary>
        internal SearchPhaseKind ViewMode
        {
            get
            {
                return this.viewMode;
            }
            set
            {
                if (this.viewMode == value)
                {
                    return;
                }
                this.viewMode = value;
                this.ApplyViewMode(this.viewMode);
                switch (this.viewMode)
                {
                    case SearchPhaseKind.First:
                        this.solveMenuButton.IsVisible = true;
                        this.solveButton.IsVisible = false;
                        break;
                    default:
                        this.solveMenuButton.IsVisible = false;
                        this.solveButton.IsVisible = true;
                        break;
                }
                this.solveMenuButton.IsEnabled = (this.viewMode == SearchPhaseKind.First);
                this.solveButton.IsEnabled = (this.viewMode == SearchPhaseKind.Second || this.viewMode == SearchPhaseKind.Third);
            }
        }

        /// <summary>
        /// Only stores the flag; setting it changes no button on this bar.
        /// </summary>
        internal bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                if (this.isBusy == value)
                {
                    return;
                }
                this.isBusy = value;
            }
        }

        /// <summary>
        /// The three arguments map in order to the enabled state of cut, copy and paste.
        /// </summary>
        internal void SetButtonsEnabled(bool c, bool f, bool g)
        {
            this.cutButton.IsEnabled = c;
            this.copyButton.IsEnabled = f;
            this.pasteButton.IsEnabled = g;
        }

        /// <summary>
        /// The view buttons and their separator are visible only for Second and Third, and Third
        /// then hides the activities button again. First and Second use the labels Activities,
        /// Times and Shift Types. Third, Fourth and any other value rename the last two to Tasks
        /// View and Shifts View. Example: Third shows only times as "Tasks View" and shift types as
        /// "Shifts View".
        /// </summary>
        internal void ApplyViewMode(SearchPhaseKind c)
        {
            bool showViews = c == SearchPhaseKind.Second || c == SearchPhaseKind.Third;
            ToolBarButton activities = this.activitiesButton;
            ToolBarButton times = this.timesButton;
            bool visible;
            this.shiftTypesButton.IsVisible = (visible = (this.viewSeparator.IsVisible = showViews));
            times.IsVisible = visible;
            activities.IsVisible = visible;
            if (c == SearchPhaseKind.Third)
            {
                this.activitiesButton.IsVisible = false;
            }
            if (c == SearchPhaseKind.Second || c == SearchPhaseKind.First)
            {
                this.activitiesButton.Label = "Activities";
                this.timesButton.Label = "Times";
                this.shiftTypesButton.Label = "Shift Types";
                return;
            }
            this.activitiesButton.Label = "Activities";
            this.timesButton.Label = "Tasks View";
            this.shiftTypesButton.Label = "Shifts View";
        }

        /// <summary>
        /// Because this is async void, an exception from ReloadAsync is raised on the synchronization context
        /// rather than returned to the caller.
        /// </summary>
        private async void OnReloadClick(object c, SimpleRoutedEventArgs f)
        {
            await this.window.ReloadAsync();
        }

        /// <summary>
        /// Each view handler checks its own button before showing the scope, so the bar and the
        /// panel agree on the active tab.
        /// </summary>
        private void OnActivitiesClick(object c, SimpleRoutedEventArgs f)
        {
            SearchScopeKind scope = SearchScopeKind.Three;
            this.SetCheckedTab(scope);
            this.ShowScope(scope);
        }

        private void OnTimesClick(object c, SimpleRoutedEventArgs f)
        {
            SearchScopeKind scope = SearchScopeKind.Two;
            this.SetCheckedTab(scope);
            this.ShowScope(scope);
        }

        private void OnShiftTypesClick(object c, SimpleRoutedEventArgs f)
        {
            SearchScopeKind scope = SearchScopeKind.One;
            this.SetCheckedTab(scope);
            this.ShowScope(scope);
        }

        /// <summary>
        /// Solves directly; the drop-down's Solve item calls the same window.Solve after closing
        /// the menu.
        /// </summary>
        private void OnSolveClick(object c, SimpleRoutedEventArgs f)
        {
            this.window.Solve();
        }

        /// <summary>
        /// Closes the drop-down first, then acts only when the current panel is a SolutionComparer;
        /// otherwise the click does nothing. Because this is async void, a failure from
        /// FindImprovementsAsync surfaces on the synchronization context.
        /// </summary>
        private async void OnListImprovementsMenuClick(object c, MenuItemClickedEventArgs f)
        {
            SimpleContextMenu.Close();
            if (this.window.currentRosterPanel != null)
            {
                SolutionComparer comparer = this.window.currentRosterPanel as SolutionComparer;
                if (comparer != null)
                {
                    await comparer.FindImprovementsAsync();
                }
            }
        }

        private void OnSolveMenuClick(object c, MenuItemClickedEventArgs f)
        {
            SimpleContextMenu.Close();
            this.window.Solve();
        }

        /// <summary>
        /// Uses the same guard as the improvements item, but runs column generation on the comparer
        /// instead.
        /// </summary>
        private async void OnLowerBoundMenuClick(object c, MenuItemClickedEventArgs f)
        {
            SimpleContextMenu.Close();
            if (this.window.currentRosterPanel != null)
            {
                SolutionComparer comparer = this.window.currentRosterPanel as SolutionComparer;
                if (comparer != null)
                {
                    await comparer.RunColumnGenerationAsync();
                }
            }
        }
    }
}
