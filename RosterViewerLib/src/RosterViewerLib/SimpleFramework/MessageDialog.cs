/*
 * Builds a message window owned by the current main window, with a one-line title, a wrapping
 * message, fixed-width details and a right-aligned row of buttons that each close it with OK or
 * Cancel. The constructor creates every child once; the setters only change text and fonts, and
 * positions follow on the next draw. OnDraw measures the message at the window's inner width and
 * places the details between it and the buttons before the children are redrawn.
 */
using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A message window over the main window with a title, a message, optional details and a row of
    /// buttons. The button at okButtonIndex closes it with OK; every other button, and the one at
    /// cancelButtonIndex, with Cancel.
    /// </summary>
    public class MessageDialog : SimpleWindow
    {
        public static readonly string[] ERROR_WINDOW = { "OK" };

        private const double ButtonWidth = 90;
        private const double ButtonHeight = 22;
        private const double Gap = 10;

        private readonly SimpleTextBlock titleBlock;
        private readonly SimpleTextBlock messageBlock;
        private readonly SimpleTextBlock detailsBlock;
        private readonly List<SimpleButton> buttons = new List<SimpleButton>();

        public MessageDialog(string[] buttonLabels, int okButtonIndex, int cancelButtonIndex)
            : base(MainSimpleWindow.Current)
        {
            titleBlock = new SimpleTextBlock { Margin = new SimpleThickness(Gap, Gap, Gap, 0), FontSize = 14, Trimming = SimpleTextTrimming.CharacterEllipsis, MaxLineCount = 1 };
            // The top margin of 34 is the title's gap, a 14-unit title line and another gap.
            messageBlock = new SimpleTextBlock { Margin = new SimpleThickness(Gap, 2 * Gap + 14, Gap, 0), FontSize = 12 };
            detailsBlock = new SimpleTextBlock { FontSize = 11, Typeface = Theme.Current.FixedWidthGlyphTypeface };
            AddChild(titleBlock);
            AddChild(messageBlock);
            AddChild(detailsBlock);

            for (int i = 0; i < buttonLabels.Length; i++)
            {
                // A button whose index is both the OK and Cancel index gives Cancel; an index
                // outside the labels means no button gives OK.
                WindowResult result = i == okButtonIndex && i != cancelButtonIndex ? WindowResult.OK : WindowResult.Cancel;
                SimpleButton button = new SimpleButton
                {
                    Label = buttonLabels[i],
                    Width = ButtonWidth,
                    Height = ButtonHeight,
                    HorizontalAlignment = SimpleHorizontalAlignment.Right,
                    VerticalAlignment = SimpleVerticalAlignment.Bottom,
                    Margin = new SimpleThickness(0, 0, Gap + (buttonLabels.Length - 1 - i) * (ButtonWidth + Gap), Gap),
                };
                // result is declared inside the loop, so each handler keeps its own button's
                // result.
                button.Click += (sender, e) => Close(result);
                buttons.Add(button);
                AddChild(button);
            }
            WindowSize = new SSize(420, 180);
        }

        public void SetTitle(string title)
        {
            titleBlock.Text = title;
        }

        public void SetMessage(string message)
        {
            messageBlock.Text = message;
        }

        public string GetMessage()
        {
            return messageBlock.Text;
        }

        /// <summary>
        /// Details are shown in the fixed-width font below the message.
        /// </summary>
        public void SetDetails(string details)
        {
            detailsBlock.Text = details;
        }

        public void SetMessageFont(SGlyphTypeface typeface)
        {
            messageBlock.Typeface = typeface;
        }

        public void SetMessageFontSize(double fontSize)
        {
            messageBlock.FontSize = fontSize;
        }

        /// <summary>
        /// The message takes the lines it needs within the window's width; the details fill the
        /// room between it and the buttons.
        /// </summary>
        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            double messageHeight = 0;
            if (messageBlock.Text != null)
                messageHeight = new SimpleFormattedText(messageBlock.Text, Theme.Current.Culture, messageBlock.Typeface, messageBlock.FontSize, WindowSize.Width - 2 * Gap, SimpleTextTrimming.CharacterEllipsis, int.MaxValue, true).Height;
            // The bottom margin of 42 keeps the details clear of the 22-unit button row and its
            // two gaps.
            detailsBlock.Margin = new SimpleThickness(Gap, messageBlock.Margin.Top + messageHeight + Gap, Gap, 2 * Gap + ButtonHeight);
            // The details margin is set before this call, so the children are redrawn with it.
            base.OnDraw(oldOrigin, oldContainerSize, newOrigin, newContainerSize);
        }
    }
}
