/*
 * ConstraintMenuItem ties one constraint name to the item that owns it and to the browser panel.
 * Clicking it asks the panel to show that constraint's report, and ToString gives the text it is
 * listed under. Three small holder types follow: a row and column pair, a weighted label, and a
 * group of three tiles.
 */
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace Optimization
{
    public class ConstraintMenuItem : IClickable
    {
        internal Scheduling.Employee constraintBlock;
        internal ShiftSolver.RuleSet ruleSet;
        internal Rostering.EmployeeSchedule teamConstraints;
        internal string constraintName;
        internal string displayName;
        private ConstraintsBrowser.ConstraintsBrowserPanel browserPanel;

        /// <summary>
        /// The constructor takes the rule set, schedule and employee in a different order from
        /// ShowConstraint's parameters. They are stored by name so OnClick can pass them in the
        /// right order.
        /// </summary>
        internal ConstraintMenuItem(ShiftSolver.RuleSet ruleSet, Rostering.EmployeeSchedule teamConstraints, Scheduling.Employee constraintBlock, string constraintName, string displayName, ConstraintsBrowser.ConstraintsBrowserPanel browserPanel)
        {
            this.constraintBlock = constraintBlock;
            this.ruleSet = ruleSet;
            this.teamConstraints = teamConstraints;
            this.constraintName = constraintName;
            this.displayName = displayName;
            this.browserPanel = browserPanel;
        }

        public override string ToString()
        {
            // The display name is used as the visible text, and it can differ from constraintName,
            // which is used for lookup.
            return displayName;
        }

        public void OnClick(SimpleRoutedEventArgs e)
        {
            // This also updates the panel's remembered constraint name. Later item changes then
            // reopen this same constraint.
            browserPanel.ShowConstraint(ruleSet, constraintBlock, teamConstraints, constraintName);
        }
    }

    /// <summary>
    /// A plain value pair; copies are independent.
    /// </summary>
    internal struct GridPosition
    {
        internal int Row;
        internal int Column;
        internal GridPosition(int row, int column)
        {
            Row = row;
            Column = column;
        }
    }

    internal class ValueLabel
    {
        internal string label;
        /// <summary>
        /// A numeric weight paired with a text label.
        /// </summary>
        internal double weight;
        internal ValueLabel(double weight, string label)
        {
            this.weight = weight;
            this.label = label;
        }
    }

    internal class ThreeTileSet
    {
        internal TileVisual firstTile;
        internal TileVisual secondTile;
        internal TileVisual thirdTile;

        /// <summary>
        /// Holds the three tiles passed in, in the order given.
        /// </summary>
        internal ThreeTileSet(TileVisual firstTile, TileVisual secondTile, TileVisual thirdTile)
        {
            this.firstTile = firstTile;
            this.secondTile = secondTile;
            this.thirdTile = thirdTile;
        }
    }
}
