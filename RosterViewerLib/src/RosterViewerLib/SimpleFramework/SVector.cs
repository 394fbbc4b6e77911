namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A displacement, such as a visual's offset from its parent.
    /// </summary>
    public struct SVector
    {
        public double X { get; set; }
        public double Y { get; set; }

        public SVector(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
