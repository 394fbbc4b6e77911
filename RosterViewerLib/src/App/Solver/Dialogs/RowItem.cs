using Optimization;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// The row table left of a roster panel (one row per roster row, from the panel's sortable
    /// source). Its body scrolls vertically together with the roster (the panel's row tracks).
    /// </summary>
    internal class RowItem : ReadOnlyTable
    {
        internal RowItem(GridBuilder owner, SortableTableSource source) : base(source)
        {
            CellSource.ApplyTheme(this);
        }

        /// <summary>
        /// The panel copies the column widths to the settings (RefreshLayout); the row highlight is
        /// not part of the layout and goes with the outgoing view.
        /// </summary>
        internal void SaveLayout()
        {
            Body.DeHighlightRow();
        }
    }

    /// <summary>
    /// The cover table under a roster panel (the row labels of the cover grid, from the panel's
    /// cover grid source). Its body scrolls vertically together with the cover body.
    /// </summary>
    internal class CellSource : ReadOnlyTable
    {
        internal CellSource(GridBuilder owner, CoverGridBase source) : base(source)
        {
            ApplyTheme(this);
        }

        /// <summary>
        /// See RowItem.SaveLayout.
        /// </summary>
        internal void SaveLayout()
        {
            Body.DeHighlightRow();
        }

        /// <summary>
        /// The theme's table brushes and pens, as ScrollableTable sets them.
        /// </summary>
        internal static void ApplyTheme(ReadOnlyTable table)
        {
            table.Header.ForegroundBrush = Theme.Current.ForegroundBrush;
            table.Header.BackgroundExternalBrush = Theme.Current.BackgroundBrush;
            table.Header.BackgroundInternalBrush = Theme.Current.TblHeaderBackgroundBrush;
            table.Header.ColumnPen = Theme.Current.TblInternalBorderPen;
            table.Header.RowPen = Theme.Current.TblHeaderBorderPen;
            table.Body.BackgroundExternalBrush = Theme.Current.BackgroundBrush;
            table.Body.BackgroundInternalBrush = Theme.Current.BackgroundBrush;
            table.Body.ForegroundBrush = Theme.Current.ForegroundBrush;
            table.Body.ColumnPen = Theme.Current.TblInternalBorderPen;
            table.Body.RowPen = Theme.Current.TblRowPen;
            table.Body.HighlightPen = Theme.Current.HighlightBorderPen;
            table.Body.RowHighlightBrush = Theme.Current.HighlightBrush;
        }
    }
}
