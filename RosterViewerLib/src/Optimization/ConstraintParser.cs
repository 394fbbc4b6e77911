/*
 * Parses a constraint report into a ScrollableTable. Text that contains "<table" anywhere is read
 * as HTML: each tr becomes a row of cleaned cell texts, and the first row gives the titles. Any
 * other text gets an empty title row, and each of its lines becomes a one-cell row. Column widths
 * come from the longest line in each column, and a single empty title hides the header.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    /// <summary>
    /// Turns the report of a constraint into a table. A report is an HTML table (its first row
    /// the column titles) or plain text, shown one line a row.
    /// </summary>
    internal static class ConstraintParser
    {
        /// <summary>
        /// The lazy group with Singleline lets each match span lines, and the match stops at the
        /// first closing tag after its opening one.
        /// </summary>
        private static readonly Regex Row = new Regex(@"<tr\b[^>]*>(.*?)</tr>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex Cell = new Regex(@"<t[dh]\b[^>]*>(.*?)</t[dh]>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static readonly Regex LineBreak = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only spans with nothing but whitespace inside match, so a marked span that holds text is
        /// left to the generic tag strip.
        /// </summary>
        private static readonly Regex Tick = new Regex(@"<span\b[^>]*class=""cnstTick""[^>]*>\s*</span>", RegexOptions.IgnoreCase);
        private static readonly Regex Cross = new Regex(@"<span\b[^>]*class=""cnstCross""[^>]*>\s*</span>", RegexOptions.IgnoreCase);
        private static readonly Regex Tag = new Regex(@"<[^>]*>");

        /// <summary>
        /// Null when the text holds a table without rows, or a row without cells.
        /// </summary>
        internal static ScrollableTable Parse(string text)
        {
            List<string[]> rows = new List<string[]>();
            if (text.IndexOf("<table", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                foreach (Match row in Row.Matches(text))
                {
                    List<string> cells = new List<string>();
                    foreach (Match cell in Cell.Matches(row.Groups[1].Value))
                    {
                        cells.Add(CellText(cell.Groups[1].Value));
                    }
                    // One row without cells makes the whole parse return null rather than skipping
                    // that row.
                    if (cells.Count == 0)
                    {
                        return null;
                    }
                    rows.Add(cells.ToArray());
                }
                if (rows.Count == 0)
                {
                    return null;
                }
            }
            else
            {
                // The empty first row becomes the title row, so every line lands in the body and
                // the header is hidden; for example "a\r\nb" gives the body rows "a" and "b".
                rows.Add(new string[] { "" });
                foreach (string line in text.Replace("\r", "").Split('\n'))
                {
                    rows.Add(new string[] { line });
                }
            }
            string[] titles = rows[0];
            // Rows may differ in length; the widest row sets the column count, and shorter rows
            // simply get fewer cells.
            int columnCount = 0;
            foreach (string[] row in rows)
            {
                columnCount = Math.Max(columnCount, row.Length);
            }
            TableColumn[] columns = new TableColumn[columnCount];
            // Width example: a longest line of 10 characters gives 82, and 60 characters gives
            // 432, capped at 400. An empty column gives 12, raised to 40. Titles count toward the
            // longest line.
            for (int c = 0; c < columnCount; c++)
            {
                int longest = 0;
                foreach (string[] row in rows)
                {
                    if (c < row.Length)
                    {
                        foreach (string line in row[c].Split('\n'))
                        {
                            longest = Math.Max(longest, line.Length);
                        }
                    }
                }
                // About 7 pixels a character, within 40 to 400.
                columns[c] = new TableColumn(c < titles.Length ? titles[c] : "", Math.Max(40, Math.Min(400, longest * 7 + 12)), c);
            }
            TextTableDataSource source = new TextTableDataSource(columns);
            // Starting at 1 keeps the title row out of the body.
            for (int r = 1; r < rows.Count; r++)
            {
                ContentAndStyle[] cells = new ContentAndStyle[rows[r].Length];
                for (int c = 0; c < cells.Length; c++)
                {
                    cells[c] = new ContentAndStyle(rows[r][c]);
                }
                source.bodyRowSet.AddRow(cells);
            }
            ScrollableTable table = new ScrollableTable(source);
            table.Table.ResizeColumnsToFillContainer = false;
            if (titles.Length == 1 && titles[0] == "")
            {
                table.HideHeader();
            }
            return table;
        }

        /// <summary>
        /// A cell's text: ticks and crosses as Yes and No, line breaks as new lines, other tags
        /// dropped and entities decoded.
        /// </summary>
        private static string CellText(string html)
        {
            // Ticks, crosses and line breaks are replaced before Tag strips the remaining tags,
            // which would otherwise erase them. Decoding comes last, so an encoded "&lt;" survives
            // as a literal "<".
            string text = Tick.Replace(html, "Yes");
            text = Cross.Replace(text, "No");
            text = LineBreak.Replace(text, "\n");
            text = Tag.Replace(text, "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
