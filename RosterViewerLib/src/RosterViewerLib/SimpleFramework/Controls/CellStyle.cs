/*
 * Holds per-cell drawing settings: background colour and opacity, text pen, horizontal alignment,
 * underline, left and right padding, and enabled and fill flags.
 */
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls;

internal class CellStyle
{
	internal SColor BackgroundColor = SColors.White;
	internal Pen ForegroundPen;
	internal double BackgroundOpacity = 1;
	internal ColumnHorizontalAlignment TextHorizontalAlignment;
	internal int RightPadding = -1;
	internal int LeftPadding = -1;
	internal bool TextUnderline = false;
	internal bool IsEnabled { get; set; } = true;
	internal bool FillHorizontal = false;

	internal CellStyle() { }
}
