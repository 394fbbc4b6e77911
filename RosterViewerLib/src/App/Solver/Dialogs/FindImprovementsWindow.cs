/*
 * Builds a settings dialog with a fixed-height description panel above a settings group holding
 * four rows, each a label or checkbox, a right-aligned text box and a help icon. The constructor
 * lays out every control, adds the base class's dialog buttons, sizes and centres the window, and
 * only then calls LoadSettings to copy stored values from RosterViewerWindow.Settings into the
 * controls. SaveSettings, an override of a base class hook, writes the same values back using the
 * same mapping. The time-limit text box is enabled only while its checkbox is ticked, both on load
 * and whenever the checkbox changes.
 */
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// Settings dialog for the improvement search; each field round-trips as text through
    /// RosterViewerWindow.Settings, so nothing here parses or range-checks the values.
    /// </summary>
    internal class FindImprovementsWindow : DialogWindowBase
    {
        /// <summary>
        /// The input controls are internal rather than private, so other code in the same assembly
        /// can reach them directly.
        /// </summary>
        internal SimpleTextBox TimeLimitBox;
        internal SimpleTextBox MaxChangesBox;
        internal SimpleTextBox MaxImprovementsBox;
        internal SimpleTextBox RelaxationWeightBox;
        internal SimpleCheckBox TimeLimitCheckBox;
        /// <summary>
        /// descriptionGroup must be created before settingsGroup, because its Height is read to
        /// place the settings group beneath it.
        /// </summary>
        private SimpleGroupBox descriptionGroup;
        private SimpleGroupBox settingsGroup;
        private SimpleTextBlock descriptionText;

        public FindImprovementsWindow(MainSimpleWindow owner) : base(owner)
        {
            // This is assigned before inputLeft copies it on the next lines; setting it after that
            // copy would leave every text box at the old column.
            CONTROLS_X_VALUE = 195;
            double labelLeft = LABEL_X_VALUE;
            double inputLeft = CONTROLS_X_VALUE;
            // Used only for the final WindowSize; the groups stretch between their left and right
            // anchors instead of using a fixed width.
            double width = 360;

            SimpleLabel lbl0 = new SimpleLabel() { Text = "Find Improvements", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 };
            AddChild(lbl0);

            // The fixed Height of 64 is what the settings group's top margin is computed from, so
            // changing it moves the whole settings block.
            descriptionGroup = new SimpleGroupBox() { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, 0), VerticalAlignment = SimpleVerticalAlignment.Top, Height = 64, Header = "Description" };
            AddChild(descriptionGroup);

            // Trimming and MaxLineCount cap the text at three lines with an ellipsis, so a longer
            // description is cut off rather than growing the fixed-height group.
            descriptionText = new SimpleTextBlock()
            {
                Text = "This algorithm will return a list of possible assignments or combinations of assignments that will make the roster feasible and reduce the penalty (soft constraint violations).",
                Foreground = Theme.Current.ForegroundBrush,
                FontSize = 11,
                Margin = new SimpleThickness(2),
                Trimming = SimpleTextTrimming.CharacterEllipsis,
                MaxLineCount = 3,
            };

            descriptionGroup.AddChild(descriptionText);

            // The top margin is GROUPBOX_Y_ANCHOR + 64 + 12, placing the group 12 units below the
            // description panel. The bottom margin reserves BUTTON_Y_SEPERATION + BUTTON_HEIGHT +
            // BUTTON_BOTTOM_MARGIN for the dialog button row, so the group fills the space between
            // them.
            settingsGroup = new SimpleGroupBox() { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR + descriptionGroup.Height + 12, GROUPBOX_RIGHT_ANCHOR, BUTTON_Y_SEPERATION + BUTTON_HEIGHT + BUTTON_BOTTOM_MARGIN), Header = "Settings" };
            AddChild(settingsGroup);

            // Running vertical offset for the setting rows; each row advances it by GROUPBOX_ROW_HEIGHT.
            double top = GROUPBOX_ROW_TOP2;

            // The first row uses a checkbox in place of a plain label. The top + 2 offset matches
            // the labels on the other rows so the captions line up with their text boxes.
            TimeLimitCheckBox = new SimpleCheckBox() { Label = "Time limit (secs)", Margin = new SimpleThickness(labelLeft, top + 2, 0, 0) };
            // LoadSettings also sets TimeLimitBox.IsEnabled itself, so the box starts in the right
            // state whether or not assigning IsChecked raises this event.
            TimeLimitCheckBox.CheckChanged += new System.EventHandler<SimpleRoutedEventArgs>(OnTimeLimitCheckChanged);
            settingsGroup.AddChild(TimeLimitCheckBox);

            TimeLimitBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, top, 0, 0) };
            settingsGroup.AddChild(TimeLimitBox);

            // Help marker placed just right of the text box, offset by the box width plus TEXTBOX_HELPIMAGE_SEPERATION.
            settingsGroup.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, top + 1, 0, 0), "Time limit", "If a time limit is set then the search will finish when the time" + Environment.NewLine +
                                                                                                "limit is reached otherwise it will finish once a single iteration" + Environment.NewLine +
                                                                                                "is completed. The time taken for a single iteration can" + Environment.NewLine + 
                                                                                                "vary significantly depending on the instance being solved."));
            // Rows sit at GROUPBOX_ROW_TOP2 plus 0, 1, 2 and 3 times GROUPBOX_ROW_HEIGHT. A new
            // row needs the same advance, or it will overlap the row before it.
            top += GROUPBOX_ROW_HEIGHT;
            SimpleLabel lbl1 = new SimpleLabel() { Text = "Max assignment changes", Margin = new SimpleThickness(labelLeft, top + 2, 0, 0) };
            settingsGroup.AddChild(lbl1);

            MaxChangesBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, top, 0, 0) };
            settingsGroup.AddChild(MaxChangesBox);

            settingsGroup.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, top + 1, 0, 0), "Max assignment changes", "This is the maximum number of assignment changes that an" + Environment.NewLine + "improvement can contain."));
            top += GROUPBOX_ROW_HEIGHT;

            SimpleLabel lbl2 = new SimpleLabel() { Text = "Max improvements to return", Margin = new SimpleThickness(labelLeft, top + 2, 0, 0) };
            settingsGroup.AddChild(lbl2);

            MaxImprovementsBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, top, 0, 0) };
            settingsGroup.AddChild(MaxImprovementsBox);

            settingsGroup.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, top + 1, 0, 0), "Max improvements to return", "This is the maximum number of possible improvements to return."));
            top += GROUPBOX_ROW_HEIGHT;

            SimpleLabel lbl3 = new SimpleLabel() { Text = "Hard constraint relaxation weight", Margin = new SimpleThickness(labelLeft, top + 2, 0, 0) };
            settingsGroup.AddChild(lbl3);

            RelaxationWeightBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, top, 0, 0) };
            settingsGroup.AddChild(RelaxationWeightBox);

            settingsGroup.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, top + 1, 0, 0), "Hard constraint relaxation weight", "During the solving process, this solver relaxes some hard constraints" + Environment.NewLine +
                                                                                                                                                     "to soft constraints. To do this safely though it needs to assign these" + Environment.NewLine +
                                                                                                                                                     "new soft constraints a very high weight. The parameter specified here" + Environment.NewLine +
                                                                                                                                                     "is used as that weight. It should be larger than the weight used" + Environment.NewLine +
                                                                                                                                                     "for all other soft constraints."));

            // WindowSize is set before CenterOnParent, so centring runs with the final 360 by 290
            // size already in place.
            AddDialogButtons();
            WindowSize = new SSize(width, 290);
            CenterOnParent();
            // This runs last because it writes to every input field; calling it before the
            // controls are constructed would dereference null fields.
            LoadSettings();
        }

        /// <summary>
        /// Only TimeLimitCheckBox subscribes to this handler, so sender is always that checkbox.
        /// Refresh is called after the IsEnabled change so the box redraws in its new state.
        /// </summary>
        private void OnTimeLimitCheckChanged(object sender, SimpleRoutedEventArgs e)
        {
            SimpleCheckBox chk = sender as SimpleCheckBox;
            TimeLimitBox.IsEnabled = chk.IsChecked;
            TimeLimitBox.Refresh();
        }

        /// <summary>
        /// The mapping is Setting8 to the checkbox and Setting9 through Setting12 to the four text
        /// boxes in row order. It must stay identical to the mapping in SaveSettings. The enabled
        /// state is applied after IsChecked is loaded so it reflects the stored value.
        /// </summary>
        private void LoadSettings()
        {
            TimeLimitCheckBox.IsChecked = RosterViewerWindow.Settings.Setting8;
            TimeLimitBox.Text = RosterViewerWindow.Settings.Setting9;
            MaxChangesBox.Text = RosterViewerWindow.Settings.Setting10;
            MaxImprovementsBox.Text = RosterViewerWindow.Settings.Setting11;
            RelaxationWeightBox.Text = RosterViewerWindow.Settings.Setting12;
            TimeLimitBox.IsEnabled = TimeLimitCheckBox.IsChecked;
        }

        /// <summary>
        /// This writes back with the same mapping as LoadSettings. The time-limit text is saved
        /// even while its box is disabled, so the value survives when the checkbox is unticked and
        /// ticked again.
        /// </summary>
        protected override void SaveSettings()
        {
            RosterViewerWindow.Settings.Setting8 = TimeLimitCheckBox.IsChecked;
            RosterViewerWindow.Settings.Setting9 = TimeLimitBox.Text;
            RosterViewerWindow.Settings.Setting10 = MaxChangesBox.Text;
            RosterViewerWindow.Settings.Setting11 = MaxImprovementsBox.Text;
            RosterViewerWindow.Settings.Setting12 = RelaxationWeightBox.Text;
        }
    }
}
