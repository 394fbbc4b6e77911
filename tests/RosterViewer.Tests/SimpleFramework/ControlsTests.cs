/*
 * Exercises the SimpleFramework controls in three groups: grid layout, table data sources and the
 * context menu. GridLayoutTests gives a SimpleGrid its column and row lengths in pixels or stars,
 * with minimums and maximums, and then checks the track sizes and the content containers after
 * Redraw. TableModelTests builds text sources and checks their header and body row sets, sorting,
 * spans over a hidden column and the one-line-per-row file source. ContextMenuTests opens a menu
 * on a redrawn main window and feeds presses and releases through the TestSurface input to check
 * which items answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Solver.Dialogs;
using RosterViewer.Tests.SimpleFrameworkCore;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using Xunit;

namespace RosterViewer.Tests.SimpleFrameworkControls
{
    /// <summary>
    /// Joining the xUnit "SimpleFramework" collection keeps these tests from running in parallel
    /// with the other classes in that collection.
    /// </summary>
    [Collection("SimpleFramework")]
    public class GridLayoutTests
    {
        private readonly TestSurface surface = new TestSurface();

        /// <summary>
        /// The flag only picks the unit. For example, Length(1, true) is one star share and
        /// Length(100, false) is 100 pixels.
        /// </summary>
        private static SimpleGridLength Length(double value, bool star)
        {
            return new SimpleGridLength(value, star ? SimpleGridUnitType.Star : SimpleGridUnitType.Pixel);
        }

        /// <summary>
        /// Two columns in 300 pixels: each case gives both columns' length, minimum and maximum and
        /// the widths they must get.
        /// </summary>
        [Theory]
        [InlineData(100, false, 0, 1, true, 0, 100, 200)]    // pixel, then a star takes the rest
        [InlineData(1, true, 0, 2, true, 0, 100, 200)]       // stars share 1:2
        [InlineData(1, true, 200, 1, true, 0, 200, 100)]     // minimum above the star's share
        [InlineData(10, false, 40, 1, true, 0, 40, 260)]     // pixel width below its minimum
        [InlineData(400, false, 0, 1, true, 30, 400, 30)]    // pixels overflow: the star keeps its minimum
        public void ColumnsShareTheWidthByPixelsStarsAndBounds(double v0, bool star0, double min0, double v1, bool star1, double min1, double width0, double width1)
        {
            // Judging by the setters used, the constructor takes columns first, so this grid has
            // two columns and one row, and SetCellContent(1, 0, …) puts the panel in column 1.
            SimpleGrid grid = new SimpleGrid(2, 1);
            grid.SetColWidth(0, min0, Length(v0, star0));
            grid.SetColWidth(1, min1, Length(v1, star1));
            SimplePanel second = new SimplePanel();
            grid.SetCellContent(1, 0, second);

            // The origin (5, 7) offsets every container, so the second panel's left edge is
            // expected at 5 plus the first column's width. In the last case the widths 400 and 30
            // add up to more than the 300 given.
            grid.Redraw(new SPoint(5, 7), new SSize(300, 50));

            // The third argument compares to six decimal places, so star shares that come out
            // fractional still match.
            Assert.Equal(width0, grid.GetColWidth(0), 6);
            Assert.Equal(width1, grid.GetColWidth(1), 6);
            Assert.Equal(new SRect(5 + width0, 7, width1, 50), second.Container);
        }

        [Fact]
        public void RowMaximumHandsTheRestToTheOtherStar()
        {
            // Three rows in 200 pixels, with the fourth argument on row 0 as its maximum. The
            // 20-pixel row leaves 180, split as 90 per star. Row 0 is capped at 40, so row 2 takes
            // the other 140.
            SimpleGrid grid = new SimpleGrid(1, 3);
            grid.SetRowHeight(0, 0, Length(1, true), 40);
            grid.SetRowHeight(1, 0, Length(20, false));
            grid.SetRowHeight(2, 0, Length(1, true));

            grid.Redraw(new SPoint(0, 0), new SSize(100, 200));

            Assert.Equal(new[] { 40.0, 20.0, 140.0 }, Enumerable.Range(0, 3).Select(grid.GetRowHeight));
        }

        [Fact]
        public void SpannedContentCoversItsTracksLessPadding()
        {
            // The stretch row gets 100 - 30 = 70. A 2x2 span from (0, 0) therefore covers 50 + 70
            // = 120 wide and 30 + 70 = 100 high.
            SimpleGrid grid = new SimpleGrid(3, 2);
            grid.SetColWidth(0, 0, Length(50, false));
            grid.SetColWidth(1, 0, Length(70, false));
            grid.SetColWidth(2, 0, Length(1, true));
            grid.SetRowHeight(0, 0, Length(30, false));
            grid.SetRowHeight(1, 0, Length(1, true));
            SimplePanel spanning = new SimplePanel();
            grid.SetCellContent(0, 0, spanning, new CellProperties { ColSpan = 2, RowSpan = 2, leftpadding = 4, toppadding = 3, rightpadding = 2, bottompadding = 1 });

            grid.Redraw(new SPoint(10, 20), new SSize(200, 100));

            // The origin moves by the left and top padding (10 + 4, 20 + 3), and the size shrinks
            // by both paddings on each axis.
            Assert.Equal(new SRect(14, 23, 120 - 6, 100 - 4), spanning.Container);
        }

        /// <summary>
        /// A splitter between a star row and a pixel row with a minimum of 20: the pixel row takes
        /// the move, but never below its minimum.
        /// </summary>
        [Theory]
        [InlineData(-50, 150)]
        [InlineData(50, 50)]
        [InlineData(150, 20)]
        public void SplitterMovesHeightBetweenItsNeighbours(double move, double lowerHeight)
        {
            // The 304 pixels split as 200 star, 4 splitter and 100 lower, so the two neighbours
            // always share 300. A move of +150 would leave the lower row at -50, so it stops at
            // its minimum of 20 and the star row takes 280.
            SimpleGrid grid = new SimpleGrid(1, 3);
            grid.SetRowHeight(0, 0, Length(1, true));
            grid.SetRowHeight(1, 0, Length(4, false));
            grid.SetRowHeight(2, 20, Length(100, false));
            // The splitter goes in column 0, row 1, between the star row and the pixel row.
            HorizontalGridSplitter splitter = new HorizontalGridSplitter(Theme.Current.GridSplitterBrush, 4);
            grid.SetCellContent(0, 1, splitter);
            grid.Redraw(new SPoint(0, 0), new SSize(100, 304));

            grid.MoveSplitter(splitter, move, true);

            Assert.Equal(lowerHeight, grid.GetRowHeight(2), 6);
            Assert.Equal(300 - lowerHeight, grid.GetRowHeight(0), 6);
        }
    }

    [Collection("SimpleFramework")]
    public class TableModelTests
    {
        private readonly TestSurface surface = new TestSurface();

        /// <summary>
        /// Builds two columns, Name at 80 wide and Hours at 50, and turns each string into a body
        /// cell in order. A shorter row simply gets fewer cells.
        /// </summary>
        private static TextTableDataSource Source(params string[][] rows)
        {
            TextTableDataSource source = new TextTableDataSource(new TableColumn("Name", 80, 0), new TableColumn("Hours", 50, 1));
            foreach (string[] row in rows)
            {
                source.bodyRowSet.AddRow(row.Select(text => new ContentAndStyle(text)).ToArray());
            }
            return source;
        }

        private static string[] Column(TableDataSource source, int column)
        {
            // Row set 0 is the header and row set 1 the body, so only the added rows are read.
            RowSet body = source.RowSets[1];
            return Enumerable.Range(0, body.RowCount).Select(row => body.GetCellContent(row, column).ToString()).ToArray();
        }

        [Fact]
        public void RowSetsGiveTheHeaderTitlesAndTheRowsAdded()
        {
            CellStyle style = new CellStyle();
            TextTableDataSource source = Source(new[] { "Ann", "38" });
            // Bob's row is given a single cell, which leaves its Hours column empty.
            source.bodyRowSet.AddRow(new ContentAndStyle("Bob", style));

            RowSet header = source.RowSets[0];
            RowSet body = source.RowSets[1];
            Assert.Equal(1, header.RowCount);
            Assert.Equal(CellContent.ContentType.Header, header.GetCellContent(0, 1).CellContentType);
            Assert.Equal("Hours", header.GetCellContent(0, 1).ToString());
            Assert.Equal(2, body.RowCount);
            Assert.Equal(2 * body.DefaultRowHeight, body.TableHeight);
            Assert.Equal(new[] { "Ann", "Bob" }, Column(source, 0));
            Assert.Same(style, body.GetCellStyle(1, 0));
            // The second row has no Hours cell, so it shows an empty one without a style.
            Assert.Same(CellContent.EmptyNotSpanned, body.GetCellContent(1, 1));
            Assert.Null(body.GetCellStyle(1, 1));
        }

        [Theory]
        [InlineData(false, new[] { "Cy", "Ann", "Bob", "Dan" })]
        [InlineData(true, new[] { "Dan", "Ann", "Bob", "Cy" })]
        public void SortingOrdersRowsByTheColumnTextKeepingTies(bool descending, string[] names)
        {
            // The Hours values are text. Ann and Bob tie at "20" and stay in insertion order in
            // both directions: ascending gives Cy, Ann, Bob, Dan and descending gives Dan, Ann,
            // Bob, Cy.
            TextTableDataSource source = Source(new[] { "Ann", "20" }, new[] { "Bob", "20" }, new[] { "Cy", "10" }, new[] { "Dan", "30" });

            source.SortColumn(1, descending ? TableColumn.SortOrder.Decscending : TableColumn.SortOrder.Ascending);

            Assert.Equal(names, Column(source, 0));
        }

        /// <summary>
        /// Name spans the hidden middle column: the right-aligned cell ends at Name's right edge,
        /// growing to its text takes Name alone wider, and the hidden column keeps its width.
        /// </summary>
        [Theory]
        [InlineData(false, "38")]
        [InlineData(true, "a text wider than both columns")]
        public void SpanOverAHiddenColumnDrawsAndGrowsOnlyTheVisibleColumns(bool expand, string text)
        {
            TextTableDataSource source = new TextTableDataSource(new TableColumn("Name", 80, 0) { ExpandToContentWidth = expand }, new TableColumn("Hidden", 50, 1) { Visible = false }, new TableColumn("Hours", 50, 2));
            CellStyle right = new CellStyle { TextHorizontalAlignment = ColumnHorizontalAlignment.Right, RightPadding = 0 };
            // The first cell spans two columns, so the next cell is the LeftSpannedEmpty
            // placeholder that the span covers.
            source.bodyRowSet.AddRow(new ContentAndStyle(new CellContent(CellContent.ContentType.ClickableText, text) { colspan = 2 }, right), new ContentAndStyle(CellContent.LeftSpannedEmpty, null), new ContentAndStyle("38"));
            // Turning off fill-to-container leaves each column at its set width, or at the width
            // it grew to.
            ReadOnlyTable table = new ReadOnlyTable(source) { ResizeColumnsToFillContainer = false };

            table.Redraw(new SPoint(0, 0), new SSize(400, 100));

            TableColumn[] columns = source.ColumnSet.Columns;
            Assert.Equal(expand, columns[0].Width > 80);
            Assert.Equal(50, columns[1].Width);
            // The hidden column keeps its 50 but adds nothing to the table width.
            Assert.Equal(columns[0].Width + columns[2].Width, table.TableWidth);
            // With right alignment and no right padding, the drawn cell's right bound equals
            // Name's width, so the span ends there and not at the hidden column.
            Assert.Equal(columns[0].Width, ((ClickableCell)table.Body.GetCachedVisuals(0, 0).Single()).Bounds.Right);
        }

        [Fact]
        public void TextFileSourceShowsOneLinePerRowWithoutHeader()
        {
            // The "N" GUID format gives a bare 32-hex-digit name, so parallel or repeated runs
            // don't share a file.
            string path = Path.Combine(Path.GetTempPath(), "rv-controls-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, "<a>\r\n  <b/>\r\n</a>");
            try
            {
                // The second argument is the row height; 14 per line is what the body's
                // TableHeight is checked against.
                TextFileTableDataSource source = new TextFileTableDataSource(File.ReadAllText(path), 14);

                Assert.Equal(0, source.RowSets[0].RowCount);
                Assert.Equal(0, source.RowSets[0].TableHeight);
                Assert.Equal(new[] { "<a>", "  <b/>", "</a>" }, Column(source, 0));
                Assert.Equal(3 * 14, source.RowSets[1].TableHeight);
                Assert.True(source.ColumnSet.Columns.Single().ExpandToContentWidth);
            }
            finally
            {
                // The temporary file is removed even when an assertion fails.
                File.Delete(path);
            }
        }
    }

    [Collection("SimpleFramework")]
    public class ContextMenuTests : IDisposable
    {
        private readonly TestSurface surface = new TestSurface();
        private readonly SimpleContextMenu menu;
        private readonly List<string> clicks = new List<string>();

        /// <summary>
        /// Opened at (10, 10): rows Open 10-32, Save (disabled) 32-54, a separator 54-62 and Exit
        /// 62-84; the hidden item is not shown.
        /// </summary>
        public ContextMenuTests()
        {
            MainSimpleWindow main = new MainSimpleWindow();
            // The window is laid out at 400x300 before the menu is opened on it.
            main.Redraw(new SPoint(0, 0), new SSize(400, 300));
            menu = new SimpleContextMenu(main);
            menu.Items.Add(Item("Open", true, true));
            menu.Items.Add(Item("Save", false, true));
            menu.Items.Add(new SimpleMenuSeparator());
            menu.Items.Add(Item("Gone", true, false));
            menu.Items.Add(Item("Exit", true, true));
            menu.Open(new SPoint(10, 10));
        }

        private SimpleMenuItem Item(string header, bool enabled, bool visible)
        {
            SimpleMenuItem item = new SimpleMenuItem { Header = header, IsEnabled = enabled, IsVisible = visible };
            // rowIndex counts only the shown rows. The separator is row 2, and the hidden "Gone"
            // item takes no row, so Exit reports row 3.
            item.Click += (sender, e) => clicks.Add(header + "@" + e.rowIndex);
            return item;
        }

        public void Dispose()
        {
            // Close is static, so each test closes whatever menu is open before the next one opens
            // its own.
            SimpleContextMenu.Close();
        }

        [Theory]
        [InlineData(20, "Open@0", false)]
        [InlineData(40, null, true)]
        [InlineData(58, null, true)]
        [InlineData(70, "Exit@3", false)]
        public void OnlyEnabledItemsAnswerAClick(double y, string click, bool staysOpen)
        {
            // A release at x 30 lands on Open (y 20), the disabled Save (y 40), the separator (y
            // 58) or Exit (y 70). Only Open and Exit fire and close the menu. A closed menu shows
            // as a null Parent.
            surface.Input.Release(30, y);

            Assert.Equal(click == null ? new string[0] : new[] { click }, clicks);
            Assert.Equal(staysOpen, menu.Parent != null);
        }

        [Fact]
        public void PressOutsideClosesWithoutClick()
        {
            // (300, 200) is outside every menu row. The press closes the menu and fires no item.
            surface.Input.Press(300, 200);

            Assert.Empty(clicks);
            Assert.Null(menu.Parent);
        }
    }
}
