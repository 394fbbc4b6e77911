using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// A small window in the middle of the owner showing what a long job is doing; setting Message
    /// updates it while shown.
    /// </summary>
    public class ProgressDialog : SimpleWindow
    {
        private readonly SimpleTextBlock messageBlock;

        public ProgressDialog(MainSimpleWindow owner)
            : base(owner)
        {
            messageBlock = new SimpleTextBlock { Margin = new SimpleThickness(10), MaxLineCount = 3, Trimming = RosterViewerLib.SimpleFramework.Media.SimpleTextTrimming.CharacterEllipsis };
            AddChild(messageBlock);
            WindowSize = new SSize(360, 80);
        }

        public string Message
        {
            get => messageBlock.Text;
            set
            {
                messageBlock.Text = value;
                if (IsShown)
                    Refresh();
            }
        }

        public new void Show()
        {
            CenterOnParent();
            base.Show();
        }
    }
}
