namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A colour at a position (0 to 1) along a gradient.
    /// </summary>
    public struct SGradientStop
    {
        public SColor Color { get; set; }
        public double Offset { get; set; }

        public SGradientStop(SColor color, double offset)
        {
            Color = color;
            Offset = offset;
        }
    }
}
