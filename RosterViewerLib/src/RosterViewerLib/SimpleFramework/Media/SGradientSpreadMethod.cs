/*
 * How a gradient fills beyond its ends: pad, reflect, or repeat.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    public enum SGradientSpreadMethod
    {
        Pad,
        Reflect,
        Repeat,
    }
}
