using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.SimpleFrameworkCore;
using RosterViewer.Tests.Viewer;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewer.Tests.MenuToolbar
{
    /// <summary>
    /// The test window, keeping what is put on the clipboard.
    /// </summary>
    internal class ClipboardWindow : TestWindow, IWindowInterface
    {
        internal object Clipboard;
        public new void ClipboardSetDataObject(object data, bool copy) => Clipboard = data;
        public new ClipboardDataObject ClipboardGetDataObject() => new ClipboardText { Text = Clipboard as string };
    }

    internal class ClipboardText : ClipboardDataObject
    {
        internal string Text;
        public override Task<bool> GetTextDataPresentAsync() => Task.FromResult(Text != null);
        public override Task<string> GetTextDataAsync() => Task.FromResult(Text);
    }

    /// <summary>
    /// The main window made and drawn as the program makes it, an AutoRoster solution (week of
    /// RosterFiles, Monday D wanted with weight 100, Tuesday D with 50) opened through it, and the
    /// mouse pressed and released where the user clicks.
    /// </summary>
    internal class MainWindowUnderMouse : IDisposable
    {
        private readonly string savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string savedDirectory = Directory.GetCurrentDirectory();
        internal readonly TestSurface Surface;
        internal readonly ClipboardWindow Clipboard = new ClipboardWindow();
        internal readonly RosterViewerWindow Window;

        internal MainWindowUnderMouse(bool darkBackground = false)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ViewerFiles.TempDir());
            Surface = new TestSurface();
            FrameworkInterfaces.WindowInterface = Clipboard;
            RosterViewerWindow.Settings = new ApplicationUserSettings();
            Theme.Current = new DefaultTheme(darkBackground);
            Window = new RosterViewerWindow();
            Window.Redraw(new SPoint(0, 0), Window.WindowSize);
        }

        public void Dispose()
        {
            SimpleContextMenu.Close();
            Directory.SetCurrentDirectory(savedDirectory);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        }

        internal async Task<GridBuilder> OpenAsync(string assignments, string contract = "<MaxTot value=\"5\" shift=\"$\" weight=\"10\"/>", string cover = AutoRoster.AutoRosterTab.Cover)
        {
            string dir = ViewerFiles.TempDir();
            ViewerFiles.Write(dir, "p.xml", RosterFiles.Problem(contract, cover));
            Assert.True(await Window.OpenFileAsync(ViewerFiles.Write(dir, "s.xml", RosterFiles.Solution(assignments)), null, SearchResultKindN.Default));
            return Window.currentRosterPanel.GetDocument().ActiveView;
        }

        /// <summary>
        /// Press and release at a point of the element (relative to where it is drawn).
        /// </summary>
        internal void Click(SimpleFrameworkElement element, double x, double y)
        {
            Surface.Input.Press(element.Container.X + x, element.Container.Y + y);
            Surface.Input.Release(element.Container.X + x, element.Container.Y + y);
        }

        internal void ClickCentre(SimpleFrameworkElement element) => Click(element, element.BoundingBox.X + element.BoundingBox.Width / 2, element.BoundingBox.Y + element.BoundingBox.Height / 2);

        /// <summary>
        /// Clicks the header cell of a column.
        /// </summary>
        internal void ClickHeader(ReadOnlyTable table, int column)
        {
            (double left, double right) = table.GetColumnContentBounds(column);
            Click(table.Header, (left + right) / 2, table.Header.Container.Height / 2);
        }

        /// <summary>
        /// The last window of a kind the main window shows, waited for while a job runs.
        /// </summary>
        internal async Task<T> Shown<T>() where T : SimpleFrameworkElement
        {
            for (int i = 0; i < 3000; i++)
            {
                T shown = Window.children.ToArray().OfType<T>().LastOrDefault();
                if (shown != null)
                {
                    return shown;
                }
                await Task.Delay(10);
            }
            throw new TimeoutException(typeof(T).Name);
        }

        internal static IEnumerable<SimpleFrameworkElement> All(SimpleFrameworkElement element) => element.children.SelectMany(All).Prepend(element);

        /// <summary>
        /// Clicks the item of the open menu whose header starts with the text.
        /// </summary>
        internal void ClickMenuItem(string header)
        {
            SimpleContextMenu menu = Window.children.OfType<SimpleContextMenu>().Last();
            List<SimpleMenuItem> shown = menu.Items.Where(i => i.IsVisible).ToList();
            int row = shown.IndexOf(shown.Single(i => i.Header?.StartsWith(header) == true));
            double x = menu.Container.X + menu.BoundingBox.X + 20;
            double y = Enumerable.Range(0, (int)(menu.Container.Y + menu.BoundingBox.Bottom)).First(y => menu.GetRowAt(new SPoint(x, y)) == row);
            Surface.Input.Press(x, y);
            Surface.Input.Release(x, y);
        }

        /// <summary>
        /// Clicks the button of a window that has the label (a dialog's OK).
        /// </summary>
        internal void ClickButton(SimpleFrameworkElement window, string label) => ClickCentre(All(window).OfType<SimpleButton>().Single(b => b.Label == label));

        /// <summary>
        /// A point near the top left corner of a grid cell, clear of its shift boxes, on the main window.
        /// </summary>
        internal static SPoint Cell(ActionQueue grid, int row, int column, double dx = 2, double dy = 2)
        {
            ITableLayout layout = grid.TableContext.TableLayout;
            return new SPoint(grid.Container.X + layout.GetRowTop(column) + dx, grid.Container.Y + layout.GetColumnX(row) + dy);
        }

        /// <summary>
        /// Drags over the cells of a row from the first column to the last.
        /// </summary>
        internal void Select(ActionQueue grid, int row, int first, int last)
        {
            SPoint from = Cell(grid, row, first), to = Cell(grid, row, last);
            Surface.Input.Drag(from.X, from.Y, to.X, to.Y);
            Surface.Input.Release(to.X, to.Y);
        }

        /// <summary>
        /// Right-clicks the cell, then clicks the item of its menu whose header starts with the text.
        /// </summary>
        internal void CellMenu(ActionQueue grid, int row, int column, string header)
        {
            SPoint cell = Cell(grid, row, column);
            Surface.Input.RightClick(cell.X, cell.Y);
            ClickMenuItem(header);
        }
    }

    [Collection("SimpleFramework")]
    public class MenuToolbarTests
    {
        // A cell of the employee summary clicked, then toolbar Copy: the cell is copied (Ctrl+C's job),
        // so the press on Copy reached the button and left the grid focused.
        [Fact]
        public async Task ToolbarCopyCopiesTheCellsSelectedInTheGrid()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            RowItem summary = (await main.OpenAsync("E1:0D|E2:1E")).EmployeeTable;
            (double left, double right) = summary.GetColumnContentBounds(0);

            main.Click(summary.Body, (left + right) / 2, summary.Body.GetYCoord(1) + 5);
            main.ClickCentre(main.Window.toolBar.Items[3]);

            Assert.Equal("E2", main.Clipboard.Clipboard);
        }

        // The dark background ticked in Options (the program makes the theme from it at start):
        // the start page, back after the menu bar's close button, lists the roster under the dark
        // theme's table header colour.
        [Fact]
        public async Task TheStartPageFollowsTheDarkBackgroundSetting()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse(true);
            await main.OpenAsync("E1:0D");

            main.ClickCentre(main.Window.menuStrip.Items[4]);

            ReadOnlyTable recent = MainWindowUnderMouse.All(main.Window).OfType<ReadOnlyTable>().Single();
            Assert.Equal(Theme.Current.TblHeaderBackgroundColor, ((SSolidColorBrush)recent.Header.BackgroundInternalBrush).Color);
        }

        // Solver > List Possible Improvements from the menu bar, then a click on the Penalty header
        // (ascending) and another (descending): the empty roster's improvements (Monday D -100 and
        // Tuesday D -50, each for E1 and E2, found best first) are listed by their penalty's text.
        [Fact]
        public async Task TheImprovementsListSortsOnAHeaderClick()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            await main.OpenAsync("");

            main.ClickCentre(main.Window.menuStrip.Items[1]);
            main.ClickMenuItem("List Possible Improvements");
            FindImprovementsWindow settings = await main.Shown<FindImprovementsWindow>();
            settings.MaxChangesBox.Text = "1";
            settings.Close(WindowResult.OK);
            ReadOnlyTable list = MainWindowUnderMouse.All(await main.Shown<AssignmentsWindow>()).OfType<ReadOnlyTable>().Single();
            string[] Penalties() => Enumerable.Range(0, list.tableDataSource.RowSets[1].RowCount).Select(r => list.tableDataSource.RowSets[1].GetCellContent(r, 3).ToString()).ToArray();
            Assert.Equal(new[] { "-100", "-100", "-50", "-50" }, Penalties());

            main.ClickHeader(list, 3);
            main.ClickHeader(list, 3);

            Assert.Equal(new[] { "-50", "-50", "-100", "-100" }, Penalties());
        }

        // The time limit (60) of the solve dialog (toolbar Solve menu) selected with the mouse, then
        // Cut from its right-click menu: the press inside the menu leaves the box its focus and selection.
        // Paste of an empty clipboard text replaces the selection with nothing.
        [Theory]
        [InlineData("Cut", null, "60")]
        [InlineData("Paste", "", "")]
        public async Task TextBoxCutFromItsContextMenuCutsTheSelection(string item, string clipboard, string copied)
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            main.Clipboard.Clipboard = clipboard;
            await main.OpenAsync("");
            main.ClickCentre(main.Window.toolBar.Items[11]);
            main.ClickMenuItem("Solve");
            SimpleTextBox box = (await main.Shown<SolverSettingsWindow>()).TimeLimitTextBox;

            double left = box.Container.X + box.BoundingBox.X, right = left + box.BoundingBox.Width, y = box.Container.Y + box.BoundingBox.Y + box.BoundingBox.Height / 2;

            main.Surface.Input.Drag(right - 2, y, left + 2, y);
            main.Surface.Input.Release(left + 2, y);
            main.Surface.Input.RightClick(right - 6, y);
            main.ClickMenuItem(item);

            Assert.Equal(copied, main.Clipboard.Clipboard);
            Assert.Equal("", box.Text);
        }

        // Toolbar Reload opens the files of the roster shown again (a new panel with the solution's
        // shift, listed once among the recent rosters); after the menu bar's close button it opens
        // nothing and the start page stays.
        [Fact]
        public async Task ToolbarReloadOpensTheRosterShownAgainAndNothingAfterClose()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            await main.OpenAsync("E1:0D");
            RosterTabBase shown = main.Window.currentRosterPanel;

            main.ClickCentre(main.Window.toolBar.Items[0]);
            for (int i = 0; i < 300 && main.Window.currentRosterPanel == shown; i++)
            {
                await Task.Delay(10);
            }

            Assert.NotSame(shown, main.Window.currentRosterPanel);
            Assert.Equal("D------", RosterFiles.Shifts(((Scheduler)main.Window.currentRosterPanel.GetDocument().ActiveView.RosterBody).GetRoster(), "E1"));
            Assert.Single(RosterViewerWindow.Settings.RecentRosters);

            main.ClickCentre(main.Window.menuStrip.Items[4]);
            main.ClickCentre(main.Window.toolBar.Items[0]);
            await Task.Delay(500);

            Assert.Null(main.Window.currentRosterPanel);
        }
    }
}
