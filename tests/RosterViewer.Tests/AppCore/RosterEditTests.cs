using System.Threading.Tasks;
using App.Solver.Dialogs;
using CoverGrid;
using Rostering;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.MenuToolbar;
using Xunit;

namespace RosterViewer.Tests.AppCore
{
    /// <summary>
    /// Edits of an open AutoRoster roster through the cell menu of its roster grid (E1 in row 0).
    /// </summary>
    [Collection("SimpleFramework")]
    public class RosterEditTests
    {
        [Fact]
        public async Task OffUnassignsTheSelection()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            ActionQueue grid = (await main.OpenAsync("E1:0D 1D 2E")).RosterBody;
            Roster roster = ((Scheduler)grid).GetRoster();

            main.Select(grid, 0, 1, 2);
            main.CellMenu(grid, 0, 1, "Off");

            Assert.Equal("D------", RosterFiles.Shifts(roster, "E1"));
        }

        /// <summary>
        /// A frozen day keeps its shift when shifts are set on the selection and when the roster is
        /// cleared; unfrozen, it is cleared like the others.
        /// </summary>
        [Fact]
        public async Task FrozenDaysKeepTheirShifts()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            ActionQueue grid = (await main.OpenAsync("E1:0D 1D|E2:0E")).RosterBody;
            Roster roster = ((Scheduler)grid).GetRoster();
            main.Select(grid, 0, 1, 1);
            main.CellMenu(grid, 0, 1, "Freeze");

            main.Select(grid, 0, 0, 2);
            main.CellMenu(grid, 0, 0, "E");
            Assert.Equal("EDE----", RosterFiles.Shifts(roster, "E1"));

            main.Select(grid, 0, 0, 2);
            main.CellMenu(grid, 0, 0, "Unassign all");
            Assert.Equal("-D-----", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E2"));

            main.Select(grid, 0, 1, 1);
            main.CellMenu(grid, 0, 1, "Unfreeze");
            main.Select(grid, 0, 1, 1);
            main.CellMenu(grid, 0, 1, "Unassign all");
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E1"));
        }
    }
}
