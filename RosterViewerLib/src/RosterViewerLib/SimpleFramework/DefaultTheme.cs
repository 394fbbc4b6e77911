/*
 * Builds the brushes, pens, colors and typefaces used for drawing, picking a light or dark palette
 * from the single constructor flag. The constructor fills most members in one branch per palette,
 * then sets shared members after the branch: typefaces, column pens, overlay gradients and
 * disabled-control styling. Several members are set to the same object as another member instead
 * of getting their own, and later assignments read earlier ones, so the order of assignment
 * matters. Construction throws InvalidOperationException when a required typeface cannot be
 * obtained from GraphicsInterface.Current, so that must be usable before a theme is created.
 */
using RosterViewerLib.SimpleFramework.Media;
using System.Collections.Generic;
using System.Globalization;

namespace RosterViewerLib.SimpleFramework {
	public class DefaultTheme {

		public SBrush BackgroundBrush { get; set; }
		public SColor TblHeaderBackgroundColor { get; set; }

		/// <summary>
		/// Not assigned by the constructor, so it stays white for both palettes unless a caller in
		/// this assembly changes it.
		/// </summary>
		internal SBrush WindowBackgroundBrush = SBrushes.White;

		public SBrush ForegroundBrush { get; set; }

		/// <summary>
		/// The constructor never sets this, so every theme starts with the invariant culture.
		/// </summary>
		public CultureInfo Culture = CultureInfo.InvariantCulture;

		internal SBrush BetweenDaysBrush;

		internal Pen DayColumnPen;
		internal Pen ColumnPen;
		internal Pen CoverColumnPen;
		internal Pen ShiftScalePen;

		public SBrush FrozenBrush;

		internal SBrush CoverTblVioForeground;
		internal Pen CoverTblVioBorderPen;

		internal SLinearGradientBrush ShiftOverlayBrush;
		internal Pen SelectionBoxBorderPen;

		internal SLinearGradientBrush ShinyShiftBrush;
		internal Pen ViolationHighlightPenTasksView;
		internal Pen WarningHighlightPenTasksView;
		internal Pen ViolationHighlightPenShiftsView;

		internal SLinearGradientBrush MenuItemShiftBrush;

		internal double PopupFontSize;

		/// <summary>
		/// Public fields that keep their initial value of 4 in both palettes; callers may change
		/// them after construction.
		/// </summary>
		public double RectangleCornerRadiusX = 4;
		public double RectangleCornerRadiusY = 4;

		internal SColor BackgroundBrushColor;
		internal SColor TabsTblHeaderBackgroundColor;
		internal SBrush StatusbarForeground;
		internal double GridSplitterThickness = 4;
		internal SBrush TblHeaderBackgroundBrush;
		internal SBrush ColumnHeaderHighlightBackgroundBrush;
		internal SBrush ColumnHeaderHighlightForegroundBrush;
		internal Pen WindowBorderPen;
		internal Pen ThinDarkPen;
		internal Pen TblInternalBorderPen;
		internal Pen TblHeaderBorderPen;
		internal Pen TblRowPen;
		internal SBrush HighlightBrush;
		internal SBrush DebugHighlightBrush;
		internal Pen HighlightBorderPen;
		internal Pen DisabledControlBorderPen;
		internal SBrush TextHighlightBrush;
		internal SGlyphTypeface FixedWidthGlyphTypeface;
		public SGlyphTypeface DefaultGlyphTypeface;
		internal SGlyphTypeface TableGlyphTypeface;
		public Pen HyperlinkPen;
		internal Pen StatusBarLabelBorderPen;
		public SBrush StatusbarBackground { get; set; }
		internal SBrush ToolbarForeground;
		internal SBrush PopUpForeground;
		public bool DarkBackground { get; set; } = false;
		internal SBrush ToolbarBackground;
		internal SBrush PopupBackgroundBrush;
		internal SBrush GridSplitterBrush;
		internal SBrush TabBackgroundBrush;
		internal Pen TabBorderPen;
		internal Pen TabSelectedBorderPen;
		internal SBrush TabSelectedBackgroundBrush;
		internal SBrush TabHoverForegroundBrush;
		internal SBrush TabHoverBrush;
		internal SBrush TabForegroundBrush;
		internal SBrush TabControlBackgroundBrush;
		internal SBrush DisabledControlForegroundBrush;

		/// <summary>
		/// The flag is stored in DarkBackground and picks the branch below; every member it affects
		/// is reassigned here, so changing the property later does not switch the colors.
		/// </summary>
		public DefaultTheme(bool darkBackground) {
			DarkBackground = darkBackground;

			if (!darkBackground) {
				ForegroundBrush = SBrushes.Black;

				CoverTblVioForeground = SBrushes.Red;
				BackgroundBrush = SBrushes.White;
				BackgroundBrushColor = SColors.White;


				ColumnHeaderHighlightBackgroundBrush = SBrushes.WhiteSmoke;
				ColumnHeaderHighlightForegroundBrush = SBrushes.Black;

				// Uses PixelHeight for thickness, while the other one-pixel pens here use
				// PixelWidth; the dark branch builds the same pen.
				TblRowPen = new Pen(new SSolidColorBrush(SColor.FromRgb(160, 160, 160)), SimpleGraphicsInterface.PixelHeight);

				// The brush uses absolute coordinates from (2,2) to (0,0) with Repeat, so one
				// gradient period spans a diagonal of about 2.83 units. Stops hold color1 (alpha
				// 54) from 0 to 0.3, then jump to fully transparent, giving diagonal stripes about
				// 0.85 units wide every 2.83 units.
				var color1 = SColor.FromArgb(54, 0, 0, 0);
				var color2 = SColor.FromArgb(0, 0, 0, 0);
				FrozenBrush = new SLinearGradientBrush() { StartPoint = new SPoint(2, 2), EndPoint = new SPoint(0, 0), MappingMode = SBrushMappingMode.Absolute, SpreadMethod = SGradientSpreadMethod.Repeat };
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color1, 0.0));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color1, 0.3));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color2, 0.3));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color2, 1));

				// Light and dark popups share these colors; only the background opacity differs
				// (0.87 here, 0.8 in the dark branch).
				PopUpForeground = SBrushes.Silver;
				PopupBackgroundBrush = new SSolidColorBrush(SKnownColor.Blue);
				PopupBackgroundBrush.Opacity = 0.87;

				// The color is kept separately from the brush built from it, so code needing an
				// SColor and code needing an SBrush see the same value.
				TblHeaderBackgroundColor = SColors.White;
				TblHeaderBackgroundBrush = new SSolidColorBrush(TblHeaderBackgroundColor);
				TblHeaderBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(100, 100, 100)), SimpleGraphicsInterface.PixelWidth);

				TabsTblHeaderBackgroundColor = SColor.FromRgb(230, 230, 230);

				BetweenDaysBrush = new SSolidColorBrush(SKnownColor.Pink);
				BetweenDaysBrush.Opacity = 0.3;
				DayColumnPen = new Pen(new SSolidColorBrush(SColor.FromRgb(159, 159, 159)), SimpleGraphicsInterface.PixelWidth);

				HighlightBrush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
				HighlightBrush.Opacity = 0.3;
				// The initializer only sets thickness and brush, so the opacity is set afterwards
				// on the pen's brush.
				HighlightBorderPen = new Pen() {
					Thickness = 1,
					Brush = new SSolidColorBrush(SKnownColor.LightSkyBlue),
				};
				HighlightBorderPen.Brush.Opacity = 1;

				TextHighlightBrush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
				TextHighlightBrush.Opacity = 0.4;

				// Light palette: task-view violations get a 2-unit red line and warnings a
				// 0.5-unit orange-red line, so the two can be told apart.
				ViolationHighlightPenTasksView = new Pen() {
					Thickness = 2,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.Red)
				};
				ViolationHighlightPenTasksView.Brush.Opacity = 1;

				WarningHighlightPenTasksView = new Pen() {
					Thickness = 0.5,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.OrangeRed)
				};
				WarningHighlightPenTasksView.Brush.Opacity = 1;

				SelectionBoxBorderPen = new Pen() {
					Thickness = 1,
					Brush = new SSolidColorBrush(SColor.FromArgb(255, 80, 80, 80)),
				};

				// Alpha goes from 8 at offset 0 to 136 at offset 1 along the line from (0.5,0) to
				// (0.5,1), a top-to-bottom fade of light grey (232).
				ShinyShiftBrush = new SLinearGradientBrush();
				ShinyShiftBrush.StartPoint = new SPoint(.5, 0);
				ShinyShiftBrush.EndPoint = new SPoint(.5, 1);
				ShinyShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(8, 232, 232, 232), 0.0));
				ShinyShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(136, 232, 232, 232), 1.0));

				ViolationHighlightPenShiftsView = new Pen() {
					Thickness = 2,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.Red)
				};
				ViolationHighlightPenShiftsView.Brush.Opacity = 1;

				// The hyperlink pen is 0.5 units thick in both palettes; only its color changes
				// (blue here, yellow when dark).
				HyperlinkPen = new Pen(SBrushes.Blue, .5);

				TabBackgroundBrush = SBrushes.WhiteSmoke;
				TabBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(62, 62, 62)), SimpleGraphicsInterface.PixelWidth);
				// From here the tab, status bar and toolbar members reuse objects set above rather
				// than new ones, so they must stay after ForegroundBrush and BackgroundBrush are
				// set or they would be null. Shared instances mean a change to one, such as its
				// Opacity, shows in all of them.
				TabSelectedBorderPen = TabBorderPen;
				TabSelectedBackgroundBrush = BackgroundBrush;
				TabHoverForegroundBrush = ForegroundBrush;
				TabHoverBrush = SBrushes.White;
				TabForegroundBrush = ForegroundBrush;
				TabControlBackgroundBrush = BackgroundBrush;

				StatusbarForeground = ForegroundBrush;
				StatusbarBackground = new SSolidColorBrush(SColor.FromRgb(248, 248, 248));
				StatusBarLabelBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(88, 88, 88)), .5);

				ToolbarForeground = new SSolidColorBrush(SColor.FromRgb(251, 252, 252));
				ToolbarBackground = new SSolidColorBrush(SColor.FromRgb(248, 248, 248));
			} else {
				// Dark palette: silver text on a grey (80,80,80) background, with yellow taking
				// the place of red for violations.
				ForegroundBrush = SBrushes.Silver;
				CoverTblVioForeground = SBrushes.Yellow;
				BackgroundBrushColor = SColor.FromArgb(255, 80, 80, 80);
				BackgroundBrush = new SSolidColorBrush(BackgroundBrushColor);

				ColumnHeaderHighlightBackgroundBrush = SBrushes.LightGray;
				ColumnHeaderHighlightForegroundBrush = SBrushes.DarkGray;


				TblRowPen = new Pen(new SSolidColorBrush(SColor.FromRgb(160, 160, 160)), SimpleGraphicsInterface.PixelHeight);
				// Same stripe geometry as the light FrozenBrush, but with white instead of black
				// so the stripes show on the dark background.
				var color1 = SColor.FromArgb(54, 255, 255, 255);
				var color2 = SColor.FromArgb(0, 255, 255, 255);
				FrozenBrush = new SLinearGradientBrush() { StartPoint = new SPoint(2, 2), EndPoint = new SPoint(0, 0), MappingMode = SBrushMappingMode.Absolute, SpreadMethod = SGradientSpreadMethod.Repeat };
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color1, 0.0));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color1, 0.3));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color2, 0.3));
				((SLinearGradientBrush)FrozenBrush).GradientStops.Add(new SGradientStop(color2, 1));

				PopUpForeground = SBrushes.Silver;
				PopupBackgroundBrush = new SSolidColorBrush(SKnownColor.Blue);
				PopupBackgroundBrush.Opacity = 0.8;

				// Table headers and tab headers use the same dark grey (93,91,91) in this palette.
				TblHeaderBackgroundColor = SColor.FromArgb(255, 93, 91, 91);
				TblHeaderBackgroundBrush = new SSolidColorBrush(TblHeaderBackgroundColor);
				TblHeaderBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(160, 160, 160)), SimpleGraphicsInterface.PixelWidth);

				TabsTblHeaderBackgroundColor = SColor.FromArgb(255, 93, 91, 91);

				SelectionBoxBorderPen = new Pen() {
					Thickness = 1,
					Brush = new SSolidColorBrush(SKnownColor.White),
				};


				BetweenDaysBrush = new SSolidColorBrush(SKnownColor.Pink);
				BetweenDaysBrush.Opacity = 0.1;
				// Unlike the light branch, this pen reuses the static pink brush instead of a new
				// one.
				DayColumnPen = new Pen(SBrushes.Pink, SimpleGraphicsInterface.PixelWidth);

				HighlightBrush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
				HighlightBrush.Opacity = 0.1;

				TextHighlightBrush = new SSolidColorBrush(SKnownColor.LightSkyBlue);
				TextHighlightBrush.Opacity = 0.2;

				HighlightBorderPen = new Pen() {
					Thickness = 1,
					Brush = new SSolidColorBrush(SKnownColor.LightSkyBlue),
				};
				HighlightBorderPen.Brush.Opacity = 0.8;

				// Neither the task-view violation nor warning pen sets Opacity, and both are
				// 0.5-unit yellow, so in this palette the two look the same.
				ViolationHighlightPenTasksView = new Pen() {
					Thickness = 0.5,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.Yellow)
				};

				WarningHighlightPenTasksView = new Pen() {
					Thickness = 0.5,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.Yellow)
				};

				ShinyShiftBrush = new SLinearGradientBrush();
				ShinyShiftBrush.StartPoint = new SPoint(.5, 0);
				ShinyShiftBrush.EndPoint = new SPoint(.5, 1);
				ShinyShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(8, 255, 255, 255), 0.0));
				ShinyShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(136, 255, 255, 255), 1.0));

				// In the dark palette the shifts-view violation pen is 1 unit thick, half the 2
				// units used in the light palette.
				ViolationHighlightPenShiftsView = new Pen() {
					Thickness = 1,
					DashStyle = SDashStyles.Solid,
					Brush = new SSolidColorBrush(SKnownColor.Yellow)
				};

				HyperlinkPen = new Pen(SBrushes.Yellow, .5);

				// Reuses the table header brush, so it depends on TblHeaderBackgroundBrush having
				// been set above in this branch.
				TabBackgroundBrush = TblHeaderBackgroundBrush;
				TabBorderPen = new Pen(ForegroundBrush, .5);
				TabSelectedBorderPen = TabBorderPen;
				TabSelectedBackgroundBrush = BackgroundBrush;
				TabHoverForegroundBrush = SBrushes.Black;
				TabHoverBrush = SBrushes.Gray;
				TabForegroundBrush = ForegroundBrush;
				TabControlBackgroundBrush = BackgroundBrush;

				StatusbarForeground = new SSolidColorBrush(SColor.FromArgb(255, 234, 237, 237));
				StatusbarBackground = new SSolidColorBrush(SColor.FromArgb(255, 52, 73, 94));
				StatusBarLabelBorderPen = new Pen(new SSolidColorBrush(SKnownColor.Silver), .5);

				ToolbarForeground = new SSolidColorBrush(SColor.FromArgb(255, 251, 252, 252));
				// The toolbar and status bar share one background brush object.
				ToolbarBackground = StatusbarBackground;
			}

			// Everything from here is set the same way for both palettes, apart from values read
			// from members the branch just set.
			DebugHighlightBrush = new SSolidColorBrush(SKnownColor.HotPink);
			DebugHighlightBrush.Opacity = 0.1;
			ShiftOverlayBrush = new SLinearGradientBrush();
			ShiftOverlayBrush.StartPoint = new SPoint(.5, 0);
			ShiftOverlayBrush.EndPoint = new SPoint(.5, 1);
			// Stops are added with offset 1.0 first, then 0.7; the offsets, not the order, place
			// them. The fade runs the other way from ShinyShiftBrush: alpha 136 at 0.7 down to 8
			// at the end.
			ShiftOverlayBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(8, 255, 255, 255), 1.0));
			ShiftOverlayBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(136, 255, 255, 255), 0.7));

			PopupFontSize = 11;


			// Takes whatever ForegroundBrush the branch picked: black in the light palette, silver
			// in the dark one.
			ShiftScalePen = new Pen(ForegroundBrush, .5);

			// Arial is tried first with Tahoma as a fallback after a console warning. If neither
			// is found, construction throws.
			DefaultGlyphTypeface = GraphicsInterface.Current.GetGlyphTypeface("Arial");
			if (DefaultGlyphTypeface == null) {
				System.Console.WriteLine("Warning : @ Themes.cs !Typeface.TryGetGlyphTypeface(out GlyphTypeface)");
				DefaultGlyphTypeface = GraphicsInterface.Current.GetGlyphTypeface("Tahoma");
				if (DefaultGlyphTypeface == null) {
					throw new System.InvalidOperationException("Typeface not found");
				}
			}

			// No fallback here: if Arial is missing but Tahoma exists, the default typeface
			// succeeds above yet construction still throws at this point.
			TableGlyphTypeface = GraphicsInterface.Current.GetGlyphTypeface("Arial");
			if (TableGlyphTypeface == null) {
				throw new System.InvalidOperationException("Typeface not found");
			}

			// Courier New is required; a warning is printed and then the constructor throws, so no
			// theme exists without a fixed-width typeface.
			FixedWidthGlyphTypeface = GraphicsInterface.Current.GetGlyphTypeface("Courier New");
			if (FixedWidthGlyphTypeface == null) {
				System.Console.WriteLine("Warning : @ Themes.cs !Typeface.TryGetGlyphTypeface(out GlyphTypeface)");
				throw new System.InvalidOperationException("Typeface not found");
			}
			// Two pens with the same color and width, but built as separate objects, so one can be
			// changed without affecting the other.
			WindowBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(62, 62, 62)), SimpleGraphicsInterface.PixelWidth);

			ThinDarkPen = new Pen(new SSolidColorBrush(SColor.FromRgb(62, 62, 62)), SimpleGraphicsInterface.PixelWidth);

			ColumnPen = new Pen(new SSolidColorBrush(SColor.FromRgb(182, 182, 182)), SimpleGraphicsInterface.PixelWidth);
			// The pattern is 6 units drawn and 10 skipped, a 16-unit period. ColumnPen uses offset
			// 8 and CoverColumnPen offset 6, so their dashes are shifted 2 units apart. The same
			// list is passed to both.
			var dashes = new List<double>() { 6, 10 };
			ColumnPen.DashStyle = new SDashStyle(dashes, 8);

			CoverColumnPen = new Pen(new SSolidColorBrush(SColor.FromRgb(182, 182, 182)), SimpleGraphicsInterface.PixelWidth);
			CoverColumnPen.DashStyle = new SDashStyle(dashes, 6);

			TblInternalBorderPen = new Pen(new SSolidColorBrush(SColor.FromRgb(191, 191, 191)), SimpleGraphicsInterface.PixelWidth);

			// Same light-blue, 1-unit pen in both palettes, unlike CoverTblVioForeground, which
			// changes from red to yellow.
			CoverTblVioBorderPen = new Pen(new SSolidColorBrush(SKnownColor.LightSkyBlue), 1);

			// Same stops as the dark ShinyShiftBrush, but a separate object used by both palettes.
			MenuItemShiftBrush = new SLinearGradientBrush();
			MenuItemShiftBrush.StartPoint = new SPoint(.5, 0);
			MenuItemShiftBrush.EndPoint = new SPoint(.5, 1);
			MenuItemShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(8, 255, 255, 255), 0.0));
			MenuItemShiftBrush.GradientStops.Add(new SGradientStop(SColor.FromArgb(136, 255, 255, 255), 1.0));

			GridSplitterBrush = SBrushes.LightGray;

			// Black with alpha 38, about 15% opacity (38/255 ≈ 0.149), the same in both palettes,
			// so disabled controls fade whatever lies beneath them.
			DisabledControlForegroundBrush = new SSolidColorBrush(SColor.FromArgb(38, 0, 0, 0));
			DisabledControlBorderPen = new Pen(new SSolidColorBrush(SColor.FromArgb(38, 0, 0, 0)), .5);
		}
	}

}
