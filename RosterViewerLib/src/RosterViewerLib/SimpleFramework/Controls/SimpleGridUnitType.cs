/*
 * The two units a grid length may be given in: Pixel or Star.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    public enum SimpleGridUnitType
    {
        Pixel,
        Star,
    }
}
