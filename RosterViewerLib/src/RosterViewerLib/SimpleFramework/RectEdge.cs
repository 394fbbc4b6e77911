namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// The side or corner of a rectangle that a drag resizes.
    /// </summary>
    public enum RectEdge
    {
        None,
        Left,
        Top,
        Right,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
