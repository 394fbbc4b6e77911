namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// The direction in which an arc is drawn.
    /// </summary>
    public enum SSweepDirection
    {
        Counterclockwise,
        Clockwise,
    }
}
