namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// A shape made by the graphics interface, for filling, outlining or clipping.
    /// </summary>
    public abstract class SGeometry
    {
    }
}
