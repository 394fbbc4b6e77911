/*
 * A "Freeze" menu item that draws its own icon and calls ResetVisualState on its ActionQueue when
 * clicked. The item returns itself as IconImageRenderer, so the menu's icon column calls
 * DrawContent on it to measure and paint the icon. DrawContent works from the window's fixed
 * frozen-outline size and never loads an image.
 */
using App.Solver.Dialogs;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
    internal class FreezeMenuItem : SimpleMenuItem, IDynamicTableImage
    {
        private ActionQueue rosterTable;

        /// <summary>
        /// Returning this routes icon layout and painting through DrawContent below.
        /// </summary>
        internal override IDynamicTableImage IconImageRenderer
        {
            get
            {
                return this;
            }
        }

        internal FreezeMenuItem(ActionQueue rosterTable)
        {
            this.rosterTable = rosterTable;
            this.Header = "Freeze";
            this.Click += new EventHandler<MenuItemClickedEventArgs>(this.MenuItem_Click);
        }

        /// <summary>
        /// The size comes from the RosterViewerWindow frozen-outline constants, not from the cell.
        /// If the outline plus padding does not fit either dimension, it reports failure with a
        /// default location and draws nothing.
        /// </summary>
        public CellLayoutResult DrawContent(IDrawingContext drawingContext, double x, double y, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, bool measureOnly, double topPadding, double bottomPadding, CellStyle cellStyle)
        {
            double pixelHeight = RosterViewerWindow.FrozenOutlineHeight;
            double pixelWidth = RosterViewerWindow.FrozenOutlineWidth;
            double contentWidth = pixelWidth + leftPadding + rightPadding;
            double contentHeight = pixelHeight + topPadding + bottomPadding;

            if (contentWidth > cellWidth || contentHeight > cellHeight)
            {
                return new CellLayoutResult(false, default(SPoint), pixelWidth, contentWidth, pixelHeight, contentHeight);
            }
            // Centering uses the whole cell and ignores padding and horizontalAlignment: a 20-wide
            // cell with a 10-wide outline gives x2 = 5.
            double x2 = (cellWidth - pixelWidth) / 2.0;
            double y2 = (cellHeight - pixelHeight) / 2.0;
            SPoint oldContentLocation = new SPoint(x + x2, y + y2);
            if (!measureOnly)
            {
                SRect frozenBox = new SRect(oldContentLocation, new SSize(pixelWidth, pixelHeight));
                // The theme background is filled first, so if FrozenBrush is partly transparent it
                // blends over a known colour rather than over whatever the cell held before.
                DrawingHelper.FillRoundedRectangle(drawingContext, Theme.Current.BackgroundBrush, null, frozenBox, 2.0, 2.0);
                DrawingHelper.FillRoundedRectangle(drawingContext, Theme.Current.FrozenBrush, null, frozenBox, 2.0, 2.0);
            }
            return new CellLayoutResult(true, oldContentLocation, pixelWidth, contentWidth, pixelHeight, contentHeight);
        }

        private void MenuItem_Click(object sender, MenuItemClickedEventArgs e)
        {
            rosterTable.ResetVisualState();
        }
    }
}
