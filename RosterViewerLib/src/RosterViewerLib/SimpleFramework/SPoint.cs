namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A point in device-independent units.
    /// </summary>
    public struct SPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public SPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
