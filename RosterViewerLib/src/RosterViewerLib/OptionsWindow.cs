/*
 * Builds a dialog of three check boxes and a number-format text box, stacked one row apart, and
 * fills each from the shared RosterViewerWindow.Settings. SaveSettings copies each control back
 * into the setting it was read from. The window height is derived from the running row offset, so
 * adding a row only needs another step of y.
 */
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewerLib
{
    /// <summary>
    /// Tools > Options: the display settings the views read. The background applies from the next
    /// start, because the theme is made once at start.
    /// </summary>
    internal class OptionsWindow : DialogWindowBase
    {
        private readonly SimpleCheckBox darkBackgroundCheckBox;
        private readonly SimpleCheckBox highlightViolationsCheckBox;
        private readonly SimpleCheckBox sortByNameCheckBox;
        private readonly SimpleTextBox numberFormatTextBox;

        internal OptionsWindow(MainSimpleWindow owner)
            : base(owner)
        {
            AddChild(new SimpleLabel { Text = "Options", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 });
            // Running top offset of the next row; each row adds GROUPBOX_ROW_HEIGHT, so after the
            // four rows y is GROUPBOX_Y_ANCHOR plus four row heights.
            double y = GROUPBOX_Y_ANCHOR;
            darkBackgroundCheckBox = new SimpleCheckBox { Label = "Dark background (from the next start)", Margin = new SimpleThickness(LABEL_X_ANCHOR, y, 0, 0) };
            AddChild(darkBackgroundCheckBox);
            y += GROUPBOX_ROW_HEIGHT;
            highlightViolationsCheckBox = new SimpleCheckBox { Label = "Highlight roster violations", Margin = new SimpleThickness(LABEL_X_ANCHOR, y, 0, 0) };
            AddChild(highlightViolationsCheckBox);
            y += GROUPBOX_ROW_HEIGHT;
            sortByNameCheckBox = new SimpleCheckBox { Label = "Sort employees by name", Margin = new SimpleThickness(LABEL_X_ANCHOR, y, 0, 0) };
            AddChild(sortByNameCheckBox);
            y += GROUPBOX_ROW_HEIGHT;
            // The label sits 2 below the row top while the text box starts at the row top, with
            // the label at LABEL_X_VALUE and the box at CONTROLS_X_VALUE on the same row.
            AddChild(new SimpleLabel { Text = "Number format", Margin = new SimpleThickness(LABEL_X_VALUE, y + 2, 0, 0) });
            numberFormatTextBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, Margin = new SimpleThickness(CONTROLS_X_VALUE, y, 0, 0) };
            AddChild(numberFormatTextBox);
            y += GROUPBOX_ROW_HEIGHT;

            // The controls start from the current settings, so the dialog opens showing the values
            // in effect.
            darkBackgroundCheckBox.IsChecked = RosterViewerWindow.Settings.DarkBackground;
            highlightViolationsCheckBox.IsChecked = RosterViewerWindow.Settings.HighlightRosterViolations;
            sortByNameCheckBox.IsChecked = RosterViewerWindow.Settings.SortEmployeesByName;
            numberFormatTextBox.Text = RosterViewerWindow.Settings.NumberFormat;

            AddDialogButtons();
            // Width is fixed at 300; height is the offset below the last row plus the button
            // height, the gap above the buttons and the bottom margin.
            WindowSize = new SSize(300, y + BUTTON_HEIGHT + BUTTON_Y_SEPERATION + BUTTON_BOTTOM_MARGIN);
            CenterOnParent();
        }

        /// <summary>
        /// Each setting gets the value of the control it was loaded into; the number format is
        /// stored as typed, with no check here.
        /// </summary>
        protected override void SaveSettings()
        {
            RosterViewerWindow.Settings.DarkBackground = darkBackgroundCheckBox.IsChecked;
            RosterViewerWindow.Settings.HighlightRosterViolations = highlightViolationsCheckBox.IsChecked;
            RosterViewerWindow.Settings.SortEmployeesByName = sortByNameCheckBox.IsChecked;
            RosterViewerWindow.Settings.NumberFormat = numberFormatTextBox.Text;
        }
    }
}
