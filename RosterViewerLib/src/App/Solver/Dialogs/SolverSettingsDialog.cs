/*
 * Builds a dialog for the solver's time limit, random seed and maximum shift length, and moves
 * those three values as raw strings between its text boxes and RosterViewerWindow.Settings. The
 * constructor lays out one group box of rows, sizes the window from the final row offset, centres
 * it, and only then calls FillControls, which needs the text boxes to exist. SaveSettings writes
 * the same three strings back without parsing them.
 */
using System;

using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace App.Solver.Dialogs
{
    class SolverSettingsDialog : DialogWindowBase
    {
        internal SimpleTextBox TimeLimitBox;
        internal SimpleTextBox SeedBox;
        internal SimpleTextBox MaxShiftLengthBox;

        public SolverSettingsDialog(MainSimpleWindow f)
            : base(f)
        {
            double c1 = LABEL_X_VALUE;
            double c2 = CONTROLS_X_VALUE;

            // The header label sits outside the group box, at the dialog's own anchors.
            AddChild(new SimpleLabel { Text = "Start Solver", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 });

            var groupBox1 = new SimpleGroupBox
            {
                Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, BUTTON_HEIGHT + BUTTON_Y_SEPERATION + BUTTON_BOTTOM_MARGIN),
                Header = "Settings"
            };
            AddChild(groupBox1);

            double y1 = GROUPBOX_ROW_TOP2;
            groupBox1.AddChild(new SimpleLabel { Text = "Time limit (secs)", Margin = new SimpleThickness(c1, y1 + 2, 0, 0) });
            TimeLimitBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, y1, 0, 0) };
            groupBox1.AddChild(TimeLimitBox);
            groupBox1.AddChild(CreateHelpIcon(new SimpleThickness(c2 + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y1 + 1, 0, 0), "Time limit", "The search will finish when the time limit is reached."));
            y1 += GROUPBOX_ROW_HEIGHT;

            groupBox1.AddChild(new SimpleLabel { Text = "Random seed", Margin = new SimpleThickness(c1, y1 + 2, 0, 0) });
            SeedBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, y1, 0, 0) };
            groupBox1.AddChild(SeedBox);
            // The seed row has no help icon, unlike the time limit and shift length rows.
            y1 += GROUPBOX_ROW_HEIGHT;

            groupBox1.AddChild(new SimpleLabel { Text = "Max shift length (mins)", Margin = new SimpleThickness(c1, y1 + 2, 0, 0) });
            MaxShiftLengthBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, y1, 0, 0) };
            groupBox1.AddChild(MaxShiftLengthBox);
            groupBox1.AddChild(CreateHelpIcon(new SimpleThickness(c2 + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y1 + 1, 0, 0), "Max shift length",
                "This is an absolute maximum length of shift that any of the employees" + Environment.NewLine +
                "can be assigned. This can be set as any value but the lower the value" + Environment.NewLine +
                "the better the algorithm's performance."));

            // Turns the row offset into a content height. After three rows y1 is GROUPBOX_ROW_TOP2
            // + 2 * GROUPBOX_ROW_HEIGHT, and this adds the group's top margin, another
            // GROUPBOX_ROW_TOP2, one text box height and the group's top padding twice. The window
            // size below then adds the bottom margin reserved for the buttons.
            y1 += groupBox1.Margin.Top + GROUPBOX_ROW_TOP2 + TEXTBOX_HEIGHT + groupBox1.Padding.Top + groupBox1.Padding.Top;

            AddDialogButtons();
            WindowSize = new SSize(280, y1 + groupBox1.Margin.Bottom);
            CenterOnParent();
            // This runs last, after all three text boxes are assigned, so the writes in
            // FillControls do not hit null fields.
            FillControls();
        }

        /// <summary>
        /// Copies the stored strings straight into the boxes with no conversion.
        /// </summary>
        void FillControls()
        {
            TimeLimitBox.Text = RosterViewerWindow.Settings.Setting21;
            SeedBox.Text = RosterViewerWindow.Settings.Setting22;
            MaxShiftLengthBox.Text = RosterViewerWindow.Settings.Setting23;
        }

        /// <summary>
        /// Writes the raw text back, so an empty or non-numeric entry is stored exactly as typed.
        /// </summary>
        protected override void SaveSettings()
        {
            RosterViewerWindow.Settings.Setting21 = TimeLimitBox.Text;
            RosterViewerWindow.Settings.Setting22 = SeedBox.Text;
            RosterViewerWindow.Settings.Setting23 = MaxShiftLengthBox.Text;
        }
    }
}
