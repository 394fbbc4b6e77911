/*
 * Builds a two-row dialog for a time limit and a random seed, filling its text boxes from
 * Setting24 and Setting25 and writing them back as raw strings. Layout and sizing follow the same
 * steps as the solver settings dialog, with one row fewer. FillControls runs only after both text
 * boxes exist.
 */
using System;

using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace App.Solver.Dialogs
{
    class TimeLimitDialog : DialogWindowBase
    {
        internal SimpleTextBox TimeLimitBox;
        internal SimpleTextBox SeedBox;

        public TimeLimitDialog(MainSimpleWindow f)
            : base(f)
        {
            double c1 = LABEL_X_VALUE;
            double c2 = CONTROLS_X_VALUE;

            AddChild(new SimpleLabel { Text = "Start Solver", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 });

            var groupBox1 = new SimpleGroupBox
            {
                Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, BUTTON_HEIGHT + BUTTON_Y_SEPERATION + BUTTON_BOTTOM_MARGIN),
                Header = "Settings"
            };
            AddChild(groupBox1);

            double rowY = GROUPBOX_ROW_TOP2;
            var l1 = new SimpleLabel { Text = "Time limit (secs)", Margin = new SimpleThickness(c1, rowY + 2, 0, 0) };
            groupBox1.AddChild(l1);
            TimeLimitBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, rowY, 0, 0) };
            groupBox1.AddChild(TimeLimitBox);
            var img1 = CreateHelpIcon(new SimpleThickness(c2 + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, rowY + 1, 0, 0), "Time limit",
                "The search will finish when the time limit is reached.");
            groupBox1.AddChild(img1);
            rowY += GROUPBOX_ROW_HEIGHT;

            var l2 = new SimpleLabel { Text = "Random seed", Margin = new SimpleThickness(c1, rowY + 2, 0, 0) };
            groupBox1.AddChild(l2);
            SeedBox = new SimpleTextBox { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(c2, rowY, 0, 0) };
            groupBox1.AddChild(SeedBox);

            // Only one row step has been taken, so the height comes out one GROUPBOX_ROW_HEIGHT
            // smaller than in the three-row settings dialog, with the same margin, padding and
            // text box terms added.
            rowY += groupBox1.Margin.Top + GROUPBOX_ROW_TOP2 + TEXTBOX_HEIGHT + groupBox1.Padding.Top + groupBox1.Padding.Top;

            AddDialogButtons();
            WindowSize = new SSize(280, rowY + groupBox1.Margin.Bottom);
            CenterOnParent();
            FillControls();
        }

        void FillControls()
        {
            // Reads Setting24 and Setting25, not the Setting21 and Setting22 used by the solver
            // settings dialog, so the two dialogs keep separate time limit and seed values.
            TimeLimitBox.Text = RosterViewerWindow.Settings.Setting24;
            SeedBox.Text = RosterViewerWindow.Settings.Setting25;
        }

        protected override void SaveSettings()
        {
            // Stores the text unparsed, so an empty or non-numeric entry is saved as typed.
            RosterViewerWindow.Settings.Setting24 = TimeLimitBox.Text;
            RosterViewerWindow.Settings.Setting25 = SeedBox.Text;
        }
    }
}
