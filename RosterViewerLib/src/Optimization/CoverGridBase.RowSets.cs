/*
 * Supplies two row sets for CoverGridBase. DayRowSet is a single header row titled from the
 * owner's columns. TileRowSet has one text row per entry of the owner's values, with each cell
 * showing its value's ToString and styled by the owner.
 */
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    internal abstract partial class CoverGridBase : TableDataSource
    {
        internal partial class DayRowSet : RowSet
        {
            internal override int RowCount => 1;

            internal DayRowSet(CoverGridBase owner, double rowHeight) : base(rowHeight)
            {
                this.owner = owner;
                TableHeight = rowHeight * RowCount;
            }

            internal override CellContent GetCellContent(int row, int column)
            {
                return new CellContent(CellContent.ContentType.Header, owner.ColumnSet.Columns[column].HeaderTitle);
            }
        }

        internal partial class TileRowSet : RowSet
        {
            internal TileRowSet(CoverGridBase owner, double rowHeight) : base(rowHeight)
            {
                // owner must be set before TableHeight, since RowCount reads owner.values. The
                // height is fixed here, while RowCount reads values on every call.
                this.owner = owner;
                TableHeight = rowHeight * RowCount;
            }

            internal override int RowCount => owner.values.Length;

            internal override CellContent GetCellContent(int row, int column)
            {
                // Out-of-range rows, and columns past the end of a short row, give empty text
                // instead of throwing.
                if (row >= 0 && column >= 0 && row < owner.values.Length)
                {
                    var values = owner.values[row];
                    if (column < values.Length)
                    {
                        return new CellContent(CellContent.ContentType.Text, values[column].ToString());
                    }
                }
                return new CellContent(CellContent.ContentType.Text, "");
            }

            internal override CellStyle GetCellStyle(int row, int column)
            {
                return owner.GetCellStyle(row, column);
            }
        }
    }
}
