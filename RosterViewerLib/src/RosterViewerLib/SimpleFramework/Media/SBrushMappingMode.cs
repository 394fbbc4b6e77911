/*
 * Whether brush coordinates are absolute or relative to the bounding box.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    public enum SBrushMappingMode
    {
        Absolute,
        RelativeToBoundingBox,
    }
}
