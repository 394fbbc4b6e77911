using System.Linq;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;
using Rostering;
using RosterViewer.Tests.Constraints;
using RosterViewer.Tests.SimpleFrameworkCore;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using Xunit;

namespace RosterViewer.Tests.AppCore
{
    /// <summary>
    /// Edits of an open AutoRoster roster through its roster table (an ActionQueue) and the table's
    /// menu entries, as the roster panel's context menu makes them.
    /// </summary>
    [Collection("SimpleFramework")]
    public class RosterEditTests
    {
        private readonly TestSurface surface = new TestSurface();

        private const string Contract = "<MaxTot value=\"5\" shift=\"$\" weight=\"10\"/>";

        /// <summary>
        /// Opens the roster in a panel as the loader does and returns the panel's roster table.
        /// </summary>
        private static (Scheduler table, Roster roster) Open(string assignments)
        {
            Roster roster = RosterFiles.Schedule(RosterFiles.Problem(Contract), assignments);
            RosterViewerWindow window = new RosterViewerWindow();
            SolutionComparer panel = new SolutionComparer(window, new SearchSpaceItem(roster), SearchModeKind.Primary);
            return ((Scheduler)panel.GetDocument().ActiveView.GetPane, roster);
        }

        /// <summary>
        /// Selects days first..last of the employee shown in row.
        /// </summary>
        private static void Select(Scheduler table, int row, int first, int last)
        {
            TableSelectionBox box = new TableSelectionBox(default(SRect), default(SRect), first, last, 0, table);
            box.Rows.Add(row);
            SelectionBoxManager.Current.ShowSelectionBox(box);
        }

        private static int RowOf(Scheduler table, string employeeId)
        {
            ITableLayout layout = table.TableContext.GetMetrics;
            return layout.GetRows().Cast<EmployeeRow>().First(r => r.employee.Person.Id == employeeId).Index;
        }

        [Fact]
        public void OffUnassignsTheSelection()
        {
            (Scheduler table, Roster roster) = Open("E1:0D 1D 2E");
            Select(table, RowOf(table, "E1"), 1, 2);

            new ShiftMenuItem(table, null).OnClick(0);

            Assert.Equal("D------", RosterFiles.Shifts(roster, "E1"));
        }

        /// <summary>
        /// A frozen day keeps its shift when shifts are set on the selection and when the roster is
        /// cleared; unfrozen, it is cleared like the others.
        /// </summary>
        [Fact]
        public void FrozenDaysKeepTheirShifts()
        {
            (Scheduler table, Roster roster) = Open("E1:0D 1D|E2:0E");
            int row = RowOf(table, "E1");
            Select(table, row, 1, 1);
            new FreezeMenuItem(table).OnClick(0);

            Select(table, row, 0, 2);
            new ShiftMenuItem(table, roster.problem.FindShiftType("E")).OnClick(0);
            Assert.Equal("EDE----", RosterFiles.Shifts(roster, "E1"));

            new ClearRosterMenuItem(table).OnClick(0);
            Assert.Equal("-D-----", RosterFiles.Shifts(roster, "E1"));
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E2"));

            Select(table, row, 1, 1);
            new UnfreezeMenuItem(table).OnClick(0);
            new ClearRosterMenuItem(table).OnClick(0);
            Assert.Equal("-------", RosterFiles.Shifts(roster, "E1"));
        }
    }
}
