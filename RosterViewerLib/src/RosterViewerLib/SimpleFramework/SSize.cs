namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A width and a height.
    /// </summary>
    public struct SSize
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public SSize(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }
}
