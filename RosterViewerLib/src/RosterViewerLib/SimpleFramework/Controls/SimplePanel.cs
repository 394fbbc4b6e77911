/*
 * A rectangular container that fills its background and lays out its children inside itself. On
 * each draw it asks LayoutFunctions for an offset and size from its margin, alignment, requested
 * size and the container size. It records that result as ActualWidth, ActualHeight and
 * BoundingBox, paints the background, then redraws every child inside the computed area.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework.Controls
{
    public class SimplePanel : SimpleFrameworkElement
    {
		/// <summary>
		/// Defaults are read from the theme when the panel is constructed, so a later theme change
		/// does not update an existing panel's background.
		/// </summary>
		public SBrush Background { get; set; } = Theme.Current.BackgroundBrush;

		public double Height { get; set; } = 100;

		public double Width { get; set; } = 100;

		public SimpleThickness Margin { get; set; } = new SimpleThickness(0);

		public SimpleHorizontalAlignment HorizontalAlignment { get; set; } = SimpleHorizontalAlignment.Stretch;

		public SimpleVerticalAlignment VerticalAlignment { get; set; } = SimpleVerticalAlignment.Stretch;

		/// <summary>
		/// Holds the offset within the container, not an absolute position; Container.Location is
		/// added only for the origin passed to children.
		/// </summary>
		protected SRect boundingBox;

		public override SRect BoundingBox
        {
            get
            {
                return boundingBox;
            }
        }

		public double ActualWidth { get; protected set; }

		public double ActualHeight { get; protected set; }

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            // Old visuals are dropped first so repeated draws do not stack backgrounds.
            ClearDrawingVisuals();

            (SVector offsetVector, SSize size) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);

            double offsetX = offsetVector.X;
            double offsetY = offsetVector.Y;

			double availableWidth = size.Width;
            double availableHeight = size.Height;

			ActualWidth = size.Width;
			ActualHeight = size.Height;

			boundingBox = new SRect(offsetX, offsetY, size.Width, size.Height);

			SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
			IDrawingContext drawingContext = visual.RenderOpen();

			DrawingHelper.DrawRectangle(drawingContext, Background, null, new SRect(offsetX, offsetY, availableWidth, availableHeight));

			drawingContext.Close();

			this.AddDrawingVisual(visual, 0);

			// Children get the panel's area as their container: the container origin plus the
			// layout offset, with the computed size.
			SPoint newContainerLocation = new SPoint(Container.Location.X + offsetX, Container.Location.Y + offsetY);
			SSize newContainerSize1 = new SSize(availableWidth, availableHeight);

            for (int i = 0; i < children.Count; i++)
            {
                SimpleFrameworkElement child = children[i];

                child.Redraw(newContainerLocation, newContainerSize1);
            }
        }
    }
}
