/*
 * Matrix kinds: identity is zero, and 1, 2 and 4 are separate bits.
 */
namespace RosterViewerLib.SimpleFramework.Media
{
    enum MatrixTypes
    {
        TRANSFORM_IS_IDENTITY = 0,
        TRANSFORM_IS_TRANSLATION = 1,
        TRANSFORM_IS_SCALING = 2,
        TRANSFORM_IS_UNKNOWN = 4
    }
}
