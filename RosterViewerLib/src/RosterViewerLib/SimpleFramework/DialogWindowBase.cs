using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A settings dialog: the layout values its dialogs place labels, group boxes and text boxes
    /// with, OK and Cancel buttons (OK saves the settings first) and help icons.
    /// </summary>
    public abstract class DialogWindowBase : SimpleWindow
    {
        protected const double LABEL_X_ANCHOR = 10;
        protected const double LABEL_Y_ANCHOR = 8;
        protected const double GROUPBOX_Y_ANCHOR = 30;
        protected const double GROUPBOX_RIGHT_ANCHOR = 10;
        protected const double GROUPBOX_ROW_TOP2 = 22;
        protected const double GROUPBOX_ROW_HEIGHT = 28;
        protected const double TEXTBOX_HEIGHT = 22;
        protected const double TEXTBOX_HELPIMAGE_SEPERATION = 6;
        protected const double BUTTON_HEIGHT = 22;
        protected const double BUTTON_WIDTH = 80;
        protected const double BUTTON_Y_SEPERATION = 10;
        protected const double BUTTON_BOTTOM_MARGIN = 10;
        protected const double HELP_ICON_SIZE = 18;

        protected double LABEL_X_VALUE = 10;
        protected double CONTROLS_X_VALUE = 150;
        protected double TEXTBOX_WIDTH = 80;

        protected DialogWindowBase(MainSimpleWindow owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Writes the dialog's values back to the settings; runs when OK is pressed.
        /// </summary>
        protected abstract void SaveSettings();

        protected void AddDialogButtons()
        {
            SimpleButton okButton = CreateDialogButton("OK", BUTTON_WIDTH + 2 * LABEL_X_ANCHOR);
            okButton.Click += (sender, e) =>
            {
                SaveSettings();
                Close(WindowResult.OK);
            };
            SimpleButton cancelButton = CreateDialogButton("Cancel", LABEL_X_ANCHOR);
            cancelButton.Click += (sender, e) => Close(WindowResult.Cancel);
            AddChild(okButton);
            AddChild(cancelButton);
        }

        private SimpleButton CreateDialogButton(string label, double rightMargin)
        {
            return new SimpleButton
            {
                Label = label,
                Width = BUTTON_WIDTH,
                Height = BUTTON_HEIGHT,
                HorizontalAlignment = SimpleHorizontalAlignment.Right,
                VerticalAlignment = SimpleVerticalAlignment.Bottom,
                Margin = new SimpleThickness(0, 0, rightMargin, BUTTON_BOTTOM_MARGIN),
            };
        }

        /// <summary>
        /// A small "?" button at the margin that shows the help text in a message window.
        /// </summary>
        protected SimpleFrameworkElement CreateHelpIcon(SimpleThickness margin, string title, string text)
        {
            SimpleButton helpButton = new SimpleButton
            {
                Label = "?",
                Width = HELP_ICON_SIZE,
                Height = HELP_ICON_SIZE,
                Margin = margin,
            };
            helpButton.Click += (sender, e) =>
            {
                MessageDialog dialog = new MessageDialog(new[] { "OK" }, 0, 0);
                dialog.SetTitle(title);
                dialog.SetMessage(text);
                dialog.CenterOnParent();
                dialog.Show();
            };
            return helpButton;
        }
    }
}
