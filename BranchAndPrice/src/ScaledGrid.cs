/*
 * Bundles a jagged grid of tri-state cells with a scale factor and depth, keeping the grid array
 * reference as passed.
 */
using LinProg;
using CellState = Rostering2.ConditionExpression.TriState;

namespace BranchAndPrice {
    internal class ScaledGrid {
        internal double Scale;
        internal CellState[][] Grid;
        internal int Depth;
        internal ScaledGrid(double scale, CellState[][] grid, int depth) {
            Scale = scale;
            Grid = grid;
            Depth = depth;
        }
    }
}
