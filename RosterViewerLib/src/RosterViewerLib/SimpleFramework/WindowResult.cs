/*
 * Window outcome values: Cancel, valued zero, or OK, valued one.
 */
namespace RosterViewerLib.SimpleFramework
{
    public enum WindowResult
    {
        Cancel,
        OK,
    }
}
