namespace App.Solver.Dialogs {
    internal class CacheEntry:CoverGrid.CellVisual {
        internal string Label;
        /// <summary>
        /// Row, column and style pass to the base; label is kept here.
        /// </summary>
        internal CacheEntry(int row, int column, string label, int style) : base(row, column, style) { Label = label; }
    }
}
