using System;
using RosterViewerLib.SimpleFramework.Controls;
using System.Collections;
using System.Collections.Generic;
using App.Solver.Dialogs;

namespace Optimization {

    // An abstract base class for a sortable table data source.
    // * The method 'SortColumn' is implemented here in a generic fashion appropriate
    //   to any such data source.
    // * Each row of 'rowArray' holds its RowObject in its last cell.
    internal abstract class SortableTableSource : TableDataSource {
        // The foundation of the data source - the actual data, organised as 'rows of cells'
        protected object[][] rowArray;
        protected ColumnSet columns;

        internal abstract void ApplyRow(RowItem aRowItem);

        // Returns the rows that the data source represents.
        protected abstract ITableLayout CreateRows();

        internal override ColumnSet ColumnSet => this.columns;

        // One header row of the column titles.
        internal class HeadRowSet : RowSet {
            private readonly SortableTableSource source;

            internal HeadRowSet(SortableTableSource source, double rowHeight) : base(rowHeight) {
                this.source = source;
                this.TableHeight = rowHeight;
            }

            internal override int RowCount => 1;

            internal override CellContent GetCellContent(int row, int column) {
                return new CellContent(CellContent.ContentType.Header, this.source.ColumnSet.Columns[column].HeaderTitle);
            }
        }

        // The rows of 'rowArray', each cell shown as its text at drawing time.
        internal class BodyRowSet : RowSet {
            private readonly SortableTableSource source;

            internal BodyRowSet(SortableTableSource source, double rowHeight) : base(rowHeight) {
                this.source = source;
                this.TableHeight = rowHeight * this.RowCount;
            }

            internal override int RowCount => this.source.rowArray.Length;

            internal override CellContent GetCellContent(int row, int column) {
                object cell = this.source.rowArray[row][column];
                return new CellContent(CellContent.ContentType.Text, cell == null ? "" : cell.ToString());
            }
        }

        internal override void SortColumn(int aColNumber, TableColumn.SortOrder aSortOrder) {
            Array.Sort(this.rowArray, 0, this.rowArray.Length - 1, new ColumnComparer(aColNumber, aSortOrder == TableColumn.SortOrder.Ascending));
            ITableLayout layout = this.CreateRows();
            for (int i = 0; i < layout.GetRows().Length; i++) {
                object[] objArray = this.rowArray[i];
                RowObject rowObject = (RowObject)objArray[-1 + (int)objArray.Length];
                layout.GetRows()[i] = rowObject;
                rowObject.Index = i;
            }
        }
    }

    // A comparer to allow a sort on a 2-D array by the text of one column
    public class ColumnComparer : IComparer<object[]> {
        private int columnIndex;

        private bool isAscending;

        public ColumnComparer(int aColumnIndex, bool aIsAscending) {
            this.columnIndex = aColumnIndex;
            this.isAscending = aIsAscending;
        }

        public int Compare(object[] a, object[] b) {
            if (this.isAscending)
                return string.CompareOrdinal(a[this.columnIndex].ToString(), b[this.columnIndex].ToString());
            else
                return string.CompareOrdinal(b[this.columnIndex].ToString(), a[this.columnIndex].ToString());
        }
    }
}
