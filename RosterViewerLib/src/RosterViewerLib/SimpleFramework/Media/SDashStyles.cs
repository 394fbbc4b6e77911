/*
 * Shares fixed dash styles: Solid has no dashes, and Dot alternates one thickness of dash with two
 * of gap.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    /// <summary>
    /// Common dash styles.
    /// </summary>
    public static class SDashStyles
    {
        public static SDashStyle Solid { get; } = new SDashStyle(new double[0], 0);
        public static SDashStyle Dot { get; } = new SDashStyle(new double[] { 1, 2 }, 0);
    }
}
