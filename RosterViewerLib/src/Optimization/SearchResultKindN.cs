/*
 * Result kinds Default, Forward and Backward, valued zero to two.
 */
namespace Optimization
{
    public enum SearchResultKindN
    {
        Default = 0,
        Forward = 1,
        Backward = 2,
    }
}
