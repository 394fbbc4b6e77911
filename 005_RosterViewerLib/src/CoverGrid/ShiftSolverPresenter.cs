using System;
using System.Collections.Generic;
using System.Text;

using A;
using a;
using Optimization;

using App.Solver.Dialogs;

using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace CoverGrid
{
	/// <summary>
	/// Presents one search item's roster and opens the dialogs for single-shift options and for
	/// before/after differences.
	/// </summary>
	class ShiftSolverPresenter : IHost
	{
		internal SolutionComparer host;

		SearchSpaceItem searchItem;
		internal EmployeeRow[] items;
		Dictionary<string, EmployeeRow> itemsById;

		internal SearchSpaceItem Content()
		{
			return searchItem;
		}

		void SetContent(SearchSpaceItem value)
		{
			searchItem = value;
		}

		internal override IRosterProgress Model()
		{
			return this.Content();
		}

		internal new Roster InitializeLayout()
		{
			return this.Content().roster;
		}

		internal override RosterViewerWindow Window()
		{
			return host.Window;
		}

		internal ShiftSolverPresenter(SolutionComparer owner, SearchSpaceItem item)
		{
			host = owner;
			this.SetContent(item);
			base.InitializeLayout();
		}

		protected override void OnViewLoaded()
		{
			// Index starts as the position in Dx and is renumbered after a name sort, so it always
			// matches the row's place in items.
			items = new EmployeeRow[this.InitializeLayout().Dx.Length];
			itemsById = new Dictionary<string, EmployeeRow>(InitializeLayout().Dx.Length);

			for (int h = 0; h < this.InitializeLayout().Dx.Length; h++)
			{
				EmployeeRow row = new EmployeeRow(this.InitializeLayout().Dx[h], h);

				items[h] = row;
				// Add throws on a duplicate cC.cj, so ids must be unique across Dx.
				itemsById.Add(row.employee.cC.cj, row);
			}

			if (RosterViewerWindow.Settings.SortEmployeesByName == true)
			{
				Array.Sort(items, delegate(EmployeeRow first, EmployeeRow second) { return string.Compare(first.employee.cC.cK, second.employee.cC.cK); });

				for (int i = 0; i < items.Length; i++)
				{
					items[i].Index = i;
				}
			}

			foreach (EmployeeRow row in items)
			{
				this.DataPanel.aaR.Items.Add(row.employee);
			}
		}

		internal override GridBuilder CreateView(SearchScopeKind kind)
		{
			// The requested kind is ignored, and every view is built for SearchScopeKind.One.
			return new ScheduleViewModel(this, SearchScopeKind.One);
		}

		internal EmployeeRow FindItem(string id)
		{
			EmployeeRow answer;

			// Gives null for an unknown id.
			itemsById.TryGetValue(id, out answer);
			return answer;
		}

		protected override void OnClose()
		{
			RosterViewerWindow.Settings.ShiftSolverViewLevel = (int)CurrentTab;
		}

		internal override SearchScopeKind GetDefaultTab()
		{
			var tab = (SearchScopeKind)RosterViewerWindow.Settings.ShiftSolverViewLevel;
			return tab;
		}

		/// <summary>
		/// Checks each employee whose cM[day] is false, and tries every shift i for which
		/// group.a(day, i) is false. Each trial is reverted before the next, so every candidate is
		/// scored against the same starting roster.
		/// </summary>
		internal void ShowMoveOptions(int day)
		{
			if (day < 0)
			{
				return;
			}

			bool feasible = this.InitializeLayout().F();
			double objective = this.InitializeLayout().b();
			TopNCollector collector = new TopNCollector(this.InitializeLayout().DX.Length);

			for (int index = 0; index < this.InitializeLayout().DX.Length; index++)
			{
				ConstraintGroup group = this.InitializeLayout().DX[index];
			
				if (group.cC.cM[day] == false)
				{
					for (int i = 0; i < this.InitializeLayout().Dw.A(); i++)
					{
						if (group.a(day, i) == false)
						{
							Shift shift = this.InitializeLayout().Dw.a(i);

							this.InitializeLayout().A(group.cC.cj, shift.ER, day);
							this.InitializeLayout().g();

							bool newFeasible = this.InitializeLayout().F();
							double newObjective = this.InitializeLayout().b();

							this.InitializeLayout().A(group.cC.cj, day, shift.ET);
							this.InitializeLayout().g();

							// A feasible roster is only offered moves that keep it feasible, while
							// an infeasible one is offered every candidate.
							if ((newFeasible == true || feasible == false))
							{
								// A negative value means the objective dropped, e.g. 120 to 115
								// gives -5.
								double delta = newObjective - objective;

								// Going by Describe, oldShifts holds the shift i to assign and
								// newShifts holds roster.DO.
								int[] newShifts = new int[] { this.InitializeLayout().DO };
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

			var window = this.Window();
			// The dialog is the container size less 100 in each dimension, capped at 840 by 680
			// and never under 10. For example, a 600-wide container gives 500.
			var frm = new AssignmentsWindow(window, this)
			{
				WindowSize = new SSize(Math.Max(10, Math.Min(840, window.Container.Width - 100)), Math.Max(10, Math.Min(680, window.Container.Height - 100)))
			};
			
			frm.CenterOnParent();
			frm.PopulateTable(collector, -1);
			frm.Show();
		}

		/// <summary>
		/// Diffs the aA lists of each affected employee, and the roster totals, before and after
		/// doing the move. Items with no equal match on the other side, compared by aA.A, go to
		/// removed or added.
		/// </summary>
		static void CollectChanges(ImprovingMoveRecord move, List<aA> removed, List<aA> added)
		{
			Roster roster = move.roster;
			List<ConstraintGroup> affected = move.GetEmployees2();
			// These arrays are indexed by group.cc, so cc must be below DX.Length.
			List<aA>[] before = new List<aA>[roster.DX.Length];
			List<aA>[] after = new List<aA>[roster.DX.Length];
			List<aA> afterTotals, beforeTotals;

			foreach (ConstraintGroup group in affected)
			{
				string name = roster.a(group.cC.cj);

				before[group.cc] = group.A(name, false, true);
			}

			beforeTotals = roster.A(roster.d(), false, true, null);

			move.DoMove();

			foreach (ConstraintGroup group in affected)
			{
				string name = roster.a(group.cC.cj);

				after[group.cc] = group.A(name, false, true);
			}

			afterTotals = roster.A(roster.d(), false, true, null);

			// The move is undone before diffing, so the roster is left as it was found.
			move.Undo();
			roster.g();

			foreach (ConstraintGroup group in affected)
			{
				List<aA> oldItems = before[group.cc];
				List<aA> newItems = after[group.cc];
				// Marks the new items already paired with an old one, and the unmarked remainder
				// are the additions.
				bool[] matched = new bool[newItems.Count];

				foreach (aA item in oldItems)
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
						aA item = newItems[s];

						added.Add(item);
					}
				}
			}

			bool[] totalsMatched = new bool[afterTotals.Count];

			foreach (aA item in beforeTotals)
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
					aA item = afterTotals[v];

					added.Add(item);
				}
			}
		}

		static int IndexOf(aA item, List<aA> list)
		{
			int index = 0;

			foreach (aA other in list)
			{
				if (item.A(other))
				{
					return index;
				}

				index++;
			}

			return -1;
		}

		internal override void OnNotified(ICommand command)
		{
			var removed = new List<aA>();
			var added = new List<aA>();

			CollectChanges((ImprovingMoveRecord)command, removed, added);

			var removedText = new StringBuilder();
			var addedText = new StringBuilder();

			for (int k = 0; k < added.Count; k++)
			{
				aA item = added[k];
				
				addedText.Append(item.A());
				
				// Separators go only between items, so there is no trailing break.
				if (k + 1 < added.Count)
				{
					addedText.Append("<br/>");
				}
			}

			for (int l = 0; l < removed.Count; l++)
			{
				aA item = removed[l];

				removedText.Append(item.A());

				if (l + 1 < removed.Count)
				{
					removedText.Append("<br/>");
				}
			}

			ScanOptions info = command.ComputeInfo();
			// An Offset of 0 shows "None" instead of the label text.
			SimpleFrameworkElement summary = this.ParseTable(this.PassThrough(info.Offset == 0 ? "<span>None</span>" : info.Label));
			ScrollableTable addedTable = this.ParseTable(this.PassThrough(addedText.ToString()));

			if (addedTable != null)
			{
				addedTable.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
			}

			ScrollableTable removedTable = this.ParseTable(this.PassThrough(removedText.ToString()));

			if (removedTable != null)
			{
				removedTable.Table.Body.typeface = Theme.Current.FixedWidthGlyphTypeface;
			}

			var window = this.Window();
			var frm = new SolutionDifferencesWindow(window, info.Weight, summary, addedTable, removedTable);

			frm.WindowSize = new SSize(Math.Max(10, window.Container.Width - 100), Math.Max(10, window.Container.Height - 100));
			frm.CenterOnParent();
			frm.Show();
		}

		ScrollableTable ParseTable(string text)
		{
			return ConstraintParser.A(text);
		}

		string PassThrough(string text)
		{
			return text;
		}
	}
}
