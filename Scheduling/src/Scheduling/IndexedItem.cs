/*
 * Base class for items with a read-write integer Index, which Shift and ShiftSet override.
 */
namespace Scheduling {
    internal abstract class IndexedItem {
        internal abstract int Index { get; set; }
    }
}
