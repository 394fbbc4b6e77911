/*
 * Lets the user pick one or two solution files and then confirm or cancel. The constructor lays
 * out a title, two rows of label, path text box and Select button, and OK and Cancel buttons
 * anchored bottom-right. Each Select button opens a file dialog and writes the chosen path into
 * the text box in its own row. HideSecondSolution strips the second row so the window picks a
 * single file. The window closes with WindowResult.OK or WindowResult.Cancel, and the path text
 * boxes are public so the caller can read them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;

namespace App.Solver.Dialogs
{
    internal class CompareSolutionsWindow : SimpleWindow
    {
        public SimpleTextBox SolutionOneTextBox;
        public SimpleTextBox SolutionTwoTextBox;
        /// <summary>
        /// Unlike the first row's label and button, these are kept as fields so HideSecondSolution
        /// can remove them later.
        /// </summary>
        private SimpleButton SolutionTwoSelectButton;
        private SimpleLabel SolutionTwoLabel;

        public CompareSolutionsWindow(MainSimpleWindow owner) : base(owner)
        {
            WindowSize = new SSize(500, 200);
            CenterOnParent();

            double textBoxWidth = 350;
            // y is the running top offset. Each label sits 2 below y, its text box and Select
            // button 20 lower, and the next row starts 30 after that. Traced: the title is at 6,
            // the Solution 1 label at 36 and its box at 54, the Solution 2 label at 86 and its box
            // at 104.
            double y = 4;
            double leftMargin = 10;
            double buttonLeft = leftMargin + textBoxWidth + 20;
            double rowSpacing = 30;
            var titleLabel = new SimpleLabel() { Text = "Compare solutions", Margin = new SimpleThickness(4, y + 2, 0, 0) };
            AddChild(titleLabel);
            y += rowSpacing;
            var solutionOneLabel = new SimpleLabel() { Text = "Solution 1", Margin = new SimpleThickness(leftMargin, y + 2, 0, 0) };
            AddChild(solutionOneLabel);
            y += 20;
            SolutionOneTextBox = new SimpleTextBox() { Height = 20, Width = textBoxWidth, Margin = new SimpleThickness(leftMargin, y, 0, 0) };
            AddChild(SolutionOneTextBox);
            var solutionOneSelectButton = new SimpleButton() { Width = 80, Height = 24, Label = "Select", Margin = new SimpleThickness(buttonLeft, y, 98, 14) };
            solutionOneSelectButton.Click += OnSelectSolutionOneClick;
            AddChild(solutionOneSelectButton);
            y += rowSpacing;
            SolutionTwoLabel = new SimpleLabel() { Text = "Solution 2", Margin = new SimpleThickness(leftMargin, y + 2, 0, 0) };
            AddChild(SolutionTwoLabel);
            y += 20;
            SolutionTwoTextBox = new SimpleTextBox() { Height = 20, Width = textBoxWidth, Margin = new SimpleThickness(leftMargin, y, 0, 0) };
            AddChild(SolutionTwoTextBox);
            SolutionTwoSelectButton = new SimpleButton() { Width = 80, Height = 24, Label = "Select", Margin = new SimpleThickness(buttonLeft, y, 98, 14) };
            SolutionTwoSelectButton.Click += OnSelectSolutionTwoClick;
            AddChild(SolutionTwoSelectButton);
            y += rowSpacing;

            // OK's right margin of 98 is Cancel's 8, plus Cancel's 80 width, plus a 10 gap, so OK
            // sits just left of Cancel.
            var okButton = new SimpleButton() { Width = 80, Height = 24, Label = "OK", HorizontalAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(0, 0, 98, 14), VerticalAlignment = SimpleVerticalAlignment.Bottom };
            okButton.Click += OnOkClick;
            AddChild(okButton);
            var cancelButton = new SimpleButton() { Width = 80, Height = 24, Label = "Cancel", HorizontalAlignment = SimpleHorizontalAlignment.Right, Margin = new SimpleThickness(0, 0, 8, 14), VerticalAlignment = SimpleVerticalAlignment.Bottom };
            cancelButton.Click += OnCancelClick;
            AddChild(cancelButton);
        }

        /// <summary>
        /// Removes the whole second row from the window, then shortens it to 145 while keeping the
        /// current width.
        /// </summary>
        internal void HideSecondSolution()
        {
            RemoveChild(SolutionTwoTextBox);
            RemoveChild(SolutionTwoSelectButton);
            RemoveChild(SolutionTwoLabel);
            WindowSize = new SSize(WindowSize.Width, 145);
        }

        /// <summary>
        /// Shows an open-file dialog. Only when it returns true does it write the first chosen
        /// file's name into textBox and redraw that box; cancelling leaves the existing text as it
        /// was.
        /// </summary>
        private async Task BrowseForSolutionFile(SimpleTextBox textBox)
        {
            var dialog = WindowInterface.Current.CreateOpenFileDialog();
            dialog.FilterIndex = 0;
            dialog.Title = "Select solution file";
            if (await dialog.ShowDialog())
            {
                textBox.Text = dialog.Files[0].FileName;
                textBox.Refresh();
            }
        }

        /// <summary>
        /// async void because it is an event handler; it only awaits the browse for the first row's
        /// text box.
        /// </summary>
        private async void OnSelectSolutionOneClick(object sender, SimpleRoutedEventArgs e)
        {
            await BrowseForSolutionFile(SolutionOneTextBox);
        }

        private async void OnSelectSolutionTwoClick(object sender, SimpleRoutedEventArgs e)
        {
            await BrowseForSolutionFile(SolutionTwoTextBox);
        }

        /// <summary>
        /// Closing with a result lets the caller tell confirmation from cancellation before it
        /// reads the text boxes.
        /// </summary>
        private void OnOkClick(object sender, SimpleRoutedEventArgs e)
        {
            Close(WindowResult.OK);
        }

        private void OnCancelClick(object sender, SimpleRoutedEventArgs e)
        {
            Close(WindowResult.Cancel);
        }
    }
}
