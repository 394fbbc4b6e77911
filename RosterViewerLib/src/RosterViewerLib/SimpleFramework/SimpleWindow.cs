/*
 * Shows a child window inside its owner and reports how it was closed. Show adds it to the owner
 * once and draws it within the owner's container; ShowAwaitClose also returns a task that Close
 * completes with the result. Close clears any focus inside the window, removes it from the owner,
 * raises Closed and completes that task. OnDraw draws the frame first and then lays the children
 * out inside it.
 */
using System;
using System.Threading.Tasks;
using Optimization;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// A window drawn inside its owner, the main window: a framed box of WindowSize at Left/Top
    /// (relative to the owner) that lays its children out inside it. Show adds it to the owner;
    /// Close removes it and ends ShowAwaitClose with the result.
    /// </summary>
    public class SimpleWindow : WindowFrameworkElement
    {
        /// <summary>
        /// Set by ShowAwaitClose; it stays null after a plain Show, so Close has no task to
        /// complete. TrySetResult lets a second Close pass without an error.
        /// </summary>
        private TaskCompletionSource<WindowResult> closeResult;
        private SSize windowSize = new SSize(300, 200);

        public event EventHandler Closed;

        public SimpleWindow(MainSimpleWindow owner)
        {
            Owner = owner;
        }

        public MainSimpleWindow Owner { get; }
        public double Left { get; set; }
        public double Top { get; set; }
        public WindowResult CloseResult { get; private set; }
        /// <summary>
        /// The window counts as shown while it has a parent.
        /// </summary>
        public bool IsShown => Parent != null;

        public override SSize WindowSize
        {
            get => windowSize;
            set => windowSize = value;
        }

        public override SRect BoundingBox => new SRect(Left, Top, WindowSize.Width, WindowSize.Height);

        public void CenterOnParent()
        {
            // Example: a container 800 wide and a window 300 wide give Left 250; a window wider
            // than the container gets 0, so it does not start off to the left or top.
            Left = Math.Max(0, (Owner.Container.Width - WindowSize.Width) / 2);
            Top = Math.Max(0, (Owner.Container.Height - WindowSize.Height) / 2);
        }

        public void Show()
        {
            // A repeated Show does not add the window twice but still redraws it.
            if (!IsShown)
                Owner.AddChild(this);
            Redraw(Owner.Container.Location, Owner.Container.Size);
        }

        public Task<WindowResult> ShowAwaitClose()
        {
            // Each call makes a new source, and Close completes only the latest one.
            closeResult = new TaskCompletionSource<WindowResult>();
            Show();
            return closeResult.Task;
        }

        public void Close()
        {
            Close(WindowResult.Cancel);
        }

        public void Close(WindowResult result)
        {
            CloseResult = result;
            // Focus is cleared before removal so that it does not stay on an element that has left
            // the tree.
            if (SimpleInputManager.Current.KeyboardFocusElement != null && IsAncestorOf(SimpleInputManager.Current.KeyboardFocusElement))
                SimpleInputManager.Current.SetKeyboardFocus(null);
            Owner.RemoveChild(this);
            Closed?.Invoke(this, EventArgs.Empty);
            closeResult?.TrySetResult(result);
        }

        private bool IsAncestorOf(SimpleFrameworkElement element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element == this)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Draws the frame and lays the children out in the window's area.
        /// </summary>
        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            // Clearing first keeps repeated redraws from stacking frames.
            ClearDrawingVisuals();
            SRect frame = BoundingBox;
            SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
            IDrawingContext drawingContext = visual.RenderOpen();
            DrawingHelper.DrawRectangle(drawingContext, Theme.Current.BackgroundBrush, Theme.Current.WindowBorderPen, frame);
            drawingContext.Close();
            AddDrawingVisual(visual, 0);

            // Children are placed relative to the window's frame and get the frame size as their
            // container. Example: origin (10,20) with Left 250 and Top 100 gives (260,120).
            SPoint childOrigin = new SPoint(newOrigin.X + frame.X, newOrigin.Y + frame.Y);
            for (int i = 0; i < children.Count; i++)
                children[i].Redraw(childOrigin, frame.Size);
        }
    }
}
