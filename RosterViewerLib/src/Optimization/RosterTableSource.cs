/*
 * Holds a two-part table for the table control: one header row naming each column, and a body that
 * grows one row at a time. It serves cells, styles and row heights to the control. Content and
 * style travel together in each cell, and sorting reorders the body's row array in place.
 */
#nullable disable
namespace Optimization
{
    using System;
    using Rostering;
    using RosterViewerLib.SimpleFramework;
    using RosterViewerLib.SimpleFramework.Controls;
    using RosterViewerLib.SimpleFramework.Media;

    internal class RosterTableSource : TableDataSource
    {
        private readonly RowSet[] rows;
        private readonly ColumnSet columns;
        private readonly HeaderRowSet row1;
        private readonly ContentRowSet body;

        internal override RowSet[] RowSets => this.rows;

        internal override ColumnSet ColumnSet => this.columns;

        public RosterTableSource(TableColumn[] columns, double columnheaderheight, double rowheight)
        {
            this.columns = new ColumnSet(columns);
            this.row1 = new HeaderRowSet(this, columnheaderheight);
            this.body = new ContentRowSet(rowheight);
            // The header set comes first in RowSets, before the body.
            this.rows =
            [
                row1, body
            ];
        }


        /// <summary>
        /// Appends one content row.
        /// </summary>
        internal void AddRow(params ContentAndStyle[] cells)
        {
            body.AddRow(cells);
        }

        internal override void SortColumn(int col, TableColumn.SortOrder sortOrder)
        {
            // Sorts the body's row array in place by the chosen column; Ascending passes true to
            // ColumnComparer, and any other order passes false.
            var vals = body.employeeShiftTreeData;
            Array.Sort(vals, 0, body.employeeShiftTreeData.Length, new ColumnComparer(col, sortOrder == TableColumn.SortOrder.Ascending));
        }


        internal class HeaderRowSet : RowSet
        {
            private readonly RosterTableSource table;

            internal HeaderRowSet(RosterTableSource table, double columnheaderheight) : base(columnheaderheight)
            {
                this.table = table;
                this.TableHeight = columnheaderheight;
            }

            internal override int RowCount
            {
                // Always one header row, in which each cell shows its column's HeaderTitle.
                get { return 1; }
            }

            internal override CellContent GetCellContent(int rowindex, int colindex)
            {
                return new CellContent(CellContent.ContentType.Header, this.table.ColumnSet.Columns[colindex].HeaderTitle);
            }
        }

        internal class ContentRowSet : RowSet
        {
            internal ContentAndStyle[][] employeeShiftTreeData;
            private double[] rowheights;

            internal ContentRowSet(double rowheight) : base(rowheight)
            {
                this.employeeShiftTreeData = [];
                // RowCount is 0 at this point, so the body starts with a height of 0.
                this.TableHeight = rowheight * this.RowCount;
                this.rowheights = [];
            }

            internal override double GetRowHeight(int row)
            {
                // Heights are kept per row and SetRowHeight can change them, which is why
                // FixedRowHeight reports false.
                return this.rowheights[row];
            }

            internal override void SetRowHeight(int row, double height)
            {
                this.rowheights[row] = height;
            }


            internal override bool FixedRowHeight
            {
                get { return false; }
            }


            internal override int RowCount
            {
                get { return this.employeeShiftTreeData.Length; }
            }

            internal override CellContent GetCellContent(int rowindex, int colindex)
            {
                // A row or column index out of range, including a column past the end of a short
                // row, gives an empty text cell instead of throwing.
                if (rowindex >= 0 && rowindex < this.employeeShiftTreeData.Length && colindex >= 0)
                {
                    var row = this.employeeShiftTreeData[rowindex];
                    if (colindex < row.Length)
                    {
                        return row[colindex].Content;
                    }
                }
                return new CellContent(CellContent.ContentType.Text, "");
            }

            internal override CellStyle GetCellStyle(int rowindex, int colindex)
            {
                // Unlike GetCellContent, this indexes the arrays directly, so the row and column
                // must exist.
                return employeeShiftTreeData[rowindex][colindex].Style;
            }

            internal void AddRow(ContentAndStyle[] args)
            {
                // Each append copies both arrays one slot larger, so content and height stay at
                // the same index; the new row starts at DefaultRowHeight.
                Array.Resize(ref employeeShiftTreeData, employeeShiftTreeData.Length + 1);
                employeeShiftTreeData[employeeShiftTreeData.Length - 1] = args;

                Array.Resize(ref rowheights, rowheights.Length + 1);
                rowheights[rowheights.Length-1] = this.DefaultRowHeight;
                // TableHeight is the default height times the row count, for example 3 rows of 20
                // give 60, and does not include heights set later with SetRowHeight.
                TableHeight = DefaultRowHeight*RowCount;
            }
        }
    }
}
#nullable restore
