/*
 * Pairs an integer count with a double value in one mutable holder.
 */
namespace Rostering {
    internal class Sample {
        internal int Count;
        internal double Value;
    }
}
