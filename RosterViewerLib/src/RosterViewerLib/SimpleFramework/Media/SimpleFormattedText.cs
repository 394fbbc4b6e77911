using System;
using System.Collections.Generic;
using System.Globalization;

namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Text laid out in lines with a glyph typeface's advance widths. Line breaks in the text always
    /// start a new line; with wrapping, words that pass maxWidth move to the next line. At most
    /// maxLineCount lines are kept, and with CharacterEllipsis a line that is cut or too wide ends
    /// in an ellipsis within maxWidth. A maxWidth of 0 means no limit.
    /// </summary>
    public class SimpleFormattedText
    {
        private const char Ellipsis = '\u2026';

        public SGlyphTypeface GlyphTypeface { get; }
        public double FontSize { get; }
        public double Width { get; }
        public double Height { get; }

        /// <summary>
        /// One array per line: the glyphs and their advance widths scaled to the font size.
        /// </summary>
        public ushort[][] GlyphIndexes { get; }
        public double[][] AdvanceWidths { get; }

        public SimpleFormattedText(string text, CultureInfo culture, SGlyphTypeface glyphTypeface, double fontSize)
            : this(text, culture, glyphTypeface, fontSize, 0, SimpleTextTrimming.None, int.MaxValue, false)
        {
        }

        public SimpleFormattedText(string text, CultureInfo culture, SGlyphTypeface glyphTypeface, double fontSize, double maxWidth, SimpleTextTrimming trimming, int maxLineCount, bool wrap)
        {
            GlyphTypeface = glyphTypeface;
            FontSize = fontSize;

            List<string> lines = new List<string>();
            bool cut = false;
            foreach (string paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                if (wrap && maxWidth > 0)
                    WrapParagraph(paragraph, maxWidth, lines);
                else
                    lines.Add(paragraph);
            }
            if (lines.Count > Math.Max(1, maxLineCount))
            {
                lines.RemoveRange(Math.Max(1, maxLineCount), lines.Count - Math.Max(1, maxLineCount));
                cut = true;
            }

            GlyphIndexes = new ushort[lines.Count][];
            AdvanceWidths = new double[lines.Count][];
            double width = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i];
                bool last = i == lines.Count - 1;
                if (trimming == SimpleTextTrimming.CharacterEllipsis && ((last && cut) || (maxWidth > 0 && MeasureWidth(line) > maxWidth)))
                    line = TrimWithEllipsis(line, maxWidth);

                GlyphIndexes[i] = new ushort[line.Length];
                AdvanceWidths[i] = new double[line.Length];
                double lineWidth = 0;
                for (int c = 0; c < line.Length; c++)
                {
                    AdvanceWidth advance = glyphTypeface.GetAdvanceWidth(line[c]);
                    GlyphIndexes[i][c] = advance.GlyphIndex;
                    AdvanceWidths[i][c] = advance.Width * fontSize;
                    lineWidth += AdvanceWidths[i][c];
                }
                width = Math.Max(width, lineWidth);
            }
            Width = width;
            Height = lines.Count * glyphTypeface.Height * fontSize;
        }

        private double MeasureWidth(string text)
        {
            double width = 0;
            foreach (char c in text)
                width += GlyphTypeface.GetAdvanceWidth(c).Width * FontSize;
            return width;
        }

        /// <summary>
        /// Drops characters from the end until the rest and the ellipsis fit in maxWidth (no limit
        /// when 0); the ellipsis alone stays when nothing fits.
        /// </summary>
        private string TrimWithEllipsis(string line, double maxWidth)
        {
            double ellipsisWidth = MeasureWidth(Ellipsis.ToString());
            string kept = line.TrimEnd();
            if (maxWidth > 0)
            {
                while (kept.Length > 0 && MeasureWidth(kept) + ellipsisWidth > maxWidth)
                    kept = kept.Substring(0, kept.Length - 1);
            }
            return kept.TrimEnd() + Ellipsis;
        }

        /// <summary>
        /// Greedy word wrap; a word wider than maxWidth on its own is broken between characters.
        /// </summary>
        private void WrapParagraph(string paragraph, double maxWidth, List<string> lines)
        {
            string current = string.Empty;
            foreach (string word in paragraph.Split(' '))
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                if (MeasureWidth(candidate) <= maxWidth)
                {
                    current = candidate;
                    continue;
                }
                if (current.Length > 0)
                    lines.Add(current);
                current = word;
                while (current.Length > 1 && MeasureWidth(current) > maxWidth)
                {
                    int fit = 1;
                    while (fit < current.Length && MeasureWidth(current.Substring(0, fit + 1)) <= maxWidth)
                        fit++;
                    lines.Add(current.Substring(0, fit));
                    current = current.Substring(fit);
                }
            }
            lines.Add(current);
        }
    }
}
