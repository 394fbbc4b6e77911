/*
 * Runs beside a long computation as a child of the main window. The caller keeps the
 * CancellationTokenSource and passes it in, writes status into textTotal, and may retitle the
 * heading for a lower-bound or improvement run. Cancel sets a flag, cancels the caller's token and
 * refreshes. The memory line is recomputed on construction, on cancel and on every draw.
 */
using System;
using System.Threading;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs
{
    /// <summary>
    /// Shown while a solver, lower bound or improvement search runs: a heading, the solver's latest
    /// status text (textTotal), the memory in use beside the figure taken at the start, and a Cancel
    /// button that cancels the run's token.
    /// </summary>
    internal class SolverProgressWindow : SimpleWindow
    {
        /// <summary>
        /// Internal because the status text is written from outside the window.
        /// </summary>
        internal readonly SimpleTextBlock textTotal;
        private readonly SimpleTextBlock heading;
        private readonly SimpleTextBlock memory;
        private readonly CancellationTokenSource source;
        /// <summary>
        /// In bytes, the unit GC.GetTotalMemory gives, so ShowMemory converts both figures the same
        /// way.
        /// </summary>
        private readonly float memoryAtStart;
        private bool cancelled;

        internal SolverProgressWindow(MainSimpleWindow owner, CancellationTokenSource source, float memoryAtStart)
            : base(owner)
        {
            this.source = source;
            this.memoryAtStart = memoryAtStart;
            heading = new SimpleTextBlock { Text = "Solving...", Margin = new SimpleThickness(10, 10, 10, 0), FontSize = 14, MaxLineCount = 1 };
            textTotal = new SimpleTextBlock { Margin = new SimpleThickness(10, 34, 10, 0), FontSize = 12, Typeface = Theme.Current.FixedWidthGlyphTypeface };
            // The right margin of 110 keeps the memory text clear of the Cancel button, which
            // takes 90 wide plus a margin of 10 at the bottom right.
            memory = new SimpleTextBlock { Margin = new SimpleThickness(10, 0, 110, 12), FontSize = 11, VerticalAlignment = SimpleVerticalAlignment.Bottom, MaxLineCount = 1 };
            SimpleButton cancel = new SimpleButton
            {
                Label = "Cancel",
                Width = 90,
                Height = 22,
                HorizontalAlignment = SimpleHorizontalAlignment.Right,
                VerticalAlignment = SimpleVerticalAlignment.Bottom,
                Margin = new SimpleThickness(0, 0, 10, 10),
            };
            cancel.Click += (sender, e) => Cancel();
            AddChild(heading);
            AddChild(textTotal);
            AddChild(memory);
            AddChild(cancel);
            WindowSize = new SSize(520, 220);
            CenterOnParent();
            ShowMemory();
        }

        internal void InitColgenHeader()
        {
            heading.Text = "Computing a lower bound (column generation)...";
        }

        internal void InitImprovementHeader()
        {
            heading.Text = "Searching for improvements...";
        }

        /// <summary>
        /// True once Cancel was pressed; the run itself stops through the cancelled token.
        /// </summary>
        internal bool IsCancelled()
        {
            return cancelled;
        }

        private void Cancel()
        {
            // The flag and heading change before the token is cancelled, so callbacks that Cancel
            // runs on the token already see IsCancelled return true.
            cancelled = true;
            heading.Text = "Cancelling...";
            source.Cancel();
            ShowMemory();
            Refresh();
        }

        private void ShowMemory()
        {
            float now = GC.GetTotalMemory(false);
            // GetTotalMemory(false) forces no collection, so the figure can include uncollected
            // garbage; 52428800 bytes / 1048576 shows as 50.0 MB.
            memory.Text = "Memory: " + (now / 1048576f).ToString("0.0") + " MB (at start " + (memoryAtStart / 1048576f).ToString("0.0") + " MB)";
        }

        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            // Recomputed before the base draws, so each redraw shows the current figure.
            ShowMemory();
            base.OnDraw(oldOrigin, oldContainerSize, newOrigin, newContainerSize);
        }
    }
}
