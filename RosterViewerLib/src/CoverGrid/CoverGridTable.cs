/*
 * Builds the cover grid table for the shift solver day panel, holding a single summary row. The
 * constructor fills the row values from the panel's schedule first. It then builds the columns
 * from the saved settings and creates a day row set and a tile row set sized from the panel's
 * table layout. The hour total in that row is an object whose ToString sums the required staff
 * hours, so the sum is recomputed whenever the cell text is read.
 */
using App.Solver.Dialogs;
using ShiftSolver;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;

namespace CoverGrid
{
    internal class CoverGridTable : CoverGridBase
    {
        /// <summary>
        /// Column order handed back to the base class. It starts as a single entry and is replaced
        /// as a whole by SetColumnOrder.
        /// </summary>
        private int[] columnSpans;
        private readonly int totalColumnIndex;
        private readonly ShiftSolverDayPanel owner;
        private readonly RowSet[] rowSets;

        internal override int[] GetColumnOrder() => columnSpans;

        internal override void SetColumnOrder(int[] spans)
        {
            columnSpans = spans;
        }

        internal override RowSet[] RowSets => rowSets;

        internal CoverGridTable(ShiftSolverDayPanel owner)
        {
            columnSpans = new int[] { 2 };
            // GetValue reads this column, which BuildRows fills with an int.
            totalColumnIndex = 3;
            this.owner = owner;
            // BuildRows reads the schedule through the owner, so the owner's header layout must be
            // available before construction.
            BuildRows();
            InitializeColumns();
            rowSets = new RowSet[2] { new DayRowSet(this, owner.TableLayout.TopMargin), new TileRowSet(this, owner.TableLayout.RowHeight) };
        }

        internal void InitializeColumns()
        {
            columns = GridBuilder.BuildColumnSet(RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
        }

        protected override int GetValueColumn()
        {
            return totalColumnIndex;
        }

        internal override int GetValue(int rowIndex)
        {
            // Casts the fourth cell to int. For the summary row built here that value is 0.
            return (int)values[rowIndex][GetValueColumn()];
        }

        internal void BuildRows()
        {
            var dataSet = owner.GetHeaderLayout().GetSchedule();

            // A single summary row: label, empty second column, hour total, then the cell index 0
            // read by GetValue.
            values = new object[][] {
                new object[] { "All", "", new HourTotal(dataSet.hourSets), 0 }
            };

            // One style slot for the one row; its inner array is left null.
            cellStyles = new CellStyle[1][];
        }

        internal override void ConfigureTable(CellSource grid)
        {
            GridBuilder.ShowColumnPicker(grid, RosterViewerWindow.Settings.ShiftSolverCoverGridColumns);
        }

        /// <summary>
        /// Holds the schedule's hour set array and defers the sum until the cell is displayed.
        /// </summary>
        private class HourTotal
        {
            private readonly HourSet[] hourSets;

            internal HourTotal(HourSet[] hourSets)
            {
                this.hourSets = hourSets;
            }

            public override string ToString()
            {
                // Null day arrays are skipped. For example, ReqStaff of [1, 2], null and [3] adds
                // up to 6 before formatting.
                double total = 0;
                foreach (HourSet hourSet in hourSets)
                {
                    for (int j = 0; j < hourSet.ReqStaff.Length; j++)
                    {
                        double[] hours = hourSet.ReqStaff[j];
                        if (hours != null)
                        {
                            for (int k = 0; k < hours.Length; k++)
                            {
                                total += hours[k];
                            }
                        }
                    }
                }
                return RosterViewerWindow.FormatNumber(total);
            }
        }
    }
}
