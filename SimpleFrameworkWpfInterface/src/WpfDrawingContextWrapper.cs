/*
 * Adapts the framework's drawing interfaces to WPF. WpfDrawingContextWrapper forwards each draw
 * and push call to a WPF DrawingContext, converting framework brushes, pens, rectangles,
 * geometries and transforms on the way. Most shape and text calls wrap the drawing in a pushed
 * GuidelineSet, which WPF uses to snap edges or baselines to device pixels, and pop it straight
 * after. WpfDrawingVisualWrapper owns a WPF DrawingVisual and hands out a new context wrapper from
 * RenderOpen. The caller must Close that context for the recorded content to be committed.
 */
using System.Windows.Media;
using System.Windows.Markup;
using WpfDrawingContext = System.Windows.Media.DrawingContext;
using WpfDrawingVisual = System.Windows.Media.DrawingVisual;
using WpfGeometry = System.Windows.Media.Geometry;
using WpfGlyphRun = System.Windows.Media.GlyphRun;
using WpfGlyphTypeface = System.Windows.Media.GlyphTypeface;
using WpfGuidelineSet = System.Windows.Media.GuidelineSet;
using WpfPoint = System.Windows.Point;
using WpfTransform = System.Windows.Media.Transform;
using RosterViewerLib.SimpleFramework.Media;
using SPen = RosterViewerLib.SimpleFramework.Media.Pen;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media.Effects;

namespace SimpleFrameworkWpfInterface
{
    /// <summary>
    /// Every Push call made through this wrapper must be matched by a Pop before Close. The draw
    /// methods push and pop their own guideline sets, so they leave the stack as they found them.
    /// </summary>
    internal class WpfDrawingContextWrapper : IDrawingContext
    {
        internal WpfDrawingContext drawingContext;
        internal WpfDrawingContext DrawingContext { get { return drawingContext; } }

        internal WpfDrawingContextWrapper(WpfDrawingContext drawingContext)
        {
            this.drawingContext = drawingContext;
        }

        public void Close()
        {
            drawingContext.Close();
        }

        /// <summary>
        /// The geometry must be an IWpfGeometry, or the cast throws InvalidCastException.
        /// </summary>
        public void DrawGeometry(SBrush? brush, SPen? pen, SGeometry geometry)
        {
            drawingContext.DrawGeometry(WpfConverter.Convert(brush), WpfConverter.Convert(pen), ((IWpfGeometry)geometry).WpfGeometry);
        }

        /// <summary>
        /// The guideline set is pushed only when at least one array is non-null, and the final
        /// check pops under the same condition. An empty but non-null array still pushes a set that
        /// has no guidelines on that axis.
        /// </summary>
        public void DrawGeometry(SBrush? brush, SPen? pen, SGeometry geometry, double[]? xGuidelines, double[]? yGuidelines)
        {
            if(xGuidelines != null || yGuidelines != null)
            {
                WpfGuidelineSet guidelineSet = new WpfGuidelineSet();

                if (xGuidelines != null)
                {
                    for (int i = 0; i < xGuidelines.Length; i++)
                        guidelineSet.GuidelinesX.Add(xGuidelines[i]);
                }

                if (yGuidelines != null)
                {
                    for (int i = 0; i < yGuidelines.Length; i++)
                        guidelineSet.GuidelinesY.Add(yGuidelines[i]);
                }

                drawingContext.PushGuidelineSet(guidelineSet);
            }

            drawingContext.DrawGeometry(WpfConverter.Convert(brush), WpfConverter.Convert(pen), ((IWpfGeometry)geometry).WpfGeometry);

            if (xGuidelines != null || yGuidelines != null)
                drawingContext.Pop();
        }

        /// <summary>
        /// Guidelines sit half a pen width past each endpoint, with 1 used when there is no pen.
        /// For example, a pen of thickness 2 at X 10 gives an X guideline at 11.
        /// </summary>
        public void DrawLine(SPen? pen, SPoint point1, SPoint point2)
        {
            double halfPenWidth = pen != null ? pen.Thickness / 2d : 1d;

            var guidelines = new WpfGuidelineSet();
            guidelines.GuidelinesX.Add(point1.X + halfPenWidth);
            guidelines.GuidelinesX.Add(point2.X + halfPenWidth);
            guidelines.GuidelinesY.Add(point1.Y + halfPenWidth);
            guidelines.GuidelinesY.Add(point2.Y + halfPenWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawLine(WpfConverter.Convert(pen), new WpfPoint(point1.X, point1.Y), new WpfPoint(point2.X, point2.Y));
            drawingContext.Pop(); 
        }

        /// <summary>
        /// The rectangle edges get the same half-pen offset as in DrawLine. For example, Left 5
        /// with a pen of thickness 4 gives an X guideline at 7.
        /// </summary>
        public void DrawRectangle(SBrush? brush, SPen? pen, SRect rect)
        {
            double halfPenWidth = pen != null ? pen.Thickness / 2d : 1d;

            var guidelines = new WpfGuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + halfPenWidth);
            guidelines.GuidelinesX.Add(rect.Right + halfPenWidth);
            guidelines.GuidelinesY.Add(rect.Top + halfPenWidth);
            guidelines.GuidelinesY.Add(rect.Bottom + halfPenWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawRectangle(WpfConverter.Convert(brush), WpfConverter.Convert(pen), WpfConverter.Convert(rect));
            drawingContext.Pop();
        }

        public void DrawRoundedRectangle(SBrush? brush, SPen? pen, SRect rect, double radiusX, double radiusY)
        {
            double halfPenWidth = pen != null ? pen.Thickness /2d : 1d;

            var guidelines = new WpfGuidelineSet();
            guidelines.GuidelinesX.Add(rect.Left + halfPenWidth);
            guidelines.GuidelinesX.Add(rect.Right + halfPenWidth);
            guidelines.GuidelinesY.Add(rect.Top + halfPenWidth);
            guidelines.GuidelinesY.Add(rect.Bottom + halfPenWidth);

            drawingContext.PushGuidelineSet(guidelines);
            drawingContext.DrawRoundedRectangle(WpfConverter.Convert(brush), WpfConverter.Convert(pen), WpfConverter.Convert(rect), radiusX, radiusY);
            drawingContext.Pop();
        }

        /// <summary>
        /// Undoes the most recent push, whether it came from PushClip or PushTransform.
        /// </summary>
        public void Pop()
        {
            drawingContext.Pop();
        }

        public void PushClip(SGeometry clipGeometry)
        {
            drawingContext.PushClip(((IWpfGeometry)clipGeometry).WpfGeometry);
        }

        /// <summary>
        /// A null transform is passed through to WPF as null. Any non-null transform must implement
        /// IWpfTransform.
        /// </summary>
        public void PushTransform(STransform? transform)
        {
            WpfTransform? wpfTransform = transform == null ? null : ((IWpfTransform)transform).WpfTransform;
            drawingContext.PushTransform(wpfTransform);
        }

        /// <summary>
        /// The glyph run is built with the shared PixelsPerDip value, and its only guideline is the
        /// baseline Y. The set is frozen because it is never changed after it is built.
        /// </summary>
        public void DrawGlyphRun(SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool isSideways, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths)
        {
            var glyphRun = new WpfGlyphRun(((WpfGlyphTypefaceWrapper)glyphTypeface).glyphTypeface, bidiLevel, isSideways, renderingEmSize, WpfGraphicsInterface.PixelsPerDip, glyphIndices, new WpfPoint(baselineOrigin.X, baselineOrigin.Y), advanceWidths, null, null, null, null, null, null);
            double[] glyphEntries = [glyphRun.BaselineOrigin.Y];

            var guidelineSet = new WpfGuidelineSet(null, glyphEntries);
            guidelineSet.Freeze();

            drawingContext.PushGuidelineSet(guidelineSet);

            drawingContext.DrawGlyphRun(WpfConverter.Convert(brush), glyphRun);
            drawingContext.Pop();
        }

        /// <summary>
        /// Each entry of GlyphIndexes is one line. AdvanceWidths must have a matching entry at each
        /// index that has glyphs.
        /// </summary>
        public void DrawText(SimpleFormattedText formattedText, SBrush foreground, SPoint origin)
        {
            // The origin passed in is the top of the text, so it is moved down to the first
            // baseline. For example, FontSize 12 and Baseline 0.8 put the baseline 9.6 below
            // origin.Y.
            WpfPoint currentOrigin = new WpfPoint(origin.X, origin.Y + formattedText.GlyphTypeface.Baseline * formattedText.FontSize);
            WpfGlyphTypeface glyphTypeface = ((WpfGlyphTypefaceWrapper)formattedText.GlyphTypeface).glyphTypeface;

            for (int runIndex = 0; runIndex < formattedText.GlyphIndexes.Length; runIndex++)
            {
                if (formattedText.GlyphIndexes[runIndex].Length != 0)
                {
                    WpfGlyphRun glyphRun = new WpfGlyphRun(glyphTypeface, 0, false, formattedText.FontSize, WpfGraphicsInterface.PixelsPerDip, formattedText.GlyphIndexes[runIndex], currentOrigin, formattedText.AdvanceWidths[runIndex], null, null, null, null, null, null);

                    double[] glyphEntries = [currentOrigin.Y];
                    var guidelineSet = new WpfGuidelineSet(null, glyphEntries);
                    guidelineSet.Freeze();

                    drawingContext.PushGuidelineSet(guidelineSet);
                    drawingContext.DrawGlyphRun(WpfConverter.Convert(foreground), glyphRun);
                    drawingContext.Pop();
                }

                // The line advance runs even for empty lines, so blank lines still take up
                // vertical space. For example, Height 1.2 at size 12 moves the next baseline 14.4
                // down.
                currentOrigin = new WpfPoint(currentOrigin.X, currentOrigin.Y + formattedText.GlyphTypeface.Height * formattedText.FontSize);
            }
        }
    }

    /// <summary>
    /// Keeps the framework transform and effect objects so the getters return what was set, while
    /// the WPF visual receives their converted forms.
    /// </summary>
    public class WpfDrawingVisualWrapper : SDrawingVisual
    {
        internal WpfDrawingVisual wpfDrawingVisual;

        private STransform? visualTransform = null;
        private SEffect? visualEffect = null;

        public WpfDrawingVisualWrapper()
        {
            wpfDrawingVisual = new WpfDrawingVisual();
        }

        public override STransform? VisualTransform {
            get => visualTransform;
            set {
                wpfDrawingVisual.Transform = value == null ? null : ((IWpfTransform)value).WpfTransform;
                visualTransform = value;
            }
        }

        public override SEffect? VisualEffect {
            get => visualEffect;
            set {
                // A non-null effect must be a WpfEffectWrapper.
                wpfDrawingVisual.Effect = value == null ? null : ((WpfEffectWrapper)value).effect;
                visualEffect = value;
            }
        }

        public override double VisualOpacity {
            get => wpfDrawingVisual.Opacity;
            set => wpfDrawingVisual.Opacity = value;
        }

        /// <summary>
        /// Each call opens a fresh WPF recording on this visual. The returned context must be
        /// closed to commit it.
        /// </summary>
        public override IDrawingContext RenderOpen()
        {
            WpfDrawingContext drawingContext = wpfDrawingVisual.RenderOpen();
            return new WpfDrawingContextWrapper(drawingContext);
        }
    }
}
