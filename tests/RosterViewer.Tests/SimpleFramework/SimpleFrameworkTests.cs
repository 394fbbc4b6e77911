/*
 * Exercises the SimpleFramework pieces the viewer draws with: layout and drag-resize arithmetic,
 * colour parsing, text wrapping and trimming against a test typeface, mouse and keyboard routing
 * through a small window, theme setup and canvas transform stacking. Every class joins the
 * SimpleFramework collection, which the definition below marks as not parallel, so they run one at
 * a time together with the viewer tests that name the same collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewer.Tests.SimpleFrameworkCore
{
    /// <summary>
    /// The framework's statics (interfaces, theme, input manager) are shared, so these tests run
    /// one at a time.
    /// </summary>
    [CollectionDefinition("SimpleFramework", DisableParallelization = true)]
    public class SimpleFrameworkCollection
    {
    }

    [Collection("SimpleFramework")]
    public class LayoutAndGeometryTests
    {
        /// <summary>
        /// The margin is left 5, top 2, right 10, bottom 3, and a 50 by 20 element sits in a 200 by
        /// 100 area. Left gives x 5. Right gives 200 - 10 - 50 = 140. Center gives (200 - 50) / 2 =
        /// 75 across the whole width. Stretch gives 200 - 5 - 10 = 185. Vertical Stretch ignores
        /// the height of 20 and gives 100 - 2 - 3 = 95.
        /// </summary>
        [Theory]
        [InlineData(SimpleHorizontalAlignment.Left, 5, 50)]
        [InlineData(SimpleHorizontalAlignment.Center, 75, 50)]
        [InlineData(SimpleHorizontalAlignment.Right, 140, 50)]
        [InlineData(SimpleHorizontalAlignment.Stretch, 5, 185)]
        public void LayoutPlacesAnElementByAlignmentAndMargins(SimpleHorizontalAlignment alignment, double expectedX, double expectedWidth)
        {
            var margin = new SimpleThickness(5, 2, 10, 3);

            (SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(margin, alignment, 50, 200, SimpleVerticalAlignment.Stretch, 20, 100);

            Assert.Equal(expectedX, offset.X);
            Assert.Equal(expectedWidth, size.Width);
            Assert.Equal(2, offset.Y);
            Assert.Equal(95, size.Height);
        }

        /// <summary>
        /// Margins of 60 on each side want 120 of a 100-wide area; the width that would be -20
        /// comes back as 0.
        /// </summary>
        [Fact]
        public void StretchIntoMarginsWiderThanTheContainerGivesNoSize()
        {
            (_, SSize size) = LayoutFunctions.CalculateOffsetAndSize(new SimpleThickness(60), SimpleHorizontalAlignment.Stretch, 0, 100, SimpleVerticalAlignment.Top, 10, 100);

            Assert.Equal(0, size.Width);
        }

        /// <summary>
        /// The box spans x 10 to 110 and y 10 to 60. A point a few units either side of a side
        /// picks it, for example (113, 30) gives Right. A point near two sides gives the corner,
        /// and the middle or far away gives None.
        /// </summary>
        [Theory]
        [InlineData(10, 10, RectEdge.TopLeft)]
        [InlineData(112, 9, RectEdge.TopRight)]
        [InlineData(8, 62, RectEdge.BottomLeft)]
        [InlineData(110, 60, RectEdge.BottomRight)]
        [InlineData(60, 12, RectEdge.Top)]
        [InlineData(60, 58, RectEdge.Bottom)]
        [InlineData(7, 30, RectEdge.Left)]
        [InlineData(113, 30, RectEdge.Right)]
        [InlineData(60, 30, RectEdge.None)]
        [InlineData(200, 30, RectEdge.None)]
        public void ResizeEdgeIsTheSideOrCornerNearTheMouse(double x, double y, RectEdge expected)
        {
            var box = new SRect(10, 10, 100, 50);

            Assert.Equal(expected, DragFunctions.GetRectangleResizeEdge(box, new SPoint(x, y)));
        }

        /// <summary>
        /// The box has right 110 and bottom 60, and only the held sides follow the mouse:
        /// BottomRight to (50, 40) gives 40 by 30, and Top to y 0 ignores x. Passing the opposite
        /// side swaps them: Right to x 0 crosses the left side at 10, giving x 0, width 10 and edge
        /// Left.
        /// </summary>
        [Theory]
        [InlineData(RectEdge.BottomRight, 50, 40, 10, 10, 40, 30, RectEdge.BottomRight)]
        [InlineData(RectEdge.Right, 0, 99, 0, 10, 10, 50, RectEdge.Left)]
        [InlineData(RectEdge.TopLeft, 120, 70, 110, 60, 10, 10, RectEdge.BottomRight)]
        [InlineData(RectEdge.Top, 500, 0, 10, 0, 100, 60, RectEdge.Top)]
        public void DragResizeMovesTheHeldSidesAndFlipsPastTheOppositeOne(RectEdge edge, double mouseX, double mouseY, double x, double y, double width, double height, RectEdge expectedEdge)
        {
            (SRect rect, RectEdge newEdge) = DragFunctions.RectDragResize(new SPoint(mouseX, mouseY), new SRect(10, 10, 100, 50), edge);

            Assert.Equal(new SRect(x, y, width, height), rect);
            Assert.Equal(expectedEdge, newEdge);
        }
    }

    [Collection("SimpleFramework")]
    public class ColourTests
    {
        /// <summary>
        /// Names match in any case and with surrounding spaces. The short forms double each digit,
        /// so "#F80" is FF, 88, 00. In the four and eight digit forms the first part is alpha;
        /// forms without it get FF.
        /// </summary>
        [Theory]
        [InlineData("LightBlue", 0xFF, 0xAD, 0xD8, 0xE6)]
        [InlineData("  orangered ", 0xFF, 0xFF, 0x45, 0x00)]
        [InlineData("#F80", 0xFF, 0xFF, 0x88, 0x00)]
        [InlineData("#8F80", 0x88, 0xFF, 0x88, 0x00)]
        [InlineData("#336699", 0xFF, 0x33, 0x66, 0x99)]
        [InlineData("#80336699", 0x80, 0x33, 0x66, 0x99)]
        public void ParseColorReadsNamesAndHexForms(string text, int a, int r, int g, int b)
        {
            Assert.Equal(SColor.FromArgb((byte)a, (byte)r, (byte)g, (byte)b), SColor.ParseColor(text));
        }

        /// <summary>
        /// Empty text, five digits, non-hex digits, unknown names and digits without "#" all throw.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("#12345")]
        [InlineData("#GG0000")]
        [InlineData("NoSuchColour")]
        [InlineData("141")]
        public void ParseColorRejectsOtherText(string text)
        {
            Assert.Throws<FormatException>(() => SColor.ParseColor(text));
        }
    }

    [Collection("SimpleFramework")]
    public class TextLayoutTests
    {
        /// <summary>
        /// Widths are fractions of the font size. The advances asserted below show unlisted
        /// characters at 0.5, so at size 10 an "a" is 5 wide.
        /// </summary>
        private static readonly TestTypeface Typeface = new TestTypeface { Widths = { [' '] = 0.25, ['W'] = 1.0 } };

        /// <summary>
        /// The test typeface's glyph indexes are character codes, so casting them back gives each
        /// line's text.
        /// </summary>
        private static string[] Lines(SimpleFormattedText text)
        {
            return text.GlyphIndexes.Select(line => new string(line.Select(g => (char)g).ToArray())).ToArray();
        }

        [Fact]
        public void WidthIsTheWidestLineAndHeightTheLineCount()
        {
            var text = new SimpleFormattedText("aW\nabc", CultureInfo.InvariantCulture, Typeface, 10);

            Assert.Equal(new[] { "aW", "abc" }, Lines(text));
            // "aW" is 5 + 10 = 15 and "abc" is 3 × 5 = 15. Each line is 12 high at size 10, so two
            // lines give 24.
            Assert.Equal(15, text.Width);
            Assert.Equal(24, text.Height, 9);
            Assert.Equal(new[] { 5.0, 10.0 }, text.AdvanceWidths[0]);
        }

        /// <summary>
        /// "aaa bbb" needs 32.5 &gt; 30, so it breaks at the space, while "aaa bb" at 27.5 fits 33.
        /// A word wider than the limit breaks by characters, and four a's make exactly 20. With
        /// CharacterEllipsis, the last allowed line ends in an ellipsis when text remains, so
        /// "abc…" stays within 20. A width of 0 sets no limit.
        /// </summary>
        [Theory]
        [InlineData("aaa bbb ccc", 30, SimpleTextTrimming.None, 5, true, "aaa|bbb|ccc")]
        [InlineData("aaa bb ccc", 33, SimpleTextTrimming.None, 5, true, "aaa bb|ccc")]
        [InlineData("aaa bbb ccc", 30, SimpleTextTrimming.CharacterEllipsis, 2, true, "aaa|bbb\u2026")]
        [InlineData("aaaaaaaaa", 20, SimpleTextTrimming.None, 5, true, "aaaa|aaaa|a")]
        [InlineData("abcdefgh", 20, SimpleTextTrimming.CharacterEllipsis, 1, false, "abc\u2026")]
        [InlineData("abcdefgh", 20, SimpleTextTrimming.None, 1, false, "abcdefgh")]
        [InlineData("abc", 0, SimpleTextTrimming.CharacterEllipsis, 1, false, "abc")]
        [InlineData("ab\ncd\nef", 0, SimpleTextTrimming.CharacterEllipsis, 2, false, "ab|cd\u2026")]
        public void LinesWrapTrimAndStopAtTheLineLimit(string input, double maxWidth, SimpleTextTrimming trimming, int maxLines, bool wrap, string expected)
        {
            var text = new SimpleFormattedText(input, CultureInfo.InvariantCulture, Typeface, 10, maxWidth, trimming, maxLines, wrap);

            Assert.Equal(expected.Split('|'), Lines(text));
            // Only trimmed lines are held to the limit; the unwrapped, untrimmed "abcdefgh" is 40
            // wide against 20.
            if (maxWidth > 0 && trimming == SimpleTextTrimming.CharacterEllipsis)
                Assert.True(text.Width <= maxWidth);
        }

        [Fact]
        public void TextBlockMeasuresItsTextAndAlignsItInTheContainer()
        {
            new TestSurface();
            var main = new MainSimpleWindow();
            var block = new SimpleTextBlock { Text = "abcd", FontSize = 10, Margin = new SimpleThickness(0), HorizontalAlignment = SimpleHorizontalAlignment.Right };
            main.AddChild(block);

            main.Redraw(new SPoint(0, 0), new SSize(100, 50));

            // "abcd" measures 4 × 5 = 20 by 12, and Right alignment in the 100-wide window puts x
            // at 80.
            Assert.Equal(new SRect(80, 0, 20, 12), block.BoundingBox);
        }
    }

    [Collection("SimpleFramework")]
    public class InputRoutingTests
    {
        private readonly TestSurface surface = new TestSurface();
        private readonly MainSimpleWindow main;
        private readonly SimplePanel left;
        private readonly SimplePanel right;
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Left covers x 10 to 110 and right covers x 200 to 300, both at y 10 to 60; any other
        /// point hits the window itself. Redraw lays them out before input arrives.
        /// </summary>
        public InputRoutingTests()
        {
            main = new MainSimpleWindow();
            left = new SimplePanel { Width = 100, Height = 50, HorizontalAlignment = SimpleHorizontalAlignment.Left, VerticalAlignment = SimpleVerticalAlignment.Top, Margin = new SimpleThickness(10, 10, 0, 0) };
            right = new SimplePanel { Width = 100, Height = 50, HorizontalAlignment = SimpleHorizontalAlignment.Left, VerticalAlignment = SimpleVerticalAlignment.Top, Margin = new SimpleThickness(200, 10, 0, 0) };
            main.AddChild(left);
            main.AddChild(right);
            Watch(main, "main");
            Watch(left, "left");
            Watch(right, "right");
            main.Redraw(new SPoint(0, 0), new SSize(400, 300));
        }

        private void Watch(SimpleFrameworkElement element, string name)
        {
            element.MouseDown += (s, e) => log.Add(name + ".down");
            element.MouseUp += (s, e) => log.Add(name + ".up");
            element.MouseEnter += (s, e) => log.Add(name + ".enter");
            element.MouseLeave += (s, e) => log.Add(name + ".leave");
            element.KeyDown += (s, e) => log.Add(name + ".key");
            element.LostKeyboardFocus += (s, e) => log.Add(name + ".lostfocus");
        }

        [Fact]
        public void ButtonsGoToTheElementUnderTheMouseAndBubbleToItsParent()
        {
            // (220, 30) is inside right, which logs and bubbles to main; (150, 30) lies between
            // the panels, so only main logs.
            surface.Input.Press(220, 30);
            surface.Input.Press(150, 30);

            Assert.Equal(new[] { "right.down", "main.down", "main.down" }, log);
        }

        [Fact]
        public void AHandledButtonStopsAtTheElement()
        {
            // Marking it handled keeps main from seeing the press.
            left.MouseDown += (s, e) => e.Handled = true;

            surface.Input.Press(20, 20);

            Assert.Equal(new[] { "left.down" }, log);
        }

        [Fact]
        public void MovingAcrossElementsLeavesOneAndEntersTheNextWithItsCursor()
        {
            right.Cursor = SCursorType.Hand;

            surface.Input.Move(20, 20);
            surface.Input.Move(220, 20);
            surface.Input.Leave();

            // Leave comes before the next enter and main logs neither. Leaving the surface resets
            // the cursor to Default, and moving back over right restores Hand.
            Assert.Equal(new[] { "left.enter", "left.leave", "right.enter", "right.leave" }, log);
            Assert.Equal(SCursorType.Default, surface.Window.LastCursor);
            surface.Input.Move(220, 20);
            Assert.Equal(SCursorType.Hand, surface.Window.LastCursor);
        }

        [Fact]
        public void TheCapturingElementGetsTheMouseWhereverItIs()
        {
            left.CaptureMouse();
            surface.Input.Release(220, 20);
            left.ReleaseMouseCapture();
            surface.Input.Release(220, 20);

            // While left holds capture, a release over right goes to left and bubbles to main;
            // after release it reaches right.
            Assert.Equal(new[] { "left.up", "main.up", "right.up", "main.up" }, log);
        }

        [Fact]
        public void KeyboardFocusMovesBetweenElementsAndAClickElsewhereTakesItAway()
        {
            left.SetKeyboardFocus();
            surface.Input.Key(SKey.A);
            right.SetKeyboardFocus();
            surface.Input.Press(350, 250);
            surface.Input.Key(SKey.B);

            // Keys go to the focused element and bubble to main. A press on main's empty area
            // clears focus, raising right.lostfocus before main.down, and a later key reaches only
            // main.
            Assert.Equal(new[] { "left.key", "main.key", "left.lostfocus", "right.lostfocus", "main.down", "main.key" }, log);
            Assert.Null(SimpleInputManager.Current.KeyboardFocusElement);
        }
    }

    [Collection("SimpleFramework")]
    public class ThemeTests
    {
        [Fact]
        public void ThemeNeedsTheFixedWidthTypeface()
        {
            var surface = new TestSurface();
            surface.Graphics.Typefaces.Remove("Courier New");

            // Without "Courier New" among the test graphics' typefaces, DefaultTheme's constructor
            // throws.
            Assert.Throws<InvalidOperationException>(() => new DefaultTheme(true));
        }
    }
}

namespace RosterViewer.Tests.SimpleFrameworkCore
{
    [Collection("SimpleFramework")]
    public class CanvasTests
    {
        [Fact]
        public void PushedTransformsApplyInnermostFirstAndPopRestoresTheOuter()
        {
            var canvas = new TestCanvas();

            canvas.PushTransform(new TestTranslate { X = 10 });
            canvas.PushTransform(new TestScale { ScaleX = 2, ScaleY = 2, CenterX = 1 });
            Matrix inner = canvas.CurrentTransform;
            canvas.Pop();
            Matrix outer = canvas.CurrentTransform;

            // x -> 2x - 1 (scale about x = 1), then + 10.
            Assert.Equal(new Matrix(2, 0, 0, 2, 9, 0), inner);
            // Pop drops the scale, leaving only the translation by 10.
            Assert.Equal(new Matrix(1, 0, 0, 1, 10, 0), outer);
        }
    }
}
