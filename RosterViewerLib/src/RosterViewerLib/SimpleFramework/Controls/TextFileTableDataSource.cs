/*
 * Splits a text into lines and serves each line as a text cell in one column, under a header row
 * set that shows nothing.
 */
using System;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// Shows a text one line per row in a single column that grows to the longest line, with no
	/// header.
	/// </summary>
	internal class TextFileTableDataSource : TableDataSource
	{
		private readonly ColumnSet columnSet;
		private readonly RowSet[] rowSets;

		internal override ColumnSet ColumnSet => this.columnSet;

		internal override RowSet[] RowSets => this.rowSets;

		internal TextFileTableDataSource(string text, double rowHeight)
		{
			// Line breaks of "\r\n" are made "\n" first so no "\r" is left on a line. A trailing
			// line break gives one empty last row, and empty text gives a single empty row.
			string[] lines = text.Replace("\r\n", "\n").Split('\n');
			// The width of 10 is a starting value, since the column grows to its content.
			this.columnSet = new ColumnSet(new TableColumn[] { new TableColumn("Text", 10, 0) { ExpandToContentWidth = true, Sortable = false } });
			this.rowSets = new RowSet[] { new HiddenHeaderRowSet(), new LineRowSet(lines, rowHeight) };
		}

		private class LineRowSet : RowSet
		{
			private readonly string[] lines;

			internal LineRowSet(string[] lines, double rowHeight)
				: base(rowHeight)
			{
				this.lines = lines;
				// The body's height is one row height per line.
				this.TableHeight = rowHeight * lines.Length;
			}

			internal override int RowCount => this.lines.Length;

			internal override CellContent GetCellContent(int row, int column)
			{
				return new CellContent(CellContent.ContentType.Text, this.lines[row]);
			}
		}
	}
}
