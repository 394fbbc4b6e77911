/*
 * Shows candidate commands from a TopNCollector in a sortable table and lets the user preview one
 * or apply it to the host's model. The constructor builds only the fixed parts: a title label, a
 * bottom strip with a Close button, and a close icon in the top-right corner. PopulateTable must
 * be called afterwards to add the table, which fills the space between the label and the strip.
 * Preview passes the command to the host's OnNotified and keeps the dialog open. Assign applies
 * the command to the host's model, reloads and refreshes the host, then closes the dialog.
 */
using System;
using System.Linq;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs;

internal class AssignmentsWindow : SimpleWindow
{
    public AssignmentsWindow(MainSimpleWindow mainWindow, IHost planner) : base(mainWindow)
    {
        Planner = planner;

        SimpleLabel label = new SimpleLabel
        {
            Text = "Possible assignments",
            Margin = new SimpleThickness(4, 4, 0, 0)
        };
        AddChild(label);

        // Field initializers run before the constructor body, so _panelHeight already holds 40
        // when the strip's height is set here.
        SimplePanel panel1 = new SimplePanel
        {
            Background = Theme.Current.DarkBackground ? Theme.Current.BackgroundBrush : SBrushes.WhiteSmoke,
            Margin = new SimpleThickness(0, 0, 0, 0),
            VerticalAlignment = SimpleVerticalAlignment.Bottom,
            HorizontalAlignment = SimpleHorizontalAlignment.Stretch,
            Height = _panelHeight,
        };
        AddChild(panel1);

        SimpleButton button = new SimpleButton
        {
            Width = 80,
            Height = 24,
            Label = "Close",
            HorizontalAlignment = SimpleHorizontalAlignment.Right,
            Margin = new SimpleThickness(0, 0, 20, 8),
            VerticalAlignment = SimpleVerticalAlignment.Bottom,
        };
        button.Click += ButtonOK_Click;
        panel1.AddChild(button);

        SimpleButton button2 = new SimpleButton
        {
            Width = 16,
            Height = 16,
            Image = RosterViewerWindow.imageProvider.CloseIcon(),
            HorizontalAlignment = SimpleHorizontalAlignment.Right,
            VerticalAlignment = SimpleVerticalAlignment.Top,
            Margin = new SimpleThickness(0, 4, 4, 0),
            BackgroundBrush = null,
            BorderPen = null,
            ForegroundBrush = null,
            HoverBackgroundBrush = null,
            HoverForegroundBrush = null
        };
        // The corner icon and the Close button both close with WindowResult.OK, so the caller
        // cannot tell which one was used.
        button2.Click += ButtonClose_Click;
        AddChild(button2);
    }

    internal readonly IHost Planner;
    /// <summary>
    /// Height of the bottom button strip. PopulateTable also uses it as the table border's bottom
    /// margin so the table stops above the strip.
    /// </summary>
    private double _panelHeight = 40;

    /// <summary>
    /// A negative maxBundles shows every item, and zero shows none. A positive value caps the row
    /// count. Items are sorted first only when the cap is 2 or more, so the cap then keeps the top
    /// entries in sorted order.
    /// </summary>
    internal void PopulateTable(TopNCollector plan, int maxBundles = -1)
    {
        if (maxBundles >= 2)
            plan.SortItems();

        RosterTableSource resultsTable = new RosterTableSource(new[]
        {
                new TableColumn("Assignments", 220, 0) { ExpandToContentWidth = true },
                new TableColumn("Changes", 62, 1) { DefaultAlignment = ColumnHorizontalAlignment.Right },
                new TableColumn("Feasible", 78, 2),
                new TableColumn("Penalty", 70, 3) { DefaultAlignment = ColumnHorizontalAlignment.Right },
                new TableColumn("Violations", 70, 4) { DefaultAlignment = ColumnHorizontalAlignment.Right },
                new TableColumn("", 70, 5) { Sortable = false, DefaultAlignment = ColumnHorizontalAlignment.Center },
                new TableColumn("", 70, 6) { Sortable = false, DefaultAlignment = ColumnHorizontalAlignment.Center },
            },
            SimpleGraphicsInterface.RoundToExactPixelsY(20),
            SimpleGraphicsInterface.RoundToExactPixelsY(18)
        );
        Pen feasibleColor = new Pen(SBrushes.Green, 1);
        Pen infeasibleColor = new Pen(SBrushes.Red, 1);

        DefaultTheme theme = Theme.Current;
        CellStyle clickableTextStyle = new CellStyle
        {
            BackgroundColor = theme.BackgroundBrushColor,
            ForegroundPen = theme.HyperlinkPen,
            TextUnderline = true,
            TextHorizontalAlignment = ColumnHorizontalAlignment.Center,
        };

        // The counter moves only when a cap is set. With maxBundles = 3, items one to three get
        // rows and the fourth ends the loop when ii becomes 4.
        int ii = 0;
        foreach (ICommand b in plan.Items)
        {
            if (maxBundles >= 0)
            {
                ii++;
                if (ii > maxBundles)
                    break;
            }

            // Weight fills the Penalty column, Limit fills the Violations column, and Enabled
            // chooses the green "Feasible" or the red "Infeasible" text.
            ScanOptions bd = b.ComputeInfo();
            double objective = bd.Weight;
            int violations = bd.Limit;
            string feasibilityString;
            Pen color;
            if (bd.Enabled)
            {
                feasibilityString = "Feasible";
                color = feasibleColor;
            }
            else
            {
                feasibilityString = "Infeasible";
                color = infeasibleColor;
            }

            // Positive values get an explicit plus sign: 5 becomes "+5", while -2 and 0 stay "-2"
            // and "0".
            string objectiveString = objective > 0 ? "+" + objective.ToString() : objective.ToString();
            string violationsString = violations > 0 ? "+" + violations.ToString() : violations.ToString();
            // Line-break tags in the label become real newlines, and bold tags are removed,
            // because the cell shows plain text.
            string text = bd.Label.Replace("<br/>", Environment.NewLine);
            text = text.Replace("<b>", "");
            text = text.Replace("</b>", "");
            // The cells are given in the same order as the column indices 0 to 6. The last two
            // cells hold clickable links bound to this row's command.
            resultsTable.AddRow(new ContentAndStyle(text),
                new ContentAndStyle(b.GetLevel().ToString()),
                new ContentAndStyle(feasibilityString, new CellStyle { ForegroundPen = color }),
                new ContentAndStyle(objectiveString),
                new ContentAndStyle(violationsString),
                new ContentAndStyle(new CellContent(CellContent.ContentType.ClickableText, new AssignmentLink("Preview", b, AssignmentLink.LinkAction.Preview, this)),
                    clickableTextStyle),
                new ContentAndStyle(new CellContent(CellContent.ContentType.ClickableText, new AssignmentLink("Assign", b, AssignmentLink.LinkAction.Assign, this)),
                    clickableTextStyle));
        }
        
        ScrollableTable table = new ScrollableTable(resultsTable);
        table.Table.Body.ColumnPen = Theme.Current.TblInternalBorderPen;
        table.Table.Body.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        table.Table.Header.BackgroundExternalBrush = Theme.Current.WindowBackgroundBrush;
        table.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;
        table.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.AutoCollapse;

        table.Table.HighlightRowsOnMouseOver = true;
        table.Table.ResizeColumnsToFillContainer = false;
        table.Table.Header.BackgroundInternalBrush = new SSolidColorBrush(Theme.Current.TabsTblHeaderBackgroundColor);
        // After a sort, the table that raised the event redraws itself so the reordered rows
        // appear.
        table.Table.ColumnSorted += (sender, args) =>
        {
            ReadOnlyTable t = sender as ReadOnlyTable;
            t.Redraw(true);
        };

        // The top margin of 28 leaves room for the title label.
        SimpleBorder border = new SimpleBorder
        {
            Child = table,
            Thickness = 0,
            Padding = new SimpleThickness(0),
            BorderStyle = BorderStyle.Single,
            BorderBrush = Theme.Current.DarkBackground ? SBrushes.Gray : SBrushes.LightGray,
            Background = table.Table.Body.BackgroundExternalBrush,
            Margin = new SimpleThickness(2, 28, 0, _panelHeight)
        };
        AddChild(border);
    }

    private void ButtonOK_Click(object sender, SimpleRoutedEventArgs args)
    {
        Close(WindowResult.OK);
    }

    private void ButtonClose_Click(object sender, SimpleRoutedEventArgs args)
    {
        Close(WindowResult.OK);
    }

    /// <summary>
    /// Ties one command and one action to the window, so a click in a table cell can reach the host
    /// through that window.
    /// </summary>
    private class AssignmentLink : IClickable
    {
        private string _text;
        private ICommand _command;
        private LinkAction _action;
        private AssignmentsWindow _window;

        public AssignmentLink(string text, ICommand command, LinkAction action, AssignmentsWindow window)
        {
            this._text = text;
            this._command = command;
            this._action = action;
            this._window = window;
        }

        /// <summary>
        /// Preview only notifies the host. Assign changes the model, so the host is reloaded and
        /// refreshed before the dialog closes.
        /// </summary>
        public void OnClick(SimpleRoutedEventArgs args)
        {
            if (_action == LinkAction.Preview)
            {
                _window.Planner.OnNotified(_command);
                return;
            }
            else if (_action == LinkAction.Assign)
            {
                // The command changes the host's Model first. ReloadModel and RefreshContent come
                // after it so the host shows the changed state.
                _command.Apply(_window.Planner.Model);
                _window.Planner.ReloadModel();
                _window.Planner.RefreshContent();
                _window.Close();
            }
        }

        /// <summary>
        /// Returns the caption given at construction, which PopulateTable sets to "Preview" or
        /// "Assign".
        /// </summary>
        public override string ToString()
        {
            return _text;
        }
        
        internal enum LinkAction
        {
            Preview,
            Assign,
        }
    }
}
