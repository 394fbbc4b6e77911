using System;
using System.Globalization;
using App.Solver.Dialogs;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    /// <summary>
    /// Data of a cover grid: one row of values per cover row, the totals row last. The value column
    /// of each row holds the row's index in the model, so after sorting GetValue still maps a shown
    /// row back to its model row. The columns in GetColumnOrder hold numbers and sort as numbers.
    /// </summary>
    internal abstract partial class CoverGridBase : TableDataSource
    {
        protected object[][] values;
        protected CellStyle[][] cellStyles;
        protected ColumnSet columns;

        internal override ColumnSet ColumnSet => columns;

        internal abstract int[] GetColumnOrder();

        internal abstract void SetColumnOrder(int[] order);

        protected abstract int GetValueColumn();

        internal abstract int GetValue(int row);

        internal abstract void ConfigureTable(CellSource table);

        /// <summary>
        /// Null where a row or a cell has no style of its own.
        /// </summary>
        internal CellStyle GetCellStyle(int row, int column)
        {
            if (cellStyles == null || row < 0 || row >= cellStyles.Length || cellStyles[row] == null || column < 0 || column >= cellStyles[row].Length)
            {
                return null;
            }
            return cellStyles[row][column];
        }

        /// <summary>
        /// Sorts every row but the totals row; styles move with their rows.
        /// </summary>
        internal override void SortColumn(int col, TableColumn.SortOrder sortOrder)
        {
            int count = values.Length - 1;
            if (count < 2)
            {
                return;
            }
            bool numeric = Array.IndexOf(GetColumnOrder(), col) >= 0;
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                order[i] = i;
            }
            Comparison<int> compare = (a, b) =>
            {
                int result = CompareCells(values[a][col], values[b][col], numeric);
                if (sortOrder == TableColumn.SortOrder.Decscending)
                {
                    result = -result;
                }
                // Equal cells keep their present order.
                return result != 0 ? result : a.CompareTo(b);
            };
            Array.Sort(order, compare);
            object[][] sortedValues = new object[values.Length][];
            CellStyle[][] sortedStyles = cellStyles == null ? null : new CellStyle[cellStyles.Length][];
            for (int i = 0; i < count; i++)
            {
                sortedValues[i] = values[order[i]];
                if (sortedStyles != null && order[i] < cellStyles.Length)
                {
                    sortedStyles[i] = cellStyles[order[i]];
                }
            }
            sortedValues[count] = values[count];
            if (sortedStyles != null && count < cellStyles.Length)
            {
                sortedStyles[count] = cellStyles[count];
            }
            values = sortedValues;
            cellStyles = sortedStyles;
        }

        private static int CompareCells(object a, object b, bool numeric)
        {
            string textA = a == null ? "" : a.ToString();
            string textB = b == null ? "" : b.ToString();
            if (numeric && double.TryParse(textA, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double numberA)
                && double.TryParse(textB, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double numberB))
            {
                return numberA.CompareTo(numberB);
            }
            return string.CompareOrdinal(textA, textB);
        }

        internal partial class DayRowSet
        {
            private readonly CoverGridBase owner;
        }

        internal partial class TileRowSet
        {
            private readonly CoverGridBase owner;
        }
    }
}
