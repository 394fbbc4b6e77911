/*
 * Holds one gene: an index array, a weight fixed at construction, and a penalty that callers set.
 */
namespace Rostering {
    internal class Gene {
        internal int[] Indices;
        internal readonly double Weight;
        internal double Penalty;
        internal Gene(int[] indices, double weight) {
            Indices = indices;
            Weight = weight;
        }
        internal Gene Copy() {
            // The duplicate gets its own index array, so later edits to either one stay separate.
            // Penalty is not carried over and starts at zero.
            Gene copy = new Gene(new int[Indices.Length], Weight);
            for (int index = 0; index < Indices.Length; index++) {
                copy.Indices[index] = Indices[index];
            }
            return copy;
        }
    }
}
