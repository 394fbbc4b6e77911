/*
 * Four search phases, First to Fourth, valued zero to three.
 */
namespace Optimization
{
    internal enum SearchPhaseKind
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
    }
}
