/*
 * Hosts one roster as a tab panel: a roster tab holding the presenter's content and an XML tab
 * whose preview is rebuilt each time that tab is selected. The shared ClonedRosterState supplies
 * the roster and problem to every instance member. ReloadAsync replaces the state's assignments
 * with a solver result, resets the state and refreshes the presenter. BuildSolutionXml writes the
 * solution document for both the preview and export. The static comparison methods turn two
 * solutions into string rows off the UI thread, then build the tables of the differences window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using Scheduling;
using NORRELIX.ScheduleSolver.Core;

namespace CoverGrid
{
	/// <summary>
	/// The roster panel of a ScheduleSolver roster: the roster grid tab and the XML tab, solving,
	/// exporting and comparing two solutions.
	/// </summary>
	internal class AssignmentHost : RosterTabBase
	{
		/// <summary>
		/// Shared with the presenter and returned by GetSettings, so all of them see the same
		/// roster after a solve.
		/// </summary>
		private readonly ClonedRosterState state;
		private readonly AssignmentSearchPresenter presenter;
		private readonly SimpleTabItem rosterPageTabItem;
		private readonly SimpleTabItem xmlPageTabItem;

		protected override SimpleTabItem GetContentTab() => xmlPageTabItem;
		protected override SimpleTabItem GetSelectableTab() => rosterPageTabItem;

		internal AssignmentHost(RosterViewerWindow window, ClonedRosterState state, SearchModeKind mode) : base(window, mode)
		{
			this.state = state;
			rosterPageTabItem = new SimpleTabItem() { Header = "Roster" };
			Tabs.AddTab(rosterPageTabItem);
			xmlPageTabItem = new SimpleTabItem() { Header = "XML" };
			xmlPageTabItem.Selected += RefreshXmlPreviewAsync;
			Tabs.AddTab(xmlPageTabItem);
			// The presenter gets the same state and its content goes into the roster tab.
			// GetDocument hands out this one instance.
			presenter = new AssignmentSearchPresenter(this, state);
			rosterPageTabItem.AddChild(((IHost)presenter).Content);
			Window.UpdateDispatcher(true);
		}

		internal override IHost GetDocument() => presenter;

		internal override IRosterProgress GetSettings() => state;

		/// <summary>
		/// Read through the state on every use, so after ReloadAsync copies new assignments it
		/// reflects the current roster.
		/// </summary>
		private SchedulingPeriod Problem => state.GetRoster().Problem;

		/// <summary>
		/// The file name without extension, or the period's dates when the problem has no file.
		/// </summary>
		internal override string GetDisplayName()
		{
			if (Problem.Title == null)
			{
				return "Roster : " + Problem.StartDate.ToString("dd MMM yyyy") + " - " + Problem.EndDate.ToString("dd MMM yyyy");
			}
			return "Roster : " + Path.GetFileNameWithoutExtension(Problem.Title);
		}

		internal override string GetProblemPath() => Problem.Title;

		/// <summary>
		/// Any exception while writing becomes the returned text, so the caller receives the error
		/// message instead of an exception.
		/// </summary>
		protected override string BuildXml(bool withNamesHidden)
		{
			try
			{
				// Only the file name is kept, so a title of "data/week1.xml" is written as
				// "week1.xml".
				return BuildSolutionXml(state.GetRoster(), Problem.Title == null ? null : Path.GetFileName(Problem.Title));
			}
			catch (Exception exc)
			{
				return exc.Message;
			}
		}

		/// <summary>
		/// The solution file: the problem file's name (when given), then each employee's tasks.
		/// </summary>
		internal static string BuildSolutionXml(ScheduleSolution solution, string problemFile)
		{
			StringWriter writer = new StringWriter();
			writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine + "<Schedule>");
			if (problemFile != null)
			{
				// Escape replaces XML special characters, so "A&B.xml" is written as
				// "A&amp;B.xml".
				writer.Write("<ProblemFile>" + System.Security.SecurityElement.Escape(problemFile) + "</ProblemFile>");
			}
			solution.WriteXml(writer);
			writer.Write("</Schedule>");
			return writer.ToString();
		}

		internal override void ExportSolution(string solutionFilePath, string prbName)
		{
			// WriteAllText overwrites an existing file. Unlike BuildXml, prbName is passed through
			// without stripping a directory.
			File.WriteAllText(solutionFilePath, BuildSolutionXml(state.GetRoster(), prbName));
			Window.AddRecentRoster(new DiskFile(solutionFilePath), RecentInstance.InstanceType.ScheduleSolver);
		}

		/// <summary>
		/// Solves from the roster shown with the time limit and seed of the time limit dialog; the
		/// progress window's Cancel stops the run early. The result, the best roster found,
		/// replaces the roster's assignments.
		/// </summary>
		internal override async Task ReloadAsync()
		{
			// If the dialog closes with anything but OK, the method returns before a solver or
			// progress window is created.
			TimeLimitDialog settingsDialog = new TimeLimitDialog(Window);
			if (await settingsDialog.ShowAwaitClose() != WindowResult.OK)
			{
				return;
			}
			Candidates.RosterSolver solver = new Candidates.RosterSolver();
			// A box that holds no whole number leaves the solver's own default.
			if (int.TryParse(settingsDialog.TimeLimitBox.Text, out int seconds))
			{
				solver.SetTimeLimit(TimeSpan.FromSeconds(seconds));
			}
			if (int.TryParse(settingsDialog.SeedBox.Text, out int seed))
			{
				solver.SetSeed(seed);
			}
			CancellationTokenSource cancellation = new CancellationTokenSource();
			// Passing true forces a collection before measuring, so the progress window receives
			// the memory in use after collection.
			SolverProgressWindow progress = new SolverProgressWindow(Window, cancellation, GC.GetTotalMemory(true));
			progress.Show();
			// Progress captures the synchronization context where it is created, so status text is
			// applied on the UI thread even when the solver reports from elsewhere.
			IProgress<string> reporter = new Progress<string>(status =>
			{
				progress.textTotal.Text = status;
				progress.textTotal.Refresh();
			});
			solver.AddProgressHandler((sender, e) => reporter.Report(e.Name + Environment.NewLine + "Penalty: " + RosterViewerWindow.FormatNumber(e.End.Penalty)));
			Solution result = await solver.SolveAsync(state.Solution, cancellation.Token);
			// These steps run in this order only after the await completes: copy, then Reset, then
			// the progress window closes and the content is refreshed.
			state.GetRoster().CopyAssignments(result.Solver);
			state.Reset();
			progress.Close();
			presenter.RefreshContent();
			MessageDialog finishedDialog = new MessageDialog(new string[] { "Close" }, 0, 0);
			finishedDialog.SetTitle("Solver finished");
			finishedDialog.SetMessage(solver.GetLabel());
			finishedDialog.Show();
		}

		/// <summary>
		/// Shows what changes from before to after: the tasks of each employee and day that
		/// differ, and the violations that appear and disappear.
		/// </summary>
		internal static async Task CompareSolutionsAsync(Solution before, Solution after, MainSimpleWindow parent)
		{
			ProgressDialog waitForm = new ProgressDialog(parent);
			waitForm.Message = "Comparing solutions...";
			waitForm.Show();
			// The three searches run on a thread-pool thread. The arguments to FindViolations are
			// swapped for added and removed, because it returns the violations of its first
			// argument that the second lacks.
			var result = await Task.Run(() => (changes: FindChanges(before.Solver, after.Solver), added: FindViolations(after, before), removed: FindViolations(before, after)));
			waitForm.Close();
			TextTableDataSource changes = new TextTableDataSource(NumberColumns(new TableColumn[] { new TableColumn("Employee", 90, 0), new TableColumn("Day", 120, 0), new TableColumn("Previous tasks", 270, 0), new TableColumn("New tasks", 270, 0) }));
			foreach (string[] row in result.changes)
			{
				changes.bodyRowSet.AddRow(new ContentAndStyle(row[0]), new ContentAndStyle(row[1]), new ContentAndStyle(row[2]), new ContentAndStyle(row[3]));
			}
			// The penalty change is after minus before, so a fall from 120 to 95 passes -25.
			SolutionDifferencesWindow window = new SolutionDifferencesWindow(parent, after.Penalty - before.Penalty, CreateReadOnlyTable(changes), CreateReadOnlyTable(ViolationTable(result.added)), CreateReadOnlyTable(ViolationTable(result.removed)))
			{
				// Max keeps each side at least 10 when the parent is smaller than 110.
				WindowSize = new SSize(Math.Max(10, parent.Container.Width - 100), Math.Max(10, parent.Container.Height - 100))
			};
			window.CenterOnParent();
			window.Show();
		}

		private static TableColumn[] NumberColumns(TableColumn[] columns)
		{
			// Each column's Index becomes its array position, so row cell i lands in column i. The
			// same array is returned.
			for (int i = 0; i < columns.Length; i++)
			{
				columns[i].Index = i;
			}
			return columns;
		}

		/// <summary>
		/// One row (employee, day, previous tasks, new tasks) per employee and day whose tasks
		/// differ; "No tasks" stands for an empty day.
		/// </summary>
		internal static List<string[]> FindChanges(ScheduleSolution before, ScheduleSolution after)
		{
			List<string[]> rows = new List<string[]>();
			foreach (Employee first in before.Employees)
			{
				// Employees are matched by Definition.Id. Those missing from after are skipped,
				// and those only in after are never visited.
				Employee second = after.FindEmployee(first.Definition.Id);
				if (second == null)
				{
					continue;
				}
				// The day count comes from the before employee's DayChains.
				for (int day = 0; day < first.DayChains.Length; day++)
				{
					string previous = DescribeDay(first, day);
					string next = DescribeDay(second, day);
					// The joined names are compared as text, so the same tasks in a different
					// order count as a change.
					if (previous != next)
					{
						rows.Add(new string[] { first.Definition.Name, before.Problem.GetDate(day).ToString("yyyy-MM-dd"), previous == "" ? "No tasks" : previous, next == "" ? "No tasks" : next });
					}
				}
			}
			return rows;
		}

		private static string DescribeDay(Employee employee, int day)
		{
			List<string> names = new List<string>();
			foreach (TaskChain chain in employee.DayChains[day])
			{
				for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next)
				{
					names.Add(node.Item.Name);
				}
			}
			// A day with no tasks yields an empty string, which FindChanges shows as "No tasks".
			return string.Join(", ", names);
		}

		/// <summary>
		/// The violations (employee, constraint, penalty) of solution that other does not have.
		/// </summary>
		internal static List<string[]> FindViolations(Solution solution, Solution other)
		{
			// Each row is keyed by its fields joined with a newline, so matching is on exact text,
			// formatted penalty included. A violation whose penalty differs between the two
			// solutions therefore appears in both added and removed.
			HashSet<string> others = new HashSet<string>();
			foreach (string[] row in ListViolations(other))
			{
				others.Add(string.Join("\n", row));
			}
			List<string[]> rows = new List<string[]>();
			foreach (string[] row in ListViolations(solution))
			{
				if (!others.Contains(string.Join("\n", row)))
				{
					rows.Add(row);
				}
			}
			return rows;
		}

		private static List<string[]> ListViolations(Solution solution)
		{
			List<string[]> rows = new List<string[]>();
			// One row is produced for every constraint of each task view.
			foreach (string id in solution.GetTaskNames())
			{
				ConstraintSet set = solution.FindTaskView(id);
				foreach (App.Rules.Constraint constraint in set.GetConstraints())
				{
					rows.Add(new string[] { set.GetName(), constraint.GetName(), RosterViewerWindow.FormatNumber(constraint.GetWeight()) });
				}
			}
			return rows;
		}

		private static TextTableDataSource ViolationTable(List<string[]> violations)
		{
			TextTableDataSource table = new TextTableDataSource(NumberColumns(new TableColumn[] { new TableColumn("Employee", 90, 0), new TableColumn("Constraint", 250, 0), new TableColumn("Penalty", 80, 0) }));
			foreach (string[] row in violations)
			{
				table.bodyRowSet.AddRow(new ContentAndStyle(row[0]), new ContentAndStyle(row[1]), new ContentAndStyle(row[2]));
			}
			return table;
		}
	}
}
