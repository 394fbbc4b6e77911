/*
 * Builds a fixed-size dialog for column generation options. It has a header label, an "Algorithm"
 * group with a one-item combo box and a hyperlink that explains lower bounds, and a "Settings"
 * group with two numeric text boxes, each followed by a help icon. The constructor places every
 * control by hand from base-class layout constants and moves a running row offset down by
 * GROUPBOX_ROW_HEIGHT for each row. The two text boxes are internal fields that start with fixed
 * default text, and the constructor loads no stored settings into them.
 */
using System;

using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs
{
    class ColumnGenerationDialog : DialogWindowBase
    {
        /// <summary>
        /// Internal, so other code in the assembly can reach it; it holds the max-columns text and
        /// starts as "10".
        /// </summary>
        internal SimpleTextBox MaxColumnsBox;
        internal SimpleTextBox MaxPricingProblemsBox;
        private SimpleGroupBox algorithmGroupBox;
        private SimpleGroupBox settingsGroupBox;

        public ColumnGenerationDialog(MainSimpleWindow f)
            : base(f)
        {

            // These are assigned before c1 and c2 are captured. Because c2 is a copy, moving these
            // lines lower would leave every control at the base column position. With these values
            // each help icon sits at x = 195 + 50 + TEXTBOX_HELPIMAGE_SEPERATION.
            CONTROLS_X_VALUE = 195;
            TEXTBOX_WIDTH = 50;
            double c1 = LABEL_X_VALUE;
            double c2 = CONTROLS_X_VALUE;

            AddChild(new SimpleLabel { Text = "Lower Bound", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 });

            algorithmGroupBox = new SimpleGroupBox { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, 0), VerticalAlignment = SimpleVerticalAlignment.Top, Height = 40, Header = "Algorithm" };
            AddChild(algorithmGroupBox);
            // The only item is selected at once so the combo box never shows blank; nothing in
            // this class reads the selection.
            var comboItems = new SimpleComboBox { Height = 20, Width = 130, Margin = new SimpleThickness(c1, 2, 0, 0) };
            comboItems.Items.Add("Column Generation");
            comboItems.SelectedItem = comboItems.Items[0];
            algorithmGroupBox.AddChild(comboItems);

            var theme = Theme.Current;
            // Placed 20 to the right of the combo box and 2 lower: left = c1 + 130 + 20 = c1 +
            // 150, top = 2 + 2 = 4, inside the algorithm group.
            var lowerBoundLink = new SimpleTextHyperlink(new SimpleFormattedText("What is a lower bound?", theme.Culture, theme.DefaultGlyphTypeface,
                    11, 0, SimpleTextTrimming.CharacterEllipsis, 1, false), "nrpp://aboutDialog", theme.HyperlinkPen.Brush)
            {
                Margin = new SimpleThickness(comboItems.Margin.Left + comboItems.Width + 20, comboItems.Margin.Top + 2, 0, 0)
            };

            // Each click builds and shows a new message dialog with a single "OK" button; the
            // handler does not use the link's address string.
            lowerBoundLink.MouseDown += delegate (object s, SimpleMouseButtonEventArgs a)
            {
                var box = new MessageDialog(new[] { "OK" }, 0, 0);
                box.SetTitle("What is a lower bound?");
                box.SetMessage(
                    "When a lower bound is calculated for an instance, it means that there" + Environment.NewLine +
                    "are no solutions with a penalty lower than that lower bound. For" + Environment.NewLine +
                    "example, as it is impossible to have negative penalties, a trivial" + Environment.NewLine +
                    "lower bound for all instances is zero. For many instances though, it" + Environment.NewLine +
                    "is also possible to calculate higher (i.e. better) lower bounds. Lower" + Environment.NewLine +
                    "bounds are useful in gauging the quality of known solutions. If the" + Environment.NewLine +
                    "best known solution's penalty is equal to the lower bound then we know" + Environment.NewLine +
                    "the solution is optimal. However, it is important to note that" + Environment.NewLine +
                    "although the lower bound means there are no solutions below that bound," + Environment.NewLine +
                    "it doesn't tell us how far the optimal solution is above the lower" + Environment.NewLine +
                    "bound. That is why we want to find a lower bound that is as large as" + Environment.NewLine +
                    "possible." + Environment.NewLine +
                    "In summary: There are no solutions below a lower bound but it doesn't" + Environment.NewLine +
                    "tell us how far the optimal solution is above the lower bound.");
                box.Show();
            };

            algorithmGroupBox.AddChild(lowerBoundLink);

            // Top is GROUPBOX_Y_ANCHOR + 40 + 12, so this group starts 12 below the 40-high
            // algorithm group. The bottom margin keeps the button row, its gap and its bottom
            // margin clear.
            settingsGroupBox = new SimpleGroupBox
            {
                Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR + algorithmGroupBox.Height + 12, GROUPBOX_RIGHT_ANCHOR, BUTTON_HEIGHT + BUTTON_Y_SEPERATION + BUTTON_BOTTOM_MARGIN),
                Header = "Settings"
            };
            AddChild(settingsGroupBox);

            // Rows start at GROUPBOX_ROW_TOP2. Labels sit 2 lower and help icons 1 lower than the
            // text box in the same row so their text lines up.
            double y1 = GROUPBOX_ROW_TOP2;

            settingsGroupBox.AddChild(new SimpleLabel { Text = "Max columns per pricing problem", Margin = new SimpleThickness(c1, y1 + 2, 0, 0) });
            MaxColumnsBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, y1, 0, 0), Text = "10" };
            settingsGroupBox.AddChild(MaxColumnsBox);
            settingsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(c2 + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y1 + 1, 0, 0), "Max columns per pricing problem", 
                    "Usually when solving the pricing problem and generating new columns many" + Environment.NewLine +
                    "potential new columns are found. This parameter sets the maximum number" + Environment.NewLine +
                    "of new negative reduced cost columns to add to the master problem after" + Environment.NewLine +
                    "solving a pricing problem."));
            // Moves to the second row; there are only two rows, so the offset is not advanced
            // again.
            y1 += GROUPBOX_ROW_HEIGHT;

            settingsGroupBox.AddChild(new SimpleLabel { Text = "Max pricing problems per iteration", Margin = new SimpleThickness(c1, y1 + 2, 0, 0) });
            MaxPricingProblemsBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, y1, 0, 0), Text = "4" };
            settingsGroupBox.AddChild(MaxPricingProblemsBox);
            settingsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(c2 + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y1 + 1, 0, 0), "Max pricing problems per iteration", 
                    "When trying to generate negative reduced cost columns to add to the" + Environment.NewLine +
                    "master problem, there are usually a number of pricing problems to" + Environment.NewLine +
                    "choose from to generate the new columns. Sometimes it is beneficial" + Environment.NewLine + 
                    "to solve a number of these problems and add any new columns before" + Environment.NewLine +
                    "re-solving the restricted master problem. This parameter sets the" + Environment.NewLine +
                    "number of sub-problems that should be solved before re-solving the" + Environment.NewLine +
                    "master problem."));

            AddDialogButtons();
            // The size is fixed rather than computed from the rows, so adding a row means raising
            // the height here by hand.
            WindowSize = new SSize(330, 210);
            CenterOnParent();
        }

        protected override void SaveSettings()
        {
        }
    }
}
