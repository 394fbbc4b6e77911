using CoverGrid;
using RosterViewerLib.SimpleFramework.Media;

namespace App.Solver.Dialogs;

internal partial class ScheduleTableView
{
	private readonly ScheduleHost host;

	/// <summary>
	/// One brush per shift type, in the problem's shift type order, from the type's colour.
	/// </summary>
	private readonly SBrush[] shiftBrushes;

	private readonly SBrush defaultBrush;
}
