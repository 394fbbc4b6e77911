using System;
using System.Collections.Generic;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib.SimpleFramework
{
    /// <summary>
    /// Base of every element of the toolkit. An element is drawn into its container rectangle
    /// (absolute canvas coordinates, given by Redraw) through drawing visuals on the z layers of its
    /// own container visual; children's container visuals hang below it. Drawing and BoundingBox are
    /// relative to the container's location. Input reaches the element through the input manager:
    /// each On* virtual handles its event first, then the event's other handlers run.
    /// </summary>
    public abstract class SimpleFrameworkElement
    {
        protected internal readonly List<SimpleFrameworkElement> children = new List<SimpleFrameworkElement>();
        private SCursorType cursor = SCursorType.Default;

        public event EventHandler<SimpleMouseButtonEventArgs> MouseDown;
        public event EventHandler<SimpleMouseButtonEventArgs> MouseUp;
        public event EventHandler<SimpleMouseEventArgs> MouseMove;
        public event EventHandler<SimpleMouseEventArgs> MouseEnter;
        public event EventHandler<SimpleMouseEventArgs> MouseLeave;
        public event EventHandler<SimpleMouseWheelEventArgs> MouseWheel;
        public event EventHandler<SimpleKeyEventArgs> KeyDown;
        public event EventHandler<SimpleKeyEventArgs> KeyUp;
        public event EventHandler<SimpleTextCompositionEventArgs> TextInput;
        public event EventHandler<SimpleKeyboardFocusChangedEventArgs> LostKeyboardFocus;

        protected SimpleFrameworkElement()
            : this(1)
        {
        }

        protected SimpleFrameworkElement(int zIndexCount)
        {
            ContainerVisual = GraphicsInterface.Current.CreateContainerVisual(zIndexCount);
            MouseDown += OnMouseDown;
            MouseUp += OnMouseUp;
            MouseMove += OnMouseMove;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
            MouseWheel += OnMouseWheel;
            KeyDown += OnKeyDown;
            KeyUp += OnKeyUp;
            TextInput += OnTextInput;
            LostKeyboardFocus += OnLostKeyboardFocus;
        }

        public SimpleFrameworkElement Parent { get; private set; }

        /// <summary>
        /// Where the element was last drawn, in canvas coordinates.
        /// </summary>
        public SRect Container { get; private set; }

        public SVisual ContainerVisual { get; }

        /// <summary>
        /// The drawn area, relative to the container; by default the whole container.
        /// </summary>
        public virtual SRect BoundingBox => new SRect(0, 0, Container.Width, Container.Height);

        /// <summary>
        /// Clips the element's visuals to a rectangle relative to the container.
        /// </summary>
        public SRect Clip
        {
            set => ContainerVisual.VisualClip = GraphicsInterface.Current.CreateRectGeometry(value);
        }

        /// <summary>
        /// The cursor shown while the mouse is over the element.
        /// </summary>
        public SCursorType Cursor
        {
            get => cursor;
            set
            {
                cursor = value;
                if (SimpleInputManager.Current.MouseOverElement == this)
                    WindowInterface.Current.Cursor = value;
            }
        }

        public int ChildCount => children.Count;

        public void AddChild(SimpleFrameworkElement child)
        {
            child.Parent = this;
            children.Add(child);
            ContainerVisual.AddVisualChild(child.ContainerVisual, 0);
        }

        public void RemoveChild(SimpleFrameworkElement child)
        {
            if (children.Remove(child))
            {
                ContainerVisual.RemoveVisualChild(child.ContainerVisual, 0);
                child.Parent = null;
            }
        }

        public void ClearChildren()
        {
            while (children.Count > 0)
                RemoveChild(children[children.Count - 1]);
        }

        public void AddDrawingVisual(SDrawingVisualWrapper visual, int zIndex = 0)
        {
            ContainerVisual.AddVisualChild(visual.Visual, zIndex);
        }

        public void RemoveDrawingVisual(SDrawingVisualWrapper visual, int zIndex)
        {
            ContainerVisual.RemoveVisualChild(visual.Visual, zIndex);
        }

        public void ClearDrawingVisuals()
        {
            ContainerVisual.RemoveDrawingVisuals();
        }

        /// <summary>
        /// Lays the element out in a new container (canvas coordinates) and draws it.
        /// </summary>
        public void Redraw(SPoint location, SSize size)
        {
            SRect oldContainer = Container;
            Container = new SRect(location, size);
            SPoint parentLocation = Parent != null ? Parent.Container.Location : new SPoint(0, 0);
            ContainerVisual.VisualOffset = new SVector(location.X - parentLocation.X, location.Y - parentLocation.Y);
            OnDraw(oldContainer.Location, oldContainer.Size, location, size);
        }

        /// <summary>
        /// Draws the element again in its current container.
        /// </summary>
        public void Refresh()
        {
            Redraw(Container.Location, Container.Size);
        }

        /// <summary>
        /// By default the children share the element's container.
        /// </summary>
        protected virtual void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            for (int i = 0; i < children.Count; i++)
                children[i].Redraw(newOrigin, newContainerSize);
        }

        public SPoint ConvertOffsetToCanvasPosition(SPoint offset)
        {
            return new SPoint(Container.Location.X + offset.X, Container.Location.Y + offset.Y);
        }

        /// <summary>
        /// The mouse position relative to the container's location; a scrolled element adds its
        /// viewport position, so the point is in its content.
        /// </summary>
        public virtual SPoint GetRelativeMousePosition()
        {
            SPoint position = InputInterface.Current.GetMousePosition();
            return new SPoint(position.X - Container.Location.X, position.Y - Container.Location.Y);
        }

        /// <summary>
        /// The deepest element under a canvas point: the children, last added first, then this
        /// element's bounding box; null when nothing is hit.
        /// </summary>
        public SimpleFrameworkElement HitTest(SPoint point)
        {
            for (int i = children.Count - 1; i >= 0; i--)
            {
                SimpleFrameworkElement hit = children[i].HitTest(point);
                if (hit != null)
                    return hit;
            }
            SRect box = BoundingBox;
            box.X += Container.Location.X;
            box.Y += Container.Location.Y;
            return box.Contains(point) ? this : null;
        }

        public void SetKeyboardFocus()
        {
            SimpleInputManager.Current.SetKeyboardFocus(this);
        }

        public bool IsKeyboardFocussed()
        {
            return SimpleInputManager.Current.KeyboardFocusElement == this;
        }

        public void CaptureMouse()
        {
            SimpleInputManager.Current.CaptureMouse(this);
        }

        public void ReleaseMouseCapture()
        {
            SimpleInputManager.Current.ReleaseMouseCapture(this);
        }

        internal void RaiseMouseDown(SimpleMouseButtonEventArgs e) => MouseDown?.Invoke(this, e);
        internal void RaiseMouseUp(SimpleMouseButtonEventArgs e) => MouseUp?.Invoke(this, e);
        internal void RaiseMouseMove(SimpleMouseEventArgs e) => MouseMove?.Invoke(this, e);
        internal void RaiseMouseEnter(SimpleMouseEventArgs e) => MouseEnter?.Invoke(this, e);
        internal void RaiseMouseLeave(SimpleMouseEventArgs e) => MouseLeave?.Invoke(this, e);
        internal void RaiseMouseWheel(SimpleMouseWheelEventArgs e) => MouseWheel?.Invoke(this, e);
        internal void RaiseKeyDown(SimpleKeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void RaiseKeyUp(SimpleKeyEventArgs e) => KeyUp?.Invoke(this, e);
        internal void RaiseTextInput(SimpleTextCompositionEventArgs e) => TextInput?.Invoke(this, e);
        internal void RaiseLostKeyboardFocus(SimpleKeyboardFocusChangedEventArgs e) => LostKeyboardFocus?.Invoke(this, e);

        protected virtual void OnMouseDown(object sender, SimpleMouseButtonEventArgs e) { }
        protected virtual void OnMouseUp(object sender, SimpleMouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(object sender, SimpleMouseEventArgs e) { }
        protected virtual void OnMouseEnter(object sender, SimpleMouseEventArgs e) { }
        protected virtual void OnMouseLeave(object sender, SimpleMouseEventArgs e) { }
        protected virtual void OnMouseWheel(object sender, SimpleMouseWheelEventArgs e) { }
        protected virtual void OnKeyDown(object sender, SimpleKeyEventArgs e) { }
        protected virtual void OnKeyUp(object sender, SimpleKeyEventArgs e) { }
        protected virtual void OnTextInput(object sender, SimpleTextCompositionEventArgs e) { }
        protected virtual void OnLostKeyboardFocus(object sender, SimpleKeyboardFocusChangedEventArgs e) { }
    }
}
