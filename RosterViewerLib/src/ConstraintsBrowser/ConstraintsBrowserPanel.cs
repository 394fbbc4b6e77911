/*
 * Shows the constraints of a selected roster item in a 2×2 grid: the employee selector sits in the
 * fixed top-left cell, a table of constraint rows is placed at cell (0, 1), and the detail report
 * for one constraint is placed at cell (1, 0) with a row span of 2. A selection change calls
 * ShowItem. ShowItem works out which of three item kinds it was given, rebuilds the row table,
 * sizes column 0 to fit that table, and reopens the last chosen constraint through ShowConstraint.
 * currentItem and currentConstraintName carry the selection between these calls, and
 * ConstraintMenuItem clicks call ShowConstraint directly.
 */
using System;
using System.IO;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;

namespace ConstraintsBrowser
{
    internal class ConstraintsBrowserPanel
    {
        /// <summary>
        /// The item whose rows are shown. ShowItem compares it by reference to skip rebuilding for
        /// the same object.
        /// </summary>
        private object currentItem;
        /// <summary>
        /// The name of the last constraint shown. It survives item changes, so switching employees
        /// reopens the same constraint if the new item has one by that name.
        /// </summary>
        private string currentConstraintName;
        internal SimpleComboBox employeeSelector;
        private SimpleGrid grid;
        private ScrollableTable constraintTable;
        /// <summary>
        /// The table width at the last column sizing. UpdateColumnWidth resizes column 0 only when
        /// the live width differs from it by 1e-6 or more.
        /// </summary>
        private double lastTableWidth;

        internal SimpleGrid ConstraintGridView
        {
            get { return grid; }
        }

        internal ConstraintsBrowserPanel()
        {
            grid = new SimpleGrid(2, 2);
            // Column 0 starts at a fixed 180 and is later widened by UpdateColumnWidth; column 1
            // takes the remaining width. Row 0 is a fixed 32-unit strip and row 1 takes the rest.
            grid.SetColWidth(0, 0.0, new SimpleGridLength(180.0));
            grid.SetColWidth(1, 0.0, new SimpleGridLength(1.0, SimpleGridUnitType.Star));
            grid.SetRowHeight(0, 0.0, new SimpleGridLength(32.0));
            grid.SetRowHeight(1, 0.0, new SimpleGridLength(1.0, SimpleGridUnitType.Star));
            SimplePanel simplePanel = new SimplePanel();
            // The 67-unit left margin leaves room for the "Employee" label, which is added to the
            // same panel at a left margin of 4.
            employeeSelector = new SimpleComboBox
            {
                Height = 20.0,
                Width = 100.0,
                Margin = new SimpleThickness(67.0, 5.0, 0.0, 0.0)
            };
            // Every selection change goes through an unforced ShowItem, so picking the already
            // shown item does nothing.
            employeeSelector.SelectionChanged += this.OnEmployeeSelectionChanged;
            simplePanel.AddChild(employeeSelector);
            SimpleLabel simpleLabel = new SimpleLabel
            {
                Text = "Employee",
                FontSize = 11.0,
                Margin = new SimpleThickness(4.0, 8.0, 0.0, 0.0),
                Foreground = Theme.Current.ForegroundBrush
            };
            simplePanel.AddChild(simpleLabel);
            grid.SetCellContent(0, 0, simplePanel);
        }

        internal void Refresh()
        {
            // Forcing rebuilds the table even though the item is unchanged. With no current item,
            // this clears the detail cells instead.
            ShowItem(currentItem, true);
        }

        internal void ShowItem(object item, bool force)
        {
            // A null item forgets the current item and empties both content cells.
            // currentConstraintName is kept for the next item.
            if (item == null)
            {
                currentItem = null;
                ClearDetails();
                return;
            }
            // This is a reference comparison. A different object that represents the same employee
            // is still rebuilt.
            if (!force && currentItem == item)
            {
                return;
            }
            // currentItem must be set before SelectedItem. If setting the selector raises
            // SelectionChanged, the handler's unforced ShowItem then hits the early return instead
            // of rebuilding twice.
            currentItem = item;
            employeeSelector.SelectedItem = item;
            Rostering.EmployeeSchedule constraintGroup = null;
            ShiftSolver.RuleSet ruleSet = null;
            Scheduling.Employee constraintBlock = null;
            // At most one of the three locals becomes non-null. A rule set is tested first, then
            // an employee, then an employee schedule.
            ShiftSolver.RuleSet itemRuleSet = item as ShiftSolver.RuleSet;
            if (itemRuleSet != null)
            {
                ruleSet = itemRuleSet;
            }
            else
            {
                Scheduling.Employee itemBlock = item as Scheduling.Employee;
                if (itemBlock != null)
                {
                    constraintBlock = itemBlock;
                }
                else
                {
                    Rostering.EmployeeSchedule group;
                    if ((group = (item as Rostering.EmployeeSchedule)) != null)
                    {
                        constraintGroup = group;
                    }
                    else
                    {
                        // An unrecognised object is only logged. All three locals stay null and an
                        // empty row source is still built.
                        Console.WriteLine("Warning: Unexpected object in ConstraintsBrowserPanel");
                    }
                }
            }
            // The panel passes itself along with the item, so the row source can hold a reference
            // back to this panel.
            Optimization.ConstraintRows source = new Optimization.ConstraintRows(ruleSet, constraintGroup, constraintBlock, this);
            // A new table is created on every call and replaces the previous one in the cell.
            constraintTable = new ScrollableTable(source);
            constraintTable.HideHeader();
            constraintTable.Table.Body.ColumnPen = null;
            constraintTable.Table.Body.RowPen = null;
            constraintTable.Table.ResizeColumnsToFillContainer = false;
            constraintTable.Table.Body.CellYPadding = 0.0;
            constraintTable.Table.ColumnsResizable = false;
            constraintTable.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.AutoHide;
            constraintTable.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.AutoHide;
            grid.SetCellContent(0, 1, constraintTable);
            // The width is recorded before the grid lays out. UpdateColumnWidth then sees any
            // width change that the refresh produced.
            lastTableWidth = constraintTable.Table.TableWidth;
            RefreshGrid();
            UpdateColumnWidth();
            // This reapplies the remembered name against the new item. If nothing matches, the
            // detail cell is cleared to an empty message.
            ShowConstraint(ruleSet, constraintBlock, constraintGroup, currentConstraintName);
        }

        private void UpdateColumnWidth()
        {
            double tableWidth = constraintTable.Table.TableWidth;
            if (DoubleTolerance.AreNotEqual(tableWidth, lastTableWidth))
            {
                // Example: a table 250 wide with a 17-wide scroll bar gives max(200, 250 + 17 +
                // 10) = 277. A table 150 wide gives 177, which is raised to the 200 floor.
                double num = 200.0;
                grid.SetColWidth(0, 0.0, new SimpleGridLength(Math.Max(num, constraintTable.Table.TableWidth + constraintTable.ScrollViewer.ScrollBarThickness + 10.0)));
                RefreshGrid();
                lastTableWidth = tableWidth;
            }
        }

        /// <summary>
        /// Only the first non-empty source is searched, in this order: the employee's definition
        /// constraints, then the rule set's rules, then the schedule person's validation rules. The
        /// first entry whose name matches exactly and case-sensitively supplies an HTML report.
        /// That report is parsed into a table for the detail cell.
        /// </summary>
        internal void ShowConstraint(ShiftSolver.RuleSet ruleSet, Scheduling.Employee constraintBlock, Rostering.EmployeeSchedule constraintGroup, string constraintName)
        {
            currentConstraintName = constraintName;
            string text = "";
            if (constraintName != null)
            {
                // An employee whose definition has no constraints falls through to the rule set
                // branch rather than stopping here.
                if (constraintBlock != null && constraintBlock.Definition.Constraints.Length != 0)
                {
                    for (int i = 0; i < constraintBlock.Definition.Constraints.Length; i++)
                    {
                        Scheduling.ConstraintDefinitionBase constraintItem = constraintBlock.Definition.Constraints[i];
                        if (constraintItem.Name().Equals(constraintName, StringComparison.Ordinal))
                        {
                            Scheduling.ConstraintBase expressionConstraint = constraintItem as Scheduling.ConstraintBase;
                            if (expressionConstraint != null)
                            {
                                RosterViewerWindow.FormatNumber(expressionConstraint.Evaluate(constraintBlock).GetPenalty());
                            }
                            constraintItem.Name();
                            text = constraintItem.GetHtmlReport(constraintBlock);
                            break;
                        }
                    }
                }
                else if (ruleSet != null && ruleSet.Flags.Rules.Length != 0)
                {
                    for (int j = 0; j < ruleSet.Flags.Rules.Length; j++)
                    {
                        ShiftSolver.RuleItem ruleItem = ruleSet.Flags.Rules[j];
                        if (ruleItem.Name().Equals(constraintName, StringComparison.Ordinal))
                        {
                            ShiftSolver.RuleExpression ruleExpression = ruleItem as ShiftSolver.RuleExpression;
                            if (ruleExpression != null)
                            {
                                RosterViewerWindow.FormatNumber(ruleExpression.Value(ruleSet));
                            }
                            ruleItem.Name();
                            text = ruleItem.Describe(ruleSet);
                            break;
                        }
                    }
                }
                else if (constraintGroup != null && constraintGroup.Person.ValidationRules.Length != 0)
                {
                    for (int k = 0; k < constraintGroup.Person.ValidationRules.Length; k++)
                    {
                        Rostering2.ConstraintBase teamItem = constraintGroup.Person.ValidationRules[k];
                        if (teamItem.Name().Equals(constraintName, StringComparison.Ordinal))
                        {
                            RosterViewerWindow.FormatNumber(teamItem.Penalty(constraintGroup));
                            text = teamItem.RenderHtml(constraintGroup);
                            teamItem.Name();
                            break;
                        }
                    }
                }
            }
            // An empty text covers a null name, no match, and an empty report. All of these show
            // an empty message table, which clears the previous details.
            if (!string.IsNullOrEmpty(text))
            {
                ScrollableTable scrollableTable = Optimization.ConstraintParser.Parse(text);
                if (scrollableTable != null)
                {
                    // This is the only placement that adds 4 units of top padding. The message and
                    // file paths use the default padding.
                    grid.SetCellContent(1, 0, scrollableTable, new CellProperties
                    {
                        ColSpan = 1,
                        RowSpan = 2,
                        toppadding = 4.0,
                        leftpadding = 0.0
                    });
                    RefreshGrid();
                    return;
                }
                Console.WriteLine("Unable to parse constraint");
                ShowMessage("Unable to parse constraint");
                return;
            }
            ShowMessage("");
        }

        internal void ShowConstraintFile(string path)
        {
            // File.ReadAllText throws if the path cannot be read. If parsing returns null, the
            // current details stay unchanged and no message is shown.
            ScrollableTable scrollableTable = Optimization.ConstraintParser.Parse(File.ReadAllText(path));
            if (scrollableTable != null)
            {
                grid.SetCellContent(1, 0, scrollableTable, new CellProperties
                {
                    ColSpan = 1,
                    RowSpan = 2
                });
                RefreshGrid();
            }
        }

        internal void ReloadSelected()
        {
            // This forces a rebuild from whatever the selector holds, even if it is the current
            // item.
            if (employeeSelector.SelectedItem != null)
            {
                ShowItem(employeeSelector.SelectedItem, true);
                return;
            }
            ClearDetails();
        }

        internal void ClearDetails()
        {
            // Only the constraint table and detail cells are removed. The selector cell at (0, 0)
            // stays.
            grid.RemoveCellContent(0, 1);
            grid.RemoveCellContent(1, 0);
        }

        internal void ShowMessage(string str)
        {
            ScrollableTable cell = CreateTextTable(str, 14.0);
            grid.SetCellContent(1, 0, cell, new CellProperties
            {
                ColSpan = 1,
                RowSpan = 2
            });
            RefreshGrid();
        }

        private void RefreshGrid()
        {
            grid.Refresh();
        }

        internal static ScrollableTable CreateTextTable(string text, double monospaceWidth = 14.0)
        {
            // The width is snapped to whole pixels before the data source lays out the text. The
            // table gets the same borderless, fixed-column styling as the constraint rows table.
            ScrollableTable scrollableTable = new ScrollableTable(new TextFileTableDataSource(text, SimpleGraphicsInterface.RoundToExactPixelsY(monospaceWidth)));
            scrollableTable.HideHeader();
            scrollableTable.Table.Body.ColumnPen = null;
            scrollableTable.Table.Body.RowPen = null;
            scrollableTable.Table.ResizeColumnsToFillContainer = false;
            scrollableTable.Table.Body.CellYPadding = 0.0;
            scrollableTable.Table.ColumnsResizable = false;
            return scrollableTable;
        }

        private void OnEmployeeSelectionChanged(object sender, SimpleSelectionChangedEventArgs e)
        {
            ShowItem(employeeSelector.SelectedItem, false);
        }
    }
}
