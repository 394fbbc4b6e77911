/*
 * Holds four independent corner radii, with a shortcut constructor that rounds all corners alike.
 */
namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Radii of the four corners of a rounded rectangle.
    /// </summary>
    public struct SCornerRadius
    {
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }

        public SCornerRadius(double uniformRadius)
            : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius)
        {
        }

        /// <summary>
        /// Arguments run clockwise from the top-left corner, so new SCornerRadius(4, 0, 0, 4)
        /// rounds only the left side.
        /// </summary>
        public SCornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
        }
    }
}
