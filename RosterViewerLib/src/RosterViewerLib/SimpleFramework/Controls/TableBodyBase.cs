/*
 * Renders the body of a virtualized table as tiles. CreateTile paints the background, row lines
 * and column lines for one tile and then adds the cell visuals, which CreateCellVisuals draws as
 * text, image, dynamic image or header content. Row heights, contents and styles come from the
 * shared RowSet, and column widths and positions come from the owning ReadOnlyTable. When drawing
 * a cell finds that its content needs more room, it grows the column or row and sets
 * columnWidthChanged or rowHeightChanged; RedrawCanvas clears those flags, rebuilds the tiles, and
 * then redraws again and reports any size change. Y-to-row lookups walk from a cached row position
 * that CreateTile moves to each tile's first row, and that cache is shifted whenever a row above
 * it grows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using App.Solver.Dialogs;
using ConstraintsBrowser;
using CoverGrid;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using NORRELIX;

namespace RosterViewerLib.SimpleFramework.Controls;

internal class TableBodyBase : VirtualTable
{
  /// <summary>
  /// Top y of row 0; added in GetYCoord only on the fixed-row-height path.
  /// </summary>
  protected const double tableTop = 0;

  protected ReadOnlyTable table;

  /// <summary>
  /// The resize line is drawn once at its starting x and then moved only through the translate
  /// transform's X, so dragging never redraws it.
  /// </summary>
  private TileVisual resizeLineVisual;
  private STranslateTransform resizelineTranslate;
  /// <summary>
  /// One overlay is reused for the hovered row; it is hidden by setting its opacity to 0 rather
  /// than by removing it.
  /// </summary>
  private TileVisual rowHighlightOverlay;
  internal SBrush RowHighlightBrush;

  internal SGlyphTypeface typeface;
  internal CultureInfo culture;
  internal int fontSize;
  internal SBrush ForegroundBrush;
  internal SBrush BackgroundInternalBrush;
  internal Pen ColumnPen;
  internal Pen RowPen;
  internal Pen HighlightPen;
  internal Pen columnResizePen;

  /// <summary>
  /// Set by CreateCellVisuals when content widened a column or heightened a row. RedrawCanvas
  /// resets these flags and then reads them to choose a second redraw, and while they are set the
  /// layout helpers are called with forceUpdate.
  /// </summary>
  internal bool columnWidthChanged;
  internal bool rowHeightChanged;
  protected double DefaultRowHeight => rowSet.DefaultRowHeight;

  internal override double TableHeight => rowSet.TableHeight;

  internal override double TableWidth => table.TableWidth;

  protected override int RowCount => rowSet.RowCount;

  protected override int ColumnCount => table.ColumnSet.Columns.Length;

  internal double CellXPadding = 4;
  internal double CellYPadding = 2;
  internal TableSelectionMode SelectionMode = TableSelectionMode.ByCell;
  /// <summary>
  /// -1 means no row is highlighted.
  /// </summary>
  internal int lastMouseOverRow = -1;

  internal readonly RowSet rowSet;

  /// <summary>
  /// Holds a known row index and its top y, used as the starting point for walking row heights; it
  /// starts at row 0, y 0.
  /// </summary>
  private RowCoordCache rowYcoordCache;

  internal TableBodyBase(ReadOnlyTable table, RowSet rowSet)
  {
    this.table = table;
    this.rowSet = rowSet;
    resizelineTranslate = GraphicsInterface.Current.CreateTranslateTransform();

    typeface = Theme.Current.TableGlyphTypeface;
    culture = CultureInfo.InvariantCulture;
    fontSize = 11;
    ForegroundBrush = SBrushes.Black;
    BackgroundInternalBrush = new SSolidColorBrush(SKnownColor.White);
    // Both pens are one device pixel thick in their own direction, so grid lines stay one pixel at
    // any scale.
    ColumnPen = new Pen(new SSolidColorBrush(SColor.FromRgb(167, 167, 167)), SimpleGraphicsInterface.PixelWidth);
    RowPen = new Pen(new SSolidColorBrush(SColor.FromRgb(159, 159, 159)),
      SimpleGraphicsInterface.PixelHeight);
    HighlightPen = new Pen();
    HighlightPen.Thickness = 1;
    HighlightPen.Brush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
    HighlightPen.Brush.Opacity = 0.8;
    this.RowHighlightBrush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
    this.RowHighlightBrush.Opacity = 0.1;
    columnResizePen = new Pen();
    columnResizePen.Thickness = 1;
    columnResizePen.DashStyle = SDashStyles.Dot;
    columnResizePen.Brush = new SSolidColorBrush(SKnownColor.Orange);
    columnResizePen.Brush.Opacity = 0.4;

    // Mouse up and leave go straight to the owning table, while mouse down and move are first
    // offered to the table in the overrides below.
    MouseUp += table.TableMouseUp;
    MouseLeave += table.TableMouseLeave;

    rowYcoordCache = new RowCoordCache(0, 0);
  }

  protected override string GetCellValue(int row, int col)
  {
    return GetCellContent(row, col).ToString();
  }

  /// <summary>
  /// The table gets the first chance at the event; the virtual-table handling runs only if the
  /// table left it unhandled.
  /// </summary>
  protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
  {
    table.TableMouseDown(sender, e);
    if (e.Handled)
      return;
    VirtualTableMouseDown(sender, e);
  }

  /// <summary>
  /// Same order as OnMouseDown: the table first, then the virtual-table handler, which is awaited.
  /// </summary>
  protected override async void OnMouseMove(object sender, SimpleMouseEventArgs e)
  {
    table.TableMouseMove(sender, e);
    if (e.Handled)
      return;
    await VirtualTableMouseMove(sender, e);
  }

  protected override Tile CreateTile(double tileLeft, double tileTop)
  {
    TileVisual visual = new(0);

    IDrawingContext context = visual.RenderOpen();

    double tileRight = tileLeft + tileWidth;
    // tileWidth1 is the part of the tile lying within the table width, and row lines are drawn
    // only across it. Example: TableWidth 500, tileLeft 400 and tileWidth 256 give 100.
    double tileWidth1;
    if (tileLeft + tileWidth > TableWidth)
    {
      tileWidth1 = TableWidth - tileLeft;
    }
    else
      tileWidth1 = tileWidth;
    double tileBottom = tileTop + tileHeight;
    // In Debug mode the whole tile is filled with one random opaque colour in place of the
    // backgrounds below.
    if (Debug)
    {
      SSolidColorBrush brush = new(SColor.FromArgb(255, (byte)rand.Next(0, 255), (byte)rand.Next(0, 255),
        (byte)rand.Next(0, 255)));

      DrawingHelper.DrawRectangle(context, brush, null, new SRect(tileLeft, tileTop, tileWidth, tileHeight));
    }
    else
    {
      // The tile is split into up to four rectangles: inside the table (internal brush), right of
      // it, below it, and the corner beyond both (external brush). Example: TableWidth 500,
      // tileLeft 400 and tileWidth 256 give width 100 and width2 156. A tile lying fully inside
      // the table gets a negative width2, so the outside parts are skipped.
      double width = Math.Min(TableWidth - tileLeft, tileWidth);
      double height = Math.Min(TableHeight - tileTop, tileHeight);
      double width2 = Math.Min(tileRight - TableWidth, tileWidth);
      double height2 = Math.Min(tileBottom - TableHeight, tileHeight);

      if (width > 0 && height > 0)
      {
        DrawingHelper.DrawRectangle(context, BackgroundInternalBrush, null,
          new SRect(tileLeft, tileTop, width, height));
      }

      if (width2 > 0 && height > 0)
      {
        double left = Math.Max(TableWidth, tileLeft);
        DrawingHelper.DrawRectangle(context, BackgroundExternalBrush, null,
          new SRect(left, tileTop, width2, height));
      }

      if (width > 0 && height2 > 0)
      {
        double top = Math.Max(TableHeight, tileTop);
        DrawingHelper.DrawRectangle(context, BackgroundExternalBrush, null,
          new SRect(tileLeft, top, width, height2));
      }

      if (width2 > 0 && height2 > 0)
      {
        double left = Math.Max(TableWidth, tileLeft);
        double top = Math.Max(TableHeight, tileTop);
        DrawingHelper.DrawRectangle(context, BackgroundExternalBrush, null,
          new SRect(left, top, width2, height2));
      }
    }

    // calculate relevant rows
    double minX = tileLeft;
    double maxX = tileRight;
    double minY = tileTop;
    double maxY = tileBottom;

    (int minRow, double minRowY) = ConvertYCoordToRowIndexAndTopEdge(minY);
    // Moving the cache to this tile's first row keeps the later row lookups and GetYCoord calls
    // for this tile short.
    rowYcoordCache.Update(minRow, minRowY);
    int beginRow = minRow;

    int maxRow = ConvertYCoordToRowIndexAndTopEdge(maxY).Item1;
    // A maxY past the last row converts to RowCount, so the result is clamped to the last valid
    // row index.
    maxRow = Math.Min(maxRow, rowSet.RowCount - 1);

    // Vertical lines stop at the table's bottom even when the tile reaches further.
    double tileDrawingBottom = Math.Min(tileTop + tileHeight, TableHeight);

    // row borders
    Pen topRowBorder = RowPen;
    Pen bottomRowBorder = RowPen;

    if (tileWidth1 > 0)
    {
      SPoint a = new(tileLeft, minRowY);
      SPoint b = new(tileLeft + tileWidth1, minRowY);

      if (topRowBorder != null)
      {
        // The top line of row 0 is drawn only for the header, and only when it falls within this
        // tile's vertical range.
        if (this is TableHeader && beginRow == 0 &&
            DoubleTolerance.IsGreaterOrEqual(a.Y, tileTop) && DoubleTolerance.IsLessOrEqual(a.Y, tileDrawingBottom))
        {
          DrawRowTopBorder(context, topRowBorder, a, b);
        }
      }

      // The table's last row is left out of the loop and drawn after it under the tileTop <
      // TableHeight guard. A tile wholly below the table therefore draws no stray bottom line
      // there.
      int lastRow = maxRow;
      if (maxRow == rowSet.RowCount - 1)
        lastRow -= 1;
      // a and b start at the first row's top edge; each pass moves them down by that row's height
      // and draws that row's bottom line.
      for (int i = beginRow; i <= lastRow; i++)
      {
        double rowheight = GetRowHeight(i);
        a.Y += rowheight;
        b.Y += rowheight;

        if (bottomRowBorder != null)
        {
          DrawRowBottomBorder(context, bottomRowBorder, a, b);
        }
      }

      if (tileTop < TableHeight && maxRow == rowSet.RowCount - 1 && topRowBorder != null)
      {
        double rowheight = GetRowHeight(maxRow);
        a.Y += rowheight;
        b.Y += rowheight;

        DrawRowBottomBorder(context, topRowBorder, a, b);
      }
    }

    // column borders
    (int minColumn, double minColumnX) = table.ConvertXCoordToColumnIndex(minX);
    // minColumnX is the left edge of the first column touching the tile, and the loop adds each
    // visible column's width to reach that column's right edge.
    int beginColumn = minColumn;

    int maxColumn = table.ConvertXCoordToColumnIndex(maxX).Item1;
    maxColumn = Math.Min(maxColumn, table.ColumnSet.Columns.Length - 1);

    Pen leftColumnBorder = ColumnPen;
    Pen rightColumnBorder = ColumnPen;

    if (tileDrawingBottom > tileTop)
    {
      if (leftColumnBorder != null)
      {
        // The table's outer left line is drawn only by tiles that start at x 0.
        if (DoubleTolerance.AreEqual(tileLeft, 0))
        {
          DrawColumnLeftBorder(context, leftColumnBorder, new SPoint(0, tileTop), new SPoint(0, tileDrawingBottom));
        }
      }

      if (rightColumnBorder != null || leftColumnBorder != null)
      {
        double borderX = minColumnX;
        for (var i = beginColumn; i <= maxColumn; i++)
        {
          TableColumn col = table.ColumnSet.Columns[i];
          if (!col.Visible)
            continue;
          borderX += col.Width;
          // Edges beyond the tile's right side are skipped; the tile that contains them draws
          // them.
          if (borderX <= tileRight)
          {
            // An edge that coincides with TableWidth is the outer right border and goes through
            // DrawColumnRightBorder, while inner edges go through DrawColumnLeftBorder.
            if (DoubleTolerance.AreEqual(borderX, TableWidth))
            {
              if (leftColumnBorder != null)
                DrawColumnRightBorder(context, leftColumnBorder, new SPoint(borderX, tileTop),
                  new SPoint(borderX, tileDrawingBottom));
            }
            else if (rightColumnBorder != null)
            {
              DrawColumnLeftBorder(context, rightColumnBorder, new SPoint(borderX, tileTop),
                new SPoint(borderX, tileDrawingBottom));
            }
          }
        }
      }
    }


    context.Close();

    AddVisual(visual);

    // The tile records its top y and the row range it covers.
    Tile tile = new(tileTop, beginRow, maxRow);
    tile.Add(visual);

    // A spanned cell whose root lies above or left of the tile is drawn through that root, and
    // this set keeps a root covering several cells of the tile from being added twice. Roots
    // inside the tile are not spanned themselves, so the loop draws them when it reaches them.
    HashSet<string> hashAdded = new();

    for (int k = maxColumn; k >= minColumn; k--)
    {
      for (int j = maxRow; j >= beginRow; j--)
      {
        if (GetCellContent(j, k).Spanned == CellContent.SpannedState.NotSpanned)
        {
          AddCellVisuals(tile, j, k);
        }
        else
        {
          (int root_row, int root_col) = GetSpannedCellRoot(j, k);
          if (root_row < beginRow || root_col < minColumn)
          {
            string hashkey = CreateHashKey(root_row, root_col);
            if (!hashAdded.Contains(hashkey))
            {
              AddCellVisuals(tile, root_row, root_col);
              hashAdded.Add(hashkey);
            }
          }
        }
      }
    }

    return tile;
  }

  /// <summary>
  /// Walks left while the cell is marked spanned from the left, then up in that column while it is
  /// marked spanned from above. Example: a cell two columns right of and one row below its root
  /// steps col back twice, then row back once.
  /// </summary>
  private (int, int) GetSpannedCellRoot(int row, int col)
  {
    for (; col >= 0; col--)
      if (GetCellContent(row, col).Spanned.HasFlag(CellContent.SpannedState.FromLeft))
        continue;
      else break;
    for (; row > 0; row--)
      if (GetCellContent(row, col).Spanned.HasFlag(CellContent.SpannedState.FromAbove))
        continue;
      else break;
    return (row, col);
  }

  protected override (double, double) GetCellHorizontalContentBounds(int row, int col)
  {
    return GetCellHorizontalContentBounds(row, col, table.GetColumnContentBounds(col));
  }
  protected override double GetColumnWidth(int col)
  {
    if (col < 0 || col >= table.ColumnSet.Columns.Length)
      return 0;
    TableColumn colInfo = table.ColumnSet.Columns[col];
    if (!colInfo.Visible) return 0;
    return colInfo.Width;
  }
  /// <summary>
  /// bounds.Item2 is used as a width. Each further visible column of the span adds its width, and
  /// the left edge (Item1) is kept unchanged.
  /// </summary>
  private (double, double) GetCellHorizontalContentBounds(int row, int col, (double, double) bounds)
  {
    CellContent cellContent = GetCellContent(row, col);
    double width = bounds.Item2;

    // spanned content
    for (int i = 1; i < cellContent.colspan; i++)
    {
      if (table.ColumnSet.Columns[col + i].Visible)
        width += table.ColumnSet.Columns[col + i].Width;
    }
    return (bounds.Item1, width);
  }

  protected override (double, double) GetCellVerticalContentBounds(int row, int col)
  {
    // With fixed row height the bounds cover one default row regardless of rowspan.
    if (rowSet.FixedRowHeight)
    {
      double top = GetYCoord(row);
      return (top, top + DefaultRowHeight);
    }
    else
    {
      CellContent cellContent = GetCellContent(row, col);

      double top = GetYCoord(row);
      double bottom = top + GetRowSpanHeight(row, cellContent.rowspan);

      return (top, bottom);
    }
  }

  /// <summary>
  /// Width sums the visible columns of the span, so hidden columns add nothing. Height is the
  /// default row height when rows are fixed, otherwise the sum of the spanned rows.
  /// </summary>
  protected override (double, double) GetCellSize(int row, int col)
  {
    double width = 0;

    // determine width of cell to draw
    CellContent cellContent = GetCellContent(row, col);

    for (int i = 0; i < cellContent.colspan; i++)
    {
      if (table.ColumnSet.Columns[col + i].Visible)
        width += table.ColumnSet.Columns[col + i].Width;
    }

    // determine height of cell to draw
    double height;
    if (rowSet.FixedRowHeight)
    {
      height = DefaultRowHeight;
    }
    else
    {
      height = GetRowSpanHeight(row, cellContent.rowspan);
    }

    return (width, height);
  }

  /// <summary>
  /// Hidden columns and cells covered by another cell's span get no visual. Only the root of a span
  /// draws, using the combined width and height of all the columns and rows it covers.
  /// </summary>
  protected override List<CellVisual> CreateCellVisuals(int row, int col)
  {
    TableColumn colInfo = table.ColumnSet.Columns[col];
    if (!colInfo.Visible)
      return new List<CellVisual>();

    CellContent cellContent = GetCellContent(row, col);
    if (cellContent.Spanned != CellContent.SpannedState.NotSpanned)
    {
      return new List<CellVisual>();
    }

    CellVisual cellVisual;
    // A ClickableCell later gets Bounds set to the laid-out text rectangle, not to the whole cell.
    if (cellContent.CellContentType == CellContent.ContentType.ClickableText)
    {
      cellVisual =
        new ClickableCell(cellContent.Object, row, col, 2);
    }
    else
    {
      cellVisual = new CellVisual(row, col, 2);
    }

    IDrawingContext context = cellVisual.RenderOpen();

    double x = table.GetXCoord(col);
    double y = GetYCoord(row);
    double width = GetColumnSpanWidth(col, cellContent.colspan);
    double height = GetRowSpanHeight(row, cellContent.rowspan);

    ColumnHorizontalAlignment columnHorizontalAlignment = colInfo.DefaultAlignment;
    SBrush foreground = ForegroundBrush;
    double leftPadding = CellXPadding;
    double rightPadding = CellXPadding;
    bool underline = false;
    Pen underlineForeground = null;

    // Style values override the column defaults, and a negative padding in the style keeps
    // CellXPadding.
    CellStyle cellStyle = GetCellStyle(row, col);
    if (cellStyle != null)
    {
      columnHorizontalAlignment = cellStyle.TextHorizontalAlignment;
      underline = cellStyle.TextUnderline;
      if (underline)
        underlineForeground = cellStyle.ForegroundPen;
      if (cellStyle.ForegroundPen != null)
        foreground = cellStyle.ForegroundPen.Brush;
      if (cellStyle.RightPadding >= 0)
        rightPadding = cellStyle.RightPadding;
      if (cellStyle.LeftPadding >= 0)
        leftPadding = cellStyle.LeftPadding;

      // Special fill for content when there are alternative background colors
      if (cellStyle.BackgroundColor != SColors.Transparent)
      {
        SRect bgRect = new(x, y, width, height);
        SSolidColorBrush brush = new SSolidColorBrush(cellStyle.BackgroundColor)
        {
          Opacity = cellStyle.BackgroundOpacity
        };
        DrawingHelper.DrawRectangle(context, brush, null, bgRect);

        // The column and row lines around a filled cell are drawn again in the cell's own visual,
        // on top of the fill.
        if (ColumnPen != null)
        {
          double right = x + width;
          double bottom = y + height;

          // left border
          if (DoubleTolerance.AreEqual(x, 0))
          {
            // vertical line
            DrawColumnLeftBorder(context, ColumnPen, new SPoint(x, y), new SPoint(x, bottom));
          }
          else
          {
            DrawColumnLeftBorder(context, ColumnPen, new SPoint(x, y), new SPoint(x, bottom));
          }

          // Only a cell whose right edge is the table's right edge gets a right line here.
          if (DoubleTolerance.AreEqual(right, TableWidth))
          {
            DrawColumnRightBorder(context, ColumnPen, new SPoint(right, y), new SPoint(right, bottom));
          }
        }

        if (RowPen != null)
        {
          // As in CreateTile, a top line is drawn only for header row 0.
          if (this is TableHeader && row == 0)
            DrawRowTopBorder(context, RowPen, new SPoint(x, y), new SPoint(x + width, y));
          DrawRowBottomBorder(context, RowPen, new SPoint(x, y + height), new SPoint(x + width, y + height));
        }
      }
    }

    CellLayoutResult layout = null;

    if (cellContent.CellContentType == CellContent.ContentType.Text ||
        cellContent.CellContentType == CellContent.ContentType.ClickableText)
    {
      // True once any column or row has grown during the current redraw.
      bool forceUpdate = columnWidthChanged || rowHeightChanged;
      string text = cellContent.Object?.ToString();
      layout = ReadOnlyTable.CreateCellTextVisual(context, text, x, y, width, columnHorizontalAlignment, height,
        leftPadding, rightPadding, typeface, culture, fontSize, foreground, !colInfo.ExpandToContentWidth,
        forceUpdate, CellYPadding, CellYPadding);

      if (underline)
      {
        // The underline runs along the bottom of the laid-out text box, using the style's pen.
        DrawingHelper.DrawLine(context, underlineForeground,
          new SPoint(layout.OffsetPoint.X, layout.OffsetPoint.Y + layout.TextHeight),
          new SPoint(layout.OffsetPoint.X + layout.TextWidth, layout.OffsetPoint.Y + layout.TextHeight));
      }

      if (cellVisual is ClickableCell tc)
      {
        tc.Bounds = new SRect(layout.OffsetPoint.X, layout.OffsetPoint.Y, layout.TextWidth, layout.TextHeight);
      }
    }
    else if (cellContent.CellContentType == CellContent.ContentType.Image)
    {
      bool forceUpdate = columnWidthChanged || rowHeightChanged;
      layout = ReadOnlyTable.CreateImageVisual(context, (TableImage)cellContent.Object, x, y, width,
        columnHorizontalAlignment, height,
        leftPadding, rightPadding, forceUpdate,
        CellYPadding, CellYPadding, cellStyle);
    }
    else if (cellContent.CellContentType == CellContent.ContentType.DynamicImage)
    {
      bool forceUpdate = columnWidthChanged || rowHeightChanged;
      layout = ((IDynamicTableImage)cellContent.Object).DrawContent(context, x, y, width,
        columnHorizontalAlignment, height,
        leftPadding, rightPadding, forceUpdate,
        CellYPadding, CellYPadding, cellStyle);
    }
    else if (cellContent.CellContentType == CellContent.ContentType.Header)
    {
      layout = table.Header.DrawTextAndSortOption(context, colInfo.Sorted, x, y, foreground, width,
        (string)cellContent.Object, colInfo.DefaultHeaderAlignment, !colInfo.ExpandToContentWidth, height);
    }

    context.Close();

    // Columns only grow here, never shrink. The content width is rounded up to whole pixels, and
    // TableWidth and the table's column position cache are shifted by the same amount as the
    // column.
    if (colInfo.ExpandToContentWidth)
    {
      double expandedWidth = SimpleGraphicsInterface.CeilToExactPixelsX(layout.Width);
      if (cellContent.colspan == 1)
      {
        if (DoubleTolerance.IsGreater(expandedWidth, colInfo.Width))
        {
          // Example, if pixels are one unit wide: a column 80 wide with content 93.4 wide rounds
          // up to 94, so 14 is added to TableWidth and the column becomes 94.
          double delta = expandedWidth - colInfo.Width;
          table.TableWidth += delta;
          colInfo.Width = expandedWidth;
          columnWidthChanged = true;
          table.UpdateColumnPositionCache(col, delta);
        }
      }
      else
      {
        if (DoubleTolerance.IsGreater(expandedWidth, width))
        {
          table.TableWidth += expandedWidth - width;

          // Spreads the extra width over the visible spanned columns in whole pixels. Example: 7
          // extra pixels over 3 columns gives perCell 2 and lastCellExtra 1, so the widths grow by
          // 3, 2 and 2 pixels.
          double pixelWidth = SimpleGraphicsInterface.PixelWidth;
          int visibleColspan = 0;
          for (int i = 0; i < cellContent.colspan; i++)
            if (table.ColumnSet.Columns[col + i].Visible)
              visibleColspan++;
          (int perCell, int lastCellExtra) = Math.DivRem(
            (int)Math.Round((expandedWidth - width) / pixelWidth, MidpointRounding.AwayFromZero), visibleColspan);

          // Only visible columns receive extra width, and v counts them so the remainder pixels go
          // to the first visible ones.
          for (int i = 0, v = 0; i < cellContent.colspan; i++)
          {
            if (!table.ColumnSet.Columns[col + i].Visible)
              continue;
            double cellextra = (v++ < lastCellExtra ? perCell + 1 : perCell) * pixelWidth;
            table.ColumnSet.Columns[col + i].Width += cellextra;
            table.UpdateColumnPositionCache(col + i, cellextra);
          }

          columnWidthChanged = true;
        }
      }
    }

    // Heights grow only on the variable-height path and only upward, rounded up to whole pixels;
    // TableHeight and the row cache move by the same delta.
    if (!rowSet.FixedRowHeight)
    {
      double expandedHeight = SimpleGraphicsInterface.CeilToExactPixelsY(layout.Height);
      if (cellContent.rowspan == 1)
      {
        double existingHeight = GetRowHeight(row);
        if (DoubleTolerance.IsGreater(expandedHeight, existingHeight))
        {
          double delta = expandedHeight - existingHeight;
          rowSet.TableHeight += delta;
          SetRowHeight(row, expandedHeight);
          rowHeightChanged = true;
          UpdateRowPositionCache(row, delta);
        }
      }
      else
      {
        if (DoubleTolerance.IsGreater(expandedHeight, height))
        {
          rowSet.TableHeight += expandedHeight - height;

          // Spreads the extra height over every spanned row in whole pixels, the first rows taking
          // the remainder. Example: 5 extra pixels over 2 rows gives perCell 2 and lastCellExtra
          // 1, so the rows grow by 3 and 2 pixels.
          double pixelHeight = SimpleGraphicsInterface.PixelHeight;
          (int perCell, int lastCellExtra) = Math.DivRem(
            (int)Math.Round((expandedHeight - height) / pixelHeight, MidpointRounding.AwayFromZero),
            cellContent.rowspan);

          for (int i = 0; i < cellContent.rowspan; i++)
          {
            double rowheight = GetRowHeight(row + i);
            double cellextra = (i < lastCellExtra ? perCell + 1 : perCell) * pixelHeight;
            SetRowHeight(row + i, rowheight + cellextra);
            UpdateRowPositionCache(row + i, cellextra);
          }

          rowHeightChanged = true;
        }
      }
    }

    return new List<CellVisual>(1) { cellVisual };
  }

  /// <summary>
  /// Only a row above the cached row moves the cached top y; a change at or below it leaves the
  /// cache correct. Example: cache at row 10, y 200; row 3 growing by 4 moves it to 204.
  /// </summary>
  private void UpdateRowPositionCache(int row, double delta)
  {
    if (row < rowYcoordCache.row)
    {
      rowYcoordCache.rowY += delta;
    }
  }

  protected void SetRowHeight(int row, double height)
  {
    rowSet.SetRowHeight(row, height);
  }

  /// <summary>
  /// Sums the heights of rowspan rows starting at row; a rowspan of 0 gives 0.
  /// </summary>
  protected double GetRowSpanHeight(int row, int rowspan)
  {
    double height = 0;
    for (int i = 0; i < rowspan; i++)
    {
      height += rowSet.GetRowHeight(row + i);
    }

    return height;
  }

  protected override double GetRowHeight(int row)
  {
    return rowSet.GetRowHeight(row);
  }

  protected CellStyle GetCellStyle(int row, int col)
  {
    return rowSet.GetCellStyle(row, col);
  }

  protected CellContent GetCellContent(int row, int column)
  {
    return rowSet.GetCellContent(row, column);
  }

  /// <summary>
  /// Hidden columns in the span add nothing to the width.
  /// </summary>
  protected double GetColumnSpanWidth(int startcol, int colspan)
  {
    double width = 0;
    for (int i = 0; i < colspan; i++)
    {
      if (table.ColumnSet.Columns[i + startcol].Visible)
        width += table.ColumnSet.Columns[i + startcol].Width;
    }

    return width;
  }

  /// <summary>
  /// Returns -1 outside 0..TableHeight, including for NaN, since every comparison with NaN is
  /// false. A y equal to TableHeight passes the check and maps to RowCount.
  /// </summary>
  protected override int ConvertYCoordToRowIndex(double y)
  {
    if (!(y >= 0) || !(y <= TableHeight))
      return -1;
    return ConvertYCoordToRowIndexAndTopEdge(y).Item1;
  }

  /// <summary>
  /// Walks from the cached row: upward by subtracting the heights of earlier rows while y is above
  /// the current top, otherwise downward until y falls before the next row's top. Above row 0 it
  /// returns (-1, -1); past the last row it returns RowCount and the bottom edge. Example: rows 20
  /// high, cache at row 0, y 45 gives (2, 40). The cache itself is not changed here.
  /// </summary>
  internal override (int, double) ConvertYCoordToRowIndexAndTopEdge(double y)
  {
    int row = rowYcoordCache.row;
    double rowYpos = rowYcoordCache.rowY;

    // We are above the cached row, must subtract backwards
    if (DoubleTolerance.IsLess(y, rowYpos))
    {
      do
      {
        row--;
        if (row < 0)
          return (-1, -1);
        rowYpos -= GetRowHeight(row);
      } while (!DoubleTolerance.IsGreaterOrEqual(y, rowYpos));

      return (row, rowYpos);
    }
    else // We are below the cached row
    {
      while (true)
      {
        if (row >= rowSet.RowCount) return (row, rowYpos);
        double next = rowYpos + GetRowHeight(row);
        if (DoubleTolerance.IsLess(y, next))
          return (row, rowYpos);

        row++;
        rowYpos = next;
      }
    }
  }

  protected override int ConvertXCoordToColumnIndex(double x)
  {
    if (!(x >= 0) || !(x <= table.TableWidth))
      return -1;
    return table.ConvertXCoordToColumnIndex(x).Item1;
  }

  /// <summary>
  /// On the variable path the walk starts from the cached row instead of row 0. Example: cache at
  /// row 4, y 80, rows 20 high; rowIndex 2 steps back to 60 and then to 40.
  /// </summary>
  internal override double GetYCoord(int rowIndex)
  {
    if (rowSet.FixedRowHeight)
      return rowIndex * rowSet.DefaultRowHeight + tableTop;

    int startrow = rowYcoordCache.row;
    double startrowY = rowYcoordCache.rowY;
    if (rowIndex < startrow)
    {
      do
      {
        startrow--;
        startrowY -= GetRowHeight(startrow);
      } while (rowIndex != startrow);

      return startrowY;
    }
    else
    {
      while (true)
      {
        if (rowIndex == startrow)
          return startrowY;
        startrowY += GetRowHeight(startrow);
        startrow++;
      }
    }
  }

  protected override double GetXCoord(int col)
  {
    return table.GetXCoord(col);
  }

  /// <summary>
  /// The line covers the visible part of the table, from ViewportTop down by the smaller of the
  /// viewport height and the table height. The translate is reset to 0, so later MoveResizingLine
  /// values are offsets from xPos.
  /// </summary>
  internal void AddResizingLine(double xPos)
  {
    resizeLineVisual = new TileVisual(3);

    IDrawingContext context = resizeLineVisual.RenderOpen();

    double top = ViewportTop;
    double bottom = top + Math.Min(ViewportHeight, TableHeight);
    DrawingHelper.DrawLine(context, columnResizePen, new SPoint(xPos, top), new SPoint(xPos, bottom));

    context.Close();
    resizelineTranslate.X = 0;
    resizeLineVisual.Transform = resizelineTranslate;

    AddVisual(resizeLineVisual);
  }

  internal void MoveResizingLine(double xDelta)
  {
    resizelineTranslate.X = xDelta;
  }

  /// <summary>
  /// Does nothing when no resize line is present, so repeated calls are harmless.
  /// </summary>
  internal void RemoveResizingLine()
  {
    if (resizeLineVisual == null) return;
    resizeLineVisual.Transform = null;
    RemoveVisual(resizeLineVisual);
    resizeLineVisual = null;
  }

  /// <summary>
  /// The flags are cleared first so that only growth during this redraw counts. If a column grew,
  /// the whole table is redrawn; if only rows grew, the tiles are rebuilt once more with the grown
  /// heights, because tiles drawn earlier used the old ones.
  /// </summary>
  internal void RedrawCanvas()
  {
    columnWidthChanged = false;
    rowHeightChanged = false;

    var unused = table.Header;
    TableBodyBase body = this;

    double oldTableWidth = body.TableWidth;
    double oldTableHeight = body.TableHeight;

    RemoveAllTiles();
    AddRemoveTiles();

    if (columnWidthChanged)
    {
      table.Redraw(false);
    }
    else if (rowHeightChanged)
    {
      RemoveAllTiles();
      AddRemoveTiles();
    }

    // Report the body size to the table to update scrollable area
    if (DoubleTolerance.AreNotEqual(oldTableWidth, body.TableWidth) ||
        DoubleTolerance.AreNotEqual(oldTableHeight, body.TableHeight))
    {
      table.OnTableBodySizeChanged(new SizeChangedEventArgs()
      {
        PreviousWidth = oldTableWidth, NewWidth = body.TableWidth,
        PreviousHeight = oldTableHeight, NewHeight = body.TableHeight
      });
    }
  }

  internal void RefreshColumn(int col, List<int> rows)
  {
  }

  internal void RefreshRow(int row)
  {
  }

  /// <summary>
  /// Passing the same row again does nothing. A row the RowSet refuses to highlight still becomes
  /// lastMouseOverRow, but no overlay is created for it.
  /// </summary>
  internal void HighlightRow(int row)
  {
    if (row == lastMouseOverRow) return;
    if (rowSet.CanHighlightRowOnMouseOver(row))
    {
      CreateRowHighlightOverlay(row, 0);
      rowHighlightOverlay.Opacity = 1;
    }

    lastMouseOverRow = row;
  }

  /// <summary>
  /// Hides the overlay by its opacity only; the next CreateRowHighlightOverlay replaces it.
  /// </summary>
  internal void DeHighlightRow()
  {
    if (lastMouseOverRow < 0) return;
    if (rowHighlightOverlay != null && rowHighlightOverlay.Opacity > 0)
    {
      rowHighlightOverlay.Opacity = 0;
    }

    lastMouseOverRow = -1;
  }

  /// <summary>
  /// Replaces any existing overlay and carries its opacity over. The band runs from left to
  /// TableWidth, with a line on the row's top and bottom edges.
  /// </summary>
  internal void CreateRowHighlightOverlay(int row, double left)
  {
    double height = GetRowHeight(row);
    double rowPos = GetYCoord(row);

    double opacity = 0;
    if (rowHighlightOverlay != null)
    {
      opacity = rowHighlightOverlay.Opacity;
      RemoveVisual(rowHighlightOverlay);
    }

    rowHighlightOverlay = new TileVisual(3);

    IDrawingContext context = rowHighlightOverlay.RenderOpen();

    DrawingHelper.DrawRectangle(context, RowHighlightBrush, null, new SRect(left, rowPos, TableWidth, height));
    DrawingHelper.DrawLine(context, HighlightPen, new SPoint(left, rowPos), new SPoint(TableWidth, rowPos));
    DrawingHelper.DrawLine(context, HighlightPen, new SPoint(left, rowPos + height),
      new SPoint(TableWidth, rowPos + height));
    rowHighlightOverlay.Opacity = opacity;
    context.Close();


    AddVisual(rowHighlightOverlay);
  }

  protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin,
    SSize newContainerSize)
  {
  }

  /// <summary>
  /// Pairs a row index with its top y, so ConvertYCoordToRowIndexAndTopEdge and GetYCoord can walk
  /// from it instead of from row 0.
  /// </summary>
  private class RowCoordCache
  {
    internal int row;
    internal double rowY;

    internal RowCoordCache(int row, double rowY)
    {
      this.row = row;
      this.rowY = rowY;
    }

    internal void Update(int row, double rowY)
    {
      this.row = row;
      this.rowY = rowY;
    }
  }
}
