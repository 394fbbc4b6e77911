namespace Optimization
{
    internal abstract class SegmentReader
    {
        /// <summary>
        /// Grid shared by every reader; offsets are read from it.
        /// </summary>
        protected CoverGridBase source;
        internal abstract string ReadText(int b, int c);
        internal abstract (string, bool) TryReadText(int b, int c);
        internal abstract int Length { get; }
        internal SegmentReader(CoverGridBase b)
        {
            source = b;
        }
        /// <summary>
        /// Offset comes from the grid's GetValue, not from this reader.
        /// </summary>
        internal int GetOffset(int b)
        {
            return source.GetValue(b);
        }
    }
}
