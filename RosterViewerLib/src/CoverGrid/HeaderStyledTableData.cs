/*
 * Supplies per-cell styles for two table sources that share a base built from a CellContent grid
 * and a row height. One gives every cell the same centered header style. The other styles only
 * cells that span or are not left-aligned, and returns null for the rest.
 */
namespace CoverGrid
{
    using Rostering;
    using Optimization;
    using RosterViewerLib.SimpleFramework;
    using RosterViewerLib.SimpleFramework.Controls;
    using RosterViewerLib.SimpleFramework.Media;

    public class HeaderStyledTableData : StyledTableSource
    {
        internal HeaderStyledTableData(CellContent[][] data, double rowheight) : base(data, rowheight)
        {
            // The header background follows the theme: the theme's header color when the theme is
            // dark, otherwise light gray RGB 230,230,230, fully opaque.
            headerStyle = new RosterViewerLib.SimpleFramework.Controls.CellStyle() { BackgroundColor= Theme.Current.DarkBackground ? Theme.Current.TblHeaderBackgroundColor : RosterViewerLib.SimpleFramework.Media.SColor.FromRgb(230,230,230), BackgroundOpacity=1, TextHorizontalAlignment=ColumnHorizontalAlignment.Center };
        }

        internal override CellStyle GetCellStyle(int rowindex,int colindex)
        {
            return headerStyle;
        }
    }

    public class SpannedCellStyleProvider : StyledTableSource
    {
        internal SpannedCellStyleProvider(CellContent[][] data, double rowheight) : base(data, rowheight)
        {
        }

        internal override CellStyle GetCellStyle(int rowindex, int colindex)
        {
            var cell=cells[rowindex][colindex];
            // A one-by-one left-aligned cell gets null; any span or other alignment gets a new
            // style with the cell's own alignment.
            if (cell.rowspan > 1 || cell.colspan > 1 || cell.HorizontalAlignment != ColumnHorizontalAlignment.Left)
            {
                var cs = new CellStyle()
                {
                    BackgroundColor = Theme.Current.BackgroundBrushColor,
                    BackgroundOpacity = 1.0,
                    TextHorizontalAlignment = cell.HorizontalAlignment
                };
                return cs;
            }
            return null;
        }

    }
}
