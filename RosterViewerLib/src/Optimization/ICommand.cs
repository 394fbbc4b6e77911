namespace Optimization
{
    /// <summary>
    /// A found move that can be shown, previewed and applied to a roster copy. Moves rank by
    /// category first (e.g. the change in violations), then by score (the change in penalty);
    /// lower is better in both.
    /// </summary>
    internal abstract class ICommand
    {
        internal abstract int GetCategory();

        internal abstract double GetScore();

        /// <summary>
        /// How many assignments the move changes.
        /// </summary>
        internal abstract int GetLevel();

        internal abstract ScanOptions ComputeInfo();

        internal abstract void Apply(IRosterProgress progress);

        /// <summary>
        /// Sort order: category, then score, ascending.
        /// </summary>
        internal static int Compare(ICommand a, ICommand b)
        {
            int result = a.GetCategory().CompareTo(b.GetCategory());
            return result != 0 ? result : a.GetScore().CompareTo(b.GetScore());
        }
    }
}
