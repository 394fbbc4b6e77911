namespace RosterViewerLib.SimpleFramework.Media.Effects
{
    /// <summary>
    /// A bitmap effect, such as a drop shadow, made by the graphics interface.
    /// </summary>
    public abstract class SEffect
    {
    }
}
