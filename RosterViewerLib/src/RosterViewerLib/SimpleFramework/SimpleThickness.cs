namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Widths of the four sides of a frame, such as a margin or a padding.
    /// </summary>
    public struct SimpleThickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public SimpleThickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public SimpleThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
