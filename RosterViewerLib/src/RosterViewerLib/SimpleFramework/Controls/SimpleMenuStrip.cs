/*
 * Builds the main window's top strip: File, Solver, Tools and Help drop-down buttons plus a
 * right-aligned close button. Each item's handler forwards to the RosterViewerWindow passed in, or
 * to its current roster panel. Which items are enabled or visible is driven by the
 * RosterSettingsPanelVisible setter, which maps each SearchPhaseKind to a fixed set of states.
 * AllowSolutionExtract shows or hides the save entry, and UpdateRecentRostersMenuStrip rebuilds
 * the recent-rosters submenu from settings. The constructor leaves the strip in the same state the
 * Fourth phase produces.
 */
using CoverGrid;
using Optimization;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Collections.Generic;
using System.IO;

namespace RosterViewerLib.SimpleFramework.Controls
{
	internal class SimpleMenuStrip : ToolBarBase
	{
		/// <summary>
		/// Stored only; changing it has no other effect inside this class.
		/// </summary>
		private bool rosterVisible;

		private ToolBarMenuButton solverMenuItem;

		private ToolBarButton closeButton;

		private SimpleMenuItem openRoster;

		private SimpleMenuItem exitMenuItem;

		private SimpleMenuItem saveSolutionAsMenuItem;

		private SimpleMenuItem recentRostersMenuItem;

		private SimpleMenuItem compareSolutionsMenuItem;

		/// <summary>
		/// Unlike the other item fields this one is internal, so code outside the class can reach
		/// its state.
		/// </summary>
		internal SimpleMenuItem compareToRecordedSolutionMenuItem;

		private SimpleMenuItem compareTwoSolutionsMenuItem;

		private SimpleMenuItem recordSolutionForComparingToMenuItem;

		private SimpleMenuItem findImprovementsMenuItem;

		private SimpleMenuItem lowerBoundToolStripMenuItem;

		private SimpleMenuSeparator toolStripSeparator6;

		private RosterViewerWindow mainWindow;

		/// <summary>
		/// Starts at Fourth to match the constructor's initial disabled state. The setter only acts
		/// on a change, so assigning Fourth first does nothing.
		/// </summary>
		private SearchPhaseKind rosterSettingsPanelType = SearchPhaseKind.Fourth;

		internal SimpleMenuStrip(RosterViewerWindow mainWindow)
		{
			this.mainWindow = mainWindow;

			this.LeftPadding = 0.0;
			this.RightPadding = 2.0;

			// These sizes are shared by all four drop-down buttons so they line up.
			double fontSize = 11.0;
			double leftPadding = 6.0;
			double rightPadding = 6.0;
			double buttonHeight = 20.0;

			ToolBarMenuButton fileMenuItem = new ToolBarMenuButton(this)
			{
				Label = "File",
				FontSize = fontSize,
				LeftPadding = leftPadding,
				RightPadding = rightPadding,
				buttonHeight = buttonHeight
			};
			fileMenuItem.Click += MenuItem_Click;

			List<SimpleMenuItem> fileMenuItemItems = new List<SimpleMenuItem>();

			openRoster = new SimpleMenuItem();
			openRoster.Header = "Open Roster";
			openRoster.IconImageRenderer = RosterViewerWindow.imageProvider.OpenFileIcon();
			openRoster.Click += new EventHandler<MenuItemClickedEventArgs>(OpenRosterMenuItem_Click);
			fileMenuItemItems.Add(openRoster);

			saveSolutionAsMenuItem = new SimpleMenuItem();
			saveSolutionAsMenuItem.Header = "Save Solution As";
			saveSolutionAsMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(SaveSolutionAsMenuItem_Click);
			fileMenuItemItems.Add(saveSolutionAsMenuItem);

			// Kept as a field because AllowSolutionExtract shows and hides it together with Save
			// Solution As.
			toolStripSeparator6 = new SimpleMenuSeparator();

			fileMenuItemItems.Add(toolStripSeparator6);

			// Has no click handler of its own; its Items are filled with one entry per existing
			// file by UpdateRecentRostersMenuStrip.
			recentRostersMenuItem = new SimpleMenuItem();
			recentRostersMenuItem.Header = "Recent Rosters";
			fileMenuItemItems.Add(recentRostersMenuItem);

			fileMenuItemItems.Add(new SimpleMenuSeparator());

			exitMenuItem = new SimpleMenuItem();
			exitMenuItem.Header = "Exit";
			exitMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(ExitMenuItem_Click);
			fileMenuItemItems.Add(exitMenuItem);

			fileMenuItem.items = fileMenuItemItems;

			Items.Add(fileMenuItem);

			// Kept as a field because the phase setter enables the whole Solver menu only outside
			// the Fourth phase.
			solverMenuItem = new ToolBarMenuButton(this)
			{
				Label = "Solver",
				FontSize = fontSize,
				LeftPadding = leftPadding,
				RightPadding = rightPadding,
				buttonHeight = buttonHeight
			};
			solverMenuItem.Click += MenuItem_Click;

			List<SimpleMenuItem> solverMenuItemItems = new List<SimpleMenuItem>();

			SimpleMenuItem autoAssignMenuItem = new SimpleMenuItem();
			autoAssignMenuItem.Header = "Solve";
			autoAssignMenuItem.InputGestureText = "F5";
			autoAssignMenuItem.IconImageRenderer = RosterViewerWindow.imageProvider.SolveIcon();
			autoAssignMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(AutoAssignMenuItem_Click);
			solverMenuItemItems.Add(autoAssignMenuItem);

			// Find Improvements and Lower Bound are made visible only in the First phase, and both
			// handlers act only when the current panel is a SolutionComparer.
			findImprovementsMenuItem = new SimpleMenuItem();
			findImprovementsMenuItem.Header = "List Possible Improvements";
			findImprovementsMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(FindImprovementsMenuItem_Click);
			solverMenuItemItems.Add(findImprovementsMenuItem);

			lowerBoundToolStripMenuItem = new SimpleMenuItem();
			lowerBoundToolStripMenuItem.Header = "Lower Bound";
			lowerBoundToolStripMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(LowerBoundToolStripMenuItem_Click);
			solverMenuItemItems.Add(lowerBoundToolStripMenuItem);

			solverMenuItem.items = solverMenuItemItems;

			Items.Add(solverMenuItem);

			ToolBarMenuButton toolsMenuItem = new ToolBarMenuButton(this)
			{
				Label = "Tools",
				FontSize = fontSize,
				LeftPadding = leftPadding,
				RightPadding = rightPadding,
				buttonHeight = buttonHeight
			};
			toolsMenuItem.Click += MenuItem_Click;

			List<SimpleMenuItem> toolsMenuItemItems = new List<SimpleMenuItem>();

			// Tools items are created first and added afterwards, so menu order follows the Add
			// calls below, not creation order.
			SimpleMenuItem optionsMenuItem = new SimpleMenuItem();
			optionsMenuItem.Header = "Options";
			optionsMenuItem.IconImageRenderer = RosterViewerWindow.imageProvider.OptionsIcon();
			optionsMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(OptionsMenuItem_Click);

			compareSolutionsMenuItem = new SimpleMenuItem();
			compareSolutionsMenuItem.Header = "Compare to a Saved Solution...";
			compareSolutionsMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(CompareSolutionsToolStripMenuItem_Click);

			compareToRecordedSolutionMenuItem = new SimpleMenuItem();
			compareToRecordedSolutionMenuItem.Header = "Compare to Last Recorded Solution";
			compareToRecordedSolutionMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(CompareToRecordedSolutionToolStripMenuItem_Click);

			compareTwoSolutionsMenuItem = new SimpleMenuItem();
			compareTwoSolutionsMenuItem.Header = "Compare Saved Solutions...";
			compareTwoSolutionsMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(CompareTwoSolutionsToolStripMenuItem_Click);

			recordSolutionForComparingToMenuItem = new SimpleMenuItem();
			recordSolutionForComparingToMenuItem.Header = "Record Solution for Comparing";
			recordSolutionForComparingToMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(RecordSolutionForComparingToToolStripMenuItem_Click);

			toolsMenuItemItems.Add(optionsMenuItem);
			toolsMenuItemItems.Add(new SimpleMenuSeparator());
			toolsMenuItemItems.Add(compareSolutionsMenuItem);
			toolsMenuItemItems.Add(compareToRecordedSolutionMenuItem);
			toolsMenuItemItems.Add(compareTwoSolutionsMenuItem);
			toolsMenuItemItems.Add(recordSolutionForComparingToMenuItem);

			toolsMenuItem.items = toolsMenuItemItems;

			Items.Add(toolsMenuItem);

			ToolBarMenuButton helpMenuItem = new ToolBarMenuButton(this)
			{
				Label = "Help",
				FontSize = fontSize,
				LeftPadding = leftPadding,
				RightPadding = rightPadding,
				buttonHeight = buttonHeight
			};
			helpMenuItem.Click += MenuItem_Click;

			List<SimpleMenuItem> helpMenuItemItems = new List<SimpleMenuItem>();

			SimpleMenuItem onlineDocumentationItem = new SimpleMenuItem();
			onlineDocumentationItem.Header = "Online Documentation";
			onlineDocumentationItem.Click += new EventHandler<MenuItemClickedEventArgs>(OnlineDocumentationToolStripMenuItem_Click);

			SimpleMenuItem aboutMenuItem = new SimpleMenuItem();
			aboutMenuItem.Header = "About";
			aboutMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(AboutMenuItem_Click);

			helpMenuItemItems.Add(onlineDocumentationItem);
			helpMenuItemItems.Add(new SimpleMenuSeparator());
			helpMenuItemItems.Add(aboutMenuItem);

			helpMenuItem.items = helpMenuItemItems;

			Items.Add(helpMenuItem);

			// Right alignment pushes the close button to the far end of the strip; it stays hidden
			// until a non-Fourth phase is set.
			closeButton = new ToolBarButton(this)
			{
				LeftPadding = 2.0,
				RightPadding = 2.0,
				HorizontalAlignment = ColumnHorizontalAlignment.Right,
				Image = RosterViewerWindow.imageProvider.CloseIcon(),
				buttonHeight = buttonHeight
			};
			closeButton.Click += new EventHandler<SimpleRoutedEventArgs>(CloseButton_Click);
			Items.Add(closeButton);

			// Initial state matches the Fourth branch of the phase setter. Save Solution As is
			// hidden here via IsVisible, while the setter only toggles IsEnabled, so it stays
			// hidden until AllowSolutionExtract(true).
			closeButton.IsVisible = false;
			this.recentRostersMenuItem.IsEnabled = false;
			this.solverMenuItem.IsEnabled = false;
			this.saveSolutionAsMenuItem.IsVisible = false;
			this.compareSolutionsMenuItem.IsEnabled = false;
			this.compareToRecordedSolutionMenuItem.IsEnabled = false;
			this.compareTwoSolutionsMenuItem.IsEnabled = false;
			this.recordSolutionForComparingToMenuItem.IsEnabled = false;
		}

		private void CloseButton_Click(object sender, SimpleRoutedEventArgs e)
		{
			mainWindow.CloseRoster();
		}

		/// <summary>
		/// A plain flag; the equality check in the setter has no other side effect.
		/// </summary>
		internal bool RosterVisible
		{
			get
			{
				return rosterVisible;
			}

			set
			{
				if (rosterVisible != value)
				{
					rosterVisible = value;
				}
			}
		}

		internal SearchPhaseKind RosterSettingsPanelVisible
		{
			get
			{
				return rosterSettingsPanelType;
			}
			// Only a real change runs the rules. The first block sets the close button and Solver
			// menu from Fourth versus any other phase, and the per-phase block then sets the rest.
			// For example, switching to Second enables three compare items, keeps Compare to Last
			// Recorded disabled, and hides Find Improvements and Lower Bound.
			set
			{
				if (rosterSettingsPanelType != value)
				{
					rosterSettingsPanelType = value;

					if (this.rosterSettingsPanelType == SearchPhaseKind.Fourth)
					{
						this.closeButton.IsVisible = false;
						this.solverMenuItem.IsEnabled = false;
					}
					else
					{
						this.closeButton.IsVisible = true;
						this.solverMenuItem.IsEnabled = true;
					}

					if (rosterSettingsPanelType == SearchPhaseKind.First)
					{
                        saveSolutionAsMenuItem.IsEnabled = true;
                        this.closeButton.IsVisible = true;

						this.compareSolutionsMenuItem.IsEnabled = false;
						this.compareTwoSolutionsMenuItem.IsEnabled = false;
						this.recordSolutionForComparingToMenuItem.IsEnabled = false;
						this.compareToRecordedSolutionMenuItem.IsEnabled = false;

						this.findImprovementsMenuItem.IsVisible = true;
						this.lowerBoundToolStripMenuItem.IsVisible = true;
					}
					else if (rosterSettingsPanelType == SearchPhaseKind.Second)
					{
                        saveSolutionAsMenuItem.IsEnabled = true;
                        this.closeButton.IsVisible = true;

                        this.compareSolutionsMenuItem.IsEnabled = true;
						this.compareTwoSolutionsMenuItem.IsEnabled = true;
						this.recordSolutionForComparingToMenuItem.IsEnabled = true;
						this.compareToRecordedSolutionMenuItem.IsEnabled = false;

						this.findImprovementsMenuItem.IsVisible = false;
						this.lowerBoundToolStripMenuItem.IsVisible = false;
					}
					else if (rosterSettingsPanelType == SearchPhaseKind.Third)
					{
						this.saveSolutionAsMenuItem.IsEnabled = true;
						this.closeButton.IsVisible = true;

						this.compareSolutionsMenuItem.IsEnabled = false;
						this.compareTwoSolutionsMenuItem.IsEnabled = false;
						this.recordSolutionForComparingToMenuItem.IsEnabled = false;
						this.compareToRecordedSolutionMenuItem.IsEnabled = false;

						this.findImprovementsMenuItem.IsVisible = false;
						this.lowerBoundToolStripMenuItem.IsVisible = false;
					}
					else if (rosterSettingsPanelType == SearchPhaseKind.Fourth)
					{
						this.saveSolutionAsMenuItem.IsEnabled = false;
						this.closeButton.IsVisible = false;

						this.compareSolutionsMenuItem.IsEnabled = false;
						this.compareTwoSolutionsMenuItem.IsEnabled = false;
						this.recordSolutionForComparingToMenuItem.IsEnabled = false;
						this.compareToRecordedSolutionMenuItem.IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Controls visibility only; whether Save Solution As is enabled is still decided by the
		/// phase setter.
		/// </summary>
		internal void AllowSolutionExtract(bool allowSolutionExtraction)
		{
			this.saveSolutionAsMenuItem.IsVisible = allowSolutionExtraction;
			this.toolStripSeparator6.IsVisible = allowSolutionExtraction;
		}

		/// <summary>
		/// Depending on the window setting, Exit either closes just the open roster and keeps the
		/// window, or closes the whole window.
		/// </summary>
		private void ExitMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			if (RosterViewerWindow.ShouldCloseRosterOnExit())
			{
				mainWindow.CloseRoster();
			}
			else
			{
				WindowInterface.Current.Close();
			}
		}

		private async void OpenRosterMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			await mainWindow.OpenRosterAsync();
		}

		private async void SaveSolutionAsMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			// The feature check runs before any dialog, so an unavailable feature returns without
			// touching the window.
			if (RosterViewerWindow.IsFeatureUnavailable("Save Solution As"))
			{
				return;
			}

			await mainWindow.SaveSolutionAsAsync();
		}

		private void OptionsMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			mainWindow.ShowOptions();
		}

		/// <summary>
		/// Rebuilds the submenu from scratch each call. With no recent entries, or none that still
		/// exist on disk, the parent item is disabled.
		/// </summary>
		internal void UpdateRecentRostersMenuStrip()
		{
			if (RosterViewerWindow.Settings.RecentRosters.Count != 0)
			{
				recentRostersMenuItem.IsEnabled = true;
				recentRostersMenuItem.Items.Clear();

				try
				{
					// The working directory is switched to the app data folder so relative
					// FileName values in the list resolve there. A failure is only logged and the
					// listing still runs against the old directory.
					System.IO.Directory.SetCurrentDirectory(RosterViewerWindow.AppDataDir());
				}
				catch (DirectoryNotFoundException exception)
				{
					Console.WriteLine("The specified directory does not exist. {0}", exception);
				}
				catch (Exception exception2)
				{
					Console.WriteLine("Exception: " + exception2.Message);
				}

				// Numbering counts only listed files: entries A (missing), B and C produce "1 B"
				// and "2 C".
				int recentRosterCount = 1;
				int index = 0;

				foreach (RecentInstance recentInstance in RosterViewerWindow.Settings.RecentRosters)
				{
					if (File.Exists(recentInstance.FileName))
					{
						SimpleMenuItem recentRosterMenuItem = new SimpleMenuItem();
						string rosterName = MiscUtilities.ShortenPath(recentInstance.FileName);

						recentRosterMenuItem.Header = recentRosterCount.ToString() + " " + rosterName;
						recentRosterMenuItem.Click += new EventHandler<MenuItemClickedEventArgs>(RecentRosterMenu_Click);
						recentRostersMenuItem.Items.Add(recentRosterMenuItem);
						recentRosterCount++;
					}

					index++;
				}

				if (recentRostersMenuItem.Items.Count == 0)
				{
					recentRostersMenuItem.IsEnabled = false;
				}
			}
			else
			{
				recentRostersMenuItem.IsEnabled = false;
			}
		}

		private async void RecentRosterMenu_Click(object sender, MenuItemClickedEventArgs e)
		{
			// The row index refers to the submenu rows, which list only the files that exist.
			int index = e.rowIndex;
			// The row index is mapped through the same File.Exists filter that built the submenu.
			// With A missing and B, C present, row 1 selects C.
			string roster = RosterViewerWindow.Settings.RecentRosters.FindAll(r => File.Exists(r.FileName))[index].FileName;

			var diskFile = new DiskFile(roster);

			await mainWindow.OpenFileAsync(diskFile, null, SearchResultKindN.Backward);
		}

		/// <summary>
		/// Does nothing unless the current panel is a SolutionComparer.
		/// </summary>
		private async void LowerBoundToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			SolutionComparer miscRostersPanel = mainWindow.currentRosterPanel as SolutionComparer;

			if (miscRostersPanel != null)
			{
				await miscRostersPanel.RunColumnGenerationAsync();
			}
		}

		private async void FindImprovementsMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			SolutionComparer miscRostersPanel = mainWindow.currentRosterPanel as SolutionComparer;

			if (miscRostersPanel != null)
			{
				await miscRostersPanel.FindImprovementsAsync();
			}
		}

		/// <summary>
		/// Unlike most handlers this one is synchronous and does not await.
		/// </summary>
		private void AutoAssignMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			mainWindow.Solve();
		}

		/// <summary>
		/// Opens the fixed support documentation address through the window interface.
		/// </summary>
		private void OnlineDocumentationToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			WindowInterface.Current.OpenUrl("https://www.vendor-docs.example/support");
		}

		private void AboutMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			mainWindow.ShowAbout();
		}

		/// <summary>
		/// This handler first passes the feature gate, then needs the current panel to be a
		/// SolutionComparison; otherwise it returns silently.
		/// </summary>
		private async void CompareSolutionsToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			if (RosterViewerWindow.IsFeatureUnavailable("Compare to a Saved Solution"))
			{
				return;
			}

			SolutionComparison solutionComparison = mainWindow.currentRosterPanel as SolutionComparison;

			if (solutionComparison != null)
			{
				await mainWindow.solutionComparisonHelper.CompareToSavedSolutionAsync(solutionComparison);
			}
		}

		/// <summary>
		/// Has no feature gate and does nothing unless the current panel is a SolutionComparison.
		/// </summary>
		private void RecordSolutionForComparingToToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			SolutionComparison solutionComparison = mainWindow.currentRosterPanel as SolutionComparison;

			if (solutionComparison != null)
			{
				solutionComparison.RecordSolution();
			}
		}

		private async void CompareToRecordedSolutionToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			SolutionComparison solutionComparison = mainWindow.currentRosterPanel as SolutionComparison;

			if (solutionComparison != null)
			{
				await solutionComparison.CompareToRecordedSolutionAsync();
			}
		}

		/// <summary>
		/// Gated like the other compare actions, but needs no particular current panel because the
		/// helper handles both solutions.
		/// </summary>
		private async void CompareTwoSolutionsToolStripMenuItem_Click(object sender, MenuItemClickedEventArgs e)
		{
			if (RosterViewerWindow.IsFeatureUnavailable("Compare Saved Solutions"))
			{
				return;
			}

			await mainWindow.solutionComparisonHelper.CompareSavedSolutionsAsync();
		}
	}
}
