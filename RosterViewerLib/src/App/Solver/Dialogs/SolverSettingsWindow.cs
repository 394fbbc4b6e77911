/*
 * Builds the solver settings dialog as three stacked group boxes, for algorithm choice, general
 * settings and heuristics. Each group is laid out row by row with a label, an input and a help
 * icon. The constructor sizes and centers the window from the computed layout, then calls
 * LoadSettings last so the controls it fills already exist. Choosing the second algorithm removes
 * the Heuristics group and shrinks the window, and choosing the first puts it back. Restore
 * defaults changes only the controls; the shown code writes stored settings only in SaveSettings.
 */
using System;
using System.Collections.Generic;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// Dialog that edits the stored solver settings. It reads them from RosterViewerWindow.Settings when
    /// opened, and SaveSettings writes every control back to the same fields.
    /// </summary>
    internal class SolverSettingsWindow : DialogWindowBase
    {
        internal SimpleComboBox AlgorithmComboBox;
        internal SimpleTextBox TimeLimitTextBox;
        internal SimpleTextBox RandomSeedTextBox;
        internal SimpleTextBox HardWeightTextBox;
        internal SimpleCheckBox ConstructionHeuristicsCheckBox;
        internal SimpleComboBox PhaseTwoIntensityComboBox;
        internal SimpleCheckBox LargeInstanceCheckBox;
        internal SimpleTextBox MaxDepthTextBox;
        internal SimpleTextBox FirstMoveBlockSizeTextBox;
        internal SimpleTextBox NextMovesBlockSizeTextBox;
        private SimpleGroupBox AlgorithmGroupBox;
        private SimpleGroupBox SettingsGroupBox;
        private SimpleGroupBox HeuristicsGroupBox;
        /// <summary>
        /// Order matters here. The stored phase-two setting is an index into this list, so index 2
        /// is Medium, the value Restore defaults picks.
        /// </summary>
        private string[] PhaseTwoIntensityOptions = ["Off", "Low", "Medium", "High", "No limit"];

        public SolverSettingsWindow(MainSimpleWindow owner) : base(owner)
        {
            // Set before CONTROLS_X_VALUE is read as inputLeft, so the input column starts at 195.
            CONTROLS_X_VALUE = 195;
            // labelLeft is also the combo box's left offset inside the Algorithm group, while
            // inputLeft is the column for text boxes, the intensity combo box and the help icon
            // offsets.
            double labelLeft = LABEL_X_VALUE;
            double inputLeft = CONTROLS_X_VALUE;
            double windowWidth = 360;

            var titleLabel = new SimpleLabel() { Text = "Start Solver", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 };
            AddChild(titleLabel);
            AlgorithmGroupBox = new SimpleGroupBox() { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, 0), VerticalAlignment = SimpleVerticalAlignment.Top, Height = 40, Header = "Algorithm" };
            AddChild(AlgorithmGroupBox);
            AlgorithmComboBox = new SimpleComboBox() { Height = 20, Width = 160, Margin = new SimpleThickness(labelLeft, 2, 0, 0) };
            // Item order is tied to LoadSettings and SaveSettings, which map index 0 to "VDS" and
            // any other index to "BP".
            AlgorithmComboBox.Items.Add("VDS (3.11)");
            AlgorithmComboBox.Items.Add("Branch & Price (0.5 beta)");
            // This selection is made before the handler is attached on the next line, so it does
            // not run OnAlgorithmSelectionChanged.
            AlgorithmComboBox.SelectedItem = AlgorithmComboBox.Items[0];
            AlgorithmComboBox.SelectionChanged += OnAlgorithmSelectionChanged;
            AlgorithmGroupBox.AddChild(AlgorithmComboBox);
            AlgorithmGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, 1, 0, 0), "Algorithm", "The Branch and Price algorithm is still in beta. Therefore " + Environment.NewLine + "it is recommended that it is only used for testing."));

            // Settings starts 12 below the bottom of the 40-high Algorithm group and is 96 high to
            // hold the three rows that follow.
            SettingsGroupBox = new SimpleGroupBox() { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR + AlgorithmGroupBox.Height + 12, GROUPBOX_RIGHT_ANCHOR, 0), VerticalAlignment = SimpleVerticalAlignment.Top, Height = 96 * 1, Header = "Settings" };
            AddChild(SettingsGroupBox);
            // y is the running top offset of each row inside the current group. Each row adds GROUPBOX_ROW_HEIGHT
            // to it.
            double y = GROUPBOX_ROW_TOP2;
            // In each row the input sits at y, its label 2 lower and its help icon 1 lower.
            SettingsGroupBox.AddChild(new SimpleLabel() { Text = "Time limit (secs)", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            TimeLimitTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            SettingsGroupBox.AddChild(TimeLimitTextBox);
            SettingsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Time limit", "If a time limit is set then the search will finish when the time" + Environment.NewLine + "limit is reached otherwise it will finish once a single iteration" + Environment.NewLine + "is completed. The time taken for a single iteration can" + Environment.NewLine + "vary significantly depending on the instance being solved."));
            y += GROUPBOX_ROW_HEIGHT;
            SettingsGroupBox.AddChild(new SimpleLabel() { Text = "Random seed", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            RandomSeedTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            SettingsGroupBox.AddChild(RandomSeedTextBox);
            SettingsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Random seed", "If the same random seed is used each time the solver runs then" + Environment.NewLine + "it will produce the same final solution (if the same amount of time is used)." + Environment.NewLine + "If the system time is used as the random seed then each time the solver" + Environment.NewLine + "runs then it will not guarantee to produce the same solution."));
            y += GROUPBOX_ROW_HEIGHT;
            SettingsGroupBox.AddChild(new SimpleLabel() { Text = "Hard constraint relaxation weight", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            HardWeightTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            SettingsGroupBox.AddChild(HardWeightTextBox);
            SettingsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Hard constraint relaxation weight", "During the solving process, this solver relaxes some hard constraints" + Environment.NewLine + "to soft constraints. To do this safely though it needs to assign these" + Environment.NewLine + "new soft constraints a very high weight. The parameter specified here" + Environment.NewLine + "is used as that weight. It should be larger than the weight used" + Environment.NewLine + "for all other soft constraints." + Environment.NewLine + "After the solver is finished it restores all the original hard constraints."));

            // Heuristics starts below both earlier groups plus two 12-unit gaps, 40 + 96 + 24 past
            // GROUPBOX_Y_ANCHOR. It has no fixed height, and its bottom margin leaves
            // BUTTON_Y_SEPERATION + BUTTON_HEIGHT + BUTTON_BOTTOM_MARGIN free below it.
            HeuristicsGroupBox = new SimpleGroupBox() { Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR + AlgorithmGroupBox.Height + SettingsGroupBox.Height + 24, GROUPBOX_RIGHT_ANCHOR, BUTTON_Y_SEPERATION + BUTTON_HEIGHT + BUTTON_BOTTOM_MARGIN), Header = "Heuristics" };
            AddChild(HeuristicsGroupBox);
            // y restarts because these rows are placed relative to the Heuristics group, not to
            // the window.
            y = GROUPBOX_ROW_TOP2;
            ConstructionHeuristicsCheckBox = new SimpleCheckBox() { Label = "Construction heuristics", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) };
            ConstructionHeuristicsCheckBox.CheckChanged += OnConstructionHeuristicsCheckChanged;
            HeuristicsGroupBox.AddChild(ConstructionHeuristicsCheckBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Construction heuristics", "These heuristics can be very effective for some instances but" + Environment.NewLine + "may be less effective on others."));
            y += GROUPBOX_ROW_HEIGHT;
            HeuristicsGroupBox.AddChild(new SimpleLabel() { Text = "Phase two intensity", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            // Starts enabled only if the checkbox is already checked at this point. After that,
            // OnConstructionHeuristicsCheckChanged keeps the two in step.
            PhaseTwoIntensityComboBox = new SimpleComboBox() { Height = 20, Width = TEXTBOX_WIDTH, Margin = new SimpleThickness(inputLeft, y, 0, 0), IsEnabled = ConstructionHeuristicsCheckBox.IsChecked };
            PhaseTwoIntensityComboBox.Items.AddRange(PhaseTwoIntensityOptions);
            HeuristicsGroupBox.AddChild(PhaseTwoIntensityComboBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Phase two intensity", "It is recommended to set this as Medium or Low." + Environment.NewLine + "Set as Low if the Phase two construction heuristics are too slow." + Environment.NewLine + "Setting it as High can increase performance on some instances but " + Environment.NewLine + "may be very slow on some instances."));
            y += GROUPBOX_ROW_HEIGHT;
            LargeInstanceCheckBox = new SimpleCheckBox() { Label = "Large instance heuristics", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) };
            HeuristicsGroupBox.AddChild(LargeInstanceCheckBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Large Instance Heuristics", "Try using this for better performance on instances with" + Environment.NewLine + "long planning horizons and/or many shift types and/or " + Environment.NewLine + "many employees."));
            y += GROUPBOX_ROW_HEIGHT;
            HeuristicsGroupBox.AddChild(new SimpleLabel() { Text = "Max depth", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            MaxDepthTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            HeuristicsGroupBox.AddChild(MaxDepthTextBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Max depth", "It is recommended not to set this too high." + Environment.NewLine + "300 is the default value."));
            y += GROUPBOX_ROW_HEIGHT;
            HeuristicsGroupBox.AddChild(new SimpleLabel() { Text = "First move max block size", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            FirstMoveBlockSizeTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            HeuristicsGroupBox.AddChild(FirstMoveBlockSizeTextBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "First move max block size", "2-3 are the recommended values."));
            y += GROUPBOX_ROW_HEIGHT;
            HeuristicsGroupBox.AddChild(new SimpleLabel() { Text = "Next moves max block size", Margin = new SimpleThickness(labelLeft, y + 2, 0, 0) });
            NextMovesBlockSizeTextBox = new SimpleTextBox() { Height = TEXTBOX_HEIGHT, Width = TEXTBOX_WIDTH, TextAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(inputLeft, y, 0, 0) };
            HeuristicsGroupBox.AddChild(NextMovesBlockSizeTextBox);
            HeuristicsGroupBox.AddChild(CreateHelpIcon(new SimpleThickness(inputLeft + TEXTBOX_WIDTH + TEXTBOX_HELPIMAGE_SEPERATION, y + 1, 0, 0), "Next moves max block size", "5-7 are the recommended values."));
            y += GROUPBOX_ROW_HEIGHT;

            // After six rows y has moved past Next moves max block size, so the button takes the
            // next row inside the group.
            var restoreDefaultsButton = new SimpleButton() { Width = 100, Height = BUTTON_HEIGHT, Label = "Restore defaults", Margin = new SimpleThickness(labelLeft, y, 0, 0) };
            restoreDefaultsButton.Click += OnRestoreDefaultsClick;
            HeuristicsGroupBox.AddChild(restoreDefaultsButton);
            // Turns y from a row offset inside the group into a window height. It adds the group's
            // top margin, the GROUPBOX_ROW_TOP2 start offset, one text box height and the group's
            // top padding twice.
            y += HeuristicsGroupBox.Margin.Top + GROUPBOX_ROW_TOP2 + TEXTBOX_HEIGHT + HeuristicsGroupBox.Padding.Top + HeuristicsGroupBox.Padding.Top;

            AddDialogButtons();

            // The width is fixed at 360. The height adds the group's bottom margin, the space left
            // below Heuristics, to the y built above.
            WindowSize = new SSize(windowWidth, y + HeuristicsGroupBox.Margin.Bottom);
            CenterOnParent();
            LoadSettings();
        }

        /// <summary>
        /// Phase two intensity can be used only while construction heuristics are on, and Refresh
        /// redraws the combo box in its new state.
        /// </summary>
        private void OnConstructionHeuristicsCheckChanged(object sender, SimpleRoutedEventArgs e)
        {
            PhaseTwoIntensityComboBox.IsEnabled = ConstructionHeuristicsCheckBox.IsChecked;
            PhaseTwoIntensityComboBox.Refresh();
        }

        /// <summary>
        /// Writes the defaults into the controls only; they reach the stored settings only if
        /// SaveSettings runs later. Index 2 selects Medium from PhaseTwoIntensityOptions. The
        /// algorithm choice is left as it is.
        /// </summary>
        private void OnRestoreDefaultsClick(object sender, SimpleRoutedEventArgs e)
        {
            TimeLimitTextBox.Text = "60";
            RandomSeedTextBox.Text = "1";
            ConstructionHeuristicsCheckBox.IsChecked = true;
            HardWeightTextBox.Text = "1000000";
            MaxDepthTextBox.Text = "300";
            FirstMoveBlockSizeTextBox.Text = "2";
            NextMovesBlockSizeTextBox.Text = "5";
            PhaseTwoIntensityComboBox.SelectedIndex = 2;
            LargeInstanceCheckBox.IsChecked = false;
            Refresh();
        }

        /// <summary>
        /// Index 0 (VDS) adds the Heuristics group back and sets the height to 450. Any other index
        /// removes the group and sets 230. These fixed heights replace the one the constructor
        /// computed, and the width is kept.
        /// </summary>
        private void OnAlgorithmSelectionChanged(object sender, SimpleSelectionChangedEventArgs e)
        {
            if (AlgorithmComboBox.SelectedIndex == 0)
            {
                AddChild(HeuristicsGroupBox);
                WindowSize = new SSize(WindowSize.Width, 450);
            }
            else
            {
                RemoveChild(HeuristicsGroupBox);
                WindowSize = new SSize(WindowSize.Width, 230);
            }
            Refresh();
        }

        /// <summary>
        /// Copies stored values into the controls, field by field the reverse of SaveSettings. Time
        /// limit, seed, weight, max depth and both block sizes go into their text boxes as stored
        /// strings, with no parsing.
        /// </summary>
        private void LoadSettings()
        {
            TimeLimitTextBox.Text = RosterViewerWindow.Settings.Setting1;
            RandomSeedTextBox.Text = RosterViewerWindow.Settings.Setting2;
            ConstructionHeuristicsCheckBox.IsChecked = RosterViewerWindow.Settings.Setting6;
            HardWeightTextBox.Text = RosterViewerWindow.Settings.Setting3;
            MaxDepthTextBox.Text = RosterViewerWindow.Settings.SettingV_3;
            FirstMoveBlockSizeTextBox.Text = RosterViewerWindow.Settings.SettingV_4;
            NextMovesBlockSizeTextBox.Text = RosterViewerWindow.Settings.SettingV_5;
            // The stored value is used as an index into the five items, so 0 selects Off and 4
            // selects No limit. This matches the SelectedIndex that SaveSettings stores.
            PhaseTwoIntensityComboBox.SelectedItem = PhaseTwoIntensityComboBox.Items[RosterViewerWindow.Settings.SettingV_6];
            LargeInstanceCheckBox.IsChecked = RosterViewerWindow.Settings.SettingV_8;
            // An ordinal, case-sensitive test: only the exact text "VDS" selects the first
            // algorithm, and "BP" or any other text selects Branch & Price.
            if (RosterViewerWindow.Settings.SettingV_7.Equals("VDS", StringComparison.Ordinal))
            {
                AlgorithmComboBox.SelectedItem = AlgorithmComboBox.Items[0];
            }
            else
            {
                AlgorithmComboBox.SelectedItem = AlgorithmComboBox.Items[1];
            }
        }

        /// <summary>
        /// Writes every control back as text, bool or index with no parsing or range checks, so
        /// values are stored as typed.
        /// </summary>
        protected override void SaveSettings()
        {
            RosterViewerWindow.Settings.Setting1 = TimeLimitTextBox.Text;
            RosterViewerWindow.Settings.Setting2 = RandomSeedTextBox.Text;
            RosterViewerWindow.Settings.Setting6 = ConstructionHeuristicsCheckBox.IsChecked;
            RosterViewerWindow.Settings.Setting3 = HardWeightTextBox.Text;
            RosterViewerWindow.Settings.SettingV_3 = MaxDepthTextBox.Text;
            RosterViewerWindow.Settings.SettingV_4 = FirstMoveBlockSizeTextBox.Text;
            RosterViewerWindow.Settings.SettingV_5 = NextMovesBlockSizeTextBox.Text;
            RosterViewerWindow.Settings.SettingV_6 = PhaseTwoIntensityComboBox.SelectedIndex;
            RosterViewerWindow.Settings.SettingV_8 = LargeInstanceCheckBox.IsChecked;
            // The algorithm is stored as a short code rather than the item text, because
            // LoadSettings compares against that code.
            if (AlgorithmComboBox.SelectedIndex == 0)
            {
                RosterViewerWindow.Settings.SettingV_7 = "VDS";
            }
            else
            {
                RosterViewerWindow.Settings.SettingV_7 = "BP";
            }
        }
    }
}
