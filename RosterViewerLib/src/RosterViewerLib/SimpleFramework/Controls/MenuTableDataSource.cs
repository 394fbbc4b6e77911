/*
 * Supplies the table behind a menu pop-up: four columns (icon, text, shortcut, submenu arrow), a
 * zero-height header and one body row per SimpleMenuItem. Separator rows are shorter and their one
 * cell spans all four columns. Disabled items get a greyed style and never highlight under the
 * mouse. For a combo box, every column but the text one collapses so the list is as wide as the
 * box. MenuRightArrowImage draws the arrow cell of items that have subitems.
 */
using System;
using System.Collections.Generic;
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

#region RosterViewerLib\SimpleFramework\Controls\MenuTableDataSource.cs
namespace RosterViewerLib.SimpleFramework.Controls {
    class MenuTableDataSource : TableDataSource {
        private ColumnSet columnSet;
        private RowSet[] rowSets;
        internal override RowSet[] RowSets => this.rowSets;
        internal override ColumnSet ColumnSet => this.columnSet;
        internal MenuTableDataSource(List<SimpleMenuItem> contextMenuItems, MenuType menuType, object sender) {
            // Normal item row height, 22 rounded to whole pixels.
            double height = SimpleGraphicsInterface.RoundToExactPixelsY(22);
            // Each column starts 10 wide and grows to its widest content.
            TableColumn[] columns = new TableColumn[] {
                                                            new TableColumn("Image", 10, 0){ExpandToContentWidth = true},
                                                            new TableColumn("Text", 10, 1){ExpandToContentWidth = true},
                                                            new TableColumn("Shortcut", 10, 2){ExpandToContentWidth = true},
                                                            new TableColumn("RightArrow", 10, 3){ExpandToContentWidth = true},
                                                        };
            // A combo box list gets fixed widths: columns 0, 2 and 3 become 0 wide and the text
            // column takes the combo box width.
            if (menuType == MenuType.ComboBox) {
                SimpleComboBox comboBox = sender as SimpleComboBox;
                if (comboBox != null) {
                    for (int j = 0; j < columns.Length; j++) {
                        columns[j].Width = 0;
                        columns[j].ExpandToContentWidth = false;
                    }
                    columns[1].Width = SimpleGraphicsInterface.RoundToExactPixelsX(comboBox.Width);
                }
                else {
                    // With any other sender the warning is written and the expanding columns are
                    // kept.
                    Console.WriteLine("Warning: MenuType.ComboBox should be used with SimpleComboBox type");
                }
            }

            this.columnSet = new ColumnSet(columns);
            this.rowSets = new RowSet[] {
                                            new HiddenHeaderRowSet(),
                                            new BodyRowSet(contextMenuItems, height)
                                        };
        }
        internal class BodyRowSet : RowSet {
            List<SimpleMenuItem> rows;
            CellStyle separatorStyle;
            CellStyle disabledStyle;
            double separatorRowHeight = SimpleGraphicsInterface.RoundToExactPixelsY(8);
            internal BodyRowSet(List<SimpleMenuItem> rows, double defaultRowHeight)
                : base(defaultRowHeight) {
                this.rows = rows;
                this.separatorStyle = new CellStyle { LeftPadding = 4, RightPadding = 4, FillHorizontal = true, ForegroundPen = new Pen(Theme.Current.TabHoverForegroundBrush, .5), BackgroundColor = SColors.Transparent };
                this.disabledStyle = new CellStyle {ForegroundPen = new Pen(Theme.Current.DisabledControlForegroundBrush, .5), BackgroundColor = SColors.Transparent, IsEnabled = false};
                // Total height is summed per row: three items and one separator give 3 × 22 + 8 =
                // 74 when rounding leaves 22 and 8 unchanged.
                this.TableHeight = 0;
                for (int i = 0; i < rows.Count; ++i) {
                    if (rows[i] is SimpleMenuSeparator) {
                        this.TableHeight += this.separatorRowHeight;
                    }
                    else {
                        this.TableHeight += defaultRowHeight;
                    }
                }
            }
            internal override int RowCount {
                get {
                    return this.rows.Count;
                }
            }
            internal override CellContent GetCellContent(int row, int column) {
                SimpleMenuItem r = this.rows[row];
                // A separator's first cell carries its renderer and spans all four columns; cells
                // 1 to 3 are marked as covered from the left.
                if (r is SimpleMenuSeparator) {
                    if (column == 0) {
                        return new CellContent(CellContent.ContentType.DynamicImage, r.IconImageRenderer) { colspan = 4 };
                    }
                    return CellContent.LeftSpannedEmpty;
                }
                if (column == 0) {
                    if (r.IconImageRenderer != null) {
                        return new CellContent(CellContent.ContentType.DynamicImage, r.IconImageRenderer);
                    }
                    else {
                        return CellContent.EmptyNotSpanned;
                    }
                }
                else if (column == 1) {
                    if (r.Header != null) {
                        return new CellContent(CellContent.ContentType.Text, r.Header);
                    }
                    return CellContent.EmptyNotSpanned;
                }
                else if (column == 2) {
                    if (r.InputGestureText != null) {
                        return new CellContent(CellContent.ContentType.Text, r.InputGestureText);
                    }
                    return CellContent.EmptyNotSpanned;
                }
                else if (column == 3) {
                    // The arrow appears only on items that have subitems.
                    if (r.Items.Count > 0) {
                        return new CellContent(CellContent.ContentType.DynamicImage, MenuRightArrowImage.Renderer);
                    }
                    return CellContent.EmptyNotSpanned;
                }
                else {
                    return CellContent.EmptyNotSpanned;
                }
            }
            internal override CellStyle GetCellStyle(int row, int column) {
                SimpleMenuItem r = this.rows[row];
                // This check comes first, so a disabled separator also gets the disabled style.
                if (!r.IsEnabled) {
                    return this.disabledStyle;
                }
                if (r is SimpleMenuSeparator) {
                    return this.separatorStyle;
                }
                // Null keeps the table's default style.
                return null;
            }
            /// <summary>
            /// Heights differ between items and separators, so each row is asked for its own.
            /// </summary>
            internal override bool FixedRowHeight => false;
            internal override double GetRowHeight(int row) {
                SimpleMenuItem r = this.rows[row];
                if (r is SimpleMenuSeparator) {
                    return this.separatorRowHeight;
                }
                return DefaultRowHeight;
            }
            internal override bool CanHighlightRowOnMouseOver(int row) {
                // Rows outside the list are never highlighted.
                if (row >= 0 && row < this.rows.Count) {
                    SimpleMenuItem r = this.rows[row];
                    return !(r is SimpleMenuSeparator) && r.IsEnabled;
                }
                return false;
            }
        }
    }  
    class MenuRightArrowImage : IDynamicTableImage {

        internal static MenuRightArrowImage Renderer = new MenuRightArrowImage();

        /// <summary>
        /// Ignores the padding passed in and uses 2 on each side around a 4 × 7 arrow, so the
        /// measured size is always 8 × 11.
        /// </summary>
        public CellLayoutResult DrawContent(IDrawingContext drawingContext, double x, double y, double cellWidth, ColumnHorizontalAlignment horizontalAlignment, double cellHeight, double leftPadding, double rightPadding, bool measureOnly, double topPadding, double bottomPadding, CellStyle cellStyle) {
            double boundsX = 4;
            double boundsY = 7;
            leftPadding = 2;
            rightPadding = leftPadding;
            topPadding = 2;
            bottomPadding = topPadding;
            double measuredWidth = boundsX + leftPadding + rightPadding;
            double measuredHeight = boundsY + topPadding + bottomPadding;
            // A cell smaller than 8 × 11 reports Fits false and nothing is drawn.
            if (measuredWidth > cellWidth || measuredHeight > cellHeight) {
                return new CellLayoutResult(false, default(SPoint), boundsX, measuredWidth, boundsY, measuredHeight);
            }
            // The location is the arrow's bottom-left corner: in a 20 × 22 cell, xoff = 10 − 3.5 −
            // 1 = 5.5 and yoff = 11 + 3.5 = 14.5, so the 7-high arrow spans 7.5 to 14.5 and is
            // centred on 11.
            double xoff = cellWidth / 2 - boundsY / 2 - 1;
            double yoff = cellHeight / 2 + (boundsY / 2);
            SPoint location = new SPoint(x + xoff, y + yoff);
            // Measuring returns the same result as drawing, only without the draw call.
            if (!measureOnly) {
                DrawingHelper.DrawRightArrow(drawingContext, SBrushes.Black, null, location, boundsX, boundsY);
            }
            return new CellLayoutResult(true, location, boundsX, measuredWidth, boundsY, measuredHeight);
        }
    }
}
#endregion
