/*
 * Small visual and layout records for the grid's tiles. CellVisual places a TileVisual at a row,
 * column and layer. ClickableCell adds content and bounds, SplitCell adds a collapsed flag, an
 * anchor and segments, and LabeledCell adds a label. In Scheduler, each shift box is a SplitCell
 * with its ShiftType as content, the frozen flag as IsCollapsed, layer 2 and Bounds set to the
 * drawn rectangle. A violated day gets a layer-2 LabeledCell with the day's note, and a frozen day
 * gets a layer-1 CellVisual.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using SimpleFramework = RosterViewerLib.SimpleFramework;
using System.Xml.Serialization;
using App.Solver.Dialogs;
using CoverGrid;
using Optimization;



namespace Optimization
{
	class TilePair
	{
		internal TileVisual First, Second;

		internal TilePair(TileVisual first, TileVisual second)
		{
			this.First = first;
			this.Second = second;
		}
	}
}

namespace App.Solver.Dialogs
{
	class ClickableCell : CellVisual
	{
		internal object Content;
		internal SRect Bounds;
	
		/// <summary>
		/// Each of these reads Bounds when it is called, so it reflects the Bounds last assigned;
		/// Scheduler assigns Bounds after construction.
		/// </summary>
		internal double ReadLeft { get { return Bounds.Left; } }
		internal double ReadTop { get { return Bounds.Top; } }
		internal double ReadWidth { get { return Bounds.Width; } }
		internal double ReadHeight { get { return Bounds.Height; } }

		internal ClickableCell(object content, int row, int col, int layer) : base(row, col, layer)
		{
			this.Content = content;
		}

	
	}



	class SplitCell : ClickableCell
	{
		internal bool IsCollapsed;
		internal CellVisual Anchor;
		internal Segment[] Segments;
		
		/// <summary>
		/// Anchor and Segments are left null here.
		/// </summary>
		internal SplitCell(object content, bool isCollapsed, int row, int col, int layer) : base(content, row, col, layer)
		{
			this.IsCollapsed = isCollapsed;
		}

	}
}



namespace CoverGrid
{
	///TileVisual that has a row, a column and a layer (stacking).
	public class CellVisual : TileVisual
	{
		internal int RowIndex, ColumnIndex;
	

		internal CellVisual(int row, int col, int layer) : base(layer)
		{
			this.RowIndex = row;
			this.ColumnIndex = col;
		}
	}
}

namespace Optimization
{
	class Segment
	{
		internal SegmentKind Kind;
		internal double Offset;
		internal int Length;

		internal Segment(SegmentKind kind, double offset, int length)
		{
			this.Kind = kind;
			this.Offset = offset;
			this.Length = length;
		}

		internal enum SegmentKind
		{
			Start, Middle, End
		}
	}
}
		
namespace App.Solver.Dialogs
{
	class LabeledCell : CellVisual
	{
		internal string Label;
		internal int Span;
		internal object Tag;

		/// <summary>
		/// This overload leaves Span at 0; Scheduler uses it for violation notes.
		/// </summary>
		internal LabeledCell(string label, int row, int col, int layer) : base(row, col, layer)
		{
			this.Label = label;
		}

		internal LabeledCell(string label, int span, int row, int col, int layer) : base(row, col, layer)
		{
			this.Label = label;
			this.Span = span;
		}

	}
}


namespace Optimization
{
	class Header
	{
		internal string Title;
		internal HeaderKind Kind;

		internal Header(string title, Header.HeaderKind kind)
		{
			this.Title = title;
			this.Kind = kind;
		}

		internal enum HeaderKind
		{
			Small, Medium, Large
		}
	}

	struct Spacing
		{
			internal int Offset, Size, Gap;
			internal Spacing(int offset, int size, int gap)
			{
				this.Offset = offset;
				this.Size = size;
				this.Gap = gap;
			}
		}

}
