/*
 * Wraps a single double length value, with no unit attached.
 */
namespace RosterViewerLib.SimpleFramework.Controls
{
    public struct SLength
    {
        public double value;
    }
}
