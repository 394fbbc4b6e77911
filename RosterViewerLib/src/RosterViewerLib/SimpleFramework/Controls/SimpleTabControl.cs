using Optimization;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace RosterViewerLib.SimpleFramework.Controls
{
    /// <summary>
    /// A tab control that can contain one <see cref="SimpleTabItem"/> at a time.
    /// </summary>
    internal class SimpleTabControl : SimpleFrameworkElement
    {
        SimpleTabItem child;
        SimpleTabItem lastMouseOverTab;

        /// <summary>
        /// The selected <see cref="SimpleTabItem"/> of this <see cref="SimpleTabControl"/>.
        /// </summary>
        internal SimpleTabItem SelectedItem
        {
            get
            {
                return child;
            }
            set
            {
                if (child != value)
                {
                    // Keep the previous tab so the newly selected item's Selected event can report
                    // it as OldItem.
                    SimpleTabItem oldTab = child;
                    if (child != null)
                    {
                        // Only the selected item is a child, so the old content is detached before
                        // the new one is attached.
                        RemoveChild(child);
                    }

                    child = value;
                    if (child != null)
                    {
                        AddChild(child);
                    }

                    if (child != null) // To ensure order of calls (first button.Redraw, then tab's SelectionChanged)
                    {
                        // This raises only the item's Selected event. The control-level
                        // SelectionChanged is raised by OnMouseDown, so setting SelectedItem in
                        // code does not fire it.
                        child.OnSelected(new SimpleSelectionChangedEventArgs(){OldItem = oldTab, NewItem = child});
                    }
                }
            }
        }

        /// <summary>
        /// Draws this tab control.
        /// </summary>
        /// <param name="oldOrigin"></param>
        /// <param name="oldContainerSize"></param>
        /// <param name="newOrigin"></param>
        /// <param name="newContainerSize"></param>
        protected override void OnDraw(SPoint oldOrigin, SSize oldContainerSize, SPoint newOrigin, SSize newContainerSize)
        {
            DrawTabControl();
        }

        #region TabHandling
        List<SimpleTabItem> tabs = new List<SimpleTabItem>();

        /// <summary>
        /// Adds a <see cref="SimpleTabItem"/> to this tab control.
        /// </summary>
        /// <param name="item"></param>
        internal void AddTab(SimpleTabItem item)
        {
            // The first tab added becomes selected, before it appears in the tabs list. A
            // duplicate add therefore still runs this check first.
            if (SelectedItem == null)
            {
                SelectedItem = item;
            }

            if (!tabs.Contains(item))
            {
                tabs.Add(item);
            }
            else
            {
                Console.WriteLine("Warning: Tabs already contains TabItem.");
            }

        }

        /// <summary>
        /// Removes a <see cref="SimpleTabItem"/> from this tab control.
        /// </summary>
        /// <param name="item"></param>
        internal void RemoveTab(SimpleTabItem item)
        {
            // The index is taken before removal, so the fallback below can pick the tab that sat
            // just before the removed one.
            int index = tabs.IndexOf(item);
            if (index >= 0)
            {
                tabs.RemoveAt(index);
            }
            else
            {
                Console.WriteLine("Warning: Tab to be removed is not in Tabs list.");
            }

            // When the removed tab was first (index 0), the tab that followed it is selected. When
            // it was not found (-1), newIdx is negative and the selection is cleared. For example,
            // removing tab 2 of [a,b,c] selects b.
            int newIdx = index == 0 ? 0 : index - 1;

            // Find another tab that will selected, if current tab is selected and is removed.
            if (SelectedItem == item)
            {
                if (newIdx >= 0 && newIdx < tabs.Count)
                {
                    SelectedItem = tabs[newIdx];
                }
                else
                {
                    SelectedItem = null;
                }
            }
        }
        #endregion

        #region Mouse Handling
        protected override void OnMouseLeave(object sender, SimpleMouseEventArgs e)
        {
            DeHighlightTab();
        }

        /// <summary>
        /// Handles switching between tabs when the user clicks a tab header.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnMouseDown(object sender, SimpleMouseButtonEventArgs e)
        {
            SPoint position = e.GetPosition((SimpleFrameworkElement)sender);

            SimpleTabItem tabAtPos = GetTabAtPos(position);
            if (tabAtPos != null)
            {
                if (SelectedItem != tabAtPos)
                {
                    // The old tab is captured before the setter runs, because the setter replaces
                    // child.
                    SimpleTabItem oldTab = SelectedItem;
                    SelectedItem = tabAtPos;
                    // Redraw happens before SelectionChanged, so handlers see the new header
                    // layout and content.
                    DrawTabControl();
                    OnSelectionChanged(new SimpleSelectionChangedEventArgs() { OldItem = oldTab, NewItem = SelectedItem });
                }
            }
        }

        internal event EventHandler<SimpleSelectionChangedEventArgs> SelectionChanged;

        protected virtual void OnSelectionChanged(SimpleSelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handles setting the appropriate tab header highlight, when the user moves the mouse 
        /// over the tabs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnMouseMove(object sender, SimpleMouseEventArgs e)
        {
            SPoint position = e.GetPosition((SimpleFrameworkElement)sender);

            SimpleTabItem tabAtPos = GetTabAtPos(position);
            if (tabAtPos != null)
            {
                HighlightTab(tabAtPos);
            }
            else
            {
                DeHighlightTab();
            }
        }

        /// <summary>
        /// Gets the tab header at the given position, or null if no header is at the position.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        SimpleTabItem GetTabAtPos(SPoint pt)
        {
            // Clicks at or below the top of the content area are never treated as header hits. The
            // HeaderRect values are only valid after DrawTabControl has run.
            if (pt.Y <= tabContentYpos)
            {
                for (int i = 0; i < tabs.Count; i++)
                {
                    SimpleTabItem tabItem = tabs[i];
                    SRect headerBounds = tabItem.HeaderRect;

                    if (headerBounds.Contains(pt))
                    {
                        return tabItem;
                    }
                }
            }

            return null;
        }

        #endregion

        #region Drawing
        // Layout Constants
        double BorderThickness = 2;
        double tabHeight = 20;       // height of tab header
        double maxTextLength = 200;  // Max length of tab header (if text is longer it is trimmed)
        double textXpadding = 8;     // left and right space between text and tab header horizontal frame
        double tabXSpacing = 2;      // Horizontal Spacing between tabs
        double tabYSpacing = 4;      // Vertical spacing between tabs, if tabs are on multiple lines
        double selectedTabExtraHeight = 2; // how much higher the currently selected tab appears (compared to not-selected ones)
        bool RoundedTabs = true;
        SCornerRadius RoundedTabsCornerRadius = new SCornerRadius(2);

        /// <summary>
        /// Draws the <see cref="SimpleTabControl"/> and its tab headers.
        /// </summary>
        internal void DrawTabControl()
        {
            SSize containerSize = this.Container.Size;

            ClearDrawingVisuals();

            SDrawingVisualWrapper visual = new SDrawingVisualWrapper();
            IDrawingContext drawingContext = visual.RenderOpen();

            // Start in top left corner
            var controlXpos = 0.0;
            var controlYpos = 0.0;

            // Draw tab control background
            drawingContext.DrawRectangle(Theme.Current.TabControlBackgroundBrush, null, new SRect(controlXpos, controlYpos, containerSize.Width, containerSize.Height));

            // Draw tabs
            int headerRow = 0;
            var xPos_T = controlXpos;
            var yPos_T = controlYpos + tabYSpacing;
            for (int i = 0; i < tabs.Count; i++)
            {
                SimpleTabItem tab = tabs[i];

                SimpleFormattedText labelText = CreateLabelText(tab);
                // Header width is the trimmed text width plus padding on both sides. For example,
                // 60 px of text gives 76 px, or 78 px when the tab is selected.
                double w = labelText.Width + textXpadding + textXpadding;
                double h = tabHeight;

                SBrush tabBackground = Theme.Current.TabBackgroundBrush;
                Pen tabBorder = Theme.Current.TabBorderPen;
                double heightIncrease = 0;

                // Check whether this tab should be drawn as selected
                bool isSelected = (tab == SelectedItem);
                if (isSelected)
                {
                    // Make selected tab larger
                    w += selectedTabExtraHeight;
                    h += selectedTabExtraHeight;
                    tabBackground = Theme.Current.TabSelectedBackgroundBrush;
                    tabBorder = Theme.Current.TabSelectedBorderPen;
                    // A negative offset raises the selected tab by the extra height, so its bottom
                    // edge lines up with the unselected tabs.
                    heightIncrease = -selectedTabExtraHeight;
                }

                // A tab moves to a new row only if the row already holds a tab. A tab wider than
                // the container stays on its own row and overflows instead of looping forever.
                if (xPos_T > 0 && (xPos_T + w > containerSize.Width))
                {
                    // create new tab header row, if tab item does not fit in current line
                    xPos_T = controlXpos;
                    // The row step uses tabHeight without the selected tab's extra height, so
                    // every row has the same pitch.
                    yPos_T += (tabHeight + tabYSpacing);
                    headerRow++;
                }

                SRect headerRect = new SRect(xPos_T, yPos_T + heightIncrease, w, h);
                // HeaderRect and HeaderRow are recomputed on every draw, and hit-testing and the
                // hover overlay read them.
                tab.HeaderRect = headerRect;
                tab.HeaderRow = headerRow;
                DrawTab(drawingContext, tab, tabBackground, tabBorder, labelText, Theme.Current.TabForegroundBrush, isSelected);
                xPos_T += w + tabXSpacing;
            }

            // store vertical position of content section (where the selected tab's content will be drawn)
            this.tabContentYpos = yPos_T + tabHeight;

            // Draw tab content area around selected tab's content (the drawn tab rectangle is drawn over/behind this)
            SBrush backgroundFill = Theme.Current.TabControlBackgroundBrush;
            var actualWidth = containerSize.Width;
            // The height is clamped to 0 so a container shorter than the header rows yields no
            // negative sizes.
            var actualHeight = Math.Max(0, containerSize.Height - this.tabContentYpos);

            // Left
            drawingContext.DrawRectangle(
                backgroundFill,
                null,
                new SRect(controlXpos, this.tabContentYpos, this.BorderThickness, actualHeight));

            // Top
            drawingContext.DrawRectangle(
                backgroundFill,
                null,
                new SRect(controlXpos, this.tabContentYpos, actualWidth, this.BorderThickness));

            // Right
            drawingContext.DrawRectangle(
                backgroundFill,
                null,
                new SRect(controlXpos + actualWidth - this.BorderThickness, this.tabContentYpos, this.BorderThickness, actualHeight));

            // Bottom
            drawingContext.DrawRectangle(
                backgroundFill,
                null,
                new SRect(controlXpos, this.tabContentYpos + actualHeight - this.BorderThickness, actualWidth, this.BorderThickness));

            // Close visual
            drawingContext.Close();
            // The frame visual is added after ClearDrawingVisuals, which also drops any existing
            // hover overlay visual. The highlight field keeps the old reference until the next
            // hover recreates it.
            AddDrawingVisual(visual, 0);

            // Draw selected tab's content
            if (SelectedItem != null)
            {
                // Content sits inside the border on all sides. For example, a 300×200 container
                // with tabContentYpos 24 gives 296×172.
                SSize containedControlSize = new SSize(Math.Max(0, containerSize.Width - 2 * this.BorderThickness), Math.Max(0, containerSize.Height - 2 * this.BorderThickness - this.tabContentYpos));
                // Content is positioned in container coordinates, so the container's location is
                // added to the local offsets.
                SPoint containedControlPos = new SPoint(Container.Location.X + controlXpos + this.BorderThickness, Container.Location.Y + this.tabContentYpos + this.BorderThickness);
                this.SelectedItem.Redraw(containedControlPos, containedControlSize);
            }
        }

        private void DrawTab(IDrawingContext drawingContext, SimpleTabItem tab, SBrush background, Pen outlinePen, SimpleFormattedText labelText, SBrush foreground, bool isSelected)
        {
            // Draw tab background
            SRect headerRect = tab.HeaderRect;
            double textHeight = labelText.Height;
            
            if (!RoundedTabs)
            {
                // A selected tab gets no full outline here. Its open-bottom outline is drawn below
                // instead, so it merges with the content area.
                drawingContext.DrawRectangle(background, isSelected ? null : outlinePen, headerRect);
            }
            else
            {
                drawingContext.DrawRoundedRectangle(background, isSelected ? null : outlinePen, headerRect, RoundedTabsCornerRadius, true);
            }

            if(isSelected)
            {
                if (!RoundedTabs)
                {
                    // Draw tab outline without outline where tab is connected to content underneath
                    drawingContext.DrawLine(outlinePen, headerRect.TopLeft, headerRect.TopRight);
                    drawingContext.DrawLine(outlinePen, headerRect.TopRight, headerRect.BottomRight);
                    drawingContext.DrawLine(outlinePen, headerRect.TopLeft, headerRect.BottomLeft);
                }
                else
                {
                    // The final argument differs from the fill call, which presumably leaves out
                    // the bottom edge of the rounded outline.
                    drawingContext.DrawRoundedRectangle(null, outlinePen, headerRect, RoundedTabsCornerRadius, false);
                }
            }

            // Draw tab text label, centered if it is larger than the tab label's default height
            double yTextOffset = Math.Max(0, (headerRect.Height - textHeight) / 2);
            drawingContext.DrawText(labelText, foreground, new SPoint(headerRect.X + textXpadding, headerRect.Y + yTextOffset));
        }

        private SimpleFormattedText CreateLabelText(SimpleTabItem tab)
        {
            // Headers are limited to a single line of at most maxTextLength pixels, trimmed with a
            // character ellipsis. Hit-testing and layout both depend on this width.
            return new SimpleFormattedText(tab.Header, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11, maxTextLength, SimpleTextTrimming.CharacterEllipsis, 1, false);
        }
        #endregion

        #region TabHighlighting

        SDrawingVisualWrapper tabHighlightOverlay = null;

        /// <summary>
        /// Vertical position of area of the tab control occupied by the tab header(s).
        /// </summary>
        double tabContentYpos;

        /// <summary>
        /// Draw tab header highlight for tab, if that tab is not currently selected or the tab was not already 
        /// the last hover background.
        /// </summary>
        /// <param name="tab"></param>
        internal void HighlightTab(SimpleTabItem tab)
        {
            // The selected tab never gets a hover overlay, so its own look stays visible.
            if (tab == SelectedItem)
            {
                return;
            }
            // Hovering again over the same tab skips rebuilding the overlay on every mouse move.
            if (tab == lastMouseOverTab)
            {
                return;
            }

            CreateTabHighlightOverlay(tab);
            tabHighlightOverlay.Opacity = 1.0;
            lastMouseOverTab = tab;
        }

        /// <summary>
        /// If this <see cref="SimpleTabControl"/> contains an overlay for the highlight of the tab 
        /// the mouse is currently over, then remove the overlay.
        /// </summary>
        internal void DeHighlightTab()
        {
            if (lastMouseOverTab == null) { return; }

            // The overlay is hidden by setting its opacity instead of removing it, and
            // CreateTabHighlightOverlay later replaces it.
            if ((tabHighlightOverlay != null) && (tabHighlightOverlay.Opacity > 0))
            {
                tabHighlightOverlay.Opacity = 0.0;
            }

            lastMouseOverTab = null;
        }

        /// <summary>
        /// Creates an overlay with hover color for the tab given, and removes an existing overlay for another tab,
        /// if there is one.
        /// </summary>
        /// <param name="tab"></param>
        internal void CreateTabHighlightOverlay(SimpleTabItem tab)
        {
            // The new overlay inherits the previous overlay's opacity. HighlightTab then sets it
            // to 1 only after creation.
            double oldOpacity = 0.0;
            if (tabHighlightOverlay != null)
            {
                oldOpacity = tabHighlightOverlay.Opacity;
                RemoveDrawingVisual(tabHighlightOverlay, 0);
            }

            tabHighlightOverlay = new SDrawingVisualWrapper();
            IDrawingContext drawingContext = tabHighlightOverlay.RenderOpen();
            SimpleFormattedText labelText = CreateLabelText(tab);

            // The overlay redraws the whole header over the existing one, using the rect stored at
            // the last DrawTabControl.
            DrawTab(drawingContext, tab, Theme.Current.TabHoverBrush, Theme.Current.TabBorderPen, labelText, Theme.Current.TabHoverForegroundBrush, (SelectedItem == tab));

            tabHighlightOverlay.Opacity = oldOpacity;
            drawingContext.Close();
            AddDrawingVisual(tabHighlightOverlay, 0);
        }
        #endregion
    }
}
