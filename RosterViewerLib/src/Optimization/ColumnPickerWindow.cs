using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace Optimization
{
    /// <summary>
    /// Lets the user choose a table's visible columns: one check box per column, OK and Cancel.
    /// The check boxes are the caller's; it reads them once the window closes with OK.
    /// </summary>
    internal class ColumnPickerWindow : DialogWindowBase
    {
        internal ColumnPickerWindow(MainSimpleWindow owner, SimpleCheckBox[] checkBoxes)
            : base(owner)
        {
            AddChild(new SimpleLabel { Text = "Columns", Margin = new SimpleThickness(LABEL_X_ANCHOR, LABEL_Y_ANCHOR, 0, 0), FontSize = 12 });
            var groupBox = new SimpleGroupBox
            {
                Margin = new SimpleThickness(LABEL_X_ANCHOR, GROUPBOX_Y_ANCHOR, GROUPBOX_RIGHT_ANCHOR, BUTTON_HEIGHT + BUTTON_Y_SEPERATION + BUTTON_BOTTOM_MARGIN),
                Header = "Visible columns"
            };
            AddChild(groupBox);
            double rowY = GROUPBOX_ROW_TOP2;
            foreach (SimpleCheckBox checkBox in checkBoxes)
            {
                checkBox.Margin = new SimpleThickness(LABEL_X_VALUE, rowY, 0, 0);
                groupBox.AddChild(checkBox);
                rowY += GROUPBOX_ROW_HEIGHT;
            }
            AddDialogButtons();
            WindowSize = new SSize(240, rowY + groupBox.Margin.Top + groupBox.Margin.Bottom + groupBox.Padding.Top + groupBox.Padding.Bottom);
            CenterOnParent();
        }

        /// <summary>
        /// The choice stays in the check boxes; the caller applies it.
        /// </summary>
        protected override void SaveSettings()
        {
        }
    }
}
