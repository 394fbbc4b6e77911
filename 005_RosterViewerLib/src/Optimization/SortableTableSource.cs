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
        protected ColumnSet columns2;

        internal abstract void ApplyRow(RowItem aRowItem);

        // Returns the rows that the data source represents.
        protected abstract ITableLayout CreateRows();

        internal override ColumnSet GetColumnSet() {
            return this.columns2;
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
