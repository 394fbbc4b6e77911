using System;
using System.Collections.Generic;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Media.Effects;

namespace RosterViewer.Tests.SimpleFrameworkCore
{
    /// <summary>
    /// A typeface whose advance widths the test gives (in em units); each glyph index is the
    /// character's code. Unlisted characters are 0.5 em wide.
    /// </summary>
    internal class TestTypeface : SGlyphTypeface
    {
        /// <summary>
        /// Starts empty, so every glyph is 0.5 em until a test adds entries; for example
        /// Widths['i'] = 0.25 makes 'i' 0.25 em while 'x' stays 0.5.
        /// </summary>
        internal Dictionary<char, double> Widths = new Dictionary<char, double>();
        /// <summary>
        /// The vertical metrics are constants, so expected heights in layout tests do not depend on
        /// any installed font.
        /// </summary>
        public override double Height => 1.2;
        public override double Baseline => 0.9;
        public override double CapsHeight => 0.7;
        public override AdvanceWidth GetAdvanceWidth(char glyph) => new AdvanceWidth(Widths.TryGetValue(glyph, out double w) ? w : 0.5, glyph);
    }

    internal class TestVisual : SVisual
    {
    }

    internal class TestDrawingVisual : SDrawingVisual
    {
        /// <summary>
        /// Each RenderOpen returns a fresh context that discards every call, so tests can check
        /// only layout and state, never drawn output.
        /// </summary>
        public override IDrawingContext RenderOpen() => new TestDrawingContext();
    }

    internal class TestDrawingContext : IDrawingContext
    {
        public void Close() { }
        public void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry) { }
        public void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry, double[] xGuidelines, double[] yGuidelines) { }
        public void DrawGlyphRun(SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool isSideways, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths) { }
        public void DrawLine(Pen pen, SPoint point1, SPoint point2) { }
        public void DrawRectangle(SBrush brush, Pen pen, SRect rect) { }
        public void DrawRoundedRectangle(SBrush brush, Pen pen, SRect rect, double radiusX, double radiusY) { }
        public void DrawText(SimpleFormattedText formattedText, SBrush foreground, SPoint origin) { }
        public void Pop() { }
        public void PushClip(SGeometry clipGeometry) { }
        public void PushTransform(STransform transform) { }
    }

    internal class TestGeometry : SGeometry
    {
    }

    /// <summary>
    /// The graphics interface at 96 DPI; it knows the typefaces named in Typefaces.
    /// </summary>
    internal class TestGraphics : IGraphicsInterface
    {
        /// <summary>
        /// The set is mutable, so a test can remove a name to make GetGlyphTypeface return null for
        /// it.
        /// </summary>
        internal HashSet<string> Typefaces = new HashSet<string> { "Arial", "Tahoma", "Courier New" };
        /// <summary>
        /// The accessors are empty, so subscribers are dropped and this event is never raised, even
        /// after SetWindowSize on TestWindow.
        /// </summary>
        public event EventHandler<SizeChangedEventArgs> SizeChanged { add { } remove { } }
        public double DpiX => 96;
        public double DpiY => 96;
        public void ReleaseMouseCapture() { }
        public void CaptureMouse() { }
        public SDrawingVisual CreateDrawingVisual() => new TestDrawingVisual();
        public SEffect CreateDropShadowEffect(SColor color, double shadowDepth, double opacity, double blurRadius) => new TestEffect();
        public SGeometry CreateRectGeometry(SRect rect) => new TestGeometry();
        public SRotateTransform CreateRotateTransform(double angle, double centerX, double centerY) => new TestRotate { Angle = angle, CenterX = centerX, CenterY = centerY };
        public SScaleTransform CreateScaleTransform() => new TestScale();
        public SScaleTransform CreateScaleTransform(double scaleX, double scaleY) => new TestScale { ScaleX = scaleX, ScaleY = scaleY };
        public SStreamGeometry CreateStreamGeometry() => new TestStreamGeometry();
        public STransformGroup CreateTransformGroup() => new TestTransformGroup();
        public STranslateTransform CreateTranslateTransform() => new TestTranslate();
        public STranslateTransform CreateTranslateTransform(double offsetX, double offsetY) => new TestTranslate { X = offsetX, Y = offsetY };
        public SVisual CreateContainerVisual(int zIndexCount) => new TestVisual();
        public SGeometry GeometryCombine(SGeometry geometry1, SGeometry geometry2, SGeometryCombineMode combineMode) => new TestGeometry();
        public SGeometry GeometryParse(string geometry) => new TestGeometry();
        /// <summary>
        /// Each call builds a new TestTypeface, so Widths set on one returned instance do not carry
        /// over to the next lookup.
        /// </summary>
        public SGlyphTypeface GetGlyphTypeface(string typefaceName) => Typefaces.Contains(typefaceName) ? new TestTypeface() : null;
        public void AddMainWindowToCanvas(SimpleFrameworkElement mainWindow) { }
        public void Invalidate(SimpleFrameworkElement frameworkElement) { }
    }

    /// <summary>
    /// Input the test raises at a mouse position it sets.
    /// </summary>
    internal class TestInput : IInputInterface
    {
        /// <summary>
        /// Drop, MouseWheel and TextInput throw handlers away, so these kinds of input cannot be
        /// simulated with this class.
        /// </summary>
        public event EventHandler<SimpleDragEventArgs> Drop { add { } remove { } }
        public event EventHandler<SimpleMouseButtonEventArgs> MouseDown;
        public event EventHandler<SimpleMouseButtonEventArgs> MouseUp;
        public event EventHandler<SimpleMouseEventArgs> MouseMove;
        public event EventHandler<SimpleMouseWheelEventArgs> MouseWheel { add { } remove { } }
        public event EventHandler<SimpleMouseEventArgs> MouseLeave;
        public event EventHandler<SimpleKeyEventArgs> KeyDown;
        public event EventHandler<SimpleKeyEventArgs> KeyUp;
        public event EventHandler<SimpleTextCompositionEventArgs> TextInput { add { } remove { } }

        /// <summary>
        /// Every helper below sets this before raising its event, so handlers that call
        /// GetMousePosition see the new point.
        /// </summary>
        internal SPoint Position;
        public SPoint GetMousePosition() => Position;
        /// <summary>
        /// True only while Drag is raising its events; Press and Move leave it false, so handlers
        /// see the left button as Released then.
        /// </summary>
        private bool leftHeld;
        public SimpleMouseButtonState MouseLeftButtonState => leftHeld ? SimpleMouseButtonState.Pressed : SimpleMouseButtonState.Released;

        internal void Move(double x, double y)
        {
            Position = new SPoint(x, y);
            // The args carry no button state, so a plain Move never reports a held button.
            MouseMove?.Invoke(this, new SimpleMouseEventArgs());
        }

        internal void Press(double x, double y)
        {
            Position = new SPoint(x, y);
            MouseDown?.Invoke(this, new SimpleMouseButtonEventArgs { ChangedButton = SMouseButton.Left });
        }

        internal void Release(double x, double y)
        {
            Position = new SPoint(x, y);
            MouseUp?.Invoke(this, new SimpleMouseButtonEventArgs { ChangedButton = SMouseButton.Left });
        }

        /// <summary>
        /// No position change; only handlers already subscribed to this instance are called.
        /// </summary>
        internal void Leave() => MouseLeave?.Invoke(this, new SimpleMouseEventArgs());
        /// <summary>
        /// Raises only KeyDown, so a key pressed this way never gets a matching KeyUp.
        /// </summary>
        internal void Key(SKey key) => KeyDown?.Invoke(this, new SimpleKeyEventArgs { Key = key, IsDown = true });

        /// <summary>
        /// Presses the key with Ctrl held, then lets Ctrl go.
        /// </summary>
        internal void CtrlKey(SKey key)
        {
            Key(SKey.LeftCtrl);
            Key(key);
            // Only Ctrl is released; the other key stays without a KeyUp, as in Key.
            KeyUp?.Invoke(this, new SimpleKeyEventArgs { Key = SKey.LeftCtrl, IsUp = true });
        }

        /// <summary>
        /// Presses the left button at the first point and moves it, held, to the second; Release ends the drag.
        /// </summary>
        internal void Drag(double x1, double y1, double x2, double y2)
        {
            // Set before MouseDown so both events and any MouseLeftButtonState query during them
            // report the button as pressed.
            leftHeld = true;
            Position = new SPoint(x1, y1);
            MouseDown?.Invoke(this, new SimpleMouseButtonEventArgs { ChangedButton = SMouseButton.Left, LeftButton = SimpleMouseButtonState.Pressed });
            Position = new SPoint(x2, y2);
            // One move straight to the end point, with no intermediate positions.
            MouseMove?.Invoke(this, new SimpleMouseEventArgs { LeftButton = SimpleMouseButtonState.Pressed });
            // Reset without raising MouseUp, so a test must call Release to finish the drag.
            leftHeld = false;
        }

        internal void RightClick(double x, double y)
        {
            Position = new SPoint(x, y);
            // Down and up happen at the same point with no move between them, and the left-button
            // state is untouched.
            MouseDown?.Invoke(this, new SimpleMouseButtonEventArgs { ChangedButton = SMouseButton.Right, RightButton = SimpleMouseButtonState.Pressed });
            MouseUp?.Invoke(this, new SimpleMouseButtonEventArgs { ChangedButton = SMouseButton.Right });
        }
    }

    internal class TestWindow : IWindowInterface
    {
        public event System.ComponentModel.CancelEventHandler Closing { add { } remove { } }
        public event EventHandler Loaded { add { } remove { } }
        /// <summary>
        /// The interface only sets Cursor, so this field holds the last value set for tests to read
        /// back.
        /// </summary>
        internal SCursorType LastCursor;
        public SCursorType Cursor { set => LastCursor = value; }
        public double MinimumHorizontalDragDistance => 4;
        public double MinimumVerticalDragDistance => 4;
        public double WindowTop { get; set; }
        public double WindowLeft { get; set; }
        /// <summary>
        /// Starts at 800 by 600 and changes only through SetWindowSize, which raises no event.
        /// </summary>
        public double WindowWidth { get; private set; } = 800;
        public double WindowHeight { get; private set; } = 600;
        public void SetWindowSize(double width, double height) { WindowWidth = width; WindowHeight = height; }
        public SWindowState WindowState { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Clipboard reads and both file dialogs return null, so code paths that need them cannot
        /// proceed here.
        /// </summary>
        public ClipboardDataObject ClipboardGetDataObject() => null;
        public void ClipboardSetDataObject(object data, bool copy) { }
        public void Close() { }
        public IFileDialog CreateOpenFileDialog() => null;
        public IFileDialog CreateSaveFileDialog() => null;
        public void OpenUrl(string url) { }
    }

    /// <summary>
    /// Sets the three interfaces as the program does, then a light theme, and clears what the input manager remembers
    /// and the selection box an earlier test left.
    /// </summary>
    internal class TestSurface
    {
        internal readonly TestGraphics Graphics = new TestGraphics();
        internal readonly TestInput Input = new TestInput();
        internal readonly TestWindow Window = new TestWindow();

        internal TestSurface()
        {
            // the main window keeps its settings under XDG_CONFIG_HOME
            if (Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") == null)
            {
                // Only set when missing, so the first surface in a process creates the temporary
                // directory and later surfaces reuse it.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("rv-config").FullName);
            }
            // Assigned before the resets below, so anything those calls reach through
            // FrameworkInterfaces meets this surface's objects rather than an earlier one's.
            FrameworkInterfaces.GraphicsInterface = Graphics;
            FrameworkInterfaces.WindowInterface = Window;
            FrameworkInterfaces.InputInterface = Input;
            // Focus, the selection box and mouse capture are held by process-wide singletons, so
            // they are cleared here or one test's state would leak into the next.
            SimpleInputManager.Current.SetKeyboardFocus(null);
            SelectionBoxManager.Current.RemoveSelectionBox();
            SimpleInputManager.Current.MouseCaptureElement?.ReleaseMouseCapture();
            // Raises MouseLeave on the new input, so any handler already subscribed treats the
            // pointer as outside.
            Input.Leave();
            Theme.Current = new DefaultTheme(false);
        }
    }
}

namespace RosterViewer.Tests.SimpleFrameworkCore
{
    internal class TestTranslate : STranslateTransform
    {
        /// <summary>
        /// Transform adds the offsets; with X = 10 and Y = 5, the point (1, 2) maps to (11, 7).
        /// </summary>
        public override double X { get; set; }
        public override double Y { get; set; }
        public override SPoint Transform(SPoint point) => new SPoint(point.X + X, point.Y + Y);
    }

    internal class TestEffect : SEffect
    {
    }

    internal class TestRotate : SRotateTransform
    {
        public override double Angle { get; set; }
        public override double CenterX { get; set; }
        public override double CenterY { get; set; }
        public override SPoint Transform(SPoint point)
        {
            // Angle is in degrees and the rotation turns about (CenterX, CenterY); at 90 degrees
            // about (0, 0), the point (1, 0) maps to about (0, 1), with floating-point error left
            // in the result.
            double radians = Angle * Math.PI / 180;
            double x = point.X - CenterX, y = point.Y - CenterY;
            return new SPoint(CenterX + x * Math.Cos(radians) - y * Math.Sin(radians), CenterY + x * Math.Sin(radians) + y * Math.Cos(radians));
        }
    }

    internal class TestTransformGroup : STransformGroup
    {
        /// <summary>
        /// Order matters: Transform applies the children in the order they were added, each to the
        /// previous result.
        /// </summary>
        private readonly List<STransform> children = new List<STransform>();
        public override void AddChild(STransform transform) => children.Add(transform);
        public override STransformGroup Clone()
        {
            TestTransformGroup clone = new TestTransformGroup();
            // Copies the list but not the children, so adding to the clone leaves the original
            // alone, while changing a shared child's properties affects both groups.
            clone.children.AddRange(children);
            return clone;
        }
        public override SPoint Transform(SPoint point)
        {
            foreach (STransform child in children)
            {
                point = child.Transform(point);
            }
            return point;
        }
    }

    internal class TestStreamGeometry : SStreamGeometry
    {
        /// <summary>
        /// Figures written through the returned context are discarded, so these geometries have no
        /// shape for tests to inspect.
        /// </summary>
        public override SStreamGeometryContext Open() => new TestStreamContext();
        public override void Close() { }
    }

    internal class TestStreamContext : SStreamGeometryContext
    {
        public override void BeginFigure(SPoint startPoint, bool isFilled, bool isClosed) { }
        public override void LineTo(SPoint point, bool isStroked, bool isSmoothJoin) { }
        public override void PolyLineTo(IList<SPoint> points, bool isStroked, bool isSmoothJoin) { }
        public override void ArcTo(SPoint point, SSize size, double rotationAngle, bool isLargeArc, SSweepDirection sweepDirection, bool isStroked, bool isSmoothJoin) { }
        public override void BezierTo(SPoint point1, SPoint point2, SPoint point3, bool isStroked, bool isSmoothJoin) { }
        public override void QuadraticBezierTo(SPoint point1, SPoint point2, bool isStroked, bool isSmoothJoin) { }
        public override void Close() { }
    }

    internal class TestScale : SScaleTransform
    {
        /// <summary>
        /// Defaults of 1 make a new scale the identity; with ScaleX = 2 and CenterX = 10, x = 15
        /// maps to 10 + 5 × 2 = 20.
        /// </summary>
        public override double ScaleX { get; set; } = 1;
        public override double ScaleY { get; set; } = 1;
        public override double CenterX { get; set; }
        public override double CenterY { get; set; }
        public override SPoint Transform(SPoint point) => new SPoint(CenterX + (point.X - CenterX) * ScaleX, CenterY + (point.Y - CenterY) * ScaleY);
    }

    /// <summary>
    /// A drawing surface that draws nothing; the canvas keeps the transform.
    /// </summary>
    internal class TestCanvas : SCanvas
    {
        public override void DrawGeometry(SBrush brush, Pen pen, SGeometry geometry, double[] xGuidelines, double[] yGuidelines) { }
        public override void DrawLine(Pen pen, SPoint point1, SPoint point2) { }
        public override void DrawRectangle(SBrush brush, Pen pen, SRect sRect) { }
        public override void DrawRoundedRectangle(SBrush brush, Pen pen, SRect sRect, double radiusX, double radiusY) { }
        public override void DrawText(SimpleFormattedText formattedText, SBrush foreground, SPoint sPoint) { }
        public override void DrawGlyphRun(SBrush brush, SGlyphTypeface glyphTypeface, int bidiLevel, bool isSideways, double renderingEmSize, ushort[] glyphIndices, SPoint baselineOrigin, double[] advanceWidths) { }
        /// <summary>
        /// The transform stays on the canvas; only pushing it to a display is skipped.
        /// </summary>
        public override void UpdateCanvasTransform() { }
        protected override void UpdateCanvasOpacity() { }
        protected override void AddEffect(SEffect effect) { }
        protected override void RemoveEffect(SEffect effect) { }
        protected override void AddClip(SGeometry clip) { }
        protected override void RemoveClip(SGeometry clip) { }
    }
}
