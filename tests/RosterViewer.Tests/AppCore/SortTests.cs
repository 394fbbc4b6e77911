using System.Linq;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using Optimization;
using Rostering;
using RosterViewer.Tests.MenuToolbar;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewer.Tests.AppCore
{
    [Collection("SimpleFramework")]
    public class SortTests
    {
        /// <summary>
        /// The shift codes drawn in the first row of the roster grid, day by day ("-" for none).
        /// </summary>
        private static string FirstRowDrawn(GridBuilder view)
        {
            ITableLayout layout = view.TableLayout;
            return string.Concat(Enumerable.Range(0, 7).Select(day =>
            {
                Tile tile = view.RosterBody.GetTile(new SPoint(layout.GetRowTop(day) + layout.RowHeight / 2, view.RosterBody.GetYCoord(0) + layout.ColumnWidth / 2));
                SplitCell cell = tile.Visuals.OfType<SplitCell>().FirstOrDefault(c => c.RowIndex == 0 && c.ColumnIndex == day);
                return cell == null ? "-" : ((ShiftType)cell.Content).Code;
            }));
        }

        // The employee summary sorted by its first column, descending (two header clicks): E2 comes
        // first and the grid's first row shows E2's shifts.
        [Fact]
        public async Task SortingTheSummaryRedrawsTheGridInTheNewOrder()
        {
            using MainWindowUnderMouse main = new MainWindowUnderMouse();
            GridBuilder view = await main.OpenAsync("E1:0D|E2:1E");
            Assert.Equal("D------", FirstRowDrawn(view));

            main.ClickHeader(view.EmployeeTable, 0);
            main.ClickHeader(view.EmployeeTable, 0);

            Assert.Equal("E2", view.EmployeeTable.tableDataSource.RowSets[1].GetCellContent(0, 0).ToString());
            Assert.Equal("-E-----", FirstRowDrawn(view));
        }
    }
}
