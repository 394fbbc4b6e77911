/*
 * Abstract layout geometry for a table drawn in the grid. Subclasses supply the rows, the row
 * count and the start date. This class maps pixel positions to row or column indexes and back,
 * using fields that default to pixel-rounded constants. Vertical lookups start at LeftOffset and
 * step by RowHeight; horizontal ones start at OriginX and step by ColumnWidth.
 */
using System;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace Optimization
{
    internal abstract class ITableLayout
    {
        internal abstract RowObject[] GetRows();

        internal abstract int GetRowCount();

        internal abstract DateTime GetStartDate();

        internal virtual double GetHeaderHeight()
        {
            return this.defaultHeaderHeight;
        }

        internal RowObject GetRowAtPosition(double position)
        {
            int index = this.GetRowIndexAt(position);
            return this.GetRowByIndex(index);
        }

        /// <summary>
        /// Returns null for any index outside the rows array, negatives included.
        /// </summary>
        internal RowObject GetRowByIndex(int index)
        {
            if (index >= 0 && index < this.GetRows().Length)
            {
                return this.GetRows()[index];
            }
            return null;
        }

        /// <summary>
        /// The cast truncates toward zero. With OriginX 0 and ColumnWidth 46, position 100 gives 2,
        /// and position -10 gives 0 rather than -1.
        /// </summary>
        internal int GetRowIndexAt(double position)
        {
            return (int)((position - this.OriginX) / this.ColumnWidth);
        }

        /// <summary>
        /// Covers fixed chrome only, about 20+26+26+2 = 74 before rounding; row heights are not
        /// added.
        /// </summary>
        internal virtual double GetTotalHeight()
        {
            return this.TopMargin + this.HeaderHeight + this.FooterHeight + this.bottomPadding;
        }

        internal virtual double GetRowTop(int index)
        {
            return this.LeftOffset + index * this.RowHeight;
        }

        /// <summary>
        /// Inverse of GetRowIndexAt: index 2 with OriginX 0 and ColumnWidth 46 gives 92.
        /// </summary>
        internal virtual double GetColumnX(int index)
        {
            return index * this.ColumnWidth + this.OriginX;
        }

        /// <summary>
        /// Returns -1 above the first row and -2 at or past the end of the last row. With
        /// LeftOffset 13, RowHeight 80 and 3 rows, the end is 253. So y 100 gives (100-13)/80 = 1,
        /// and y 253 gives -2. The final check is a second guard, so no index of rowCount or more
        /// is ever returned.
        /// </summary>
        internal virtual int GetRowIndexFromY(double y)
        {
            double start = this.LeftOffset;
            if (y < start)
            {
                return -1;
            }
            int rowCount = this.GetRowCount();
            double end = this.GetRowTop(rowCount);
            if (y >= end)
            {
                return -2;
            }
            int index = (int)((y - start) / this.RowHeight);
            if (index < rowCount)
            {
                return index;
            }
            return -2;
        }

        internal virtual int GetDisplayIndex(int index)
        {
            return index;
        }

        internal readonly double TopMargin = SimpleGraphicsInterface.RoundToExactPixelsY(20.0);

        internal readonly double HeaderHeight = SimpleGraphicsInterface.RoundToExactPixelsY(26.0);

        internal readonly double FooterHeight = SimpleGraphicsInterface.RoundToExactPixelsY(26.0);

        private double bottomPadding = SimpleGraphicsInterface.RoundToExactPixelsY(2.0);

        internal double LeftMargin = 7.0;

        internal double Gap = 4.0;

        internal double rightMargin = 7.0;

        internal double LeftOffset = SimpleGraphicsInterface.RoundToExactPixelsX(13.0);

        internal double RowLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(22.0);

        internal double ColumnLabelHeight = SimpleGraphicsInterface.RoundToExactPixelsY(22.0);

        private readonly double defaultHeaderHeight = SimpleGraphicsInterface.RoundToExactPixelsY(36.0);

        internal SCornerRadius CornerRadius = new SCornerRadius(3.0);

        internal string[] ColumnLabels = new string[0];

        internal double RowSpacing = 10.0;

        internal double MinColumnWidth = 34.0;

        internal double ColumnWidth = SimpleGraphicsInterface.RoundToExactPixelsY(46.0);

        internal double MaxLabelWidth = 60.0;

        internal double RowHeight = SimpleGraphicsInterface.RoundToExactPixelsX(80.0);

        internal double OriginX;
    }
}
