/*
 * Draws a single-line selector that shows the selected item's text with a dropdown arrow on the
 * right. When pressed while enabled, it opens a context menu listing Items. Choosing a menu entry
 * sets SelectedItem by the clicked row index, which refreshes the control and then raises
 * SelectionChanged with the old and new items. Redraw stores the placed rectangle in ActualLeft,
 * ActualTop, ActualWidth and ActualHeight. The mouse-down handler uses those values to anchor the
 * menu just below the box.
 */
using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Collections.Generic;

namespace RosterViewerLib.SimpleFramework.Controls;

internal class SimpleComboBox : SimpleFrameworkElement
{
	private object _selectedItem;

	internal double Width;
	internal double Height;
	internal List<object> Items = new List<object>();
	internal SimpleThickness Margin { get; set; } = new SimpleThickness(0);
	private bool isEnabled = true;
	private bool isMouseOver;

	private SRect boundingBox; // The rectangle in which the ComboBox is drawn

	public override SRect BoundingBox { get => boundingBox; }
	internal SimpleHorizontalAlignment HorizontalAlignment { get; set; }
	internal SimpleVerticalAlignment VerticalAlignment { get; set; }
	public double ActualWidth { get; protected set; }
	public double ActualHeight { get; protected set; }
	public double ActualLeft { get; protected set; }
	public double ActualTop { get; protected set; }

	internal SimpleComboBox()
		: base()
	{
	}

	internal event EventHandler<SimpleSelectionChangedEventArgs> SelectionChanged;

	#region Input

	protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
	{
		if (!IsEnabled)
			return;

		// Menu entries are rebuilt on every press from each item's ToString, so changes to Items
		// appear the next time the menu opens.
		SimpleContextMenu menu = new SimpleContextMenu(MenuType.ComboBox, this);
		foreach (object o in Items)
		{
			SimpleMenuItem mi = new SimpleMenuItem { Header = o.ToString() };
			mi.Click += Mi_Click;
			menu.Items.Add(mi);
		}

		// The menu opens at the box's bottom-left corner, converted from local offsets to canvas
		// coordinates.
		menu.Open(ConvertOffsetToCanvasPosition(new SPoint(ActualLeft, ActualTop + ActualHeight)));
		if (SelectedItem != null)
		{
			int selected = Items.IndexOf(SelectedItem);
			menu.ScrollToItem(selected);
		}

		e.Handled = true;
	}

	/// <summary>
	/// Relies on menu rows following the order of Items, which matches the order in which
	/// OnMouseDown added the entries.
	/// </summary>
	private void Mi_Click(object sender, MenuItemClickedEventArgs e)
	{
		int rowIndex = e.rowIndex;
		SelectedItem = Items[rowIndex];
	}

	protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
	{
		isMouseOver = false;
		Redraw();
	}

	protected override void OnMouseEnter(object sender, SimpleMouseEventArgs e)
	{
		isMouseOver = true;
		Redraw();
	}

	#endregion

	#region Getter/Setter

	internal object SelectedItem
	{
		get => _selectedItem;
		set
		{
			// The comparison on object is by reference, so an equal but distinct instance still
			// counts as a change. Refresh runs before the event is raised.
			if (_selectedItem != value)
			{
				var oldSelectedValue = _selectedItem;
				_selectedItem = value;
				Refresh();
				SimpleSelectionChangedEventArgs eventArgs = new SimpleSelectionChangedEventArgs
				{
					OldItem = oldSelectedValue,
					NewItem = _selectedItem
				};
				OnSelectionChanged(eventArgs);
			}
		}
	}

	/// <summary>
	/// The getter returns -1 when nothing is selected or the item is not in Items. The setter
	/// indexes Items directly, so an index outside the list throws.
	/// </summary>
	public int SelectedIndex
	{
		get
		{
			return Items.IndexOf(SelectedItem);
		}
		set
		{
			SelectedItem = Items[value];
		}
	}

	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		// Changing the flag only stores it, with no refresh; the disabled colours appear on the
		// next draw.
		internal set
		{
			if (isEnabled != value)
			{
				isEnabled = value;
			}
		}
	}

	#endregion

	protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
	{
		Redraw();
	}

	private void Redraw()
	{
		ClearDrawingVisuals();
		DefaultTheme theme = Theme.Current;

		Pen borderPen;
		if (!IsEnabled)
		{
			borderPen = theme.DisabledControlBorderPen;
		}
		else
		{
			borderPen = new Pen()
			{
				Thickness = 0.5,
				Brush = new SSolidColorBrush(SKnownColor.Gray)
			};	
		}
		// Hover highlighting only applies while enabled. The arrow follows the same rule: gray
		// when hovered and enabled, gainsboro otherwise.
		SBrush backgroundColor = isMouseOver && isEnabled ? theme.HighlightBrush : theme.BackgroundBrush;
		Pen arrowPen = new Pen()
		{
			Thickness = 0.5,
			Brush = new SSolidColorBrush((isMouseOver && IsEnabled) ? SKnownColor.Gray : SKnownColor.Gainsboro)
		};

		double columnMargin = 4.0;			// Space between text and outer.
		double columnMarginY = 3.0;         // Space between text and outer in Y dimension.
		double arrowBoxSize = 14.0;         // Width and Height of the dropdown button
		double arrowWidth = 8;				// Width of the arrow
		double arrowHeight = 6;				// Height of the arrow

		(SVector offset, SSize size) = LayoutFunctions.CalculateOffsetAndSize(Margin, HorizontalAlignment, Width, Container.Width, VerticalAlignment, Height, Container.Height);
		var offsetX = offset.X;
		var offsetY = offset.Y;
		ActualLeft = offset.X;
		ActualTop = offset.Y;

		var w = size.Width;
		var h = size.Height;
		ActualWidth = size.Width;
		ActualHeight = size.Height;

		boundingBox = new SRect(offsetX, offsetY, size.Width, size.Height);

		// Create DrawingVisuals for border.
		var drawingVisual = new SDrawingVisualWrapper();
		IDrawingContext drawingContext = drawingVisual.RenderOpen();
		DrawingHelper.DrawRectangle(drawingContext, backgroundColor, borderPen, new SRect(offsetX, offsetY, w, h),
			theme.RectangleCornerRadiusX, theme.RectangleCornerRadiusY);

		//	Draw the open button.

		var areaX = offsetX + (w - arrowBoxSize) + arrowBoxSize / 2 - arrowWidth / 2 - 2;
		// The arrow sits inside the 14-wide box at the right edge. Its left edge is the box centre
		// minus half the arrow width minus 2, so for w = 100 at offset 0 it is 86 + 7 - 4 - 2 =
		// 87. Vertically it is centred on half the height.
		var areaY = offsetY + (h / 2) - arrowHeight / 2;

		DrawingHelper.DrawEquilateralTriangle(drawingContext, arrowPen.Brush, arrowPen, new SPoint(areaX, areaY), arrowWidth, arrowHeight);

		// Determine text color based on enabled state.
		string text = SelectedItem == null ? "" : SelectedItem.ToString();
		SBrush textForegroundColor = IsEnabled ? theme.ForegroundBrush : theme.DisabledControlForegroundBrush;

		// Draw the selection text.
		SimpleFormattedText formattedText = new SimpleFormattedText(text, theme.Culture, theme.DefaultGlyphTypeface, 11, w - (columnMargin + arrowBoxSize), SimpleTextTrimming.CharacterEllipsis, 1, false);
		SPoint textOrigin = new SPoint(offsetX + columnMargin, offsetY + columnMarginY);
		DrawingHelper.DrawText(drawingContext, formattedText, textForegroundColor, textOrigin);
		drawingContext.Close();

		AddDrawingVisual(drawingVisual);
	}

	protected virtual void OnSelectionChanged(SimpleSelectionChangedEventArgs e)
	{
		SelectionChanged?.Invoke(this, e);
	}
}
