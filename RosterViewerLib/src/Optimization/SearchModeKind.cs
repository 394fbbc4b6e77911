/*
 * Two search modes, Primary and Secondary, with fixed values.
 */
namespace Optimization
{
    internal enum SearchModeKind
    {
        Primary = 0,
        Secondary = 1,
    }
}
