/*
 * Mouse buttons: left, middle, right and two extra X buttons.
 */
namespace RosterViewerLib.SimpleFramework.Input
{
    public enum SMouseButton
    {
        Left,
        Middle,
        Right,
        XButton1,
        XButton2,
    }
}
