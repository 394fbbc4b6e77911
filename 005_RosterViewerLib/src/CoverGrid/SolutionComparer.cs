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
using global::A;
using global::a;

namespace CoverGrid
{
	/// <summary>
	/// Class SolutionComparer.
	/// </summary>
	internal class SolutionComparer : RosterTabBase
	{
		// The tab page containing the grid view

		private SimpleTabItem mTabPageRoster;
		protected override SimpleTabItem GetSelectableTab() { return mTabPageRoster; }
	
		private SimpleTabItem mTabPageXml;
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
			// The roster tab is added first and is what GetSelectableTab returns. The grid content
			// is put on it below, once the grid exists.
			this.mTabPageRoster = new SimpleTabItem();
			this.mTabPageRoster.Header = "Roster";
			this.Tabs.AddTab(this.mTabPageRoster);

			var tabStaff = new SimpleTabItem();
			tabStaff.Header = "Staff";
			// The handlers take only the event args. Each one fills its tab from the schedule the
			// first time the tab is selected.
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
			// The XML tab gets no table. It is refreshed through RefreshXmlPreviewAsync each time
			// it is selected.
			this.mTabPageXml.Selected += RefreshXmlPreviewAsync;
			this.Tabs.AddTab(this.mTabPageXml);
	
			this.mGrid = new ShiftSolverPresenter(this, stuff);
			this.GetSelectableTab().AddChild(this.mGrid.Content());

			this.Window.UpdateDispatcher(true);
		}

		private void TabPageRules_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			var tableContent = new TextTableDataSource(
				new TableColumn( "Rule" , 200, 0),
				new TableColumn( "Penalty" , 200, 1),
				new TableColumn( "Label" , 200, 2)
			);

			for (int i = 0; i < this.GetSchedule().mRules.Length; i++)
			{
				var rule = this.GetSchedule().mRules[i];
				tableContent.bodyRowSet.AddRow(new ContentAndStyle[] { new ContentAndStyle(rule.ToString()), new ContentAndStyle(rule.NumericPenalty.ToString()), new ContentAndStyle(rule.mID) });
			}

			string tip = "Rules can be used to define custom constraints and objectives which cannot be modelled using any of the other constraints such as Patterns, Workload, Cover etc."+Environment.NewLine+Environment.NewLine+"See the online documentation (https://help.example/support) for more information on the syntax and the operators that can be used.";
			var gridView = this.CreateTableGrid(tableContent, "(Total: "+tableContent.bodyRowSet.RowCount.ToString()+")", tip);
			tab.AddChild(gridView);
		}

		private void TabPageConstraints_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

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
			
			foreach (CoverGroup work in this.GetSchedule().Cover.Entries)
			{
				// Covers whose selection is neither date based nor day of week leave the Index
				// cell blank.
				string timestr = "";
				if (work.mTargetSelection == CoverGroup.TargetDateSelection.DateBased)
				{
					// mTargetSlot counts days from the earliest rostered day. Slot 0 is that day
					// and slot 2 is two days after it.
					var baseDate = this.GetSchedule().mEarliestRosteredDate;
					var ddd = baseDate.AddDays(work.mTargetSlot);
					timestr = ddd.ToShortDateString();
				}
				else if (work.mTargetSelection == CoverGroup.TargetDateSelection.DayOfWeek)
				{
					timestr = work.mTargetDay.ToString();
				}
			
				foreach (ConstraintItem cover in work.mCovers)
				{
					SColor cl = SColors.White;
					// Only skill-selected covers are coloured, using the shift type found under
					// mSkillID. A missing or white colour leaves the cell unstyled.
					if (cover.mSelector == Requirement.RequirementKind.SkillID)
					{
						if (cover.mSkillID != null)
						{
							Shift sft = this.GetSchedule().GetShiftType(cover.mSkillID);
							if (sft != null)
							{
								cl = MiscUtilities.ParseColorSafe(sft.mColour);
							}
						}
					}
				
					string penalty;
					// Covers flagged InViolation have no numeric penalty to show, so the Weight
					// cell shows "-".
					if (cover.mCoverPenalty == Requirement.RequirementFlag.InViolation)
					{
						penalty = "-";
					}
					else
					{
						penalty = Schedule.FormatNumber(cover.mPenalty);
					}

					tableContent.bodyRowSet.AddRow(new[]{
						new ContentAndStyle( timestr ),
						new ContentAndStyle( ConstraintItem.Describe( cover.mSkillIDs , cover.mStaffHourlyContractCustomFilter , this.GetSchedule() ) ) ,
						new ContentAndStyle( cover.DescribeTargetShifts( this.GetSchedule() ) , cl != SColors.White ? new CellStyle(){ BackgroundColor = cl } : null ) ,
						new ContentAndStyle( Requirement.Describe( cover.mMinMaxSelector ) ) ,
						new ContentAndStyle( Schedule.FormatNumber(cover.mRequired) ) ,
						new ContentAndStyle( Requirement.Describe( cover.mCoverPenalty ) ) ,
						new ContentAndStyle( penalty ) ,
						new ContentAndStyle( cover.mLabel ) ,
						new ContentAndStyle( cover.mResourceID )
						} );
				}
			}
			
			
			if (this.GetSchedule().HasAssignedOnlyCover)
			{
				// An assigned-only cover adds one row per bound it has, so a single cover can
				// yield two rows or none. Their CoverResourceID cell is left blank.
				for (int i = 0; i < this.GetSchedule().AssignedOnlyCovers.Length; i++)
				{
					var cover = this.GetSchedule().AssignedOnlyCovers[i];
					var baseDate = this.GetSchedule().mEarliestRosteredDate;
					// mTargetDay is used as a day offset from the earliest rostered day, the same
					// way as mTargetSlot above.
					var ddd = baseDate.AddDays(cover.mTargetDay);
					string timestr = ddd.ToShortDateString();

					if (cover.mHasMinimum)
					{
						string strpenalty;
						if (cover.mMinCoverPenalty == Requirement.RequirementFlag.InViolation)
						{
							strpenalty = "-";
						}
						else
						{
							strpenalty = Schedule.FormatNumber(cover.MinimumPenalty());
						}

						tableContent.bodyRowSet.AddRow( new ContentAndStyle[]{
							new ContentAndStyle( timestr ),
							new ContentAndStyle( ConstraintItem.Describe( cover.mSkillIDs , cover.mStaffHourlyContractCustomFilter , this.GetSchedule() ) ),
							new ContentAndStyle( cover.mTarget.mName ) ,
							new ContentAndStyle( Requirement.Describe( Requirement.RequirementBound.Minimum ) ) ,
							new ContentAndStyle( Schedule.FormatNumber( cover.mMinRequired ) ) ,
							new ContentAndStyle( Requirement.Describe( cover.mMinCoverPenalty ) ) ,
							new ContentAndStyle( strpenalty ) ,
							new ContentAndStyle( cover.mMinLabel ) ,
							new ContentAndStyle( "" )
							} );
					}
				
					if (cover.mHasMaximum)
					{
						string strpenalty;
						if (cover.mMaxCoverPenalty == Requirement.RequirementFlag.InViolation)
						{
							strpenalty = "-";
						}
						else
						{
							strpenalty = Schedule.FormatNumber(cover.MaximumPenalty());
						}
				
						tableContent.bodyRowSet.AddRow( new ContentAndStyle[]{
							new ContentAndStyle( timestr ),
							new ContentAndStyle( ConstraintItem.Describe( cover.mSkillIDs , cover.mStaffHourlyContractCustomFilter , this.GetSchedule() ) ),
							new ContentAndStyle( cover.mTarget.mName ) ,
							new ContentAndStyle( Requirement.Describe( Requirement.RequirementBound.Maximum ) ) ,
							new ContentAndStyle( Schedule.FormatNumber( cover.mMaxRequired ) ) ,
							new ContentAndStyle( Requirement.Describe( cover.mMaxCoverPenalty ) ) ,
							new ContentAndStyle( strpenalty ) ,
							new ContentAndStyle( cover.mMaxLabel ) ,
							new ContentAndStyle( "" )
							} );
					}
				}
			}

			string tip = "Cover constraints are used to specify the min/max numbers of employees required during each shift (or time of day)."+Environment.NewLine+Environment.NewLine+"See the online documentation (https://help.example/support) for more information on this constraint."; 
			var gridView = this.CreateTableGrid(tableContent, "(Total: "+tableContent.bodyRowSet.RowCount.ToString()+")" , tip );
			tab.AddChild(gridView);
		}

		private void TabPageShifts_Selected(SimpleSelectionChangedEventArgs e)
		{
			var tab = (SimpleTabItem)e.NewItem;

			// If the tab has already been populated then it already has children
			if (tab.ChildCount != 0)
				return;

			var tableContent = new TextTableDataSource(
				new TableColumn("Shift", 60, 0),
				new TableColumn("Label", 160, 1),
				new TableColumn("Time Period(s)", 170, 2) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right },
				new TableColumn("Resources", 170, 3));

			for (int i = 0; i < this.GetSchedule().ShiftCount(); i++)
			{
				var shift = this.GetSchedule().GetShiftType(i);
				tableContent.bodyRowSet.AddRow(new[] { new ContentAndStyle(shift.mShiftID, new CellStyle() { BackgroundColor = MiscUtilities.ParseColorSafe(shift.mColour) }), new ContentAndStyle(shift.mLabel), new ContentAndStyle(shift.TimePeriodToString()), new ContentAndStyle(shift.ResourceToString()) });
			}

			var gridView = this.CreateTableGrid(tableContent, "(Total: "+this.GetSchedule().ShiftCount().ToString()+")" , null);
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
			
			for (int i = 0; i < this.GetSchedule().Count(); i++)
			{
				var sta = this.GetSchedule().GetStaff(i);
				// Staff without a contract show an empty Contract cell.
				var Ctrt = sta.mCtrt == null ? "" : sta.mCtrt.mName;
				tableContent.bodyRowSet.AddRow(new[]{
					new ContentAndStyle(sta.mName),
					new ContentAndStyle(sta.SkillsToString()),
					new ContentAndStyle(Ctrt)
				});
			}

			var gridView = this.CreateTableGrid(tableContent, "(Total: "+this.GetSchedule().Count().ToString()+")", null );
			tab.AddChild(gridView);
		}

		/// <summary>
		/// Gets the component displayed by this tab page
		/// </summary>
		internal override IRosterProgress GetSettings()
		{
			return this.mGrid.Content();
		}

		internal Roster GetTabControl()
		{
			return this.mGrid.InitializeLayout();
		}

		internal ShiftSolverPresenter Save()
		{
			return this.mGrid;
		}

		internal override IHost GetDocument()
		{
			return this.Save();
		}

		/// <summary>
		/// Hands every run a Clone of the displayed roster, validated first, so the solvers never
		/// work on the roster the grid shows.
		/// </summary>
		internal Roster Refresh2()
		{
			var rosteredStaff = this.Save().InitializeLayout().Clone();
			rosteredStaff.Validate();
			return rosteredStaff;
		}

		private Schedule GetSchedule()
		{
			return this.GetTabControl().mSchedule;
		}

		internal override string GetDisplayName()
		{
			// This returns null when there is no roster. A roster with no loaded file is named by
			// its rostered date range, and a loaded one by its file name without the extension.
			string ret = null;
			if (this.GetTabControl() != null)
			{
				if (this.GetTabControl().mSchedule.mLoadedFileName == null)
				{
					ret = "Roster : "+this.GetTabControl().mSchedule.mEarliestRosteredDate.ToString("dd MMM yyyy") + " - " + this.GetTabControl().mSchedule.GetLastRosteredDay().ToString("dd MMM yyyy");
				}
				else
				{
					ret = "Roster : " + Path.GetFileNameWithoutExtension(this.GetTabControl().mSchedule.mLoadedFileName);
				}
			}
			return ret;
		}

		protected override string BuildXml(bool filter)
		{
			try
			{
				// Failures come back as the message text, so the XML tab shows the error in place
				// of the document and does not throw.
				return this.Save().InitializeLayout().ToEmailString(true, true, true);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		internal override string GetProblemPath()
		{
			return this.GetTabControl().mSchedule.mLoadedFileName;
		}

		internal override void ExportSolution( string fileName , string title )
		{
			RosterHelper.SaveToFile(this.GetTabControl() , fileName , title , false);
			// The exported file is added to the recent list as an AutoRoster entry.
			Window.AddRecentRoster(new DiskFile(fileName) , RecentInstance.InstanceType.AutoRoster);
		}

		internal static void Close()
		{
		}

		internal async Task RunColumnGenerationAsync()
		{
			// Initialise and launch the config window

			var aWindow = new ColumnGenerationDialog(this.Window);
	
			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				// The checks run in this order: another solve in progress, constraints the
				// algorithm cannot handle, an infeasible start roster, and last constraints that
				// only weaken the bound. Only the last one lets the run continue.
				if (RosterViewerWindow.CheckSolvingOrFixing("Lower Bound Algorithm"))
				{
					return;
				}
		
				// Check the roster instance to see if it is suitable for the column generation algorithm
				List<string> mm = ColumnGenerator.FindErrorsForLBScript(this.GetTabControl().mSchedule);
				if (mm != null && mm.Count > 0)
				{
					var window2 = new MessageDialog(MessageDialog.ERROR_WINDOW, 0 , 0);
					window2.SetTitle("Unable to start column generation algorithm");
					window2.SetMessage("The following constraints have not yet been implemented in the column generation"+Environment.NewLine+"algorithms and so the the column generation cannot be used on this instance: "+Environment.NewLine+Environment.NewLine);
					
					//Examine the matches and write it to the message window
					foreach( string s in mm )
					{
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

				List<string> mmLB = ColumnGenerator.FindMissingLBScriptProgramming(this.GetTabControl().mSchedule);
				if (mmLB != null && mmLB.Count > 0)
				{
					var windowLB = new MessageDialog(MessageDialog.ERROR_WINDOW , 0 , 0);
					windowLB.SetTitle("Lower bound info");
					windowLB.SetMessage("The following constraints have not yet been implemented in the column generation"+Environment.NewLine+"algorithms and so the lower bound (although valid) may be a lot lower than the"+Environment.NewLine+"optimal solution value: "+Environment.NewLine+Environment.NewLine);
					
					//Examine the matches and write it to the message window
					foreach( string s in mmLB )
					{
						windowLB.SetMessage( windowLB.GetMessage() + s + Environment.NewLine);
					}
					// This is awaited so the run starts only after the user dismisses the warning.
					await windowLB.ShowAwaitClose();
				}

				var oldRoster = this.Refresh2();
				string oldTitle = this.Window.Title;
				// Passing true makes GetTotalMemory run a collection before reading, so the figure
				// given to the progress window leaves out garbage already freed.
				float totMem = GC.GetTotalMemory(true);

				var main = (ColumnGenerator)null;
				Close();
				try
				{
					main = new ColumnGenerator();
					main.doSubProblemLog = false;
					main.cgPricingProbLog = false;
					main.MaxColumns = int.Parse(aWindow.MaxColumnsBox.Text);
					main.MaxPricingProblems = int.Parse(aWindow.MaxPricingProblemsBox.Text);
				}
				catch(Exception)
				{
				}
		
				var source = new System.Threading.CancellationTokenSource();
		
				var window = new SolverProgressWindow( this.Window , source , totMem );
				window.InitColgenHeader();
				window.Show();

				// Progress posts each Report to the context that was current when it was built
				// here, so solver callbacks update the text on that context; Render forces the new
				// text to be drawn at once.
				var progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				main.AddProgressHandler( ( o , d ) => { progress.Report( d.GetString() ); } );
				var rosterCG = await main.Run( oldRoster , source.Token );
				
				// Disposed only after the run has returned, so the token stays valid for the whole
				// search.
				source.Dispose();
				window.Close();
		
				this.Window.Title = oldTitle;

				// A cancelled run shows no summary.
				if (!window.IsCancelled())
				{
					var window3 = new MessageDialog(new string[] { "View Solution", "Close" } , 0 , 1);

					window3.SetTitle("Lower bound algorithm finished");
					window3.SetMessage( rosterCG.mSummary );
					window3.SetMessageFont( Theme.Current.FixedWidthGlyphTypeface );
					window3.SetMessageFontSize( 12 );
					
					var result3 = await window3.ShowAwaitClose();
					if (result3 == WindowResult.OK)
					{
						var window4 = new MessageDialog(new string[] { "Close" } , 0 , 0);
						window4.SetTitle("Lower bound solution");
						window4.SetMessage( rosterCG.mSolution );
						window4.SetMessageFont( Theme.Current.FixedWidthGlyphTypeface );
						window4.SetMessageFontSize( 12 );
					
						window4.Show();
					}
				}
			}
		}

		internal async Task FindImprovementsAsync()
		{
			// Initialise and launch the config window

			var aWindow = new FindImprovementsWindow(this.Window);

			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				var oldRoster = this.Refresh2();
				string oldTitle = this.Window.Title;
				float totMem = GC.GetTotalMemory(true);

				int maxImprovements = 100;
				int maxChanges = 8;
				ISearchSource search = null;
				// A parse failure stops this block at that line: settings set after it keep their
				// defaults, and maxImprovements stays 100 and maxChanges 8 if their boxes fail.
				try
				{
					var sink = new IProgressSink();
					search = sink;
					sink.VerboseLogging = false;
					maxImprovements = int.Parse(aWindow.MaxImprovementsBox.Text);
					maxChanges = int.Parse(aWindow.MaxChangesBox.Text);
					// Chain length and block sizes are fixed here; the dialog does not expose
					// them.
					sink.MaxChainLength = 300;
					sink.NextMoveMaxBlockSize = 5;
					sink.MaxBlockSizeAtDepthZero = 2;
					sink.PenaltyCap = int.Parse(aWindow.RelaxationWeightBox.Text);
					sink.MaxChanges = maxChanges;
					if (aWindow.TimeLimitCheckBox.IsChecked)
					{
						sink.UseTimeLimit = true;
						// The box holds seconds and the sink takes milliseconds: 90 becomes 90000.
						// Int multiplication limits the box to 2147483 seconds.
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

				var progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				search.AddProgressHandler( ( o , d ) => { progress.Report( d.GetString() ); } );
				TopNCollector found = await search.EvaluateAsync( oldRoster , maxImprovements , source.Token );

				source.Dispose();
				window.Close();

				this.Window.Title = oldTitle;

				var owner = this.Window;
				var assignments = new AssignmentsWindow(owner, this.Save())
				{
					WindowSize = new SSize(Math.Max(10d, Math.Min(840d, owner.Container.Width - 100d)), Math.Max(10d, Math.Min(680d, owner.Container.Height - 100d)))
				};
				assignments.CenterOnParent();
				assignments.PopulateTable(found, -1);
				assignments.Show();
			}
		}

		internal override async Task ReloadAsync()
		{
			// Initialise and launch the config window

			var aWindow = new SolverSettingsWindow(this.Window);
	
			var result = await aWindow.ShowAwaitClose();
			if (result == WindowResult.OK)
			{
				var oldRoster = this.Refresh2();
				string oldTitle = this.Window.Title;
				float totMem = GC.GetTotalMemory(true);

				ISolver mySol = null;
				// As in the other runs, a parse failure ends this block early, and any later
				// setting keeps its default.
				try
				{
					// Index 1 selects branch and price, and any other index selects the standard
					// solver. Only the branch and price path checks for a run already in progress.
					if (aWindow.AlgorithmComboBox.SelectedIndex == 1)	
					{
						if (RosterViewerWindow.CheckSolvingOrFixing("Branch & Price Algorithm"))
						{
							return;
						}

						Close();
						var bpSolver = new BranchPriceSolver();
						mySol = bpSolver;
						bpSolver.ProcessType = ConstraintKind.B1V1;
						bpSolver.doLog = true;
						// Seconds to milliseconds, as in the improvement search: 30 becomes 30000.
						bpSolver.TimeoutMillisecs = int.Parse(aWindow.TimeLimitTextBox.Text)*1000;
						bpSolver.HardWeight = int.Parse(aWindow.HardWeightTextBox.Text);
						bpSolver.SetRandomSeed(int.Parse(aWindow.RandomSeedTextBox.Text));
					}
					else
					{
						var stdSolver = new StandardSolver();
						mySol = stdSolver;
						stdSolver.ProcessType = ConstraintKind.B1V1;
						stdSolver.SetRandomSeed(int.Parse(aWindow.RandomSeedTextBox.Text));
						stdSolver.doLog = true;
						stdSolver.TimeoutMillisecs = int.Parse(aWindow.TimeLimitTextBox.Text)*1000;
						stdSolver.HardWeight = int.Parse(aWindow.HardWeightTextBox.Text);
						stdSolver.MaxDepth = int.Parse(aWindow.MaxDepthTextBox.Text);
						stdSolver.NextMovesBlockSize = int.Parse(aWindow.NextMovesBlockSizeTextBox.Text);
						stdSolver.FirstMoveBlockSize = int.Parse(aWindow.FirstMoveBlockSizeTextBox.Text);
						stdSolver.UseConstructionHeuristics = aWindow.ConstructionHeuristicsCheckBox.IsChecked;
						// This cast needs the combo box items to follow the order of the
						// SolverMode values.
						stdSolver.PhaseTwoIntensity = (SolverMode)aWindow.PhaseTwoIntensityComboBox.SelectedIndex;
						stdSolver.LargeInstance = aWindow.LargeInstanceCheckBox.IsChecked;
					}
				}
				catch(Exception)
				{
				}

				var source = new System.Threading.CancellationTokenSource();

				var window = new SolverProgressWindow( this.Window , source , totMem );
				window.Show();
	
				var progress = new Progress<string>( ( s ) => { window.textTotal.Text = s; window.textTotal.Refresh(); SimpleGraphicsManager.Current.Render(); } );
				mySol.AddProgressHandler( (o,d) => { progress.Report( d.GetString() ); } );
				string summary = await mySol.GetQuickSolution( oldRoster , source.Token);

				source.Dispose();

				// A cancelled run is never copied back, so the roster on screen stays as it was.
				// In both paths the window closes and the title is put back.
				if (window.IsCancelled())
				{
					window.Close();
					this.Window.Title = oldTitle;
				}
				else
				{
					// The solver ran on the copy from Refresh2; only this call moves its result
					// into the roster on screen. It comes before ReloadModel and RefreshContent so
					// that the grid is rebuilt from the copied solution.
					this.GetTabControl().CopySolutionFrom( oldRoster , true );
					this.Save().ReloadModel();
					this.Window.SetActiveView( this.GetSettings() );
					this.Window.MainPanel.Refresh();
					this.Save().RefreshContent();
					window.Close();
					this.Window.Title = oldTitle;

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
