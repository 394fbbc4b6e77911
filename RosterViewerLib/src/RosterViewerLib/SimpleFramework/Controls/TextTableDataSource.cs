using System;
using System.Collections.Generic;
using System.Linq;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
	/// <summary>
	/// A table of text rows under a header row of the column titles. Rows are added through
	/// bodyRowSet; a sort orders them by the text of one column.
	/// </summary>
	internal class TextTableDataSource : TableDataSource
	{
		private readonly ColumnSet columnSet;
		private readonly RowSet[] rowSets;
		internal readonly BodyRowSet bodyRowSet;

		internal override ColumnSet ColumnSet => this.columnSet;

		internal override RowSet[] RowSets => this.rowSets;

		internal TextTableDataSource(params TableColumn[] columns)
		{
			double rowHeight = SimpleGraphicsInterface.RoundToExactPixelsY(20);
			this.columnSet = new ColumnSet(columns);
			this.bodyRowSet = new BodyRowSet(rowHeight);
			this.rowSets = new RowSet[] { new HeaderRowSet(this.columnSet, rowHeight), this.bodyRowSet };
		}

		/// <summary>
		/// Ordinal comparison of the cells' text; rows keep their order where texts are equal.
		/// </summary>
		internal override void SortColumn(int col, TableColumn.SortOrder sortOrder)
		{
			Func<ContentAndStyle[], string> text = cells => BodyRowSet.CellText(cells, col);
			List<ContentAndStyle[]> sorted = sortOrder == TableColumn.SortOrder.Decscending
				? this.bodyRowSet.rows.OrderByDescending(text, StringComparer.Ordinal).ToList()
				: this.bodyRowSet.rows.OrderBy(text, StringComparer.Ordinal).ToList();
			this.bodyRowSet.rows.Clear();
			this.bodyRowSet.rows.AddRange(sorted);
		}

		/// <summary>
		/// One row of the column titles.
		/// </summary>
		internal class HeaderRowSet : RowSet
		{
			private readonly ColumnSet columnSet;

			internal HeaderRowSet(ColumnSet columnSet, double rowHeight)
				: base(rowHeight)
			{
				this.columnSet = columnSet;
				this.TableHeight = rowHeight;
			}

			internal override int RowCount => 1;

			internal override CellContent GetCellContent(int row, int column)
			{
				return new CellContent(CellContent.ContentType.Header, this.columnSet.Columns[column].HeaderTitle);
			}
		}

		/// <summary>
		/// The text rows; a row shorter than the column count shows empty cells at its end.
		/// </summary>
		internal class BodyRowSet : RowSet
		{
			internal readonly List<ContentAndStyle[]> rows = new List<ContentAndStyle[]>();

			internal BodyRowSet(double rowHeight)
				: base(rowHeight)
			{
			}

			internal override int RowCount => this.rows.Count;

			internal ContentAndStyle[] AddRow(params ContentAndStyle[] cells)
			{
				this.rows.Add(cells);
				this.TableHeight += this.DefaultRowHeight;
				return cells;
			}

			internal override CellContent GetCellContent(int row, int column)
			{
				ContentAndStyle[] cells = this.rows[row];
				return column < cells.Length ? cells[column].Content : CellContent.EmptyNotSpanned;
			}

			internal override CellStyle GetCellStyle(int row, int column)
			{
				ContentAndStyle[] cells = this.rows[row];
				return column < cells.Length ? cells[column].Style : null;
			}

			internal static string CellText(ContentAndStyle[] cells, int column)
			{
				return column < cells.Length ? cells[column].Content.ToString() : string.Empty;
			}
		}
	}
}
