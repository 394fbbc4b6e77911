/*
 * Adds fields to three partial classes: both menu items hold a Scheduler, and the view model also
 * holds its handler, grid sources and action set.
 */
using App.Solver.Dialogs;
using Optimization;

namespace CoverGrid
{
	internal partial class ShiftMenuItem
	{
		private Scheduler scheduler;
	}

	internal partial class ActionMenuItem
	{
		private Scheduler scheduler;
	}

	internal partial class ScheduleViewModel
	{
		private Scheduler scheduler;
		private InteractionHandler interaction;
		private CoverGridSource coverGrid;
		private RosterGridSource rosterGrid;
		private ActionSet actionSet;
	}
}
