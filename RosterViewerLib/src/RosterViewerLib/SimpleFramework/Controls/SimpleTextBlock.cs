using Optimization;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RosterViewerLib.SimpleFramework.Controls
{
    /// <summary>
    /// Simple Text Block Control.
    /// Can be used to include text labels within <see cref="SimpleFramework"/>.
    /// </summary>
    public class SimpleTextBlock : SimpleFrameworkElement
    {
        SRect boundingBox;

        /// <summary>
        /// Text to be displayed.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Brush to use for the text label
        /// </summary>
        public SBrush Foreground { get; set; }

        /// <summary>
        /// Font Size.
        /// </summary>
        public double FontSize { get; set; } = 11;

        /// <summary>
        /// Typeface.
        /// </summary>
        public SGlyphTypeface Typeface { get; set; }

        /// <summary>
        /// Margin around text.
        /// </summary>
        public SimpleThickness Margin { get; set; } = new SimpleThickness(1);

        /// <summary>
        /// Controls if text will wrap at container edge.
        /// </summary>
        public int MaxLineCount { get; set; } = int.MaxValue;

        /// <summary>
        /// Decides if ... will be added to the text if it doesn't fit to container.
        /// </summary>
        public SimpleTextTrimming Trimming { get; set; }

        /// <summary>
        /// Controls whether text will be clipped to fit into container or not.
        /// </summary>
        public bool TrimTextToFitContainer { get; set; } = true;

        /// <summary>
        /// Horizontal alignment of text within container.
        /// </summary>
        internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// Vertical alignment of text within container.
        /// </summary>
        internal SimpleVerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Initializes new instance.
        /// </summary>
        internal SimpleTextBlock()
        {
            this.Foreground = Theme.Current.ForegroundBrush;
            this.Typeface = Theme.Current.DefaultGlyphTypeface;
        }

        /// <summary>
        /// Gets the bounding box of the text within this text block.
        /// Can be used for selection highlights.
        /// </summary>
        public override SRect BoundingBox
        {
            get
            {
                return this.boundingBox;
            }
        }

        /// <summary>
        /// Draws itself.
        /// </summary>
        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            ClearDrawingVisuals();
            SDrawingVisualWrapper visualWrapper = new SDrawingVisualWrapper();
            var drawingContext = visualWrapper.RenderOpen();

            SimpleFormattedText simpleFormattedText = new SimpleFormattedText(this.Text,
                Theme.Current.Culture, this.Typeface,
                FontSize, this.TrimTextToFitContainer ? Math.Max(0, this.Container.Width - this.Margin.Left - this.Margin.Right) : 0, 
                this.Trimming,
                this.MaxLineCount, this.MaxLineCount > 1);

            double txtWidth = simpleFormattedText.Width;
            double txtHeight = simpleFormattedText.Height;

            (SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(this.Margin, this.HorizontalAlignment, txtWidth, this.Container.Width, this.VerticalAlignment, txtHeight, this.Container.Height);

            var actualXpos = offset.X;
            var actualYpos = offset.Y;

            drawingContext.DrawText(simpleFormattedText, Foreground, new SPoint(actualXpos, actualYpos));
            drawingContext.Close();
            AddDrawingVisual(visualWrapper, 0);

            // The bounding box holds the measured text size at its aligned offset, not the full
            // container.
            this.boundingBox = new SRect(actualXpos, actualYpos, txtWidth, txtHeight);

            if (this.TrimTextToFitContainer)
            {
                // The clip starts at the text's drawn position, not at the margin origin. Its size
                // comes from the container minus margins, clamped to be non-negative.
                this.Clip = new SRect(new SPoint(actualXpos, actualYpos), new SSize(Math.Max(0, Container.Width - this.Margin.Left - this.Margin.Right), Math.Max(0, Container.Height - this.Margin.Top - this.Margin.Bottom)));
            }
        }
    }
}
