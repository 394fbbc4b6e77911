using System;
using CoverGrid;
using RosterViewerLib.SimpleFramework.Controls;

namespace App.Solver.Dialogs
{
	/// <summary>
	/// Removes every removable shift of the selected cells of a ScheduleSolver roster.
	/// </summary>
	internal class RemoveSelectedTasksMenuItem : SimpleMenuItem
	{
		private readonly ScheduleTableView view;

		internal RemoveSelectedTasksMenuItem(ScheduleTableView view)
		{
			this.view = view;
			this.Header = "Remove shifts";
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.view.ClearSelectedCells();
		}
	}

	/// <summary>
	/// Removes the shift (or task) under the mouse.
	/// </summary>
	internal class RemoveTaskMenuItem : SimpleMenuItem
	{
		private readonly ScheduleTableView view;

		internal RemoveTaskMenuItem(ScheduleTableView view)
		{
			this.view = view;
			this.Header = "Remove shift";
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.view.RevertPendingMove();
		}
	}

	/// <summary>
	/// Freezes one day of one employee: its tasks are fixed and every other task of the day is
	/// excluded.
	/// </summary>
	internal class FreezeDayMenuItem : SimpleMenuItem
	{
		private readonly ScheduleTableView view;
		private readonly int column;
		private readonly CoverRowItem row;

		internal FreezeDayMenuItem(ScheduleTableView view, int column, CoverRowItem row)
		{
			this.view = view;
			this.column = column;
			this.row = row;
			this.Header = "Freeze";
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.view.ApplyColumnChange(this.column, this.row);
		}
	}

	internal class UnfreezeDayMenuItem : SimpleMenuItem
	{
		private readonly ScheduleTableView view;
		private readonly int column;
		private readonly CoverRowItem row;

		internal UnfreezeDayMenuItem(ScheduleTableView view, int column, CoverRowItem row)
		{
			this.view = view;
			this.column = column;
			this.row = row;
			this.Header = "Unfreeze";
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.view.ApplyColumnRemoval(this.column, this.row);
		}
	}

	/// <summary>
	/// Searches the assignments of the day's unassigned tasks to every employee.
	/// </summary>
	internal class FindAssignmentsMenuItem : SimpleMenuItem
	{
		private readonly AssignmentSearchPresenter presenter;
		private readonly int column;

		internal FindAssignmentsMenuItem(AssignmentSearchPresenter presenter, int column)
		{
			this.presenter = presenter;
			this.column = column;
			this.Header = "Find assignments...";
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.presenter.SearchAsync(this.column);
		}
	}

	/// <summary>
	/// Assigns one task to the row's employee as the change computed for the menu describes.
	/// </summary>
	internal class AssignTaskMenuItem : SimpleMenuItem
	{
		private readonly ScheduleTableView view;
		private readonly Scheduling.Assignment change;
		private readonly CoverRowItem row;
		private readonly Scheduling.TimeBlock task;

		internal AssignTaskMenuItem(ScheduleTableView view, string description, Scheduling.Assignment change, CoverRowItem row, Scheduling.TimeBlock task)
		{
			this.view = view;
			this.change = change;
			this.row = row;
			this.task = task;
			this.Header = task.GetDisplayName() + " : " + description;
			this.Click += new EventHandler<MenuItemClickedEventArgs>(this.OnClick);
		}

		private void OnClick(object sender, MenuItemClickedEventArgs e)
		{
			this.view.MoveShift(this.change, this.row, this.task);
		}
	}
}
