/*
 * Rules for deciding a shape's interior: even-odd or nonzero winding.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    public enum FillRule
    {
        EvenOdd,
        Nonzero,
    }
}
