/*
 * Four scope levels whose names match their values, zero to three.
 */
namespace Optimization
{
    internal enum SearchScopeKind
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
    }
}
