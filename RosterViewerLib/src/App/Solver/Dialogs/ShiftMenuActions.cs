/*
 * Lets the user edit shift assignments in a roster grid by drag and drop and by context menus, and
 * draws each cell: shaded frozen slots, a coloured shift box and an outline for rule violations.
 * The methods read the schedule, days and geometry through the panel's header layout on every
 * call. IsOverResizeHandle runs while a drag is in progress. When the pointer enters a new cell
 * that passes IsShiftDroppable, it calls RemoveShift and then AddShift, and then repoints the
 * inherited drag state (HitItem, SourceRowIndex, SourceColumnIndex) at the moved assignment. Every
 * change goes through the rule set's columns, its DayAssignments, the data set's Penalty,
 * RebalanceRow and UpdateRange, and then the affected rows and columns are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConstraintsBrowser;
using CoverGrid;
using ShiftSolver;
using Optimization;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs
{
	/// <summary>
	/// Fills in the ActionQueue hooks for one ShiftSolverDayPanel: drag movement, cell contents,
	/// tooltips and context menus.
	/// </summary>
	internal class ShiftMenuActions : ActionQueue
	{
		/// <summary>
		/// The panel passed to the constructor and never replaced; every layout and solver lookup
		/// below starts from it.
		/// </summary>
		private ShiftSolverDayPanel Component;
		/// <summary>
		/// One brush per shift type, indexed by shift-type index and built from each type's Color
		/// string; the array length is fixed by the type count read in the constructor.
		/// </summary>
		private SBrush[] shiftBrushes;
		/// <summary>
		/// Fallback background for a shift box whose assignment has no Info entries or whose
		/// shift-type index falls outside shiftBrushes.
		/// </summary>
		private SBrush violationBrush;
		private ShiftSolverDayPanel RosterContent
		{
			get
			{
				return this.Component;
			}
		}
        /// <summary>
        /// Fetched again on every access instead of cached, so each read sees the panel's current
        /// header layout.
        /// </summary>
        private ShiftHeaderLayout RosterRep
        {
            get
            {
                return this.RosterContent.GetHeaderLayout();
            }
        }
        /// <summary>
        /// One grid row per rule set in the schedule.
        /// </summary>
        protected override int RowCount
        {
            get
            {
                return this.RosterRep.GetSchedule().RuleSets.Length;
            }
        }
        /// <summary>
        /// One grid column per day of the schedule.
        /// </summary>
        protected override int ColumnCount
        {
            get
            {
				return this.RosterRep.GetSchedule().GetDays().DayCount;
			}
        }
        private RosterDays NurseCollection
        {
            get
            {
                return this.RosterRep.GetSchedule().GetDays();
            }
        }

        /// <summary>
        /// Builds the brushes before Initialize(m) runs; a shift-type index at or past the count
        /// read here is drawn with violationBrush.
        /// </summary>
        internal ShiftMenuActions(ShiftSolverDayPanel m)
        {
            this.Component = m;
            RosterDays days = m.GetHeaderLayout().GetSchedule().GetDays();
            this.shiftBrushes = new SBrush[days.ShiftTypeCount];
            for (int i = 0; i < this.shiftBrushes.Length; i++)
            {
                SSolidColorBrush b = new SSolidColorBrush(MiscUtilities.ParseColorSafe(days.GetShiftType(i).Color));
                this.shiftBrushes[i] = b;
            }
            this.violationBrush = new SSolidColorBrush(SKnownColor.Orange);

            this.Initialize(m);
        }

        /// <summary>
        /// Called on each pointer move during a drag. It translates the dragged box, scrolls toward
        /// the leading edge, and moves the assignment live once the pointer is over a new cell that
        /// accepts the drop. It returns whether a scroll took place.
        /// </summary>
        protected override bool IsOverResizeHandle(SPoint point)
        {
			// Measured from the mouse-down point rather than the previous move, so the translate
			// transform below is the total offset since the drag began.
			double diffX = point.X - this.MouseDownPoint.X;
			double diffY = point.Y - this.MouseDownPoint.Y;
			
			SPoint newMouse = default(SPoint);
            double newMouseX = this.PressedItem.ReadLeft + diffX;
            double newMouseY = this.PressedItem.ReadTop + diffY;

			// The scroll probe is pushed ahead of the box in the direction of motion. For example,
			// with ReadLeft 100, diffX 20, MaxLabelWidth 60 and RowSpacing 4, a rightward move
			// probes X = 120 + 60 + 4 = 184. With no horizontal motion the probe uses the
			// pointer's X.
			if (point.X < this.LastMousePosition.X)
			{
                newMouse.X = newMouseX - this.RosterRep.RowSpacing;
			}
            else if (point.X > this.LastMousePosition.X)
            {
                newMouse.X = newMouseX + this.RosterRep.MaxLabelWidth + this.RosterRep.RowSpacing;
            }
            else
            {
                newMouse.X = point.X;
            }

            // Same rule on the vertical axis, with ColumnWidth as the box extent.
            if (point.Y < this.LastMousePosition.Y)
			{
                newMouse.Y = newMouseY - this.RosterRep.RowSpacing;
			}
            else if (point.Y > this.LastMousePosition.Y)
            {
                newMouse.Y = newMouseY + this.RosterRep.ColumnWidth + this.RosterRep.RowSpacing;
            }
            else
            {
                newMouse.Y = point.Y;
            }

			Delta2D scroll = this.ScrollTowardsPoint(newMouse, false);
			// True when the scroll moved on either axis; this value is what every exit path
			// returns.
			bool scrolling = scroll.X != 0 || scroll.Y != 0;
			this.DragVisual.Transform = GraphicsInterface.Current.CreateTranslateTransform(diffX, diffY);

            // The anchor (the drop-shadow visual) gets the same offset so it stays under the box.
            if (this.DragVisual.Anchor != null)
            {
			    this.DragVisual.Anchor.Transform = GraphicsInterface.Current.CreateTranslateTransform(diffX, diffY);
            }
			// With the pointer outside the visible area, only the scroll happens; no row is
			// highlighted and nothing moves.
			if (!this.IsPointVisible(point))
			{
				return scrolling;
			}

            // The column index comes from point.X and the row from point.Y. The highlight and
            // hovered column are set before the validity checks, so the feedback follows the
            // pointer even over cells that reject the drop.
            int newColIndex = this.RosterRep.GetRowIndexFromY(point.X);
            RowObject newRow = this.RosterRep.GetRowAtPosition(point.Y);
            this.HighlightRow(newRow);
            this.SetHoveredColumn(this.RosterRep.GetRowIndexFromY(point.X));
            if (newRow == null || newColIndex < 0)
                return scrolling;
            // Staying inside the source cell does nothing, so the remove/add cycle is not repeated
            // on every small movement.
            if (newRow.Index == this.SourceRowIndex && newColIndex == this.SourceColumnIndex)
                return scrolling;

            ShiftSolverEmployeeRow lr = (ShiftSolverEmployeeRow)newRow;
			RuleSet fNurseRoster = lr.Employee;
			// The source row is looked up by SourceRowIndex, which is updated after each
			// successful move, so a second move starts from the cell reached by the first.
			ShiftSolverEmployeeRow fr = this.RosterContent.SolverView.Rows[this.SourceRowIndex];
			RuleSet cNurseRoster = fr.Employee;
			Assignment cShift = (Assignment)this.HitItem.Content;
			int originalPosition = cShift.DayIndex;
            // The result is used below as an absolute slot in the target row: the first slot of
            // the moved shift.
            int daysToMove = SolverAdapter.ResolveTimeOffset(originalPosition, newColIndex, cShift.GetStartColumn(), cNurseRoster.GetDataSet().GetDays());
            if (!this.IsShiftDroppable(originalPosition, newColIndex, cNurseRoster, fNurseRoster, daysToMove))
            {
                return scrolling;
            }

			// The remove comes before the add, so the add's penalty change is evaluated with the
			// old slots already freed. The shift below relies on the drop check having passed.
			this.RemoveShift(cNurseRoster, cShift);
			// Builds the assignment for the target day from the original and the resolved start;
			// this is what AddShift stores in the target row.
			Assignment movedShift = RosterDays.GetNextShiftStart(cShift, newColIndex, fNurseRoster, daysToMove);
			this.AddShift(fNurseRoster, movedShift);

			// Same day index (only the row changed) refreshes one column; otherwise both the old
			// and the new day are refreshed.
			int[] columns = (originalPosition == newColIndex) ?
				new int[] { newColIndex } : new int[] { originalPosition, newColIndex };
			this.RefreshRows(columns);

            this.SourceRowIndex = newRow.Index;
            this.SourceColumnIndex = newColIndex;
            // The tiles are rebuilt, then HitItem is repointed at the visual for the moved
            // assignment in its new cell. Later moves and DeleteAssignment then act on it and not
            // on the removed cShift.
            this.RebuildTiles();

			SplitCell pair = base.FindItemVisual(newRow.Index, newColIndex, fNurseRoster.DayAssignments[newColIndex]);
			this.HitItem = pair;

			// fr and newRow are the same object when the move stayed within one row; then only one
			// row index is passed.
			int[] rows = (fr == newRow) ? new int[] { lr.Index } : new int[] { lr.Index, fr.Index };
			this.RefreshPresolvedSolutionConsistency(columns, rows, fNurseRoster);
			// The popup is closed and reopened so it shows the moved assignment at its new cell.
			this.HidePopup();
			this.ShowPopup(pair.Content, newColIndex, this.SourceRowIndex);
            return scrolling;
		}

		/// <summary>
		/// Tooltip text is "HH:mm - HH:mm", where the end is the start of the last slot plus
		/// SlotMinutes. For example, a last slot at 14:30 with a 30-minute break
		/// shows 15:00. An empty cell gives "".
		/// </summary>
		protected override string GetCellValue(int rowIndex, int columnIndex)
		{
			ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(rowIndex);
			Assignment shiftRoster = row.Employee.DayAssignments[columnIndex];

			if (shiftRoster != null)
			{
                int startSlot = shiftRoster.GetStartColumn();
                // The end slot is inclusive: a shift starting at slot 10 that spans 4 slots ends
                // at slot 13.
                int endSlot = shiftRoster.GetStartColumn() + shiftRoster.GetColumnCount() - 1;

                string startStr = this.RosterRep.SlotStarts[startSlot].ToString("HH:mm");
                string endStr = this.RosterRep.SlotStarts[endSlot].AddMinutes(this.RosterRep.GetSchedule().GetDays().SlotMinutes).ToString("HH:mm");
                return (startStr + " - " + endStr);
			}

			return "";
		}

        /// <summary>
        /// Delegates to GetColumnTop; shift boxes and violation outlines use the same value to
        /// place themselves for a day.
        /// </summary>
        protected override double GetRowOffset(int columnIndex)
        {
            return this.RosterRep.GetColumnTop(columnIndex);
        }

        /// <summary>
        /// Gives the same extent that CreateShiftBox uses for a row's boxes: from GetColumnLabelX
        /// down by MinColumnWidth.
        /// </summary>
        protected override (double, double) GetRowVerticalBounds(int rowIndex)
		{
			double top = this.RosterRep.GetColumnLabelX(rowIndex);
			double bottom = top + this.RosterRep.MinColumnWidth;
			return (top, bottom);
		}

        /// <summary>
        /// Draws the background layer of a cell, which is shading over frozen slots of the day. It
        /// returns null when nothing was drawn, so cells with no frozen slots get no visual.
        /// </summary>
        protected override CellVisual CreateRowVisual(RowObject rowObj, int columnIndex)
        {
            RowFlagSet flags = ((ShiftSolverEmployeeRow)rowObj).Employee.Flags;
            int rowIndex = rowObj.Index;
            bool drawn = false;
            CellVisual visual = new CellVisual(rowIndex, columnIndex, 1);
            IDrawingContext dc = visual.RenderOpen();
            double yOfRow = ((ITableLayout)this.RosterRep).GetColumnX(rowIndex);

            // A frozen day marks all of its slots in Frozen, a change to the shared flags and
            // not just the drawing. Shading, the selection summary and drop checks then all see
            // the whole day as locked.
            if (flags.FixedDays[columnIndex] != null)
            {
                if (flags.Frozen == null)
                {
                    flags.Frozen = new bool[this.NurseCollection.ColumnCount];
                }
                RosterDay frozenDay = this.NurseCollection.Days[columnIndex];
                int frozenEnd = frozenDay.FirstColumn + frozenDay.GetColumnCount();
                for (int slot = frozenDay.FirstColumn; slot < frozenEnd; slot++)
                {
                    flags.Frozen[slot] = true;
                }
            }

            // Walks the day's slots and finds maximal runs of frozen slots, then draws one
            // rectangle per run, scaled from slots to RowHeight.
            if (flags.Frozen != null)
            {
                int rangeStart = 0;
                bool inRange = false;
                RosterDay day = this.NurseCollection.Days[columnIndex];
                int dayEnd = day.FirstColumn + day.GetColumnCount();
                // Only slots from FirstColumn up to, but not including, FirstColumn +
                // GetColumnCount belong to this day.
                for (int slot = day.FirstColumn; slot < dayEnd; slot++)
                {
                    if (flags.Frozen[slot])
                    {
                        if (!inRange)
                        {
                            rangeStart = slot;
                            inRange = true;
                        }
                    }
                    else if (inRange)
                    {
                        // Declared as double so the division by the slot count below is not an
                        // integer division.
                        double fromOffset = rangeStart - day.FirstColumn;
                        double toOffset = slot - day.FirstColumn;
                        double columnX = this.RosterRep.GetRowTop(columnIndex);
                        // Example: a 48-slot day starting at slot 96, with RowHeight 96 and a
                        // frozen run over slots 100 to 111, gives fromOffset 4 and toOffset 16.
                        // The run then draws at x = columnX + 8 with width 32 - 8 = 24.
                        double x = columnX + fromOffset / day.GetColumnCount() * this.RosterRep.RowHeight;
                        double width = columnX + toOffset / day.GetColumnCount() * this.RosterRep.RowHeight - x;
                        // Skips zero-width runs; drawn tracks whether the visual is kept.
                        if (width > 0)
                        {
                            // One pixel shorter than ColumnWidth so neighbouring rows' shading
                            // does not touch.
                            SRect rect = new SRect(x, yOfRow, width, this.RosterRep.ColumnWidth - 1);
                            DrawingHelper.DrawRectangle(dc, Theme.Current.FrozenBrush, null, rect);
                            drawn = true;
                        }
                        inRange = false;
                    }
                }

                // A run that reaches the last slot of the day has no unfrozen slot to close it, so
                // it is closed here at dayEnd.
                if (inRange)
                {
                    double columnX = this.RosterRep.GetRowTop(columnIndex);
                    double fromOffset = rangeStart - day.FirstColumn;
                    double toOffset = dayEnd - day.FirstColumn;
                    double x = columnX + fromOffset / day.GetColumnCount() * this.RosterRep.RowHeight;
                    double width = columnX + toOffset / day.GetColumnCount() * this.RosterRep.RowHeight - x;
                    if (width > 0)
                    {
                        SRect rect = new SRect(x, yOfRow, width, this.RosterRep.ColumnWidth - 1);
                        DrawingHelper.DrawRectangle(dc, Theme.Current.FrozenBrush, null, rect);
                        drawn = true;
                    }
                }
            }

            // The context is closed before deciding; when nothing was drawn, the visual is
            // dropped.
            dc.Close();
            if (drawn)
            {
                return visual;
            }
            return null;
        }

		/// <summary>
		/// With panel Mode SearchScopeKind.One, the box shows the shift type's short label;
		/// otherwise it shows the start and end times.
		/// </summary>
		protected override SplitCell CreateDragVisual(object val, bool built, RowObject rowObj, bool dropping, bool draggable, int columnIndex, bool needsCopying)
		{
            if (this.RosterContent.Mode == SearchScopeKind.One)
            {
                return this.CreateShiftTypeBox((Assignment)val, built, (ShiftSolverEmployeeRow)rowObj, dropping, draggable, columnIndex);
            }
			return this.CreateShiftBox((Assignment)val, built, (ShiftSolverEmployeeRow)rowObj, dropping, draggable, columnIndex);
		}

        /// <summary>
        /// Draws a box in the column of the assignment's own DayIndex, MaxLabelWidth wide and
        /// MinColumnWidth tall, filled with the shift type's colour. It shows the start time above
        /// the end time, and when draggable it gets a shadow anchor.
        /// </summary>
        private SplitCell CreateShiftBox(Assignment shiftRoster, bool built, ShiftSolverEmployeeRow rowObj, bool dropping, bool draggable, int columnIndex)
        {
            int index = rowObj.Index;
            double point2 = this.RosterRep.GetColumnTop(shiftRoster.DayIndex);
            double yOfRow = this.RosterRep.GetColumnLabelX(index);
            double heightOfRow = this.RosterRep.MinColumnWidth;
            SplitCell shiftBox = new SplitCell(shiftRoster, built, index, shiftRoster.DayIndex, columnIndex);
            IDrawingContext dc = shiftBox.RenderOpen();
            double width = this.RosterRep.MaxLabelWidth;
            SRect rect = new SRect(point2, yOfRow, width, heightOfRow);

            shiftBox.Bounds = rect;
            // The type comes from Info only when it has entries; a missing or out-of-range index
            // paints the box with violationBrush.
            int shiftTypeIndex = shiftRoster.Info.Count > 0 ? shiftRoster.Info.ShiftTypeIndex : -1;
            SBrush backgroundBrush = shiftTypeIndex >= 0 && shiftTypeIndex < this.shiftBrushes.Length ?
                this.shiftBrushes[shiftTypeIndex] : this.violationBrush;
            DrawingHelper.DrawRectangle(dc, backgroundBrush, null, rect, this.RosterRep.CornerRadius);
            // The overlay covers the top band of the box, height / 2.8 (a 28-pixel box gives 10),
            // and is drawn only when built is false; GetCellItems passes built as true for fixed
            // days.
            rect.Height = rect.Height / 2.8;
            if (!built)
            {
                DrawingHelper.DrawRectangle(dc, Theme.Current.ShiftOverlayBrush, null, rect, this.RosterRep.CornerRadius);
            }

            // Same time arithmetic as GetCellValue: the start of the last slot plus SlotMinutes
            // gives the end.
            int startSlot = shiftRoster.GetStartColumn();
            int endSlot = shiftRoster.GetStartColumn() + shiftRoster.GetColumnCount() - 1;
            string startStr = this.RosterRep.SlotStarts[startSlot].ToString("HH:mm");
            string endStr = this.RosterRep.SlotStarts[endSlot].AddMinutes(this.RosterRep.GetSchedule().GetDays().SlotMinutes).ToString("HH:mm");

            SimpleFormattedText startText = new SimpleFormattedText(startStr, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11);
            double textWidth = startText.Width;
            double textHeight = startText.Height;
            double lineGap = 2;
            // Centres the two lines and the 2-pixel gap as one block. For example, a 40-pixel box
            // with 14-pixel text gives (40 - 30) / 2 = 5. Both lines share the left margin
            // computed from the start text's width.
            double topMargin = (heightOfRow - (textHeight + lineGap + textHeight)) / 2;
            double leftMargin = (width - textWidth) / 2;
            SPoint startPoint = new SPoint(point2 + leftMargin, yOfRow + topMargin);
            DrawingHelper.DrawText(dc, startText, SBrushes.Black, startPoint);

            SimpleFormattedText endText = new SimpleFormattedText(endStr, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11);
            SPoint endPoint = new SPoint(point2 + leftMargin, startPoint.Y + textHeight + lineGap);
            DrawingHelper.DrawText(dc, endText, SBrushes.Black, endPoint);

            dc.Close();

            // The anchor is a second visual: a black rectangle inset by one pixel on each side,
            // with a drop shadow. IsOverResizeHandle moves it together with the box.
            if (draggable)
            {
                CellVisual lv = new CellVisual(shiftBox.RowIndex, shiftBox.ColumnIndex, 2);
                IDrawingContext dc2 = lv.RenderOpen();

                SRect r2 = new SRect(point2 + 1, yOfRow + 1, width - 2, heightOfRow - 2);

                DrawingHelper.AddDropShadow(lv, SColors.Black, 4, 0.4);
                DrawingHelper.DrawRectangle(dc2, SBrushes.Black, null, r2, this.RosterRep.CornerRadius);

                dc2.Close();

                shiftBox.Anchor = lv;
            }

            return shiftBox;
        }

        /// <summary>
        /// Same geometry, background and overlay as CreateShiftBox, but the centred text is a short
        /// label for the shift type instead of times.
        /// </summary>
        private SplitCell CreateShiftTypeBox(Assignment shiftRoster, bool built, ShiftSolverEmployeeRow rowObj, bool dropping, bool draggable, int columnIndex)
        {
            int index = rowObj.Index;
            double point2 = this.RosterRep.GetColumnTop(shiftRoster.DayIndex);
            double yOfRow = this.RosterRep.GetColumnLabelX(index);
            double heightOfRow = this.RosterRep.MinColumnWidth;
            SplitCell shiftBox = new SplitCell(shiftRoster, built, index, shiftRoster.DayIndex, columnIndex);
            IDrawingContext dc = shiftBox.RenderOpen();
            double width = this.RosterRep.MaxLabelWidth;
            SRect rect = new SRect(point2, yOfRow, width, heightOfRow);

            shiftBox.Bounds = rect;
            int shiftTypeIndex = shiftRoster.Info.Count > 0 ? shiftRoster.Info.ShiftTypeIndex : -1;
            SBrush backgroundBrush = shiftTypeIndex >= 0 && shiftTypeIndex < this.shiftBrushes.Length ?
                this.shiftBrushes[shiftTypeIndex] : this.violationBrush;
            DrawingHelper.DrawRectangle(dc, backgroundBrush, null, rect, this.RosterRep.CornerRadius);
            rect.Height = rect.Height / 2.8;
            if (!built)
            {
                DrawingHelper.DrawRectangle(dc, Theme.Current.ShiftOverlayBrush, null, rect, this.RosterRep.CornerRadius);
            }

            // Range-checked against the shift-type count of the days collection, separately from
            // the brush lookup above.
            ShiftInfo shiftType = shiftTypeIndex >= 0 && shiftTypeIndex < this.NurseCollection.ShiftTypeCount ?
                this.NurseCollection.GetShiftType(shiftTypeIndex) : null;
            string label;
            // Missing type or empty name gives "-"; otherwise the first two characters, or the
            // only one for a one-character name.
            if (shiftType == null || string.IsNullOrEmpty(shiftType.Name))
            {
                label = "-";
            }
            else if (shiftType.Name.Length > 1)
            {
                label = shiftType.Name.Substring(0, 2);
            }
            else
            {
                label = shiftType.Name.Substring(0, 1);
            }

            SimpleFormattedText labelText = new SimpleFormattedText(label, Theme.Current.Culture, Theme.Current.DefaultGlyphTypeface, 11);
            double textWidth = labelText.Width;
            double textHeight = labelText.Height;
            // A single line centred vertically and horizontally in the box.
            double topMargin = (heightOfRow - textHeight) / 2;
            double leftMargin = (width - textWidth) / 2;
            SPoint labelPoint = new SPoint(point2 + leftMargin, yOfRow + topMargin);
            DrawingHelper.DrawText(dc, labelText, SBrushes.Black, labelPoint);

            dc.Close();

            if (draggable)
            {
                CellVisual lv = new CellVisual(shiftBox.RowIndex, shiftBox.ColumnIndex, 2);
                IDrawingContext dc2 = lv.RenderOpen();

                SRect r2 = new SRect(point2 + 1, yOfRow + 1, width - 2, heightOfRow - 2);

                DrawingHelper.AddDropShadow(lv, SColors.Black, 4, 0.4);
                DrawingHelper.DrawRectangle(dc2, SBrushes.Black, null, r2, this.RosterRep.CornerRadius);

                dc2.Close();

                shiftBox.Anchor = lv;
            }

            return shiftBox;
        }

        /// <summary>
        /// Runs ValidateSolution on the view's solver, then refreshes the solver view's content.
        /// </summary>
        internal override void ClearDragState()
        {
            SolverAdapter.ValidateSolution(this.RosterContent.SolverView.GetSolver());
            this.RosterContent.SolverView.RefreshContent();
        }

        /// <summary>
        /// Removes the assignment under HitItem from its row and refreshes that day and row.
        /// HitItem must be set on entry and is cleared at the end, so a second call needs a new
        /// hit.
        /// </summary>
        internal void DeleteAssignment()
        {
            Assignment shiftRoster = (Assignment)this.HitItem.Content;
            ShiftSolverEmployeeRow row = this.RosterContent.SolverView.Rows[this.HitItem.RowIndex];
            RuleSet roster = row.Employee;
            int column = shiftRoster.DayIndex;
            this.RemoveShift(roster, shiftRoster);
            this.OnTileRefresh(row.Index);
            int[] columns = new int[] { column };
            this.RefreshRows(columns);
            this.RefreshPresolvedSolutionConsistency(columns, new int[] { row.Index }, roster);
            this.HitItem = null;
        }

        /// <summary>
        /// Removes every assignment inside the table selection box and leaves fixed days untouched.
        /// It returns without changes when no box is visible, the box is not a TableSelectionBox,
        /// or it has no rows.
        /// </summary>
        internal void DeleteSelectedAssignments()
        {
            SelectionBoxManager manager = SelectionBoxManager.Current;
            if (!manager.IsVisible || manager.Box == null)
            {
                return;
            }
            TableSelectionBox box = manager.Box as TableSelectionBox;
            if (box == null || box.Rows == null || box.Rows.Count == 0)
            {
                return;
            }

            // The box bounds are read into locals right after the box is removed from the manager,
            // and all later steps use only these locals and box.Rows.
            manager.RemoveSelectionBox();
            int firstColumn = box.FirstColumn;
            int lastColumn = box.LastColumn;
            foreach (int rowIndex in box.Rows)
            {
                RuleSet roster = ((ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(rowIndex)).Employee;
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    if (roster.Flags.FixedDays[column] != null)
                    {
                        continue;
                    }
                    Assignment shiftRoster = roster.DayAssignments[column];
                    if (shiftRoster == null)
                    {
                        continue;
                    }
                    // The same steps as RemoveShift, but UpdateRange runs once per row over the
                    // whole column range instead of once per day.
                    foreach (ShiftRequirements requirement in shiftRoster.Shifts)
                    {
                        roster.ClearColumns(requirement.StartColumn, requirement.Length, shiftRoster.DayIndex);
                        roster.GetDataSet().Penalty += roster.GetDataSet().ApplyAssignment(requirement.Stretches, requirement.StartColumn, roster, shiftRoster.DayIndex, true);
                    }
                    roster.DayAssignments[column] = null;
                    SolverAdapter.RebalanceRow(roster, column);
                }
                roster.UpdateRange(firstColumn, lastColumn, true);
            }

            this.RebuildTiles();
            // One entry per selected column: columns 3 to 5 give {3, 4, 5}.
            int[] columns = new int[lastColumn - firstColumn + 1];
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = firstColumn + i;
            }
            this.RefreshRows(columns);
            // The rule set of the first selected row is the one shown in the data panel
            // afterwards.
            RuleSet firstRoster = ((ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(box.Rows[0])).Employee;
            this.RefreshPresolvedSolutionConsistency(columns, box.Rows.ToArray(), firstRoster);
        }

        /// <summary>
        /// For each selected row and column, passes the current assignment (which may be null) to
        /// AssignEmployee, then refreshes the row's tile. Fixed days are not skipped, and the box
        /// is removed first.
        /// </summary>
        internal override void ResetVisualState()
        {
            SelectionBoxManager manager = SelectionBoxManager.Current;
            if (!manager.IsVisible || manager.Box == null)
            {
                return;
            }
            TableSelectionBox box = manager.Box as TableSelectionBox;
            if (box == null || box.Rows == null || box.Rows.Count == 0)
            {
                return;
            }

            manager.RemoveSelectionBox();
            int firstColumn = box.FirstColumn;
            int lastColumn = box.LastColumn;
            foreach (int rowIndex in box.Rows)
            {
                ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(rowIndex);
                RuleSet roster = row.Employee;
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    SolverAdapter.AssignEmployee(roster, roster.DayAssignments[column], column);
                }
                this.OnTileRefresh(row.Index);
            }
        }

        /// <summary>
        /// Same loop as ResetVisualState, but with UnassignEmployee.
        /// </summary>
        internal override void RedrawVisuals()
        {
            SelectionBoxManager manager = SelectionBoxManager.Current;
            if (!manager.IsVisible || manager.Box == null)
            {
                return;
            }
            TableSelectionBox box = manager.Box as TableSelectionBox;
            if (box == null || box.Rows == null || box.Rows.Count == 0)
            {
                return;
            }

            manager.RemoveSelectionBox();
            int firstColumn = box.FirstColumn;
            int lastColumn = box.LastColumn;
            foreach (int rowIndex in box.Rows)
            {
                ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(rowIndex);
                RuleSet roster = row.Employee;
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    SolverAdapter.UnassignEmployee(roster, roster.DayAssignments[column], column);
                }
                this.OnTileRefresh(row.Index);
            }
        }

        /// <summary>
        /// Counts the selected cells for the full context menu. A fixed day counts only as frozen.
        /// Any other cell counts once as frozen or unfrozen, and also as assigned when it holds an
        /// assignment. No usable selection gives three zeros.
        /// </summary>
        private Spacing GetSelectionSummary()
        {
            SelectionBoxManager manager = SelectionBoxManager.Current;
            TableSelectionBox box = null;
            if (manager.IsVisible && manager.Box != null)
            {
                box = manager.Box as TableSelectionBox;
            }
            if (box == null || box.Rows == null || box.Rows.Count == 0)
            {
                return new Spacing(0, 0, 0);
            }

            int firstColumn = box.FirstColumn;
            int lastColumn = box.LastColumn;
            int assignedCount = 0;
            int unfrozenCount = 0;
            int frozenCount = 0;
            foreach (int rowIndex in box.Rows)
            {
                RuleSet roster = ((ShiftSolverEmployeeRow)((ITableLayout)this.RosterRep).GetRowByIndex(rowIndex)).Employee;
                for (int column = firstColumn; column <= lastColumn; column++)
                {
                    if (roster.Flags.FixedDays[column] != null)
                    {
                        frozenCount++;
                        continue;
                    }
                    if (roster.DayAssignments[column] != null)
                    {
                        assignedCount++;
                    }
                    // A day counts as frozen only if one of its frozen slots is also unassigned in
                    // ColumnActivities; frozen slots that a shift covers do not count.
                    bool hasFrozenSlot = false;
                    if (roster.Flags.Frozen != null)
                    {
                        RosterDay day = roster.GetDataSet().GetDays().Days[column];
                        int dayEnd = day.FirstColumn + day.GetColumnCount();
                        for (int slot = day.FirstColumn; slot < dayEnd; slot++)
                        {
                            if (roster.Flags.Frozen[slot] && roster.ColumnActivities[slot] == roster.GetDataSet().UnassignedIndex)
                            {
                                hasFrozenSlot = true;
                                break;
                            }
                        }
                    }
                    if (hasFrozenSlot)
                    {
                        // Example: 2 rows by 3 columns, one fixed day and no Frozen array give
                        // frozen 1 and unfrozen 5, plus one assigned for each assignment on the
                        // five other days.
                        frozenCount++;
                    }
                    else
                    {
                        unfrozenCount++;
                    }
                }
            }
            return new Spacing(assignedCount, unfrozenCount, frozenCount);
        }

        /// <summary>
        /// A day holds at most one assignment, so each cell yields zero or one box. Boxes on fixed
        /// days are drawn as built and can never be dragged; the others can be dragged only while
        /// AllowColumnDrag is set.
        /// </summary>
        protected override List<SplitCell> GetCellItems(RowObject rowObj, int columnIndex)
        {
            ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)rowObj;
            RuleSet roster = row.Employee;
            List<SplitCell> items = new List<SplitCell>(1);
            Assignment shiftRoster = roster.DayAssignments[columnIndex];
            if (shiftRoster != null)
            {
                bool frozen = roster.Flags.FixedDays[columnIndex] != null;
                bool draggable = !frozen && this.AllowColumnDrag;
                SplitCell item = this.CreateDragVisual(shiftRoster, frozen, row, true, draggable, 2, false);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Yields one violation outline when any of the cell's shifts fails validation, otherwise
        /// an empty list.
        /// </summary>
        protected override List<LabeledCell> GetCellLabels(RowObject rowObj, int columnIndex)
        {
            ShiftSolverEmployeeRow row = (ShiftSolverEmployeeRow)rowObj;
            RuleSet roster = row.Employee;
            List<LabeledCell> labels = new List<LabeledCell>();
            Assignment shiftRoster = roster.DayAssignments[columnIndex];
            if (shiftRoster != null)
            {
                LabeledCell label = this.CreateViolationLabel(shiftRoster, row);
                if (label != null)
                {
                    labels.Add(label);
                }
            }
            return labels;
        }

        /// <summary>
        /// Redraws the employee table canvas, makes the solver the window's active view, refreshes
        /// the main panel and shows the given rule set in the data panel.
        /// </summary>
        private void RefreshPresolvedSolutionConsistency(int[] columns, int[] rows, RuleSet roster)
        {
            this.RosterContent.EmployeeTable.Body.RedrawCanvas();
            this.RosterContent.SolverView.Window.SetActiveView(this.RosterContent.SolverView.GetSolver());
            this.RosterContent.SolverView.Window.MainPanel.Refresh();
            this.RosterContent.SolverView.DataPanel.ShowItem(roster, true);
        }

        /// <summary>
        /// Asks RowProvider.ValidateShift about each shift in the assignment and joins the
        /// violation titles with no separator. Returns null when none fail.
        /// </summary>
        private LabeledCell CreateViolationLabel(Assignment shiftRoster, ShiftSolverEmployeeRow row)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < shiftRoster.Shifts.Count; i++)
            {
                Header violation = RowProvider.ValidateShift(shiftRoster, row.Employee, i);
                if (violation != null)
                {
                    text.Append(violation.Title);
                }
            }
            if (text.Length == 0)
            {
                return null;
            }

            int rowIndex = row.Index;
            LabeledCell label = new LabeledCell(text.ToString(), row.Index, shiftRoster.DayIndex, 2);
            IDrawingContext dc = label.RenderOpen();
            double marginX = 3;
            double marginY = 3;
            double x = this.RosterRep.GetColumnTop(shiftRoster.DayIndex);
            double y = this.RosterRep.GetColumnLabelX(rowIndex);
            double height = this.RosterRep.MinColumnWidth;
            double width = this.RosterRep.MaxLabelWidth;
            // The outline is only stroked (no fill), with a 3-pixel margin around the box on every
            // side and a height one pixel less.
            SRect rect = new SRect(x - marginX, y - marginY, width + marginX + marginX, height + marginY + marginY - 1);
            DrawingHelper.DrawRectangle(dc, (SBrush)null, Theme.Current.ViolationHighlightPenShiftsView, rect, this.RosterRep.CornerRadius);
            dc.Close();
            return label;
        }

        /// <summary>
        /// Undoes one assignment. For each requirement it clears its slots and adds the
        /// ApplyAssignment result to Penalty. It then empties the day, rebalances the row and
        /// updates that single day.
        /// </summary>
        private void RemoveShift(RuleSet roster, Assignment shiftRoster)
        {
            RosterDataSet dataSet = roster.GetDataSet();
            foreach (ShiftRequirements requirement in shiftRoster.Shifts)
            {
                roster.ClearColumns(requirement.StartColumn, requirement.Length, shiftRoster.DayIndex);
                dataSet.Penalty += dataSet.ApplyAssignment(requirement.Stretches, requirement.StartColumn, roster, shiftRoster.DayIndex, true);
            }
            roster.DayAssignments[shiftRoster.DayIndex] = null;
            SolverAdapter.RebalanceRow(roster, shiftRoster.DayIndex);
            roster.UpdateRange(shiftRoster.DayIndex, shiftRoster.DayIndex, true);
        }

        /// <summary>
        /// Mirror of RemoveShift using SetColumns. It does not check that the day or slots are
        /// free; IsShiftDroppable is what ensures that before IsOverResizeHandle calls it.
        /// </summary>
        private void AddShift(RuleSet roster, Assignment shiftRoster)
        {
            RosterDataSet dataSet = roster.GetDataSet();
            foreach (ShiftRequirements requirement in shiftRoster.Shifts)
            {
                roster.SetColumns(requirement.Stretches, requirement.StartColumn, shiftRoster.DayIndex);
                dataSet.Penalty += dataSet.ApplyAssignment(requirement.Stretches, requirement.StartColumn, roster, shiftRoster.DayIndex, true);
            }
            roster.DayAssignments[shiftRoster.DayIndex] = shiftRoster;
            SolverAdapter.RebalanceRow(roster, shiftRoster.DayIndex);
            roster.UpdateRange(shiftRoster.DayIndex, shiftRoster.DayIndex, true);
        }

        #region IDropTargetListener Members

        /// <summary>
        /// Decides whether the assignment on fromColumn in fromRoster can start at slot daysToMove
        /// on day index of toRoster. fromRoster must hold an assignment on fromColumn, since it is
        /// read below without a null check.
        /// </summary>
        private bool IsShiftDroppable(int fromColumn, int index, RuleSet fromRoster, RuleSet toRoster, int daysToMove)
        {
            RosterDays days = toRoster.Flags.Days;

            if (daysToMove < 0)
            {
                return false;
            }
            // The target day must be empty and not fixed.
            if (toRoster.DayAssignments[index] != null)
            {
                return false;
            }
            if (toRoster.Flags.FixedDays[index] != null)
            {
                return false;
            }

			Assignment originalShift = fromRoster.DayAssignments[fromColumn];
            int originalDuration = originalShift.GetColumnCount();
            int originalStart = originalShift.GetStartColumn();

            // The shift must end inside the schedule. For example, with ColumnCount 336, a start of
            // 330 and a duration of 8 gives 338, which is rejected.
            if (daysToMove + originalDuration > days.ColumnCount)
                return false;

            RosterDay targetDay = days.Days[index];
            // The shift must also end by the target day's EndColumn: with EndColumn 96, a start of
            // 90 and 6 slots ends exactly at 96 and passes, while 8 slots gives 98 and is
            // rejected.
            if (daysToMove + originalDuration > targetDay.EndColumn)
                return false;

			if (toRoster.Flags.Frozen != null)
			{
                foreach (ShiftRequirements requirement in originalShift.Shifts)
                {
                    // Each requirement keeps its offset from the shift start. For example, a
                    // requirement at slot 20 of a shift starting at 16, moved to start at 40, is
                    // checked from slot 44.
                    int nStartDay = requirement.StartColumn - originalShift.GetStartColumn() + daysToMove;

                    for (int i = 0; i < requirement.Length; i++)
					{
						if (toRoster.Flags.Frozen[nStartDay + i])
						{
							return false;
						}
					}
				}
			}

			// Every slot of the new span must be unassigned. The original shift is still in place
			// during this check, so when the target row is the source row, its own slots do not
			// block a move that overlaps them.
			for (int i = 0; i < originalDuration; i++)
			{
				int index2 = daysToMove + i;
				if (toRoster.ColumnActivities[index2] != toRoster.GetDataSet().UnassignedIndex)
				{
					if (toRoster != fromRoster || index2 < originalStart || index2 >= originalStart + originalDuration)
					{
						return false;
					}
				}
			}

            return true;
        }

        #endregion

        /// <summary>
        /// The full menu is driven by the selection summary; the basic menu depends only on whether
        /// the click hit an item.
        /// </summary>
        protected override void ShowContextMenu(bool onItem, int columnIndex, RowObject rowObj, bool full)
        {
            if (full)
            {
                this.ShowFullContextMenu(onItem, columnIndex, rowObj);
                return;
            }
            this.ShowBasicContextMenu(onItem, columnIndex, rowObj);
        }

        /// <summary>
        /// The three summary counts decide which entries appear: Offset adds the remove entry (and
        /// receives the count), Size adds freeze and Gap adds unfreeze. A separator follows the
        /// freeze group only when that group is non-empty, and the clear entry is always last.
        /// </summary>
        protected void ShowFullContextMenu(bool onItem, int columnIndex, RowObject rowObj)
        {
            Spacing summary = this.GetSelectionSummary();
            SimpleContextMenu menu = new SimpleContextMenu(this);
            if (summary.Offset > 0)
            {
                menu.Items.Add(new RemoveShiftsMenuItem(this, summary.Offset));
                menu.Items.Add(new SimpleMenuSeparator());
            }
            if (summary.Size > 0)
            {
                menu.Items.Add(new FreezeMenuItem(this));
            }
            if (summary.Gap > 0)
            {
                menu.Items.Add(new UnfreezeMenuItem(this));
            }
            if (summary.Size > 0 || summary.Gap > 0)
            {
                menu.Items.Add(new SimpleMenuSeparator());
            }
            menu.Items.Add(new ClearRosterMenuItem(this));
            menu.Open();
        }

        /// <summary>
        /// Over an item, the menu offers removing that shift; anywhere else it offers clearing the
        /// roster.
        /// </summary>
        protected void ShowBasicContextMenu(bool onItem, int columnIndex, RowObject rowObj)
        {
            SimpleContextMenu menu = new SimpleContextMenu(this);
            if (onItem)
            {
                menu.Items.Add(new RemoveShiftMenuItem(this));
            }
            else
            {
                menu.Items.Add(new ClearRosterMenuItem(this));
            }
            menu.Open();
        }
    }
}
