/*
 * Ways to combine two geometries: union, intersect, xor, or exclude.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    public enum SGeometryCombineMode
    {
        Union,
        Intersect,
        Xor,
        Exclude,
    }
}
