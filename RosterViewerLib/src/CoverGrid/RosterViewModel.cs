using System;
using Optimization;
using RosterViewerLib;

namespace CoverGrid
{
	/// <summary>
	/// The ShiftSolver roster shown in a roster tab: one row per employee line of the solver's
	/// roster, and the view of the chosen tab (activities per slot, times or shift types per day).
	/// </summary>
	internal class RosterViewModel : IHost
	{
		private readonly SolutionComparison owner;
		private readonly SolverAdapter solver;

		internal ShiftSolverEmployeeRow[] Rows;

		internal RosterViewModel(SolutionComparison owner, SolverAdapter solver)
		{
			this.owner = owner;
			this.solver = solver;
			base.InitializeLayout();
		}

		internal SolverAdapter GetSolver()
		{
			return solver;
		}

		internal override IRosterProgress Model
		{
			get { return solver; }
		}

		internal override RosterViewerWindow Window
		{
			get { return owner.Window; }
		}

		/// <summary>
		/// Rows start in roster order; sorted by employee id when the setting asks for names, with
		/// Index renumbered to the sorted position.
		/// </summary>
		protected override void OnViewLoaded()
		{
			ShiftSolver.RuleSet[] ruleSets = solver.GetSchedule().RuleSets;
			Rows = new ShiftSolverEmployeeRow[ruleSets.Length];
			for (int i = 0; i < Rows.Length; i++)
			{
				Rows[i] = new ShiftSolverEmployeeRow(ruleSets[i], i);
			}
			if (RosterViewerWindow.Settings.SortEmployeesByName)
			{
				Array.Sort(Rows, (first, second) => string.Compare(first.Employee.Flags.Id, second.Employee.Flags.Id));
				for (int i = 0; i < Rows.Length; i++)
				{
					Rows[i].Index = i;
				}
			}
			foreach (ShiftSolverEmployeeRow row in Rows)
			{
				this.DataPanel.employeeSelector.Items.Add(row.Employee);
			}
		}

		/// <summary>
		/// Three (activities) shows the slots of each day; One (shift types) and Two (times) show
		/// one column per day.
		/// </summary>
		internal override GridBuilder CreateView(SearchScopeKind tab)
		{
			if (tab == SearchScopeKind.Three)
			{
				return new ShiftSolverPanel(this);
			}
			return new ShiftSolverDayPanel(this, tab == SearchScopeKind.One ? SearchScopeKind.One : SearchScopeKind.Two);
		}

		protected override void OnClose()
		{
			RosterViewerWindow.Settings.ShiftSolverViewLevel = (int)CurrentTab;
		}

		internal override SearchScopeKind GetDefaultTab()
		{
			return (SearchScopeKind)RosterViewerWindow.Settings.ShiftSolverViewLevel;
		}
	}
}
