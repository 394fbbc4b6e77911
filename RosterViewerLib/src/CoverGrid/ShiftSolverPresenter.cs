/*
 * Presents one SearchSpaceItem's roster as a list of employee rows and lets the user change it
 * through ImprovingMoveRecord commands. Edits go through Execute, Undo and Redo, which keep two
 * stacks of records and reload and redraw after each step. ShowMoveOptions tries single-shift
 * assignments for one day on the live roster, scores each against the starting totals and passes
 * them through a TopNCollector to an AssignmentsWindow. OnNotified diffs violations before and
 * after a chosen move and shows them, with the move's cached ScanOptions, in a
 * SolutionDifferencesWindow.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Rostering;
using Rostering2;
using Optimization;

using App.Solver.Dialogs;

using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace CoverGrid
{
	class ShiftSolverPresenter : IHost
	{
		internal SolutionComparer host;

		SearchSpaceItem searchItem;
		internal EmployeeRow[] items;
		Dictionary<string, EmployeeRow> itemsById;

		internal SearchSpaceItem GetSearchSpace()
		{
			return searchItem;
		}

		void SetContent(SearchSpaceItem value)
		{
			searchItem = value;
		}

		internal override IRosterProgress Model
		{
			get { return this.GetSearchSpace(); }
		}

		/// <summary>
		/// Hides the base InitializeLayout and returns the roster of the current search item; the
		/// roster access in this class goes through it.
		/// </summary>
		internal new Roster InitializeLayout()
		{
			return this.GetSearchSpace().roster;
		}

		internal override RosterViewerWindow Window
		{
			get { return host.Window; }
		}

		internal ShiftSolverPresenter(SolutionComparer owner, SearchSpaceItem item)
		{
			host = owner;
			this.SetContent(item);
			// The base qualifier selects the hidden base member, not the roster getter above;
			// searchItem is already set when it runs.
			base.InitializeLayout();
		}

		protected override void OnViewLoaded()
		{
			// Index starts as the position in employeesCopy and is renumbered after a name sort, so it always
			// matches the row's place in items.
			items = new EmployeeRow[this.InitializeLayout().employeesCopy.Length];
			itemsById = new Dictionary<string, EmployeeRow>(InitializeLayout().employeesCopy.Length);

			for (int h = 0; h < this.InitializeLayout().employeesCopy.Length; h++)
			{
				EmployeeRow row = new EmployeeRow(this.InitializeLayout().employeesCopy[h], h);

				items[h] = row;
				// Add throws on a duplicate Person.Id, so ids must be unique across employeesCopy.
				itemsById.Add(row.employee.Person.Id, row);
			}

			if (RosterViewerWindow.Settings.SortEmployeesByName == true)
			{
				Array.Sort(items, delegate(EmployeeRow first, EmployeeRow second) { return string.Compare(first.employee.Person.Name, second.employee.Person.Name); });

				for (int i = 0; i < items.Length; i++)
				{
					items[i].Index = i;
				}
			}

			foreach (EmployeeRow row in items)
			{
				// Rows are added in items order, so the selector follows the name sort when it is
				// on.
				this.DataPanel.employeeSelector.Items.Add(row.employee);
			}
		}

		internal override GridBuilder CreateView(SearchScopeKind kind)
		{
			// The kind argument is ignored; every view is built with SearchScopeKind.One.
			return new ScheduleViewModel(this, SearchScopeKind.One);
		}

		/// <summary>
		/// Undo moves a record from undoMoves to redoMoves and Redo moves it back, each time doing
		/// or undoing it on the roster.
		/// </summary>
		readonly Stack<ImprovingMoveRecord> undoMoves = new Stack<ImprovingMoveRecord>();
		readonly Stack<ImprovingMoveRecord> redoMoves = new Stack<ImprovingMoveRecord>();

		/// <summary>
		/// An edit from the roster grid: done on the shown roster, kept for Undo, then the roster
		/// is rescored and the views redrawn.
		/// </summary>
		internal void Execute(ImprovingMoveRecord command)
		{
			command.DoMove();
			undoMoves.Push(command);
			// A new edit drops the redo history, since those records were undone from a roster
			// state that has now changed.
			redoMoves.Clear();
			this.ReloadModel();
			this.RefreshContent();
		}

		internal void Undo()
		{
			if (undoMoves.Count == 0)
			{
				return;
			}
			ImprovingMoveRecord command = undoMoves.Pop();
			command.Undo();
			redoMoves.Push(command);
			this.ReloadModel();
			this.RefreshContent();
		}

		internal void Redo()
		{
			if (redoMoves.Count == 0)
			{
				return;
			}
			ImprovingMoveRecord command = redoMoves.Pop();
			command.DoMove();
			undoMoves.Push(command);
			this.ReloadModel();
			this.RefreshContent();
		}

		/// <summary>
		/// Returns the default value when id is unknown; a null id makes TryGetValue throw
		/// ArgumentNullException.
		/// </summary>
		internal EmployeeRow FindItem(string id)
		{
			EmployeeRow answer;

			itemsById.TryGetValue(id, out answer);
			return answer;
		}

		protected override void OnClose()
		{
			// Stores the open tab as an int, which GetDefaultTab casts back to SearchScopeKind.
			RosterViewerWindow.Settings.ShiftSolverViewLevel = (int)CurrentTab;
		}

		internal override SearchScopeKind GetDefaultTab()
		{
			var tab = (SearchScopeKind)RosterViewerWindow.Settings.ShiftSolverViewLevel;
			return tab;
		}

		/// <summary>
		/// Checks each employee whose Person.FixedUnassigned[day] is false, and tries every shift i for which
		/// group.CanAssign(day, i) is false. Each trial is reverted before the next, so every candidate is
		/// scored against the same starting roster.
		/// </summary>
		internal void ShowMoveOptions(int day)
		{
			if (day < 0)
			{
				return;
			}

			// Baseline feasibility and penalty, read once; every candidate's delta is measured
			// against these.
			bool feasible = this.InitializeLayout().IsFeasible();
			double objective = this.InitializeLayout().GetTotalPenalty();
			TopNCollector collector = new TopNCollector(this.InitializeLayout().employees.Length);

			for (int index = 0; index < this.InitializeLayout().employees.Length; index++)
			{
				EmployeeSchedule group = this.InitializeLayout().employees[index];
			
				if (group.Person.FixedUnassigned[day] == false)
				{
					for (int i = 0; i < this.InitializeLayout().problem.ShiftTypeCount(); i++)
					{
						if (group.CanAssign(day, i) == false)
						{
							ShiftType shift = this.InitializeLayout().problem.GetShiftType(i);

							this.InitializeLayout().PinShift(group.Person.Id, shift.Code, day);
							this.InitializeLayout().ResetCache();

							bool newFeasible = this.InitializeLayout().IsFeasible();
							double newObjective = this.InitializeLayout().GetTotalPenalty();

							this.InitializeLayout().SetDay(group.Person.Id, day, shift.Index);
							this.InitializeLayout().ResetCache();

							// From a feasible roster only candidates that stay feasible are kept;
							// from an infeasible one every candidate is kept.
							if ((newFeasible == true || feasible == false))
							{
								// Example: a baseline penalty of 120 and a trial penalty of 115
								// give delta -5, stored as the record's score.
								double delta = newObjective - objective;

								// Going by Describe, oldShifts holds the shift i to assign and
								// newShifts holds roster.unassignedShift.
								int[] newShifts = new int[] { this.InitializeLayout().unassignedShift };
								int[] oldShifts = new int[] { i };
								ImprovingMoveRecord move = new ImprovingMoveRecord(this.InitializeLayout(), ImprovingMoveRecord.ImprovingMoveKind.Single, delta, 1);

								move.employee = group;
								move.startDay = day;
								move.newShifts = newShifts;
								move.oldShifts = oldShifts;

								collector.Offer(move);
							}
						}
					}
				}
			}

			var window = this.Window;
			// Each side is the container size minus 100, capped at 840 by 680 and never below 10;
			// for example, a container 700 wide gives 600 and one 1200 wide gives 840.
			var frm = new AssignmentsWindow(window, this)
			{
				WindowSize = new SSize(Math.Max(10, Math.Min(840, window.Container.Width - 100)), Math.Max(10, Math.Min(680, window.Container.Height - 100)))
			};
			
			frm.CenterOnParent();
			frm.PopulateTable(collector, -1);
			frm.Show();
		}

		/// <summary>
		/// Diffs the Violation lists of each affected employee, and the roster totals, before and after
		/// doing the move. Items with no equal match on the other side, compared by IsEquivalentTo, go to
		/// removed or added.
		/// </summary>
		static void CollectChanges(ImprovingMoveRecord move, List<Violation> removed, List<Violation> added)
		{
			// The move is done and undone on move.roster itself, and ResetCache runs after the
			// Undo.
			Roster roster = move.roster;
			List<EmployeeSchedule> affected = move.GetEmployees();
			// These arrays are indexed by group.Person.EmployeeIndex, so it must be below roster.employees.Length.
			List<Violation>[] before = new List<Violation>[roster.employees.Length];
			List<Violation>[] after = new List<Violation>[roster.employees.Length];
			List<Violation> afterTotals, beforeTotals;

			foreach (EmployeeSchedule group in affected)
			{
				string name = roster.GetEmployeeXml(group.Person.Id);

				before[group.Person.EmployeeIndex] = group.ParseViolations(name, false, true);
			}

			beforeTotals = roster.ParseViolations(roster.GetViolationsXml(), false, true, null);

			move.DoMove();

			foreach (EmployeeSchedule group in affected)
			{
				string name = roster.GetEmployeeXml(group.Person.Id);

				after[group.Person.EmployeeIndex] = group.ParseViolations(name, false, true);
			}

			afterTotals = roster.ParseViolations(roster.GetViolationsXml(), false, true, null);

			move.Undo();
			roster.ResetCache();

			foreach (EmployeeSchedule group in affected)
			{
				List<Violation> oldItems = before[group.Person.EmployeeIndex];
				List<Violation> newItems = after[group.Person.EmployeeIndex];
				// IndexOf returns the first equivalent item, so several old items can mark the
				// same new item; for example, two equivalent old items and one new one produce
				// neither a removal nor an addition.
				bool[] matched = new bool[newItems.Count];

				foreach (Violation item in oldItems)
				{
					int position = IndexOf(item, newItems);

					if (position < 0)
					{
						removed.Add(item);
					}
					else
					{
						matched[position] = true;
					}
				}

				for (int s = 0; s < matched.Length; s++)
				{
					if (matched[s] == false)
					{
						Violation item = newItems[s];

						added.Add(item);
					}
				}
			}

			// Roster-wide totals are diffed the same way as the per-employee lists.
			bool[] totalsMatched = new bool[afterTotals.Count];

			foreach (Violation item in beforeTotals)
			{
				int position = IndexOf(item, afterTotals);

				if (position < 0)
				{
					removed.Add(item);
				}
				else
				{
					totalsMatched[position] = true;
				}
			}

			for (int v = 0; v < totalsMatched.Length; v++)
			{
				if (totalsMatched[v] == false)
				{
					Violation item = afterTotals[v];

					added.Add(item);
				}
			}
		}

		static int IndexOf(Violation item, List<Violation> list)
		{
			int index = 0;

			foreach (Violation other in list)
			{
				if (item.IsEquivalentTo(other))
				{
					return index;
				}

				index++;
			}

			return -1;
		}

		internal override void OnNotified(ICommand command)
		{
			var removed = new List<Violation>();
			var added = new List<Violation>();

			// The cast throws InvalidCastException for any ICommand that is not an
			// ImprovingMoveRecord.
			CollectChanges((ImprovingMoveRecord)command, removed, added);

			var removedText = new StringBuilder();
			var addedText = new StringBuilder();

			for (int k = 0; k < added.Count; k++)
			{
				Violation item = added[k];
				
				addedText.Append(item.ToMarkup());
				
				// Separators go only between items, so neither text ends with '<br/>'.
				if (k + 1 < added.Count)
				{
					addedText.Append("<br/>");
				}
			}

			for (int l = 0; l < removed.Count; l++)
			{
				Violation item = removed[l];

				removedText.Append(item.ToMarkup());

				if (l + 1 < removed.Count)
				{
					removedText.Append("<br/>");
				}
			}

			// ComputeInfo caches its result, so repeated notifications for the same record reuse
			// the first ScanOptions.
			ScanOptions info = command.ComputeInfo();
			SimpleFrameworkElement summary = this.ParseTable(this.PassThrough(info.Offset == 0 ? "<span>None</span>" : info.Label));
			ScrollableTable addedTable = this.ParseTable(this.PassThrough(addedText.ToString()));

			// The typeface is set only when ParseTable returned a table.
			if (addedTable != null)
			{
				addedTable.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
			}

			ScrollableTable removedTable = this.ParseTable(this.PassThrough(removedText.ToString()));

			if (removedTable != null)
			{
				removedTable.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
			}

			var window = this.Window;
			var frm = new SolutionDifferencesWindow(window, info.Weight, summary, addedTable, removedTable);

			// Sized like the window in ShowMoveOptions but with no upper cap.
			frm.WindowSize = new SSize(Math.Max(10, window.Container.Width - 100), Math.Max(10, window.Container.Height - 100));
			frm.CenterOnParent();
			frm.Show();
		}

		ScrollableTable ParseTable(string text)
		{
			return ConstraintParser.Parse(text);
		}

		/// <summary>
		/// Returns its argument unchanged.
		/// </summary>
		string PassThrough(string text)
		{
			return text;
		}
	}
}
