/*
 * Shows one roster, held by a ShiftSolverPresenter, in a tabbed view: a Roster tab with the
 * presenter's grid, an XML tab, and four tabs (Staff, Shifts, Cover, Rules). Each of those four
 * builds a read-only table from the roster's problem the first time it is selected. All table data
 * comes through GetSchedule, which reads the problem of the Roster returned by the presenter's
 * InitializeLayout. Three async commands (column generation, improvement search, solver run) each
 * show a settings dialog, clone the roster with CloneRoster, and run a solver on the clone under a
 * progress window with a cancellation token. Each restores the window title afterwards. Only
 * ReloadAsync copies a result back into the displayed roster and refreshes the grid; the other two
 * show their results in separate windows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Media;
using RosterViewerLib.SimpleFramework.Input;
using System.Threading;
using System.Threading.Tasks;
using App.Solver.Dialogs;
using ConstraintsBrowser;
using Optimization;
using global::Rostering;
using global::Rostering2;
using BranchAndPrice;

namespace CoverGrid
{
	/// <summary>
	/// Class SolutionComparer.
	/// </summary>
	internal class SolutionComparer : RosterTabBase
	{
		// The tab page containing the grid view

		private SimpleTabItem mTabPageRoster;
		/// <summary>
		/// Returns the Roster tab, which the constructor fills with the presenter's content.
		/// </summary>
		protected override SimpleTabItem GetSelectableTab() { return mTabPageRoster; }
	
		private SimpleTabItem mTabPageXml;
		/// <summary>
		/// The XML tab; the constructor wires its Selected event to RefreshXmlPreviewAsync.
		/// </summary>
		protected override SimpleTabItem GetContentTab() { return this.mTabPageXml; }
	
		// The grid view used to display the roster
		private ShiftSolverPresenter mGrid;

		/// <summary>
		/// Initializes a new instance of the <see cref="SolutionComparer" /> class.
		/// </summary>
		/// <param name="parent">The parent window.</param>
		/// <param name="stuff">The preferences.</param>
		/// <param name="mode">The search mode.</param>
		internal SolutionComparer(RosterViewerWindow parent, SearchSpaceItem stuff, SearchModeKind mode)
			: base(parent, mode)
		{
			// Tabs are added in this order, so the strip reads Roster, Staff, Shifts, Cover,
			// Rules, XML.
			this.mTabPageRoster = new SimpleTabItem();
			this.mTabPageRoster.Header = "Roster";
			this.Tabs.AddTab(this.mTabPageRoster);

			var tabStaff = new SimpleTabItem();
			tabStaff.Header = "Staff";
			// The lambda drops the sender and passes only the event args, whose NewItem is the tab
			// the handler fills.
			tabStaff.Selected += (i, j) => TabPageContract_Selected(j);
			this.Tabs.AddTab(tabStaff);
	
			var tabShifts = new SimpleTabItem();
			tabShifts.Header = "Shifts";
			tabShifts.Selected += (i, j) => TabPageShifts_Selected(j);
			this.Tabs.AddTab(tabShifts);
	
			var tabCover = new SimpleTabItem();
			tabCover.Header = "Cover";
			tabCover.Selected += (i, j) => TabPageConstraints_Selected(j);
			this.Tabs.AddTab(tabCover);
			
			var tabRules = new SimpleTabItem();
			tabRules.Header = "Rules";
			tabRules.Selected += (i, j) => TabPageRules_Selected(j);
			this.Tabs.AddTab(tabRules);

			this.mTabPageXml = new SimpleTabItem();
			this.mTabPageXml.Header = "XML";
			this.mTabPageXml.Selected += RefreshXmlPreviewAsync;
			this.Tabs.AddTab(this.mTabPageXml);
	
			// The presenter is created after every tab exists and receives this instance and the
			// preferences object; its Content becomes the Roster tab's child.
			this.mGrid = new ShiftSolverPresenter(this, stuff);
			this.GetSelectableTab().AddChild(this.mGrid.Content);

			this.Window.UpdateDispatcher(true);
		}

		private void TabPageRules_Selected(SimpleSelectionChangedEventArgs e)
		{
			// The cast relies on NewItem being the SimpleTabItem whose Selected event fired.
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			// Three columns, each 200 wide; the third constructor argument is the column index,
			// which matches the cell's position in each row array.
			var tableContent = new TextTableDataSource(
				new TableColumn( "Rule" , 200, 0),
				new TableColumn( "Penalty" , 200, 1),
				new TableColumn( "Label" , 200, 2)
			);

			// One row per rule, in array order; the Penalty cell is currentNumeric rendered as
			// text.
			for (int i = 0; i < this.GetSchedule().Rules.Length; i++)
			{
				var rule = this.GetSchedule().Rules[i];
				tableContent.bodyRowSet.AddRow(new ContentAndStyle[] { new ContentAndStyle(rule.ToString()), new ContentAndStyle(rule.currentNumeric.ToString()), new ContentAndStyle(rule.description) });
			}

			string tip = "Rules can be used to define custom constraints and objectives which cannot be modelled using any of the other constraints such as Patterns, Workload, Cover etc."+Environment.NewLine+Environment.NewLine+"See the online documentation (https://help.example/support) for more information on the syntax and the operators that can be used.";
			// The caption counts body rows after the loop, so three rules give "(Total: 3)".
			// Adding the grid makes ChildCount nonzero, so later selections of this tab return
			// early.
			var gridView = this.CreateTableGrid(tableContent, "(Total: "+tableContent.bodyRowSet.RowCount.ToString()+")", tip);
			tab.AddChild(gridView);
		}

		private void TabPageConstraints_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			// Nine columns; the unnamed, right-aligned fifth column holds the threshold next to
			// the Requirement sense, and the Index column holds a date or weekday string.
			var tableContent = new TextTableDataSource(
				new TableColumn( "Index" , 70 , 0 ) ,
				new TableColumn( "Skill(s)" , 100 , 1 ) ,
				new TableColumn( "Shift(s)" , 110 , 2 ) ,
				new TableColumn( "Requirement" , 70 , 3 ) ,
				new TableColumn( "", 20 , 4 ) { DefaultAlignment = ColumnHorizontalAlignment.Right } , 
				new TableColumn( "Function" , 70 , 5 ) , 
				new TableColumn( "Weight" , 60 , 6 ) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right} ,
				new TableColumn( "Label" , 100 , 7 ) ,
				new TableColumn( "CoverResourceID" , 100 , 8 ) 
			);		
			
			// Each day rule yields one row per entry, and timestr is worked out once per rule and
			// reused for all of them. A Selector other than ByIndex or ByWeekday leaves timestr
			// empty.
			foreach (DayRule work in this.GetSchedule().Cover.Requests)
			{
				string timestr = "";
				if (work.Selector == DayRule.Kind.ByIndex)
				{
					// work.Index counts days from the earliest rostered day. Slot 0 is that day
					// and slot 2 is two days after it.
					var baseDate = this.GetSchedule().GetStartDate();
					var date = baseDate.AddDays(work.Index);
					// ToShortDateString formats the date with the current culture.
					timestr = date.ToShortDateString();
				}
				else if (work.Selector == DayRule.Kind.ByWeekday)
				{
					timestr = work.Weekday.ToString();
				}
			
				foreach (RequirementLine cover in work.Entries)
				{
					SColor cl = SColors.White;
					// Only skill-selected covers are coloured, using the shift type found under
					// TargetName. A missing or white colour leaves the cell unstyled.
					if (cover.TargetSort == Objective.Scope.Global)
					{
						if (cover.TargetName != null)
						{
							ShiftType shiftType = this.GetSchedule().FindShiftType(cover.TargetName);
							if (shiftType != null)
							{
								cl = MiscUtilities.ParseColorSafe(shiftType.Color);
							}
						}
					}
				
					string penalty;
					// Covers whose Strategy is Constraint have no numeric penalty to show, so the Weight
					// cell shows "-".
					if (cover.Strategy == Objective.FunctionKind.Constraint)
					{
						penalty = "-";
					}
					else
					{
						// The same Calendar.Format is used for Amount here and for Threshold in
						// the row below.
						penalty = Calendar.Format(cover.Amount);
					}

					// The nine cells match the nine columns: day text, skill text from
					// DescribeValue, the optionally coloured shift description, sense name,
					// threshold, function name, penalty or "-", heading and note.
					tableContent.bodyRowSet.AddRow(new[]{
						new ContentAndStyle( timestr ),
						new ContentAndStyle( RequirementLine.DescribeValue( cover.ValueType , cover.LabelText , this.GetSchedule() ) ) ,
						new ContentAndStyle( cover.Describe( this.GetSchedule() ) , cl != SColors.White ? new CellStyle(){ BackgroundColor = cl } : null ) ,
						new ContentAndStyle( Objective.SenseName( cover.Classification ) ) ,
						new ContentAndStyle( Calendar.Format(cover.Threshold) ) ,
						new ContentAndStyle( Objective.FunctionName( cover.Strategy ) ) ,
						new ContentAndStyle( penalty ) ,
						new ContentAndStyle( cover.Heading ) ,
						new ContentAndStyle( cover.Note )
						} );
				}
			}
			
			
			// Block requirements are appended after all day-rule rows, and only when HasBlockCover
			// is true.
			if (this.GetSchedule().HasBlockCover)
			{
				for (int i = 0; i < this.GetSchedule().BlockRequirements.Length; i++)
				{
					var cover = this.GetSchedule().BlockRequirements[i];
					var baseDate = this.GetSchedule().GetStartDate();
					// cover.Day is used as a day offset from the earliest rostered day, the same
					// way as work.Index above.
					var date = baseDate.AddDays(cover.Day);
					string timestr = date.ToShortDateString();

					// This test and the one below check HasMinimum and its negation, so each block
					// requirement adds exactly one row, labelled with either the Minimum or the
					// Maximum sense. In both, the CoverResourceID cell is empty.
					if (cover.HasMinimum)
					{
						string strpenalty;
						if (cover.Function == Objective.FunctionKind.Constraint)
						{
							strpenalty = "-";
						}
						else
						{
							strpenalty = Calendar.Format(cover.Weight);
						}

						// In block rows the Shift(s) cell holds the block's Id with no background
						// colour.
						tableContent.bodyRowSet.AddRow( new ContentAndStyle[]{
							new ContentAndStyle( timestr ),
							new ContentAndStyle( RequirementLine.DescribeValue( cover.Mode , cover.SkillName , this.GetSchedule() ) ),
							new ContentAndStyle( cover.Block.Id ) ,
							new ContentAndStyle( Objective.SenseName( Objective.Sense.Minimum ) ) ,
							new ContentAndStyle( Calendar.Format( cover.Minimum ) ) ,
							new ContentAndStyle( Objective.FunctionName( cover.Function ) ) ,
							new ContentAndStyle( strpenalty ) ,
							new ContentAndStyle( cover.Label ) ,
							new ContentAndStyle( "" )
							} );
					}
				
					if (!cover.HasMinimum)
					{
						string strpenalty;
						if (cover.Function == Objective.FunctionKind.Constraint)
						{
							strpenalty = "-";
						}
						else
						{
							strpenalty = Calendar.Format(cover.Weight);
						}
				
						tableContent.bodyRowSet.AddRow( new ContentAndStyle[]{
							new ContentAndStyle( timestr ),
							new ContentAndStyle( RequirementLine.DescribeValue( cover.Mode , cover.SkillName , this.GetSchedule() ) ),
							new ContentAndStyle( cover.Block.Id ) ,
							new ContentAndStyle( Objective.SenseName( Objective.Sense.Maximum ) ) ,
							new ContentAndStyle( Calendar.Format( cover.Minimum ) ) ,
							new ContentAndStyle( Objective.FunctionName( cover.Function ) ) ,
							new ContentAndStyle( strpenalty ) ,
							new ContentAndStyle( cover.Label ) ,
							new ContentAndStyle( "" )
							} );
					}
				}
			}

			string tip = "Cover constraints are used to specify the min/max numbers of employees required during each shift (or time of day)."+Environment.NewLine+Environment.NewLine+"See the online documentation (https://help.example/support) for more information on this constraint."; 
			// The total counts every body row, day-rule and block rows together.
			var gridView = this.CreateTableGrid(tableContent, "(Total: "+tableContent.bodyRowSet.RowCount.ToString()+")" , tip );
			tab.AddChild(gridView);
		}

		private void TabPageShifts_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			// Four columns; Time Period(s) has a centred header and right-aligned cells.
			var tableContent = new TextTableDataSource(
				new TableColumn("Shift", 60, 0),
				new TableColumn("Label", 160, 1),
				new TableColumn("Time Period(s)", 170, 2) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right },
				new TableColumn("Resources", 170, 3));

			// One row per shift index from 0 to ShiftTypeCount() - 1. The Shift cell always gets
			// the parsed colour as its background, with no White check as in the Cover table.
			for (int i = 0; i < this.GetSchedule().ShiftTypeCount(); i++)
			{
				var shift = this.GetSchedule().GetShiftType(i);
				tableContent.bodyRowSet.AddRow(new[] { new ContentAndStyle(shift.Code, new CellStyle() { BackgroundColor = MiscUtilities.ParseColorSafe(shift.Color) }), new ContentAndStyle(shift.DisplayName), new ContentAndStyle(shift.DescribeIntervals()), new ContentAndStyle(shift.DescribeAssignments()) });
			}

			// The caption uses ShiftTypeCount(), which equals the row count because each index
			// adds one row.
			var gridView = this.CreateTableGrid(tableContent, "(Total: "+this.GetSchedule().ShiftTypeCount().ToString()+")" , null);
			tab.AddChild(gridView);
		}

		private void TabPageContract_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			var tableContent = new TextTableDataSource(
				new TableColumn("Name", 150, 0),
				new TableColumn("Skill(s)", 220, 1),
				new TableColumn("Contract", 170, 2));
			
			// One row per employee index; an employee with null Constraints gets an empty Contract
			// cell.
			for (int i = 0; i < this.GetSchedule().EmployeeCount(); i++)
			{
				var employee = this.GetSchedule().GetEmployee(i);
				var contract = employee.Constraints == null ? "" : employee.Constraints.DisplayName;
				tableContent.bodyRowSet.AddRow(new[]{
					new ContentAndStyle(employee.Name),
					new ContentAndStyle(employee.SkillList),
					new ContentAndStyle(contract)
				});
			}

			var gridView = this.CreateTableGrid(tableContent, "(Total: "+this.GetSchedule().EmployeeCount().ToString()+")", null );
			tab.AddChild(gridView);
		}

		/// <summary>
		/// Gets the component displayed by this tab page
		/// </summary>
		internal override IRosterProgress GetSettings()
		{
			// ReloadAsync passes this search space to SetActiveView after a successful solver run.
			return this.mGrid.GetSearchSpace();
		}

		internal Roster GetTabControl()
		{
			// Every table, the display name, export and the solver commands reach the roster
			// through this call.
			return this.mGrid.InitializeLayout();
		}

		internal ShiftSolverPresenter GetPresenter()
		{
			return this.mGrid;
		}

		internal override IHost GetDocument()
		{
			return this.GetPresenter();
		}

		internal Roster CloneRoster()
		{
			// The three async commands give this clone, not the displayed roster, to their
			// solvers. ReloadAsync later copies its state back with CopyStateFrom; ResetCache is
			// called on the clone before it is handed out.
			var rosteredStaff = this.GetPresenter().InitializeLayout().Clone();
			rosteredStaff.ResetCache();
			return rosteredStaff;
		}

		private Calendar GetSchedule()
		{
			// The roster's problem is the Calendar that feeds every table tab.
			return this.GetTabControl().problem;
		}

		internal override string GetDisplayName()
		{
			// Stays null when there is no roster. An unsaved problem (null FilePath) gets a range
			// from the start date to the date of day DayCount - 1, each as "dd MMM yyyy". A saved
			// one gets its file name, so a path ending in "week1.xml" gives "Roster : week1".
			string ret = null;
			if (this.GetTabControl() != null)
			{
				if (this.GetTabControl().problem.FilePath == null)
				{
					ret = "Roster : "+this.GetTabControl().problem.GetStartDate().ToString("dd MMM yyyy") + " - " + this.GetTabControl().problem.GetDate(this.GetTabControl().problem.DayCount - 1).ToString("dd MMM yyyy");
				}
				else
				{
					ret = "Roster : " + Path.GetFileNameWithoutExtension(this.GetTabControl().problem.FilePath);
				}
			}
			return ret;
		}

		protected override string BuildXml(bool filter)
		{
			// BuildRosterXml gets true for all three flags; any exception is caught and its
			// message returned as the text in place of XML.
			try
			{
				return this.GetPresenter().InitializeLayout().BuildRosterXml(true, true, true);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		internal override string GetProblemPath()
		{
			return this.GetTabControl().problem.FilePath;
		}

		internal override void ExportSolution( string fileName , string title )
		{
			// The file is saved first and then listed as a recent AutoRoster; if SaveRoster
			// throws, nothing is added to the list.
			RosterWriter.SaveRoster(this.GetTabControl() , fileName , title , false);
			Window.AddRecentRoster(new DiskFile(fileName) , RecentInstance.InstanceType.AutoRoster);
		}

		internal static void Close()
		{
		}

		/// <summary>
		/// After the dialog returns OK, four checks run in order: an active solve or fix aborts,
		/// multiple-shift violations abort with an error, an infeasible roster aborts with an
		/// error, and unsupported constraints only warn before the run continues.
		/// </summary>
		internal async Task RunColumnGenerationAsync()
		{
			// Initialise and launch the config window

			var aWindow = new ColumnGenerationDialog(this.Window);
	
			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				if (RosterViewerWindow.CheckSolvingOrFixing("Lower Bound Algorithm"))
				{
					return;
				}
		
				// Check the roster instance to see if it is suitable for the column generation algorithm
				List<string> mm = LowerBoundSolver.FindMultipleShiftViolations(this.GetTabControl().problem);
				if (mm != null && mm.Count > 0)
				{
					var window2 = new MessageDialog(MessageDialog.ERROR_WINDOW, 0 , 0);
					window2.SetTitle("Unable to start column generation algorithm");
					window2.SetMessage("The following constraints have not yet been implemented in the column generation"+Environment.NewLine+"algorithms and so the the column generation cannot be used on this instance: "+Environment.NewLine+Environment.NewLine);
					
					//Examine the matches and write it to the message window
					foreach( string s in mm )
					{
						// Each constraint name is appended on its own line to the text already in
						// the dialog.
						window2.SetMessage( window2.GetMessage() + s + Environment.NewLine);
					}
					window2.Show();
					return;
				}


				// Check to see if roster uses is feasible (and can therefore be used as an initial roster in the column generation algorithm)
				if (!this.GetTabControl().IsFeasible())
				{
					var window2 = new MessageDialog(MessageDialog.ERROR_WINDOW , 0 , 0);
					window2.SetTitle("Unable to start column generation algorithm");
					window2.SetMessage("The current roster is not feasible it contains broken hard"+Environment.NewLine+"constraints). A feasible initial roster is required by the column"+Environment.NewLine+"generation algorithm."+Environment.NewLine+"Use the solver and/or relax some of the hard constraints to soft"+Environment.NewLine+"constraints to create a feasible initial roster before calling the"+Environment.NewLine+"column generation algorithm.");
					window2.Show();
					return;
				}

				List<string> unsupported = LowerBoundSolver.FindUnsupportedConstraints(this.GetTabControl().problem);
				if (unsupported != null && unsupported.Count > 0)
				{
					var windowLB = new MessageDialog(MessageDialog.ERROR_WINDOW , 0 , 0);
					windowLB.SetTitle("Lower bound info");
					windowLB.SetMessage("The following constraints have not yet been implemented in the column generation"+Environment.NewLine+"algorithms and so the lower bound (although valid) may be a lot lower than the"+Environment.NewLine+"optimal solution value: "+Environment.NewLine+Environment.NewLine);
					
					//Examine the matches and write it to the message window
					foreach( string s in unsupported )
					{
						windowLB.SetMessage( windowLB.GetMessage() + s + Environment.NewLine);
					}
					// Awaited, so the solver starts only after the user closes this warning.
					await windowLB.ShowAwaitClose();
				}

				var oldRoster = this.CloneRoster();
				string oldTitle = this.Window.Title;
				// GetTotalMemory(true) waits for a garbage collection before measuring; the figure
				// is handed to the progress window.
				float totMem = GC.GetTotalMemory(true);

				var main = (LowerBoundSolver)null;
				Close();
				try
				{
					main = new LowerBoundSolver();
					main.Verbose = false;
					main.SaveResults = false;
					// int.Parse throws FormatException on non-numeric text; the catch then leaves
					// any setting after the failed one at its previous value.
					main.ColumnsPerRound = int.Parse(aWindow.MaxColumnsBox.Text);
					main.MaxRounds = int.Parse(aWindow.MaxPricingProblemsBox.Text);
				}
				catch(Exception)
				{
				}
		
				// The progress window gets the token source and SolveAsync gets its token; the
				// source is disposed once the solve returns.
				var source = new System.Threading.CancellationTokenSource();
		
				var window = new SolverProgressWindow( this.Window , source , totMem );
				window.InitColgenHeader();
				window.Show();

				// Progress<T> posts reports to the synchronization context captured when it is
				// created here, so the lambda updates textTotal on that context and forces a
				// render.
				IProgress<string> progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				main.SolutionUpdated += ( o , d ) => { progress.Report( d.Name ); };
				// The result's Key is the summary shown in the first dialog, and its Value is the
				// solution text shown on request.
				var rosterCG = await main.SolveAsync( oldRoster , source.Token );
				
				source.Dispose();
				window.Close();
		
				this.Window.Title = oldTitle;

				// The results are shown only for a run that was not cancelled; the title is
				// restored either way.
				if (!window.IsCancelled())
				{
					var window3 = new MessageDialog(new string[] { "View Solution", "Close" } , 0 , 1);

					window3.SetTitle("Lower bound algorithm finished");
					window3.SetMessage( rosterCG.Key );
					window3.SetMessageFont( Theme.Current.FixedWidthGlyphTypeface );
					window3.SetMessageFontSize( 12 );
					
					var result3 = await window3.ShowAwaitClose();
					// An OK result opens a second dialog holding rosterCG.Value in the same
					// fixed-width font.
					if (result3 == WindowResult.OK)
					{
						var window4 = new MessageDialog(new string[] { "Close" } , 0 , 0);
						window4.SetTitle("Lower bound solution");
						window4.SetMessage( rosterCG.Value );
						window4.SetMessageFont( Theme.Current.FixedWidthGlyphTypeface );
						window4.SetMessageFontSize( 12 );
					
						window4.Show();
					}
				}
			}
		}

		/// <summary>
		/// Shows the improvement settings, runs the search on a clone of the roster, and lists what
		/// it found in an AssignmentsWindow tied to the presenter.
		/// </summary>
		internal async Task FindImprovementsAsync()
		{
			// Initialise and launch the config window

			var aWindow = new FindImprovementsWindow(this.Window);

			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				var oldRoster = this.CloneRoster();
				string oldTitle = this.Window.Title;
				float totMem = GC.GetTotalMemory(true);

				// These defaults stay in effect if parsing fails before either is assigned;
				// maxImprovements is the limit given to EvaluateAsync.
				int maxImprovements = 100;
				int maxChanges = 8;
				ISearchSource search = null;
				try
				{
					var sink = new IProgressSink();
					search = sink;
					sink.VerboseLogging = false;
					maxImprovements = int.Parse(aWindow.MaxImprovementsBox.Text);
					maxChanges = int.Parse(aWindow.MaxChangesBox.Text);
					// These three limits are fixed here and are not taken from the dialog.
					sink.MaxChainLength = 300;
					sink.NextMoveMaxBlockSize = 5;
					sink.MaxBlockSizeAtDepthZero = 2;
					sink.PenaltyCap = int.Parse(aWindow.RelaxationWeightBox.Text);
					sink.MaxChanges = maxChanges;
					if (aWindow.TimeLimitCheckBox.IsChecked)
					{
						sink.UseTimeLimit = true;
						// The box is read as seconds, so 30 becomes 30000 ms.
						sink.TimeLimitMs = int.Parse(aWindow.TimeLimitBox.Text)*1000;
					}
					else
					{
						sink.UseTimeLimit = false;
					}
				}
				catch(Exception)
				{
				}

				var source = new System.Threading.CancellationTokenSource();

				var window = new SolverProgressWindow( this.Window , source , totMem );
				window.InitImprovementHeader();
				window.Show();

				IProgress<string> progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				search.AddProgressHandler( ( o , d ) => { progress.Report( d.Name ); } );
				// The collected improvements go straight to PopulateTable, with -1 as its second
				// argument.
				TopNCollector found = await search.EvaluateAsync( oldRoster , maxImprovements , source.Token );

				source.Dispose();
				window.Close();

				this.Window.Title = oldTitle;

				var owner = this.Window;
				// Each dimension is the owner's size minus 100, capped at 840 by 680 and floored
				// at 10: an owner 1000 wide gives 840, 600 gives 500, and 50 gives 10.
				var assignments = new AssignmentsWindow(owner, this.GetPresenter())
				{
					WindowSize = new SSize(Math.Max(10d, Math.Min(840d, owner.Container.Width - 100d)), Math.Max(10d, Math.Min(680d, owner.Container.Height - 100d)))
				};
				assignments.CenterOnParent();
				assignments.PopulateTable(found, -1);
				assignments.Show();
			}
		}

		/// <summary>
		/// Runs one of two solvers on a clone of the roster and, unless cancelled, copies the
		/// result into the displayed roster.
		/// </summary>
		internal override async Task ReloadAsync()
		{
			// Initialise and launch the config window

			var aWindow = new SolverSettingsWindow(this.Window);
	
			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				var oldRoster = this.CloneRoster();
				string oldTitle = this.Window.Title;
				float totMem = GC.GetTotalMemory(true);

				IRosterReport mySol = null;
				try
				{
					// Index 1 selects the branch-and-price RosterSolver and any other index the
					// StandardSolver; only the first path checks CheckSolvingOrFixing and calls
					// Close.
					if (aWindow.AlgorithmComboBox.SelectedIndex == 1)	
					{
						if (RosterViewerWindow.CheckSolvingOrFixing("Branch & Price Algorithm"))
						{
							return;
						}

						Close();
						var bpSolver = new RosterSolver();
						mySol = bpSolver;
						bpSolver.ProcessType = StandardSolver.ConstraintKind.B1V1;
						bpSolver.Verbose = true;
						// Time limits are entered in seconds; HardWeightTextBox feeds Granularity
						// here and HardWeight for the standard solver.
						bpSolver.TimeLimitMs = int.Parse(aWindow.TimeLimitTextBox.Text)*1000;
						bpSolver.Granularity = int.Parse(aWindow.HardWeightTextBox.Text);
						bpSolver.Seed = int.Parse(aWindow.RandomSeedTextBox.Text);
					}
					else
					{
						var stdSolver = new StandardSolver();
						mySol = stdSolver;
						stdSolver.ProcessType = StandardSolver.ConstraintKind.B1V1;
						stdSolver.SetRandomSeed(int.Parse(aWindow.RandomSeedTextBox.Text));
						stdSolver.doLog = true;
						stdSolver.TimeoutMillisecs = int.Parse(aWindow.TimeLimitTextBox.Text)*1000;
						stdSolver.HardWeight = int.Parse(aWindow.HardWeightTextBox.Text);
						stdSolver.MaxDepth = int.Parse(aWindow.MaxDepthTextBox.Text);
						stdSolver.NextMovesBlockSize = int.Parse(aWindow.NextMovesBlockSizeTextBox.Text);
						stdSolver.FirstMoveBlockSize = int.Parse(aWindow.FirstMoveBlockSizeTextBox.Text);
						stdSolver.UseConstructionHeuristics = aWindow.ConstructionHeuristicsCheckBox.IsChecked;
						// This cast needs the combo box items to follow the order of the
						// StatusCode values.
						stdSolver.PhaseTwoIntensity = (StatusCode)aWindow.PhaseTwoIntensityComboBox.SelectedIndex;
						stdSolver.LargeInstance = aWindow.LargeInstanceCheckBox.IsChecked;
					}
				}
				catch(Exception)
				{
				}

				var source = new System.Threading.CancellationTokenSource();

				var window = new SolverProgressWindow( this.Window , source , totMem );
				window.Show();
	
				IProgress<string> progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				mySol.Changed += (o,d) => { progress.Report( d.Name ); };
				// BuildAsync returns the summary text shown in the final dialog.
				string summary = await mySol.BuildAsync( oldRoster , source.Token);

				source.Dispose();

				// On cancel only the window and title are reset; no state is copied back from the
				// clone.
				if (window.IsCancelled())
				{
					window.Close();
					this.Window.Title = oldTitle;
				}
				else
				{
					// The solver ran on the copy from CloneRoster; only this call moves its result
					// into the roster on screen. It comes before ReloadModel and RefreshContent so
					// that the grid is rebuilt from the copied solution.
					this.GetTabControl().CopyStateFrom( oldRoster , true );
					this.GetPresenter().ReloadModel();
					this.Window.SetActiveView( this.GetSettings() );
					this.Window.MainPanel.Refresh();
					this.GetPresenter().RefreshContent();
					// The progress window closes only after the grid refresh, so it stays visible
					// while the view is rebuilt.
					window.Close();
					this.Window.Title = oldTitle;

					// The summary is shown in a fixed-width font at size 12, without awaiting the
					// dialog.
					var window2 = new MessageDialog(new string[] { "Close" } , 0 , 0);
					window2.SetTitle("Solver finished");
					window2.SetMessage( summary );
					window2.SetMessageFont( Theme.Current.FixedWidthGlyphTypeface );
					window2.SetMessageFontSize( 12 );
					window2.Show();
				}
			}
		}
	}
}
