/*
 * Groups a fixed number of genes with Repeatable and Strict flags. Copy keeps the flags and
 * deep-copies each gene.
 */
namespace Rostering {
    internal class Individual {
        internal Gene[] Genes;
        internal bool Strict;
        internal bool Repeatable;
        internal Individual(int size, bool repeatable, bool strict) {
            Repeatable = repeatable;
            Strict = strict;
            // Slots start out null and must all be filled before Copy runs, because Copy calls
            // Copy on every element.
            Genes = new Gene[size];
        }
        internal Individual Copy() {
            Individual copy = new Individual(Genes.Length, Repeatable, Strict);
            for (int index = 0; index < Genes.Length; index++) {
                copy.Genes[index] = Genes[index].Copy();
            }
            return copy;
        }
    }
}
