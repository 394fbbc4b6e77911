/*
 * A single-line text editor drawn as separate visuals on three layers: border on layer 0,
 * selection highlight on layer 1 (shown through the shared SelectionBoxManager), and glyph run and
 * caret on layer 2. Text holds the content and CaretIndex an insertion point in it. Caret offsets
 * come from summing the theme typeface's advance widths times FontSize. A horizontal scroll offset
 * in viewportTranslate is shared by the text, caret and highlight visuals. Every edit runs the
 * same sequence: change Text and CaretIndex, then TranslateCaret, UpdateTextVisual (which
 * refreshes TextWidth) and TranslateText, which reads both to keep the caret in view. Mouse input
 * sets the caret or anchors a selection, and drags drive an autoscrolling selection loop.
 */
using ConstraintsBrowser;
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RosterViewerLib.SimpleFramework.Controls
{
	internal class SimpleTextBox : ScrollableFrameworkElement, IEditableElement
	{
		/// <summary>
		/// The distance a left or right move covers. StartEnd reaches the default branch of the
		/// switches in MoveLeft and MoveRight, which gives 0 or Text.Length.
		/// </summary>
		private enum CaretMove
		{
			Character,
			Word,
			StartEnd
		}

		/// <summary>
		/// Set on left mouse down. DrawSelectionBox is used when pressing outside any selection,
		/// and DragSelectionBoxContent when pressing on one. None is set after a right press or by
		/// EndDrag. Only DrawSelectionBox makes DoDrag draw a selection, and any value other than
		/// None lets a drag start.
		/// </summary>
		protected enum TextDragAction
		{
			DrawSelectionBox,
			DragSelectionBoxContent,
			None
		}

		internal SBrush Foreground;

		/// <summary>
		/// Recomputed in every OnDraw from the layout offset and size.
		/// </summary>
		private SRect boundingBox;

		internal SGlyphTypeface Typeface;

		private double _actualWidth;

		private double _actualHeight;

		/// <summary>
		/// Offset of the box inside its container, taken from LayoutFunctions. It is the origin for
		/// the border, glyph run and caret line, and for every point conversion below.
		/// </summary>
		private double ActualLeft;

		private double ActualTop;

		internal SimpleHorizontalAlignment TextAlignment;

		/// <summary>
		/// True from StartDrag until EndDrag, the span in which the mouse is captured.
		/// </summary>
		private bool dragging;

		/// <summary>
		/// Set while DoDrag waits between autoscroll steps. TextBoxMouseMove returns early while it
		/// is set, so move events cannot start a second polling loop.
		/// </summary>
		private bool dragAutoScrolling;

		/// <summary>
		/// The previous content point during a drag. ScrollAndDrawSelectionBox compares the new
		/// mouse point to it to pick the scroll direction.
		/// </summary>
		private SPoint lastDragPt;

		private const int dragInterval = 5;

		/// <summary>
		/// Content point of the last mouse down. It is the fixed corner of a dragged selection and
		/// the origin for the drag-distance threshold.
		/// </summary>
		private SPoint lastClickPt;

		/// <summary>
		/// The code passes literal layer indices: 0 for the border, 1 for the selection box and 2
		/// for both text and caret, matching these values.
		/// </summary>
		private const int zIndexCount = 3;

		private const int SelectionBoxZIndex = 1;

		private const int CaretZIndex = 2;

		private const int TextZIndex = 2;

		/// <summary>
		/// Each visual is replaced, not edited. The old one is removed from its layer before a new
		/// one is rendered and added.
		/// </summary>
		private RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper textVisual;

		private RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper caretVisual;

		private RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper boxVisual;

		/// <summary>
		/// Insertion point from 0 to Text.Length; typed text goes before the character at this
		/// index. For "abc" with CaretIndex 1, typing "x" gives "axbc" and CaretIndex 2.
		/// </summary>
		private int CaretIndex;

		/// <summary>
		/// X holds the caret's content offset, the summed advance widths of the characters before
		/// CaretIndex. CaretPos reads it back as a point.
		/// </summary>
		private RosterViewerLib.SimpleFramework.Media.STranslateTransform caretTranslate;

		/// <summary>
		/// Horizontal scroll shared by the text, caret and highlight visuals, so changing X moves
		/// all three without rebuilding them. It starts at leftPadding, and ViewportLeft is its
		/// negation.
		/// </summary>
		private RosterViewerLib.SimpleFramework.Media.STranslateTransform viewportTranslate;

		/// <summary>
		/// Tracks whether caretVisual is currently added to layer 2. ShowCaret, HideCaret and
		/// CreateCaretVisual keep the flag and the layer in step.
		/// </summary>
		private bool IsCaretVisible;

		/// <summary>
		/// Sum of the scaled advance widths, set by UpdateTextVisual and 0 for empty text.
		/// TranslateText and ScrollHorizontal depend on it, so it must be refreshed before they run
		/// after an edit.
		/// </summary>
		private double TextWidth;

		private double TextHeight;

		/// <summary>
		/// When false, OnDraw clips drawing to the box grown by one unit on every side.
		/// </summary>
		private bool NoClip;

		internal double FontSize = 12.0;

		internal SimpleThickness Margin = new SimpleThickness(1.0);

		public double Height = 22.0;

		public double Width = 40.0;

		private bool isEnabled = true;

		protected TextDragAction textBoxDragAction = TextDragAction.None;

		/// <summary>
		/// Gap left of the first glyph when the text is not scrolled, and the starting viewport X.
		/// </summary>
		private double leftPadding = 3.0;

		/// <summary>
		/// Gap kept between the caret or text end and the right edge while scrolling.
		/// </summary>
		private double edgeSpace = 5.0;

		/// <summary>
		/// Layout width from OnDraw. Together with ActualHeight it is also the viewport size.
		/// </summary>
		public double ActualWidth
		{
			get
			{
				return _actualWidth;
			}
			protected set
			{
				if (this._actualWidth != value)
				{
					this._actualWidth = value;
				}
			}
		}

		public double ActualHeight
		{
			get
			{
				return _actualHeight;
			}
			protected set
			{
				if (this._actualHeight != value)
				{
					this._actualHeight = value;
				}
			}
		}

		internal string Text { get; set; } = "";

		internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }

		internal SimpleVerticalAlignment VerticalAlignment { get; set; }

		public override SRect BoundingBox => this.boundingBox;

		public bool IsMouseOver { get; protected set; }

		/// <summary>
		/// Disabling drops any selection and hides the caret. The border pen and text brush switch
		/// to their disabled forms only when those visuals are next rebuilt.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			internal set
			{
				if (this.isEnabled != value)
				{
					this.isEnabled = value;
					if (!this.isEnabled)
					{
						this.RemoveSelectionBox();
						this.HideCaret();
					}
				}
			}
		}

		/// <summary>
		/// The 3 passed to the base matches zIndexCount.
		/// </summary>
		internal SimpleTextBox()
			: base(3)
		{
			this.Foreground = Theme.Current.ForegroundBrush;
			this.Typeface = Theme.Current.DefaultGlyphTypeface;
			this.caretTranslate = RosterViewerLib.SimpleFramework.Media.GraphicsInterface.Current.CreateTranslateTransform();
			this.viewportTranslate = RosterViewerLib.SimpleFramework.Media.GraphicsInterface.Current.CreateTranslateTransform();
			// Starting the viewport at leftPadding puts the first glyph 3 units inside the border.
			this.viewportTranslate.X = this.leftPadding;
		}

		/// <summary>
		/// Resets the cursor, which TextBoxMouseMove may have set to an I-beam, and redraws the
		/// border without the hover highlight.
		/// </summary>
		protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
		{
			this.IsMouseOver = false;
			this.Cursor = SCursorType.Default;
			this.UpdateBorderVisual();
		}

		protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
		{
			this.IsMouseOver = true;
			this.UpdateBorderVisual();
		}

		/// <summary>
		/// Key handling is passed to SimpleInputManager with this control as the editable element;
		/// nothing is processed while disabled.
		/// </summary>
		protected override void OnKeyDown(object sender, SimpleKeyEventArgs e)
		{
			if (this.IsEnabled)
			{
				SimpleInputManager.ProcessEditableElementKeyDown(this, e);
			}
		}

		/// <summary>
		/// Typed text replaces any selection owned by this control, then is inserted at the caret.
		/// </summary>
		protected override void OnTextInput(object sender, SimpleTextCompositionEventArgs e)
		{
			if (!this.IsEnabled)
			{
				return;
			}
			if (string.IsNullOrEmpty(e.Text))
			{
				return;
			}
			// A single control character discards the whole input string, not just that character.
			for (int i = 0; i < e.Text.Length; i++)
			{
				if (char.IsControl(e.Text[i]))
				{
					return;
				}
			}
			// The selected range [LeftIndex, RightIndex) is removed first, and the caret moves to
			// its start, so the insert lands where the selection was.
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.Text = this.Text.Remove(selectionBox.LeftIndex, selectionBox.RightIndex - selectionBox.LeftIndex);
				this.CaretIndex = selectionBox.LeftIndex;
				this.RemoveSelectionBox();
			}
			this.Text = this.Text.Insert(this.CaretIndex, e.Text);
			this.CaretIndex += e.Text.Length;
			// The order matters. TranslateCaret needs the new CaretIndex, UpdateTextVisual
			// refreshes TextWidth, and TranslateText uses both to scroll the caret into view.
			this.TranslateCaret(showCaret: true);
			this.UpdateTextVisual();
			this.TranslateText(this.CaretPos);
		}

		/// <summary>
		/// Losing focus drops this control's selection and caret before refreshing.
		/// </summary>
		protected override void OnLostKeyboardFocus(object sender, SimpleKeyboardFocusChangedEventArgs e)
		{
			this.RemoveSelectionBox();
			this.HideCaret();
			this.Refresh();
		}

		protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
		{
			// The old bounds are kept so the caret line, whose position and length depend on them,
			// is rebuilt only when they actually change.
			double actualHeight = this.ActualHeight;
			double actualLeft = this.ActualLeft;
			double actualTop = this.ActualTop;
			(SVector svector, SSize ssize) tuple = LayoutFunctions.CalculateOffsetAndSize(this.Margin, this.HorizontalAlignment, this.Width, base.Container.Width, this.VerticalAlignment, this.Height, base.Container.Height);
			SVector item = tuple.svector;
			SSize item2 = tuple.ssize;
			this.ActualLeft = item.X;
			this.ActualTop = item.Y;
			this.ActualWidth = item2.Width;
			this.ActualHeight = item2.Height;
			if (!this.NoClip)
			{
				// The clip is one unit larger on each side than the box.
				base.Clip = new SRect(this.ActualLeft - 1.0, this.ActualTop - 1.0, this.ActualWidth + 2.0, this.ActualHeight + 2.0);
			}
			this.boundingBox = new SRect(this.ActualLeft, this.ActualTop, this.ActualWidth, this.ActualHeight);
			this.UpdateBorderVisual();
			this.UpdateTextVisual();
			// Rescrolling after the rebuild lets a container resize re-apply alignment with the
			// current TextWidth.
			this.TranslateText(this.CaretPos);
			if (DoubleTolerance.AreNotEqual(actualHeight, this.ActualHeight) || DoubleTolerance.AreNotEqual(actualLeft, this.ActualLeft) || DoubleTolerance.AreNotEqual(actualTop, this.ActualTop))
			{
				this.CreateCaretVisual();
			}
		}

		/// <summary>
		/// Rebuilt on every call. The pen is chosen with disabled first, then hover or keyboard
		/// focus, then the normal pen; the fill is the theme background.
		/// </summary>
		private void UpdateBorderVisual()
		{
			if (this.boxVisual != null)
			{
				base.RemoveDrawingVisual(this.boxVisual, 0);
			}
			this.boxVisual = new RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper();
			RosterViewerLib.SimpleFramework.Media.IDrawingContext drawingContext = this.boxVisual.RenderOpen();
			DefaultTheme defaultTheme = Theme.Current;
			Pen pen;
			if (!this.IsEnabled)
			{
				pen = defaultTheme.DisabledControlBorderPen;
			}
			else if (this.IsMouseOver || this.IsKeyboardFocussed())
			{
				pen = defaultTheme.HighlightBorderPen;
			}
			else
			{
				pen = defaultTheme.TblInternalBorderPen;
			}
			SBrush brush = defaultTheme.BackgroundBrush;
			drawingContext.DrawRoundedRectangle(brush, pen, new SRect(this.ActualLeft, this.ActualTop, this.ActualWidth, this.ActualHeight), defaultTheme.RectangleCornerRadiusX, defaultTheme.RectangleCornerRadiusY);
			drawingContext.Close();
			base.AddDrawingVisual(this.boxVisual, 0);
		}

		/// <summary>
		/// Builds one glyph run from the theme's default typeface. This is the same typeface
		/// GetCaretPosition, GetCaretPos and TranslateCaret measure with, so caret offsets match
		/// the drawn glyphs.
		/// </summary>
		private void UpdateTextVisual()
		{
			if (this.textVisual != null)
			{
				base.RemoveDrawingVisual(this.textVisual, 2);
			}
			SGlyphTypeface defaultGlyphTypeface = Theme.Current.DefaultGlyphTypeface;
			// TextHeight is set even for empty text, because ContentHeight reports it.
			this.TextHeight = defaultGlyphTypeface.CapsHeight * (double)this.FontSize;
			if (this.Text != null && this.Text.Length > 0)
			{
				DefaultTheme defaultTheme = Theme.Current;
				double num = 0.0;
				double actualLeft = this.ActualLeft;
				double actualTop = this.ActualTop;
				this.textVisual = new RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper();
				RosterViewerLib.SimpleFramework.Media.IDrawingContext drawingContext = this.textVisual.RenderOpen();
				ushort[] array = new ushort[this.Text.Length];
				double[] array2 = new double[this.Text.Length];
				double num2 = 0.0;
				for (int i = 0; i < this.Text.Length; i++)
				{
					// Each character yields a glyph index and an advance; the scaled advances are
					// both the per-glyph spacing and, summed, TextWidth.
					AdvanceWidth advanceWidth = defaultGlyphTypeface.GetAdvanceWidth(this.Text[i]);
					array[i] = advanceWidth.GlyphIndex;
					double num3 = advanceWidth.Width * (double)this.FontSize;
					array2[i] = num3;
					num2 += num3;
				}
				this.TextWidth = num2;
				// The baseline sits so the cap-height band is centred vertically. With
				// ActualHeight 22 and TextHeight 8.4, the baseline is 8.4 + 6.8 = 15.2 below
				// ActualTop.
				double num4 = this.TextHeight + (this.ActualHeight - this.TextHeight) / 2.0;
				SPoint origin = new SPoint(actualLeft + num, actualTop + num4);
				// The brush comes from the theme and depends only on IsEnabled.
				SBrush foregroundBrush = (this.IsEnabled ? defaultTheme.ForegroundBrush : defaultTheme.DisabledControlForegroundBrush);
				drawingContext.DrawGlyphRun(foregroundBrush, defaultGlyphTypeface, 0, false, this.FontSize, array, origin, array2);
				drawingContext.Close();
				// Drawn unscrolled at ActualLeft; horizontal scrolling comes only from this shared
				// transform.
				this.textVisual.Transform = this.viewportTranslate;
				base.AddDrawingVisual(this.textVisual, 2);
			}
			else
			{
				// With no text there is no visual on layer 2 and TextWidth is 0, so TranslateText
				// treats the text as fitting.
				this.TextWidth = 0.0;
				this.textVisual = null;
			}
		}

		/// <summary>
		/// A vertical line inset 3 units top and bottom, at least 1 unit long. With ActualHeight 22
		/// it runs from ActualTop + 3 to ActualTop + 19. It is drawn at ActualLeft; its horizontal
		/// place comes from viewportTranslate plus caretTranslate, so moving the caret never
		/// rebuilds it.
		/// </summary>
		private void CreateCaretVisual()
		{
			// The old line is in the layer only while the caret is visible, so removal is skipped
			// otherwise.
			if (this.IsCaretVisible && this.caretVisual != null)
			{
				base.RemoveDrawingVisual(this.caretVisual, 2);
			}
			this.caretVisual = new RosterViewerLib.SimpleFramework.Media.SDrawingVisualWrapper();
			RosterViewerLib.SimpleFramework.Media.IDrawingContext drawingContext = this.caretVisual.RenderOpen();
			DefaultTheme defaultTheme = Theme.Current;
			double num = 3.0;
			double num2 = num;
			double num3 = Math.Max(1.0, this.ActualHeight - (num + num));
			double num4 = 0.0;
			double actualLeft = this.ActualLeft;
			double actualTop = this.ActualTop;
			double num5 = 0.0;
			drawingContext.DrawLine(defaultTheme.ThinDarkPen, new SPoint(actualLeft + num4 + num5, actualTop + num2), new SPoint(actualLeft + num4 + num5, actualTop + num2 + num3));
			drawingContext.Close();
			RosterViewerLib.SimpleFramework.Media.STransformGroup sTransformGroup = RosterViewerLib.SimpleFramework.Media.GraphicsInterface.Current.CreateTransformGroup();
			sTransformGroup.AddChild(this.viewportTranslate);
			sTransformGroup.AddChild(this.caretTranslate);
			this.caretVisual.Transform = sTransformGroup;
			// A hidden caret's new visual is kept but not added; ShowCaret adds it later.
			if (this.IsCaretVisible)
			{
				base.AddDrawingVisual(this.caretVisual, 2);
			}
		}

		/// <summary>
		/// Handled is set only after TextBoxMouseMove completes; when that includes awaited delays,
		/// this is after the handler has returned to its caller.
		/// </summary>
		protected override async void OnMouseMove(object sender, SimpleMouseEventArgs e)
		{
			await this.TextBoxMouseMove(sender, e);
			e.Handled = true;
		}

		/// <summary>
		/// Continues an active drag, starts one once the left button has moved past the system drag
		/// distance from lastClickPt, or otherwise sets an arrow cursor over a selection and an
		/// I-beam elsewhere.
		/// </summary>
		protected async Task TextBoxMouseMove(object sender, SimpleMouseEventArgs e)
		{
			if (!this.IsEnabled)
			{
				return;
			}
			// The autoscroll loop polls the mouse itself, so move events are ignored while it
			// runs.
			if (this.dragAutoScrolling)
			{
				return;
			}
			if (this.dragging)
			{
				await this.DoDrag();
				return;
			}
			SPoint containerPoint = e.GetPosition((SimpleFrameworkElement)sender);
			SPoint contentPt = this.ConvertContainerPointToContentPoint(containerPoint);
			if (e.LeftButton == SimpleMouseButtonState.Pressed)
			{
				if (this.textBoxDragAction != TextDragAction.None && (Math.Abs(contentPt.X - this.lastClickPt.X) > WindowInterface.Current.MinimumHorizontalDragDistance || Math.Abs(contentPt.Y - this.lastClickPt.Y) > WindowInterface.Current.MinimumVerticalDragDistance))
				{
					await this.StartDrag(contentPt);
				}
			}
			else if (this.IsOnSelectionBox(contentPt))
			{
				this.Cursor = SCursorType.Default;
			}
			else
			{
				this.Cursor = SCursorType.IBeam;
			}
		}

		/// <summary>
		/// Capturing the mouse keeps moves and the release reaching this control when the pointer
		/// leaves it. The caret stays hidden while the selection is drawn.
		/// </summary>
		private async Task StartDrag(SPoint contentPt)
		{
			this.dragging = true;
			this.CaptureMouse();
			this.lastDragPt = contentPt;
			this.HideCaret();
			await this.DoDrag();
		}

		/// <summary>
		/// HideCaret and ShowCaret are idempotent and only touch the layer when visibility actually
		/// changes.
		/// </summary>
		private void HideCaret()
		{
			if (this.IsCaretVisible)
			{
				this.IsCaretVisible = false;
				if (this.caretVisual != null)
				{
					base.RemoveDrawingVisual(this.caretVisual, 2);
				}
			}
		}

		private void ShowCaret()
		{
			if (!this.IsCaretVisible)
			{
				this.IsCaretVisible = true;
				if (this.caretVisual != null)
				{
					base.AddDrawingVisual(this.caretVisual, 2);
				}
			}
		}

		/// <summary>
		/// Clears all drag state and releases capture; TextBoxMouseUp calls it for a release that
		/// ends a drag.
		/// </summary>
		private void EndDrag()
		{
			this.dragging = false;
			this.dragAutoScrolling = false;
			this.textBoxDragAction = TextDragAction.None;
			this.ReleaseMouseCapture();
		}

		/// <summary>
		/// Redraws the selection from lastClickPt to the current mouse point. While this scrolls
		/// the view, it renders, waits 5 ms and repeats, so the selection keeps growing with the
		/// mouse held still outside the box. It stops when a pass scrolls nothing or the left
		/// button is up.
		/// </summary>
		private async Task DoDrag()
		{
			while (true)
			{
				if (InputInterface.Current.MouseLeftButtonState != SimpleMouseButtonState.Pressed)
				{
					// Returning here leaves dragAutoScrolling as it was; EndDrag clears it on
					// mouse up.
					return;
				}
				bool autoScroll = false;
				// The polled position is treated as a container point and converted to content
				// coordinates like event positions.
				SPoint contentMousePoint = this.GetRelativeMousePosition();
				SPoint contentPt = this.ConvertContainerPointToContentPoint(contentMousePoint);
				if (this.textBoxDragAction == TextDragAction.DrawSelectionBox)
				{
					autoScroll = this.ScrollAndDrawSelectionBox(this.lastClickPt, contentPt, contentPt);
				}
				this.lastDragPt = contentPt;
				if (!autoScroll)
				{
					break;
				}
				SimpleGraphicsManager.Current.Render();
				this.dragAutoScrolling = true;
				await Task.Delay(5);
			}
			this.dragAutoScrolling = false;
		}

		/// <summary>
		/// Scrolls only while dragging, toward a target 10 units beyond the mouse in its direction
		/// of travel since lastDragPt. With lastDragPt.X 100 and mouse X 120, the target X is 130.
		/// It returns true when ScrollTowardsPoint moved the view in either axis, which keeps
		/// DoDrag looping.
		/// </summary>
		private bool ScrollAndDrawSelectionBox(SPoint contentPt1, SPoint contentPt2, SPoint contentMousePoint)
		{
			bool result = false;
			if (this.dragging)
			{
				SPoint location = default(SPoint);
				if (contentMousePoint.X < this.lastDragPt.X)
				{
					location.X = contentMousePoint.X - 10.0;
				}
				else if (contentMousePoint.X > this.lastDragPt.X)
				{
					location.X = contentMousePoint.X + 10.0;
				}
				else
				{
					location.X = contentMousePoint.X;
				}
				if (contentMousePoint.Y < this.lastDragPt.Y)
				{
					location.Y = contentMousePoint.Y - 10.0;
				}
				else if (contentMousePoint.Y > this.lastDragPt.Y)
				{
					location.Y = contentMousePoint.Y + 10.0;
				}
				else
				{
					location.Y = contentMousePoint.Y;
				}
				Delta2D delta2D = base.ScrollTowardsPoint(location, ensureIsVisible: true);
				result = delta2D.X != 0.0 || delta2D.Y != 0.0;
			}
			this.DrawSelectionBox(contentPt1, contentPt2, contentMousePoint);
			return result;
		}

		/// <summary>
		/// Turns a dragged rectangle into a selection. Items 3 and 4 of GetRectSides serve as x
		/// values and items 1 and 2 as y values. The x values snap to character boundaries through
		/// GetCaretPosition, and the y values snap to the row band. The character boundary under
		/// the mouse becomes the box's caretIndex, the end that keyboard extension moves later.
		/// </summary>
		protected virtual void DrawSelectionBox(SPoint contentPt1, SPoint contentPt2, SPoint contentMousePoint)
		{
			(double num, double num2, double num3, double num4) tuple = DragFunctions.GetRectSides(contentPt1, contentPt2);
			double item = tuple.Item1;
			double item2 = tuple.Item2;
			double item3 = tuple.Item3;
			double item4 = tuple.Item4;
			(int item5, double item6) tuple2 = this.GetCaretPosition(new SPoint(item3, item));
			int item7 = tuple2.Item1;
			double item8 = tuple2.Item2;
			(int item9, double item10) tuple3 = this.GetCaretPosition(new SPoint(item4, item2));
			int item11 = tuple3.Item1;
			double item12 = tuple3.Item2;
			(int item13, double item14) tuple4 = this.GetLinePosition(item);
			int item15 = tuple4.Item1;
			double item16 = tuple4.Item2;
			(int item17, double item18) tuple5 = this.GetLinePosition(item2);
			int item19 = tuple5.Item1;
			double item20 = tuple5.Item2;
			// The bottom of the band is the top of the last row plus one row height.
			item20 += this.GetRowHeight(item19);
			SRect paintRect = new SRect(contentPt1, contentPt2);
			SRect drawRect = new SRect(new SPoint(item8, item16), new SPoint(item12, item20));
			// Row indices run from the first row to the last; with one line this is always {0}.
			int[] array = new int[item19 - item15 + 1];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = item15 + i;
			}
			int item21 = this.GetCaretPosition(contentMousePoint).Item1;
			this.DrawSelectionBox(paintRect, drawRect, item7, item11, array, item21);
		}

		/// <summary>
		/// Builds the rectangle from index offsets instead of mouse points; used by keyboard
		/// selection and SelectAll. The paint and draw rectangles are identical.
		/// </summary>
		private void DrawSelectionBox(int leftCaretIndex, int rightCaretIndex, int caretIndex, int[] rows)
		{
			int row = rows[0];
			int row2 = rows[rows.Length - 1];
			double linePosition = this.GetLinePosition(row);
			double linePosition3 = this.GetLinePosition(row2);
			linePosition3 += this.GetRowHeight(row2);
			double caretPos = this.GetCaretPos(leftCaretIndex);
			double caretPos2 = this.GetCaretPos(rightCaretIndex);
			SRect drawRect = new SRect(new SPoint(caretPos, linePosition), new SPoint(caretPos2, linePosition3));
			SRect paintRect = new SRect(drawRect.TopLeft, drawRect.BottomRight);
			this.DrawSelectionBox(paintRect, drawRect, leftCaretIndex, rightCaretIndex, rows, caretIndex);
		}

		/// <summary>
		/// Any existing selection is removed first. When the two indices are equal nothing new is
		/// shown, so an empty range leaves no selection.
		/// </summary>
		private void DrawSelectionBox(SRect realRect, SRect drawRect, int leftCaretIndex, int rightCaretIndex, int[] rows, int caretIndex)
		{
			this.RemoveSelectionBox();
			if (leftCaretIndex == rightCaretIndex)
			{
				return;
			}
			TextSelectionBox textSelectionBox = new TextSelectionBox(realRect, drawRect, leftCaretIndex, rightCaretIndex, 1, this, caretIndex);
			RosterViewerLib.SimpleFramework.Media.IDrawingContext drawingContext = textSelectionBox.RenderOpen();
			textSelectionBox.Rows = rows;
			// The highlight is placed in container coordinates by adding ActualLeft and ActualTop,
			// then scrolls with the text through viewportTranslate.
			SPoint elementPoint = this.ConvertElementPointToContainerPoint(drawRect.TopLeft);
			SRect rect = new SRect(elementPoint, drawRect.Size);
			drawingContext.DrawRectangle(Theme.Current.TextHighlightBrush, null, rect);
			drawingContext.Close();
			textSelectionBox.Visual.Transform = this.viewportTranslate;
			SelectionBoxManager.Current.ShowSelectionBox(textSelectionBox);
		}

		/// <summary>
		/// Every row has the same height, the typeface height times FontSize.
		/// </summary>
		private double GetRowHeight(int row)
		{
			return Theme.Current.DefaultGlyphTypeface.Height * (double)this.FontSize;
		}

		/// <summary>
		/// Single-line mapping: any y gives row 0, with its top centring one row height in the box.
		/// If ActualHeight is 22 and the row height 14.4, the top is 3.8.
		/// </summary>
		private (int row, double topPt) GetLinePosition(double top)
		{
			int item = 0;
			double rowHeight = this.GetRowHeight(0);
			double item2 = (this.ActualHeight - rowHeight) / 2.0;
			return (item, item2);
		}

		private double GetLinePosition(int row)
		{
			double rowHeight = this.GetRowHeight(row);
			return (this.ActualHeight - rowHeight) / 2.0;
		}

		/// <summary>
		/// Subtracts the box offset and the scroll offset. With ActualLeft 10 and viewport X 3,
		/// container x 50 becomes content x 37.
		/// </summary>
		private SPoint ConvertContainerPointToContentPoint(SPoint containerPoint)
		{
			return new SPoint(containerPoint.X - this.ActualLeft - this.viewportTranslate.X, containerPoint.Y - this.ActualTop - this.viewportTranslate.Y);
		}

		private SPoint ConvertElementPointToContainerPoint(SPoint elementPoint)
		{
			return new SPoint(elementPoint.X + this.ActualLeft, elementPoint.Y + this.ActualTop);
		}

		/// <summary>
		/// Adds only the scroll offset, giving the position relative to the visible box;
		/// TranslateText uses this to test the caret against the edges.
		/// </summary>
		private SPoint ConvertContentPointToElementPoint(SPoint contentPoint)
		{
			return new SPoint(contentPoint.X + this.viewportTranslate.X, contentPoint.Y + this.viewportTranslate.Y);
		}

		protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			this.TextBoxMouseDown(sender, e);
		}

		/// <summary>
		/// Takes keyboard focus and records the click for every button. A right press never starts
		/// a drag. A left press inside a visible selection keeps it and marks a content drag
		/// without moving the caret; anywhere else it clears the selection and places the caret.
		/// </summary>
		protected void TextBoxMouseDown(object sender, SimpleMouseButtonEventArgs e)
		{
			if (!this.IsEnabled)
			{
				return;
			}
			this.SetKeyboardFocus();
			SPoint containerPoint = e.GetPosition((SimpleFrameworkElement)sender);
			SPoint sPoint = (this.lastClickPt = this.ConvertContainerPointToContentPoint(containerPoint));
			if (e.RightButton == SimpleMouseButtonState.Pressed)
			{
				this.textBoxDragAction = TextDragAction.None;
			}
			else if (SMouseButton.Left == e.ChangedButton)
			{
				this.textBoxDragAction = TextDragAction.DrawSelectionBox;
				bool flag = false;
				if (SelectionBoxManager.Current.IsVisible)
				{
					flag = this.IsOnSelectionBox(sPoint);
					if (!flag)
					{
						this.RemoveSelectionBox();
					}
				}
				if (!flag)
				{
					this.SetCaretPosition(sPoint);
				}
				else
				{
					this.textBoxDragAction = TextDragAction.DragSelectionBoxContent;
				}
			}
		}

		protected override void OnMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			this.TextBoxMouseUp(sender, e);
		}

		/// <summary>
		/// Releases already handled elsewhere are ignored, and a release that ends a drag is
		/// consumed. A right release opens the context menu, with Cut and Copy only when it lands
		/// on a selection; otherwise it first moves the caret there.
		/// </summary>
		protected void TextBoxMouseUp(object sender, SimpleMouseButtonEventArgs e)
		{
			if (!this.IsEnabled)
			{
				return;
			}
			if (e.Handled)
			{
				return;
			}
			if (this.dragging)
			{
				this.EndDrag();
				e.Handled = true;
				return;
			}
			SPoint containerPoint = e.GetPosition((SimpleFrameworkElement)sender);
			SPoint contentPt = this.ConvertContainerPointToContentPoint(containerPoint);
			if (e.ChangedButton == SMouseButton.Right)
			{
				if (!SelectionBoxManager.Current.IsVisible)
				{
					this.SetCaretPosition(contentPt);
					this.ShowMouseDownContextMenu(onSelectionBox: false);
				}
				else if (!this.IsOnSelectionBox(contentPt))
				{
					this.RemoveSelectionBox();
					this.SetCaretPosition(contentPt);
					this.ShowMouseDownContextMenu(onSelectionBox: false);
				}
				else
				{
					// The box is read before the menu opens and shown again after Open returns.
					SelectionBoxBase box = SelectionBoxManager.Current.Box;
					this.ShowMouseDownContextMenu(onSelectionBox: true);
					if (box != null)
					{
						SelectionBoxManager.Current.ShowSelectionBox(box);
					}
				}
				e.Handled = true;
			}
			else if (SMouseButton.Left == e.ChangedButton && SelectionBoxManager.Current.IsVisible)
			{
				this.RemoveSelectionBox();
				this.SetCaretPosition(contentPt);
			}
		}

		/// <summary>
		/// Snaps the point to a character boundary, stores its index and offset, shows the caret
		/// and scrolls it into view.
		/// </summary>
		private void SetCaretPosition(SPoint contentPt)
		{
			(int item, double item2) tuple = this.GetCaretPosition(contentPt);
			int item = tuple.item;
			double item2 = tuple.item2;
			this.CaretIndex = item;
			this.caretTranslate.X = item2;
			this.ShowCaret();
			this.TranslateText(this.CaretPos);
		}

		/// <summary>
		/// Cumulative advances start at -2 and stop at the first character whose end passes x, so a
		/// click within 2 units of a glyph's right end lands after it. With three glyphs 6 wide, x
		/// 9 gives index 1 at offset 6, x 3 gives index 0 at offset 0, and any x past the end gives
		/// index 3 at offset 18. Empty text gives index 0 at offset 0.
		/// </summary>
		private (int caretIndex, double caretPos) GetCaretPosition(SPoint contentPt)
		{
			this.GetLine(contentPt);
			double num = contentPt.X;
			int item = 0;
			double num2 = -2.0;
			if (this.Text != null && this.Text.Length > 0)
			{
				SGlyphTypeface defaultGlyphTypeface = Theme.Current.DefaultGlyphTypeface;
				for (; item < this.Text.Length; item++)
				{
					double num3 = (double)defaultGlyphTypeface.GetAdvanceWidth(this.Text[item]).Width * (double)this.FontSize;
					num2 += num3;
					if (num2 > num)
					{
						num2 -= num3;
						break;
					}
				}
			}
			return (caretIndex: item, caretPos: num2 + 2.0);
		}

		/// <summary>
		/// Sums the advances of the first caretIndex characters, so caretIndex must not exceed
		/// Text.Length. For index 2 over glyphs 6 wide the result is 12.
		/// </summary>
		private double GetCaretPos(int caretIndex)
		{
			double num = 0.0;
			if (this.Text != null && this.Text.Length > 0)
			{
				SGlyphTypeface defaultGlyphTypeface = Theme.Current.DefaultGlyphTypeface;
				for (int i = 0; i < caretIndex; i++)
				{
					double num2 = (double)defaultGlyphTypeface.GetAdvanceWidth(this.Text[i]).Width * (double)this.FontSize;
					num += num2;
				}
			}
			return num;
		}

		/// <summary>
		/// Same sum as GetCaretPos, but the loop is bounded by Text.Length. The flag then shows or
		/// hides the caret.
		/// </summary>
		private void TranslateCaret(bool showCaret)
		{
			double num = 0.0;
			if (this.Text != null && this.Text.Length > 0)
			{
				SGlyphTypeface defaultGlyphTypeface = Theme.Current.DefaultGlyphTypeface;
				for (int i = 0; i < this.Text.Length; i++)
				{
					double num2 = (double)defaultGlyphTypeface.GetAdvanceWidth(this.Text[i]).Width * (double)this.FontSize;
					if (this.CaretIndex <= i)
					{
						break;
					}
					num += num2;
				}
			}
			this.caretTranslate.X = num;
			if (showCaret)
			{
				this.ShowCaret();
			}
			else
			{
				this.HideCaret();
			}
		}

		/// <summary>
		/// When the text plus both gaps fits, it is pinned by alignment, and any alignment other
		/// than Right is treated as Left. Otherwise the view shifts only when the focus point is
		/// within 5 units of an edge. The last step stops the text end from sitting further than
		/// edgeSpace inside the right edge. For ActualWidth 40, TextWidth 60, X 3 and caret 58, the
		/// caret sits at element 61, X becomes 40 - 5 - 61 + 3 = -23, and the caret lands at 35.
		/// </summary>
		private void TranslateText(SPoint focusPoint)
		{
			double x = this.viewportTranslate.X;
			SPoint sPoint = this.ConvertContentPointToElementPoint(focusPoint);
			double edgeMovementDistance = 5.0;
			if (this.TextWidth + this.leftPadding + this.edgeSpace <= this.ActualWidth)
			{
				switch (this.TextAlignment)
				{
				case SimpleHorizontalAlignment.Left:
					x = this.leftPadding;
					break;
				case SimpleHorizontalAlignment.Right:
					x = this.ActualWidth - (this.TextWidth + this.edgeSpace);
					break;
				default:
					x = this.leftPadding;
					break;
				}
			}
			else
			{
				if (sPoint.X + edgeMovementDistance > this.ActualWidth)
				{
					double num = this.ActualWidth - this.edgeSpace - sPoint.X;
					x += num;
				}
				else if (sPoint.X - edgeMovementDistance < 0.0)
				{
					// At the very start the text returns to its resting leftPadding; elsewhere the
					// caret is kept edgeSpace from the left edge.
					double num2 = ((this.CaretIndex == 0) ? this.leftPadding : this.edgeSpace) - sPoint.X;
					x += num2;
				}
				if (x < 0.0 && this.TextWidth + x < this.ActualWidth - this.edgeSpace)
				{
					x = this.ActualWidth - this.edgeSpace - this.TextWidth;
				}
			}
			if (DoubleTolerance.AreNotEqual(this.viewportTranslate.X, x))
			{
				this.viewportTranslate.X = x;
			}
		}

		private SPoint CaretPos => new SPoint(this.caretTranslate.X, this.caretTranslate.Y);

		private int GetLine(SPoint contentPt)
		{
			return 0;
		}

		internal int GetLineCount()
		{
			return 1;
		}

		/// <summary>
		/// Tests the point against the drawn rectangle of whatever TextSelectionBox the shared
		/// manager currently shows.
		/// </summary>
		internal bool IsOnSelectionBox(SPoint contentPt)
		{
			if (SelectionBoxManager.Current.IsVisible && SelectionBoxManager.Current.Box != null && SelectionBoxManager.Current.Box is TextSelectionBox textSelectionBox)
			{
				return DragFunctions.IsOnRectangle(textSelectionBox.DrawnRect, contentPt);
			}
			return false;
		}

		protected virtual void RemoveSelectionBox()
		{
			if (SelectionBoxManager.Current.IsVisible)
			{
				SelectionBoxManager.Current.RemoveSelectionBox();
			}
		}

		/// <summary>
		/// Cut and Copy are offered only for a click on a selection, and Paste whenever
		/// SimpleInputManager allows it. An empty menu is not opened.
		/// </summary>
		protected virtual void ShowMouseDownContextMenu(bool onSelectionBox)
		{
			SimpleContextMenu simpleContextMenu = new SimpleContextMenu(this);
			if (onSelectionBox)
			{
				if (SimpleInputManager.CanCut)
				{
					SimpleMenuItem simpleMenuItem = new SimpleMenuItem();
					simpleMenuItem.Header = "Cut";
					simpleMenuItem.Click += delegate
					{
						SimpleInputManager.Cut();
					};
					simpleMenuItem.InputGestureText = "Ctrl+X";
					simpleContextMenu.Items.Add(simpleMenuItem);
				}
				if (SimpleInputManager.CanCopy)
				{
					SimpleMenuItem simpleMenuItem2 = new SimpleMenuItem();
					simpleMenuItem2.Header = "Copy";
					simpleMenuItem2.Click += delegate
					{
						SimpleInputManager.Copy();
					};
					simpleMenuItem2.InputGestureText = "Ctrl+C";
					simpleContextMenu.Items.Add(simpleMenuItem2);
				}
			}
			if (SimpleInputManager.CanPaste)
			{
				SimpleMenuItem simpleMenuItem3 = new SimpleMenuItem();
				simpleMenuItem3.Header = "Paste";
				simpleMenuItem3.Click += delegate
				{
					SimpleInputManager.Paste();
				};
				simpleMenuItem3.InputGestureText = "Ctrl+V";
				simpleContextMenu.Items.Add(simpleMenuItem3);
			}
			if (simpleContextMenu.Items.Count > 0)
			{
				simpleContextMenu.Open();
			}
		}

		/// <summary>
		/// The selection manager is shared, so the box counts only when it is visible, is a
		/// TextSelectionBox and has this control as its Parent. All editing operations go through
		/// this check.
		/// </summary>
		private TextSelectionBox GetSelectionBox()
		{
			if (SelectionBoxManager.Current.IsVisible && SelectionBoxManager.Current.Box != null && SelectionBoxManager.Current.Box is TextSelectionBox textSelectionBox && textSelectionBox.Parent == this)
			{
				return textSelectionBox;
			}
			return null;
		}

		public void Undo()
		{
		}

		public void Redo()
		{
		}

		/// <summary>
		/// Cut and Copy need a selection owned by this control; Paste needs keyboard focus.
		/// </summary>
		public bool CanCut => this.GetSelectionBox() != null;

		public bool CanCopy => this.GetSelectionBox() != null;

		public bool CanPaste => SimpleInputManager.Current.KeyboardFocusElement == this;

		public void Copy()
		{
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				// Copies the half-open range [LeftIndex, RightIndex).
				string text = this.Text.Substring(selectionBox.LeftIndex, selectionBox.RightIndex - selectionBox.LeftIndex);
				WindowInterface.Current.ClipboardSetDataObject(text, true);
			}
		}

		public void Cut()
		{
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.Copy();
				this.DeleteSelectedText(selectionBox);
			}
		}

		/// <summary>
		/// Only the first line of the clipboard text is inserted: "ab\ncd" pastes "ab". The
		/// selection is looked up after the awaits, so it reflects the state when the data arrives.
		/// Replacement then follows the same sequence as typing.
		/// </summary>
		public async void Paste()
		{
			ClipboardDataObject iData = WindowInterface.Current.ClipboardGetDataObject();
			bool flag = await iData.GetTextDataPresentAsync();
			if (flag)
			{
				string text = await iData.GetTextDataAsync();
				string s = new StringReader(text).ReadLine() ?? "";
				TextSelectionBox selectionBox = this.GetSelectionBox();
				if (selectionBox != null)
				{
					this.Text = this.Text.Remove(selectionBox.LeftIndex, selectionBox.RightIndex - selectionBox.LeftIndex);
					this.CaretIndex = selectionBox.LeftIndex;
					this.RemoveSelectionBox();
				}
				this.Text = this.Text.Insert(this.CaretIndex, s);
				this.CaretIndex += s.Length;
				this.TranslateCaret(showCaret: true);
				this.UpdateTextVisual();
				this.TranslateText(this.CaretPos);
			}
		}

		public void MoveUpByParagraph(bool select)
		{
		}

		public void MoveUpByLine(bool select)
		{
		}

		public void MoveDownByParagraph(bool select)
		{
		}

		public void MoveDownByLine(bool select)
		{
		}

		public void MoveLeftByCharacter(bool select)
		{
			this.MoveLeft(select, CaretMove.Character);
		}

		public void MoveLeftByWord(bool select)
		{
			this.MoveLeft(select, CaretMove.Word);
		}

		public void MoveRightByCharacter(bool select)
		{
			this.MoveRight(select, CaretMove.Character);
		}

		public void MoveRightByWord(bool select)
		{
			this.MoveRight(select, CaretMove.Word);
		}

		public void MoveToWindowTop(bool select)
		{
		}

		public void MoveToColumnStart(bool select)
		{
		}

		public void MoveUpByPage(bool select)
		{
		}

		public void MoveToWindowBottom(bool select)
		{
		}

		public void MoveToColumnEnd(bool select)
		{
		}

		public void MoveDownByPage(bool select)
		{
		}

		public void MoveToDocumentEnd(bool select)
		{
		}

		/// <summary>
		/// StartEnd reaches the default branch of MoveRight, giving Text.Length; MoveToLineStart
		/// gets 0 the same way.
		/// </summary>
		public void MoveToLineEnd(bool select)
		{
			this.MoveRight(select, CaretMove.StartEnd);
		}

		public void MoveToDocumentStart(bool select)
		{
		}

		public void MoveToLineStart(bool select)
		{
			this.MoveLeft(select, CaretMove.StartEnd);
		}

		/// <summary>
		/// Selects [0, Text.Length) with the moving end at Text.Length, so a following Shift+Left
		/// shrinks the selection from the right. For empty text no box is drawn, but the caret is
		/// still hidden.
		/// </summary>
		public void SelectAll()
		{
			if (this.Text != null)
			{
				int[] array = new int[this.GetLineCount()];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = i;
				}
				this.DrawSelectionBox(0, this.Text.Length, this.Text.Length, array);
				this.HideCaret();
			}
		}

		public void InputShiftBackspace()
		{
			this.InputBackspace();
		}

		/// <summary>
		/// Deletes the selection if there is one, otherwise the character before the caret; nothing
		/// happens at index 0.
		/// </summary>
		public void InputBackspace()
		{
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.DeleteSelectedText(selectionBox);
			}
			else if (this.CaretIndex > 0 && this.Text != null && this.Text.Length > 0)
			{
				this.Text = this.Text.Remove(this.CaretIndex - 1, 1);
				this.CaretIndex--;
				this.TranslateCaret(showCaret: true);
				this.UpdateTextVisual();
				this.TranslateText(this.CaretPos);
			}
		}

		/// <summary>
		/// Removes from the start of the word left of the caret up to the caret. In "foo bar " with
		/// the caret at 8, "bar " is removed and the caret moves to 4.
		/// </summary>
		public void InputDeletePreviousWord()
		{
			if (this.Text == null)
			{
				return;
			}
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.DeleteSelectedText(selectionBox);
				return;
			}
			int leftNextWordStartIndex = GetLeftNextWordStartIndex(this.Text, this.CaretIndex);
			if (leftNextWordStartIndex != this.CaretIndex)
			{
				this.Text = this.Text.Remove(leftNextWordStartIndex, this.CaretIndex - leftNextWordStartIndex);
				this.CaretIndex = leftNextWordStartIndex;
				this.TranslateCaret(showCaret: true);
				this.UpdateTextVisual();
				this.TranslateText(this.CaretPos);
			}
		}

		/// <summary>
		/// Removes from the caret to the next word start and leaves the caret in place. In "foo
		/// bar" from 0, "foo " is removed.
		/// </summary>
		public void InputDeleteNextWord()
		{
			if (this.Text == null)
			{
				return;
			}
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.DeleteSelectedText(selectionBox);
				return;
			}
			int rightNextWordStartIndex = GetRightNextWordStartIndex(this.Text, this.CaretIndex);
			if (rightNextWordStartIndex != this.CaretIndex)
			{
				this.Text = this.Text.Remove(this.CaretIndex, rightNextWordStartIndex - this.CaretIndex);
				this.TranslateCaret(showCaret: true);
				this.UpdateTextVisual();
				this.TranslateText(this.CaretPos);
			}
		}

		public void InputDelete()
		{
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (selectionBox != null)
			{
				this.DeleteSelectedText(selectionBox);
			}
			else if (this.Text != null && this.CaretIndex < this.Text.Length)
			{
				this.Text = this.Text.Remove(this.CaretIndex, 1);
				this.TranslateCaret(showCaret: true);
				this.UpdateTextVisual();
				this.TranslateText(this.CaretPos);
			}
		}

		public void InputEnterLineBreak()
		{
		}

		public void InputEnterParagraphBreak()
		{
		}

		public void InputShiftSpace()
		{
		}

		public void InputSpace()
		{
		}

		public void InputTabBackward()
		{
		}

		public void InputTabForward()
		{
		}

		public void InputToggleInsert()
		{
		}

		/// <summary>
		/// Redraw step shared by every caret move. With select, the box covers [boxLeftIndex,
		/// boxRightIndex) with the caret hidden, and an empty range drops the box and shows the
		/// caret. Without select, any box is dropped and the caret shown. TranslateCaret always
		/// runs before TranslateText so CaretPos is current.
		/// </summary>
		private void CaretMoved(bool select, TextSelectionBox box, int boxLeftIndex, int boxRightIndex, int[] boxRows)
		{
			if (select)
			{
				if (box != null)
				{
					if (boxLeftIndex == boxRightIndex)
					{
						this.RemoveSelectionBox();
						this.TranslateCaret(showCaret: true);
						this.TranslateText(this.CaretPos);
					}
					else
					{
						this.DrawSelectionBox(boxLeftIndex, boxRightIndex, this.CaretIndex, boxRows);
						this.TranslateCaret(showCaret: false);
						this.TranslateText(this.CaretPos);
					}
				}
				else
				{
					this.DrawSelectionBox(boxLeftIndex, boxRightIndex, this.CaretIndex, boxRows);
					this.TranslateCaret(showCaret: false);
					this.TranslateText(this.CaretPos);
				}
			}
			else
			{
				if (box != null)
				{
					this.RemoveSelectionBox();
				}
				this.TranslateCaret(showCaret: true);
				this.TranslateText(this.CaretPos);
			}
		}

		/// <summary>
		/// Extending an existing selection keeps its anchor, the end opposite its caretIndex, and
		/// moves the other end. For a box 2..5 with caretIndex 5, Shift+Left gives 2..4; with
		/// caretIndex 2 it gives 1..5.
		/// </summary>
		private void MoveLeft(bool select, CaretMove moveType)
		{
			if (this.Text == null)
			{
				return;
			}
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (select)
			{
				if (selectionBox != null)
				{
					int num = ((selectionBox.caretIndex != selectionBox.LeftIndex) ? selectionBox.LeftIndex : selectionBox.RightIndex);
					int num2 = moveType switch
					{
						CaretMove.Character => Math.Max(0, selectionBox.caretIndex - 1), 
						CaretMove.Word => GetLeftNextWordStartIndex(this.Text, selectionBox.caretIndex), 
						_ => 0, 
					};
					this.CaretIndex = num2;
					if (num2 < num)
					{
						this.CaretMoved(select, selectionBox, num2, num, selectionBox.Rows);
					}
					else
					{
						this.CaretMoved(select, selectionBox, num, num2, selectionBox.Rows);
					}
					return;
				}
				// With no selection the old caret becomes the anchor; the -1 from a character move
				// at index 0 fails the check below, so nothing happens.
				int caretIndex = this.CaretIndex;
				int num3 = moveType switch
				{
					CaretMove.Character => this.CaretIndex - 1, 
					CaretMove.Word => GetLeftNextWordStartIndex(this.Text, this.CaretIndex), 
					_ => 0, 
				};
				if (num3 >= 0)
				{
					this.CaretIndex = num3;
					this.CaretMoved(select, selectionBox, num3, caretIndex, new int[1] { this.GetLine(this.CaretPos) });
				}
			}
			else
			{
				// Without select, a character move with a selection collapses to its left end
				// instead of stepping past it, and a word move starts from that end.
				int num4 = moveType switch
				{
					CaretMove.Character => (selectionBox == null) ? (this.CaretIndex - 1) : selectionBox.LeftIndex, 
					CaretMove.Word => GetLeftNextWordStartIndex(this.Text, (selectionBox == null) ? this.CaretIndex : selectionBox.LeftIndex), 
					_ => 0, 
				};
				if (num4 >= 0)
				{
					this.CaretIndex = num4;
					this.CaretMoved(select, selectionBox, 0, 0, null);
				}
			}
		}

		/// <summary>
		/// Mirror of MoveLeft. Character moves are clamped to Text.Length when extending, and
		/// checked against it otherwise.
		/// </summary>
		private void MoveRight(bool select, CaretMove caretMove)
		{
			if (this.Text == null)
			{
				return;
			}
			TextSelectionBox selectionBox = this.GetSelectionBox();
			if (select)
			{
				if (selectionBox != null)
				{
					int num = ((selectionBox.caretIndex != selectionBox.LeftIndex) ? selectionBox.LeftIndex : selectionBox.RightIndex);
					int num2 = caretMove switch
					{
						CaretMove.Character => Math.Min(this.Text.Length, selectionBox.caretIndex + 1), 
						CaretMove.Word => GetRightNextWordStartIndex(this.Text, selectionBox.caretIndex), 
						_ => this.Text.Length, 
					};
					this.CaretIndex = num2;
					if (num2 < num)
					{
						this.CaretMoved(select, selectionBox, num2, num, selectionBox.Rows);
					}
					else
					{
						this.CaretMoved(select, selectionBox, num, num2, selectionBox.Rows);
					}
					return;
				}
				int caretIndex = this.CaretIndex;
				int num3 = caretMove switch
				{
					CaretMove.Character => this.CaretIndex + 1, 
					CaretMove.Word => GetRightNextWordStartIndex(this.Text, this.CaretIndex), 
					_ => this.Text.Length, 
				};
				if (num3 <= this.Text.Length)
				{
					this.CaretIndex = num3;
					this.CaretMoved(select, selectionBox, caretIndex, num3, new int[1] { this.GetLine(this.CaretPos) });
				}
			}
			else
			{
				int num4 = caretMove switch
				{
					CaretMove.Character => (selectionBox == null) ? (this.CaretIndex + 1) : selectionBox.RightIndex, 
					CaretMove.Word => GetRightNextWordStartIndex(this.Text, (selectionBox == null) ? this.CaretIndex : selectionBox.RightIndex), 
					_ => this.Text.Length, 
				};
				if (num4 <= this.Text.Length)
				{
					this.CaretIndex = num4;
					this.CaretMoved(select, selectionBox, 0, 0, null);
				}
			}
		}

		/// <summary>
		/// Skips whitespace left of i, then the word before it, and returns that word's first
		/// index. In "ab  cd", i = 6 gives 4, i = 4 gives 0 and i = 0 gives 0.
		/// </summary>
		private static int GetLeftNextWordStartIndex(string text, int i)
		{
			i--;
			while (i >= 0 && char.IsWhiteSpace(text[i]))
			{
				i--;
			}
			while (i >= 0 && !char.IsWhiteSpace(text[i]))
			{
				i--;
			}
			return i + 1;
		}

		/// <summary>
		/// Skips the rest of the current word, then following whitespace. In "ab  cd", i = 0 gives
		/// 4 and i = 6 stays 6.
		/// </summary>
		private static int GetRightNextWordStartIndex(string text, int i)
		{
			while (i < text.Length && !char.IsWhiteSpace(text[i]))
			{
				i++;
			}
			while (i < text.Length && char.IsWhiteSpace(text[i]))
			{
				i++;
			}
			return i;
		}

		/// <summary>
		/// Removes [LeftIndex, RightIndex), puts the caret at the range start and redraws in the
		/// standard edit order.
		/// </summary>
		private void DeleteSelectedText(TextSelectionBox box)
		{
			this.Text = this.Text.Remove(box.LeftIndex, box.RightIndex - box.LeftIndex);
			this.CaretIndex = box.LeftIndex;
			this.RemoveSelectionBox();
			this.TranslateCaret(showCaret: true);
			this.UpdateTextVisual();
			this.TranslateText(this.CaretPos);
		}

		/// <summary>
		/// Report the measured text extent to the scrolling base class.
		/// </summary>
		public override double ContentHeight => this.TextHeight;

		public override double ContentWidth => this.TextWidth;

		/// <summary>
		/// The viewport always matches the laid-out box; assignments are ignored.
		/// </summary>
		public override SSize ViewportSize
		{
			get
			{
				return new SSize(this.ActualWidth, this.ActualHeight);
			}
			set
			{
			}
		}

		public override double ViewportWidth => this.ViewportSize.Width;

		public override double ViewportHeight => this.ViewportSize.Height;

		/// <summary>
		/// Negation of the translation. Viewport X 3 reads as ViewportLeft -3, and setting
		/// ViewportLeft 7 makes X -7.
		/// </summary>
		public override double ViewportLeft
		{
			get
			{
				return -this.viewportTranslate.X;
			}
			set
			{
				if (this.viewportTranslate.X != -value)
				{
					this.viewportTranslate.X = -value;
				}
			}
		}

		public override double ViewportTop
		{
			get
			{
				return -this.viewportTranslate.Y;
			}
			set
			{
				if (this.viewportTranslate.Y != -value)
				{
					this.viewportTranslate.Y = -value;
				}
			}
		}

		/// <summary>
		/// Only horizontal scrolls act, but vertical ones are still marked handled.
		/// </summary>
		protected override void OnScroll(object sender, ScrollableElementEventArgs e)
		{
			if (ScrollableElementEventType.Horizontal == e.ScrollEventType)
			{
				this.ScrollHorizontal(e.Delta);
			}
			e.Handled = true;
		}

		/// <summary>
		/// When the text fits, scrolling snaps to the same resting place TranslateText uses for the
		/// alignment. Otherwise ViewportLeft is clamped between -leftPadding and TextWidth -
		/// ViewportWidth + edgeSpace. For TextWidth 60 and width 40 the maximum is 25, putting the
		/// text end at 35, edgeSpace inside the right edge.
		/// </summary>
		private void ScrollHorizontal(double distance)
		{
			if (DoubleTolerance.AreEqual(distance, 0.0))
			{
				return;
			}
			if (this.TextWidth + this.leftPadding + this.edgeSpace <= this.ActualWidth)
			{
				switch (this.TextAlignment)
				{
				case SimpleHorizontalAlignment.Left:
					this.ViewportLeft = -this.leftPadding;
					break;
				case SimpleHorizontalAlignment.Right:
					this.ViewportLeft = this.TextWidth + this.edgeSpace - this.ActualWidth;
					break;
				default:
					this.ViewportLeft = -this.leftPadding;
					break;
				}
				return;
			}
			double num = Math.Max(0.0, this.TextWidth - this.ViewportWidth + this.edgeSpace);
			if (this.ViewportLeft + distance > num)
			{
				this.ViewportLeft = num;
			}
			else if (this.ViewportLeft + distance < -this.leftPadding)
			{
				this.ViewportLeft = -this.leftPadding;
			}
			else
			{
				this.ViewportLeft = this.ViewportLeft + distance;
			}
		}
	}
}
