/*
 * Shows one roster as a set of tabs and lets the user run a solver on it, record a snapshot of it
 * and compare two solutions. The constructor adds seven tabs: the roster tab holds the
 * RosterViewModel content, and the other tabs build their tables when selected, reading the
 * schedule through CurrentRoster and Days, which both go through rosterView to the solver's
 * current Schedule. ReloadAsync solves a clone of that schedule off the UI thread and copies the
 * result back before the roster view is reloaded. RecordSolution keeps a clone that
 * CompareToRecordedSolutionAsync later passes, with the live data set, to CompareSolutionsAsync,
 * which diffs them on a worker thread and opens a window of shift changes, added and removed
 * violations and the penalty change. BuildViolationsTable and BuildPenaltySummary are static and
 * are shared by the violations tab, the comparison window and the solver progress display.
 */
using Rostering;
using App.Solver.Dialogs;
using ConstraintsBrowser;
using ShiftSolver;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CoverGrid
{
    internal class SolutionComparison : RosterTabBase
    {
        /// <summary>
        /// Snapshot taken by RecordSolution; it stays null until then, and
        /// CompareToRecordedSolutionAsync refuses to compare while it is null.
        /// </summary>
        private RosterDataSet recordedSolution;
        /// <summary>
        /// Owns the solver whose Schedule every table, summary and export in this class reads; it
        /// is created in the constructor and never replaced.
        /// </summary>
        private RosterViewModel rosterView;
        SimpleTabItem xmlPageTabItem;
        SimpleTabItem rosterPageTabItem;
        SimpleTabItem violationsListPageTabItem;

        /// <summary>
        /// The XML tab is reported as the content tab and the roster tab as the selectable one;
        /// both fields are set in the constructor, so these return null if called before it
        /// finishes.
        /// </summary>
        protected override SimpleTabItem GetContentTab() => xmlPageTabItem;
        protected override SimpleTabItem GetSelectableTab() => rosterPageTabItem;

        /// <summary>
        /// Tabs are added in display order: Roster, Staff, Tasks, ShiftTypes, Cover, Violations,
        /// XML. Only the roster tab gets content here; every other tab gets a Selected handler that
        /// fills it on demand.
        /// </summary>
        internal SolutionComparison(RosterViewerWindow mainWindow, SolverAdapter solverAdapter, SearchModeKind searchMode) : base(mainWindow, searchMode)
        {
            rosterPageTabItem = new SimpleTabItem() { Header = "Roster" };
            Tabs.AddTab(rosterPageTabItem);
            SimpleTabItem staffPageTabItem = new SimpleTabItem() { Header = "Staff" };
            staffPageTabItem.Selected += StaffOnSelected;
            Tabs.AddTab(staffPageTabItem);
            SimpleTabItem tasksPageTabItem = new SimpleTabItem() { Header = "Tasks" };
            tasksPageTabItem.Selected += TasksOnSelected;
            Tabs.AddTab(tasksPageTabItem);
            SimpleTabItem shiftTypesPageTabItem = new SimpleTabItem() { Header = "ShiftTypes" };
            shiftTypesPageTabItem.Selected += ShiftsOnSelected;
            Tabs.AddTab(shiftTypesPageTabItem);
            SimpleTabItem coverPageTabItem = new SimpleTabItem() { Header = "Cover" };
            coverPageTabItem.Selected += CoverOnSelected;
            Tabs.AddTab(coverPageTabItem);
            violationsListPageTabItem = new SimpleTabItem() { Header = "Violations" };
            violationsListPageTabItem.Selected += OnViolationsTabSelected;
            Tabs.AddTab(violationsListPageTabItem);
            xmlPageTabItem = new SimpleTabItem() { Header = "XML" };
            xmlPageTabItem.Selected += RefreshXmlPreviewAsync;
            Tabs.AddTab(xmlPageTabItem);
            // The roster view is created after all tabs exist, because it is given this object and
            // its content is then placed in the roster tab.
            rosterView = new RosterViewModel(this, solverAdapter);
            rosterPageTabItem.AddChild(rosterView.Content);
            Window.UpdateDispatcher(true);
        }

        /// <summary>
        /// Builds the cover constraint table the first time the tab is selected and keeps it after
        /// that. Rows come from four sources in turn: slot cover terms, staff cover terms, skill
        /// cover terms and the per-slot conditions of the cover periods.
        /// </summary>
        private void CoverOnSelected(object sender, SimpleSelectionChangedEventArgs e)
        {
            SimpleTabItem item = (SimpleTabItem)e.NewItem;
            // A tab that already has a child was built on an earlier selection, so the table is
            // not rebuilt or duplicated.
            if (item.ChildCount != 0)
                return; //already added
            TextTableDataSource tableDataSource = new(new TableColumn("Index", 70, 0), new TableColumn("Skill(s)", 100, 1), new TableColumn("Tasks", 110, 2), new TableColumn("Requirement", 70, 3), new TableColumn(string.Empty, 20, 4), new TableColumn("Function", 70, 5), new TableColumn("Weight", 60, 6) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right }, new TableColumn("Label", 100, 7));
            // numShownConditions counts every constraint found, including those past the row cap,
            // while bodyRowSet.RowCount counts only rows actually added; the gap between the two
            // is reported in a note row at the end.
            int numShownConditions = 0;
            int maxShownConditions = 10000;
            foreach (SlotCoverTerm coverConstraint in Days.CoverTerms)
            {
                numShownConditions++;
                // Rows stop being added once 10000 exist, but counting goes on; for example 10250
                // constraints give 10000 rows plus a note saying 250 more are hidden.
                if (tableDataSource.bodyRowSet.RowCount < maxShownConditions)
                {
                    string indexText = coverConstraint.FromSlot + "-" + coverConstraint.ToSlot;
                    string weightText = Calendar.Format(coverConstraint.Weight);
                    SColor requirementBackColor = GetBackgroundColorForLine(coverConstraint.LineKind, coverConstraint.LineIndex);
                    tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(indexText), new ContentAndStyle(Days.DescribeFilter(coverConstraint.Filter, coverConstraint.SkillIds)), new(Days.DescribeLine(coverConstraint.LineKind, coverConstraint.LineIndex), new CellStyle { BackgroundColor = requirementBackColor }), new(CellReference.KindName(coverConstraint.Kind)), new(Calendar.Format(coverConstraint.Value)), new(RosterDays.FunctionName(coverConstraint.Function)), new(weightText), new(coverConstraint.Label));
                }
            }
            foreach (StaffCoverTerm staffCoverConstraint in Days.StaffCoverTerms)
            {
                numShownConditions++;
                if (tableDataSource.bodyRowSet.RowCount < maxShownConditions)
                {
                    // Staff cover terms span whole days, so their index column shows two
                    // invariant-culture dates instead of a slot range.
                    string indexText = Days.GetDate(staffCoverConstraint.FromDay).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + " to " + Days.GetDate(staffCoverConstraint.ToDay).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                    string weightText = Calendar.Format(staffCoverConstraint.Weight);
                    SColor requirementBackColor = GetBackgroundColorForLine(staffCoverConstraint.LineKind, staffCoverConstraint.LineIndex);
                    // A trailing " [by shift end time]" is appended to the label when ByShiftEnd
                    // is set, so those terms can be told apart from others with the same label.
                    tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(indexText), new(Days.DescribeFilter(staffCoverConstraint.Filter, staffCoverConstraint.SkillIds)), new(Days.DescribeLine(staffCoverConstraint.LineKind, staffCoverConstraint.LineIndex), new CellStyle { BackgroundColor = requirementBackColor }), new(CellReference.KindName(staffCoverConstraint.Kind)), new(Calendar.Format(staffCoverConstraint.Value)), new(RosterDays.FunctionName(staffCoverConstraint.Function)), new(weightText), new(staffCoverConstraint.Label + (staffCoverConstraint.ByShiftEnd ? " [by shift end time]" : "")));
                }
            }
            foreach (SkillCoverTerm skillCoverConstraint in Days.SkillCoverTerms)
            {
                numShownConditions++;
                if (tableDataSource.bodyRowSet.RowCount < maxShownConditions)
                {
                    string indexText = skillCoverConstraint.FromSlot.ToString() + "-" + skillCoverConstraint.ToSlot.ToString();
                    string weightText = Calendar.Format(skillCoverConstraint.Weight);
                    SColor requirementBackColor = GetBackgroundColorForLine(skillCoverConstraint.LineKind, skillCoverConstraint.LineIndex);
                    string skillsText;
                    // Skill cover terms always carry the "[Consecutive]" marker in the label
                    // column, alone when the term has no label of its own.
                    if (string.IsNullOrEmpty(skillCoverConstraint.Label))
                        skillsText = "[Consecutive]";
                    else
                        skillsText = skillCoverConstraint.Label + " [Consecutive]";
                    tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(indexText), new(Days.DescribeFilter(skillCoverConstraint.Filter, skillCoverConstraint.SkillIds)), new(Days.DescribeLine(skillCoverConstraint.LineKind, skillCoverConstraint.LineIndex), new CellStyle { BackgroundColor = requirementBackColor }), new(CellReference.KindName(skillCoverConstraint.Kind)), new(Calendar.Format(skillCoverConstraint.Value)), new(RosterDays.FunctionName(skillCoverConstraint.Function)), new(weightText), new(skillsText));
                }
            }
            // Cover period rows reuse the same eight columns differently: the skills column shows
            // the min line description, the tasks column shows the max line description, tinted by
            // the max line's colour, and the label stays empty.
            for (int periodIndex = 0; periodIndex < Days.CoverPeriods.Requirements.Length; periodIndex++)
            {
                CellReference timePeriod = Days.CoverPeriods.Requirements[periodIndex];
                string requiredMinText = Days.DescribeLine(timePeriod.MinLineKind, timePeriod.MinLine);
                string requiredMaxText = Days.DescribeLine(timePeriod.MaxLineKind, timePeriod.MaxLine);
                SColor requirementBackColor = GetBackgroundColorForLine(timePeriod.MaxLineKind, timePeriod.MaxLine);
                for (int slot = 0; slot < timePeriod.Conditions.Length; slot++)
                {
                    ShiftCell[]? slotConditions = timePeriod.Conditions[slot];
                    // A slot's condition array, or any entry in it, may be null; those slots and
                    // entries produce no rows and are not counted.
                    if (slotConditions != null)
                    {
                        for (int conditionIndex = 0; conditionIndex < slotConditions.Length; conditionIndex++)
                        {
                            ShiftCell? condition = slotConditions[conditionIndex];
                            // Conditions whose value is below zero, as judged by DoubleTolerance,
                            // are skipped and not counted, so only zero or positive requirements
                            // appear.
                            if (condition != null && !DoubleTolerance.IsLess(condition.Value, 0))
                            {
                                numShownConditions++;
                                if (tableDataSource.bodyRowSet.RowCount < maxShownConditions)
                                {
                                    tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(slot.ToString()), new(requiredMinText), new(requiredMaxText, new CellStyle { BackgroundColor = requirementBackColor }), new(CellReference.KindName(condition.Kind)), new(Calendar.Format(condition.Value)), new(RosterDays.FunctionName(condition.Function)), new(Calendar.Format(condition.Weight)), new(string.Empty));
                                }
                            }
                        }
                    }
                }
            }
            // This note row is appended after the cap is reached, so the table can end up with
            // maxShownConditions + 1 rows.
            if (numShownConditions > tableDataSource.bodyRowSet.RowCount)
            {
                int hiddenConditionCount = numShownConditions - tableDataSource.bodyRowSet.RowCount;
                string infoMessage = "...only the first " + maxShownConditions.ToString() + " constraints are listed here. There are also another " + hiddenConditionCount.ToString() + " cover constraints not listed here. They can be seen in the 'Roster' tab.";
                tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(infoMessage), new(string.Empty), new(string.Empty), new(string.Empty), new(string.Empty), new(string.Empty), new(string.Empty), new(string.Empty));
            }
            string functionHelpText = "Cover constraints are used to specify the min/max numbers of employees required during each shift (or time of day)." +
                Environment.NewLine + Environment.NewLine + "See the online documentation (https://help.example/support) for more information on this constraint.";
            // The header total uses numShownConditions, so it includes hidden constraints as well
            // as listed ones.
            SimpleGrid simpleGrid = CreateTableGrid(tableDataSource, "(Total: " + numShownConditions.ToString() + ")", functionHelpText);
            item.AddChild(simpleGrid);
        }

        /// <summary>
        /// Lists every shift type once, built on first selection. Only BoundedShiftType instances
        /// carry bounds; for any other type the six time and length cells stay empty.
        /// </summary>
        private void ShiftsOnSelected(object sender, SimpleSelectionChangedEventArgs e)
        {
            SimpleTabItem shiftsItem = (SimpleTabItem)e.NewItem;
            if (shiftsItem.ChildCount != 0)
                return; //already added
            TextTableDataSource tableDataSource = new(new TableColumn("ID", 80, 0), new TableColumn("Label", 130, 1), new TableColumn("Min Start", 60, 2), new TableColumn("Max Start", 60, 3), new TableColumn("Min End", 60, 4), new TableColumn("Max End", 60, 5), new TableColumn("Min Length", 80, 6) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right }, new TableColumn("Max Length", 80, 7) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Center, DefaultAlignment = ColumnHorizontalAlignment.Right });
            for (int shiftIndex = 0; shiftIndex < Days.ShiftTypeCount; shiftIndex++)
            {
                ShiftInfo s = Days.GetShiftType(shiftIndex);
                ShiftBounds shiftTimes = null;
                if (s is BoundedShiftType timedShift)
                    shiftTimes = timedShift.Bounds;
                // The label cell is coloured from the shift type's Color text through
                // ParseColorSafe; start and end are formatted as clock times and the lengths as
                // durations.
                tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(s.Name), new(s.Label, new CellStyle { BackgroundColor = MiscUtilities.ParseColorSafe(s.Color) }), new(shiftTimes == null ? "" : MiscUtilities.FormatClock(shiftTimes.MinStart)), new(shiftTimes == null ? "" : MiscUtilities.FormatClock(shiftTimes.MaxStart)), new(shiftTimes == null ? "" : MiscUtilities.FormatClock(shiftTimes.MinEnd)), new(shiftTimes == null ? "" : MiscUtilities.FormatClock(shiftTimes.MaxEnd)), new(shiftTimes == null ? "" : MiscUtilities.FormatDuration(shiftTimes.MinLength)), new(shiftTimes == null ? "" : MiscUtilities.FormatDuration(shiftTimes.MaxLength)));
            }
            SimpleGrid shiftTableGrid = CreateTableGrid(tableDataSource, "(Total: " + CurrentRoster.GetDays().ShiftTypeCount.ToString() + ")", null);
            shiftsItem.AddChild(shiftTableGrid);
        }

        /// <summary>
        /// Lists every activity with its code cell coloured from ColorText and its AutoAssign flag
        /// written as "True" or "False". Built once, on first selection.
        /// </summary>
        private void TasksOnSelected(object sender, SimpleSelectionChangedEventArgs e)
        {
            SimpleTabItem tasksItem = (SimpleTabItem)e.NewItem;
            if (tasksItem.ChildCount != 0)
                return; //already added
            TextTableDataSource tableDataSource = new(new TableColumn("Task", 60, 0), new TableColumn("Label", 160, 1), new TableColumn("Auto-assign", 170, 2));
            for (int taskIndex = 0; taskIndex < Days.GetActivityCount(); taskIndex++)
            {
                Activity task = Days.GetActivity(taskIndex);
                tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(task.Code, new CellStyle { BackgroundColor = MiscUtilities.ParseColorSafe(task.ColorText) }), new(task.Name), new(task.AutoAssign ? "True" : "False"));
            }
            // The header gives both the activity count and the shift type count, each read fresh
            // from the current roster.
            SimpleGrid taskTableGrid = CreateTableGrid(tableDataSource, "(Tasks: " + CurrentRoster.GetDays().GetActivityCount().ToString() + ", Shifts: " + CurrentRoster.GetDays().ShiftTypeCount.ToString() + ")", null);
            tasksItem.AddChild(taskTableGrid);
        }

        /// <summary>
        /// Lists every employee by id, skills and contract, built once on first selection. The
        /// roster is read through the solver directly, which is the same Schedule that
        /// CurrentRoster returns.
        /// </summary>
        private void StaffOnSelected(object sender, SimpleSelectionChangedEventArgs e)
        {
            SimpleTabItem staffItem = (SimpleTabItem)e.NewItem;
            if (staffItem.ChildCount != 0)
                return; //already added
            TextTableDataSource tableDataSource = new(new TableColumn("Name", 150, 0), new TableColumn("Skill(s)", 220, 1), new TableColumn("Contract", 170, 2) { DefaultHeaderAlignment = ColumnHorizontalAlignment.Left });
            RosterDataSet roster = GetRosterView().GetSolver().Schedule;
            for (int employeeIndex = 0; employeeIndex < roster.GetDays().NurseCount; employeeIndex++)
            {
                RowFlagSet employee = roster.GetDays().GetEmployee(employeeIndex);
                tableDataSource.bodyRowSet.AddRow(new ContentAndStyle(employee.Id), new(employee.SkillsText()), new(employee.ContractId()));
            }
            SimpleGrid staffTableGrid = CreateTableGrid(tableDataSource, "(Total: " + CurrentRoster.GetDays().NurseCount.ToString() + ")", null);
            staffItem.AddChild(staffTableGrid);
        }

        internal override IRosterProgress GetSettings() => GetRosterView().GetSolver();
        /// <summary>
        /// CurrentRoster, Days, GetDays and CurrentDataSet all resolve to the solver's live
        /// Schedule on each call, so after ReloadAsync copies new data into it they see the new
        /// data without any cached reference.
        /// </summary>
        private RosterDataSet CurrentRoster => GetRosterView().GetSolver().Schedule;

        internal RosterDays GetDays() => GetRosterView().GetSolver().Schedule.GetDays();
        internal RosterDataSet CurrentDataSet() => GetRosterView().GetSolver().Schedule;

        internal RosterViewModel GetRosterView() => rosterView;
        internal override IHost GetDocument() => GetRosterView();
        private RosterDays Days => CurrentRoster.GetDays();

        /// <summary>
        /// Returns null when there is no current roster; otherwise the file name without its
        /// extension, or the start and end dates when the roster has no file name. For example
        /// "week1.xml" gives "Roster : week1".
        /// </summary>
        internal override string GetDisplayName()
        {
            string displayName = null;
            if (CurrentRoster != null)
            {
                if (CurrentRoster.GetDays().FileName == null)
                    displayName = "Roster : " + CurrentRoster.GetDays().StartDate.ToString("dd MMM yyyy") + " - " + CurrentRoster.GetDays().EndDate.ToString("dd MMM yyyy");
                else
                    displayName = "Roster : " + Path.GetFileNameWithoutExtension(CurrentRoster.GetDays().FileName);
            }
            return displayName;
        }

        /// <summary>
        /// Clones the live data set so that later solver runs, which copy into the live Schedule,
        /// leave the snapshot as it was, then enables the menu command that compares against it.
        /// </summary>
        internal void RecordSolution()
        {
            recordedSolution = CurrentDataSet().Clone();
            Window.menuStrip.compareToRecordedSolutionMenuItem.IsEnabled = true;
        }
        /// <summary>
        /// Returns false after showing an error dialog when nothing has been recorded; otherwise
        /// the recorded snapshot is the left side and the live data set the right side of the
        /// comparison.
        /// </summary>
        internal async Task<bool> CompareToRecordedSolutionAsync()
        {
            if (recordedSolution == null)
            {
                MessageDialog msgStoredSolution = new(MessageDialog.ERROR_WINDOW, 0, 0);
                msgStoredSolution.SetTitle("No recorded solution");
                msgStoredSolution.SetMessage("No recorded solution to compare to. Record a solution to compare to first.");
                msgStoredSolution.Show();
                return false;
            }

            return await CompareSolutionsAsync(recordedSolution, CurrentDataSet(), Window);
        }

        /// <summary>
        /// Shows a progress dialog, runs RosterComparer.Compare on a worker thread so the UI stays
        /// responsive, closes the dialog, then builds three read-only tables for a
        /// SolutionDifferencesWindow. Always returns true once it gets that far.
        /// </summary>
        internal static async Task<bool> CompareSolutionsAsync(RosterDataSet roster1, RosterDataSet roster2, MainSimpleWindow parent)
        {
            ProgressDialog waitForm = new(parent);
            waitForm.Message = "Comparing solutions...";
            waitForm.Show();
            SolverInput left = new SolverInput(roster1), right = new SolverInput(roster2);

            ComparisonResult differences = await Task.Run(() => RosterComparer.Compare(left, right));

            waitForm.Close();

            //update display solutions to show the differences
            SimpleFrameworkElement shiftChanges = GetDifferencesSimpleUI(differences);
            // Added violations go to the first table and removed ones to the second; passing -1 as
            // the row limit lists every cover violation with no cap.
            SimpleFrameworkElement firstViolations = CreateReadOnlyTable(BuildViolationsTable(differences.AddedEmployeeViolations, differences.AddedCoverViolations, -1).tableDataSource);
            SimpleFrameworkElement secondViolations = CreateReadOnlyTable(BuildViolationsTable(differences.RemovedEmployeeViolations, differences.RemovedCoverViolations, -1).tableDataSource);

            // The penalty change is right minus left, so when called from
            // CompareToRecordedSolutionAsync a positive number means the current solution costs
            // more than the recorded one. The window is sized 100 pixels smaller than the parent
            // in each direction, but never below 10.
            SolutionDifferencesWindow splitForm = new(parent, right.GetPenalty() - left.GetPenalty(), shiftChanges, firstViolations, secondViolations)
            {
                WindowSize = new SSize(Math.Max(10, parent.Container.Width - 100), Math.Max(10, parent.Container.Height - 100))
            };
            splitForm.CenterOnParent();
            splitForm.Show();

            return true;
        }
        /// <summary>
        /// Builds one row per changed employee-day. All columns are constructed with index 0 and
        /// then renumbered 0 to 3 in array order, so the column order in the initializer is the
        /// display order.
        /// </summary>
        private static SimpleFrameworkElement GetDifferencesSimpleUI(ComparisonResult differences)
        {
            TableColumn[] columns = [new TableColumn("Employee", 90, 0)
                , new TableColumn("Day", 250, 0)
                , new TableColumn("Previous shift", 270, 0)
                , new TableColumn("New shift", 270, 0)];
            for (int i = 0; i < columns.Length; i++)
                columns[i].Index = i;

            TextTableDataSource ds = new TextTableDataSource(columns);

            foreach (DayDifference difference in differences.ChangedDays)
            {
                string previous = difference.Before();
                string after = difference.After();
                // An empty before or after value is shown as "No shift", so a row for an added
                // shift reads "No shift" to the new shift and a removed one the other way round.
                ds.bodyRowSet.AddRow(new ContentAndStyle(difference.Employee()), new ContentAndStyle(difference.DayName() + " (" + difference.Date().ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ")"), new ContentAndStyle(previous == string.Empty ? "No shift" : previous), new ContentAndStyle(after == string.Empty ? "No shift" : after));
            }
            return CreateReadOnlyTable(ds);
        }

        /// <summary>
        /// Chooses the background of a requirement cell: activity lines use the activity's colour
        /// when the index finds an activity; shift lines, missing activities and every other kind
        /// fall back to white.
        /// </summary>
        private SColor GetBackgroundColorForLine(CellReference.CellKind lineType, int lineIndex)
        {
            if (lineType == CellReference.CellKind.Shift)
                return SColors.White;
            if (lineType == CellReference.CellKind.Activity)
            {
                Activity task = Days.GetActivity(lineIndex);
                if (task != null)
                    return MiscUtilities.ParseColorSafe(task.ColorText);
            }
            return SColors.White;
        }

        /// <summary>
        /// Asks for solver settings, solves a clone of the current schedule with a GreedySolver
        /// while a progress window shows status, and on success copies the solved data back into
        /// the live Schedule. Returning from the settings dialog with anything but OK leaves
        /// everything unchanged.
        /// </summary>
        internal override async Task ReloadAsync()
        {
            SolverSettingsDialog settingsDialog = new SolverSettingsDialog(Window);
            if (await settingsDialog.ShowAwaitClose() != WindowResult.OK)
                return;

            // The window title is saved here and restored on both the cancelled and finished
            // paths.
            string windowTitle = Window.Title;
            string lastSummary = "";
            DateTime lastReportTime = DateTime.UtcNow;
            // Passing true makes the runtime collect garbage before measuring, so the starting
            // memory figure given to the progress window is not inflated by uncollected objects.
            float memoryAtStart = GC.GetTotalMemory(true);
            CancellationTokenSource cancellation = new CancellationTokenSource();
            SolverProgressWindow progressWindow = new SolverProgressWindow(Window, cancellation, memoryAtStart);
            progressWindow.textTotal.Text = "Initialising...";
            progressWindow.Show();

            // The input is built from a clone on a worker thread, so the solver works on its own
            // copy and the displayed schedule changes only when the finished result is copied
            // back.
            SolverInput solverInput = await Task.Run(() =>
            {
                SolverInput preparedInput = new SolverInput(GetRosterView().GetSolver().Schedule.Clone());
                RowProvider.ValidateAllShifts(preparedInput);
                return preparedInput;
            });

            GreedySolver solver = null;
            try
            {
                solver = new GreedySolver();
                solver.LogPlacements = false;
                solver.StartEmpty = false;
                solver.SetMaxPasses(-1);
                // The time limit box is read in seconds and converted to milliseconds, so 30
                // becomes 30000; the max shift length box is passed on unchanged as minutes.
                solver.TimeLimitMs = int.Parse(settingsDialog.TimeLimitBox.Text) * 1000;
                solver.MaxShiftMinutes = int.Parse(settingsDialog.MaxShiftLengthBox.Text);
                solver.SetRandomSeed(int.Parse(settingsDialog.SeedBox.Text));
            }
            catch (Exception)
            {
            }

            // Progress<T> captures the context it is created on, here the UI thread, so status
            // text set from solver threads is applied on that thread; each report also forces a
            // render so the text shows while solving continues.
            IProgress<string> reporter = new Progress<string>(status =>
            {
                progressWindow.textTotal.Text = status;
                progressWindow.textTotal.Refresh();
                SimpleGraphicsManager.Current.Render();
            });
            // When the schedule defines a penalty label prefix, a penalty summary is appended
            // under each status line. The summary is rebuilt at most once per second and the last
            // one is reused between rebuilds, because building it walks every employee's
            // violations.
            solver.AddProgressHandler(new EventHandler<SolverProgressEventArgs>((progressSender, progressArgs) =>
            {
                string status = progressArgs.Status();
                if (progressArgs.Input().GetDataSet().GetDays().PenaltyLabelPrefix != null)
                {
                    TimeSpan sinceLastReport = DateTime.UtcNow.Subtract(lastReportTime);
                    if (sinceLastReport.TotalMilliseconds >= 1000)
                    {
                        lastReportTime = DateTime.UtcNow;
                        ValueLabel penaltySummary = BuildPenaltySummary(progressArgs.Input());
                        lastSummary = penaltySummary.label;
                    }
                    status = status + "\n" + lastSummary;
                }
                reporter.Report(status);
            }));

            // The token is disposed once SolveAsync returns, so it must not be used after this
            // point.
            string resultMessage = await solver.SolveAsync(solverInput, cancellation.Token);
            cancellation.Dispose();
            // On cancel the solver's result is discarded and the live schedule is left as it was
            // before the run.
            if (progressWindow.IsCancelled())
            {
                progressWindow.Close();
                Window.Title = windowTitle;
            }
            else
            {
                // Order matters: the solved data is copied into the live Schedule first, then the
                // model is reloaded, the active view set and the panels refreshed, so every view
                // redraws from the new data.
                GetRosterView().GetSolver().Schedule.CopyFrom(solverInput.GetDataSet());
                GetRosterView().ReloadModel();
                Window.SetActiveView(GetSettings());
                Window.MainPanel.Refresh();
                GetRosterView().RefreshContent();
                progressWindow.Close();
                Window.Title = windowTitle;
                // The final summary is computed from the live schedule after the copy; it is null
                // when no penalty label prefix is set, and then the message holds only the
                // solver's own text.
                ValueLabel finalSummary = BuildPenaltySummary(new SolverInput(GetRosterView().GetSolver().Schedule));
                if (finalSummary != null)
                    resultMessage += finalSummary.label;
                MessageDialog finishedDialog = new MessageDialog(new string[] { "Close" }, 0, 0);
                finishedDialog.SetTitle("Solver finished");
                finishedDialog.SetMessage(resultMessage);
                // A fixed-width font keeps the space-padded columns of the penalty summary lined
                // up in the dialog.
                finishedDialog.SetMessageFont(Theme.Current.FixedWidthGlyphTypeface);
                finishedDialog.SetMessageFontSize(12);
                finishedDialog.Show();
            }
        }

        internal override string GetProblemPath() => CurrentRoster.GetDays().FileName;

        /// <summary>
        /// Writes the current data set to the file, then adds that file to the window's recent list
        /// as a ShiftSolver entry.
        /// </summary>
        internal override void ExportSolution(string fileName, string prbName)
        {
            SolutionExport.Write(new SolverInput(CurrentDataSet()), fileName, prbName);
            Window.AddRecentRoster(new DiskFile(fileName), RecentInstance.InstanceType.ShiftSolver);
        }

        /// <summary>
        /// Returns null when the schedule has no penalty label prefix. Otherwise it sums the
        /// penalties of employee violations whose label starts with the prefix, grouped by the rest
        /// of the label, and lays them out as a two-column text table ending in a Total row,
        /// returned with the total as its value.
        /// </summary>
        internal static ValueLabel BuildPenaltySummary(SolverInput solverInput)
        {
            if (solverInput.GetDataSet().GetDays().PenaltyLabelPrefix == null)
                return null;
            string labelPrefix = solverInput.GetDataSet().GetDays().PenaltyLabelPrefix;
            double totalPenalty = 0;
            StringBuilder summary = new StringBuilder();
            Dictionary<string, double> penaltyByLabel = new Dictionary<string, double>();
            string[] employeeIds = solverInput.GetEmployeeIds();
            foreach (string employeeId in employeeIds)
            {
                EmployeeViolations lineAndViolations = solverInput.GetEmployeeViolations(employeeId);
                foreach (RuleViolations ruleViolations in lineAndViolations.ByRule())
                {
                    foreach (EmployeeViolation employeeViolation in ruleViolations.Violations())
                    {
                        // Violations whose labels lack the prefix are left out of both the
                        // per-label sums and the total.
                        if (!employeeViolation.Label().StartsWith(labelPrefix))
                            continue;
                        totalPenalty += employeeViolation.Penalty();
                        // The prefix is cut off to make the group key; for example with prefix
                        // "P:" the labels "P:Late" and "P:Late" add into one "Late" row.
                        string label = employeeViolation.Label().Substring(labelPrefix.Length);
                        if (penaltyByLabel.ContainsKey(label))
                            penaltyByLabel[label] += employeeViolation.Penalty();
                        else
                            penaltyByLabel.Add(label, employeeViolation.Penalty());
                    }
                }
            }

            // One row per distinct label plus one for the total, so with no matching violations
            // the table holds only "Total" and an amount of £0.00.
            int rowCount = penaltyByLabel.Keys.Count + 1;
            const int columnCount = 2;
            const int columnGap = 2;
            int[] columnWidths = new int[columnCount];
            string[,] cells = new string[rowCount, columnCount];
            int row = 0;
            foreach (KeyValuePair<string, double> entry in penaltyByLabel)
            {
                cells[row, 0] = entry.Key;
                cells[row, 1] = "£" + entry.Value.ToString("#,##0.00");
                row++;
            }
            cells[rowCount - 1, 0] = "Total";
            cells[rowCount - 1, 1] = "£" + totalPenalty.ToString("#,##0.00");

            // Each column width is the longest cell text in that column, found across every row
            // including Total.
            for (int r = 0; r < rowCount; r++)
                for (int column = 0; column < columnCount; column++)
                    columnWidths[column] = Math.Max(columnWidths[column], cells[r, column].Length);

            // The first column is left-aligned and padded to its width plus a two-space gap; the
            // amount is right-aligned by leading spaces. For example with widths 5 and 9, "Late"
            // is followed by three spaces and then "£1,234.50".
            for (int r = 0; r < rowCount; r++)
            {
                summary.Append(cells[r, 0]);
                summary.Append(' ', columnGap + columnWidths[0] - cells[r, 0].Length);
                summary.Append(' ', columnWidths[1] - cells[r, 1].Length);
                summary.Append(cells[r, 1]);
                summary.AppendLine();
            }
            return new ValueLabel(totalPenalty, summary.ToString());
        }

        /// <summary>
        /// Unlike the other tabs, this one is cleared and rebuilt on every selection, so it
        /// reflects violations after the latest solver run.
        /// </summary>
        protected void OnViolationsTabSelected(object sender, SimpleSelectionChangedEventArgs e)
        {
            SimpleTabItem violationsItem = (SimpleTabItem)e.NewItem;
            violationsItem.ClearChildren();
            SolverInput solverInput = new SolverInput(GetRosterView().GetSolver().Schedule);
            string[] employeeIds = solverInput.GetEmployeeIds();
            EmployeeViolations[] employeeViolations = new EmployeeViolations[employeeIds.Length];
            for (int i = 0; i < employeeIds.Length; i++)
                employeeViolations[i] = solverInput.GetEmployeeViolations(employeeIds[i]);
            CoverViolation[] otherViolations = solverInput.GetCoverViolations();
            // Only cover violations are capped at 10000 rows; employee violations are all listed,
            // and the header notes the cap only when more cover violations remain.
            int maxOtherViolations = 10000;
            (TextTableDataSource tableDataSource, bool more) = BuildViolationsTable(employeeViolations, otherViolations, maxOtherViolations);
            string headerText = more ? "(Only the first " + maxOtherViolations.ToString() + " 'Other' violations are listed here)" : "";
            SimpleGrid violationsGrid = CreateTableGrid(tableDataSource, headerText, null);
            violationsItem.AddChild(violationsGrid);
        }

        /// <summary>
        /// Builds one row per employee violation, grouped by rule, and then one row per cover
        /// violation. A negative maxRows, the default, lists every cover violation; otherwise at
        /// most maxRows are listed and the returned flag tells whether any were left out.
        /// </summary>
        internal static (TextTableDataSource tableDataSource, bool more) BuildViolationsTable(IEnumerable<EmployeeViolations> employeeViolations, IEnumerable<CoverViolation> otherViolations, int maxRows = -1)
        {
            TableColumn[] columns = [new TableColumn("Employee(s)", 90, 0)
                        , new TableColumn("Constraint ID", 115, 0)
                        , new TableColumn("Total Penalty", 100, 0) { DefaultAlignment = ColumnHorizontalAlignment.Right }
                        , new TableColumn("Days/Times", 250, 0)
                        , new TableColumn("Penalty", 95, 0) { DefaultAlignment = ColumnHorizontalAlignment.Right }
                        , new TableColumn("Min/Max", 50, 0)
                        , new TableColumn("Target", 50, 0) { DefaultAlignment = ColumnHorizontalAlignment.Right }
                        , new TableColumn("Provided", 50, 0) { DefaultAlignment = ColumnHorizontalAlignment.Right }
                        , new TableColumn("Unit", 210, 0)
                        , new TableColumn("Weight", 70, 0) { DefaultAlignment = ColumnHorizontalAlignment.Right }
                        , new TableColumn("Function", 60, 0)
                        , new TableColumn("Label", 270, 0)];
            // Columns are constructed with index 0 and renumbered here in array order, so
            // inserting a column in the initializer shifts every later index.
            for (int i = 0; i < columns.Length; i++)
                columns[i].Index = i;

            TextTableDataSource ds = new TextTableDataSource(columns);
            foreach (var lineAndViolations in employeeViolations)
            {
                for (int lineTypeIndex = 0; lineTypeIndex < lineAndViolations.ByRule().Length; lineTypeIndex++)
                {
                    RuleViolations ruleViolations = lineAndViolations.ByRule()[lineTypeIndex];
                    for (int violationIndex = 0; violationIndex < ruleViolations.Violations().Length; violationIndex++)
                    {
                        EmployeeViolation employeeViolation = ruleViolations.Violations()[violationIndex];
                        // The Total Penalty cell repeats the rule's penalty on each of its
                        // violation rows, while the Penalty cell holds that single violation's
                        // share; a violation on one day shows "Day n" and a span shows "Days n-m".
                        ds.bodyRowSet.AddRow(new ContentAndStyle(lineAndViolations.EmployeeId()), new(ruleViolations.ConstraintId()), new(RosterViewerWindow.FormatNumber(ruleViolations.Penalty())), new(employeeViolation.FirstDay() == employeeViolation.LastDay() ? ("Day " + employeeViolation.FirstDay().ToString()) : ("Days " + employeeViolation.FirstDay().ToString() + "-" + employeeViolation.LastDay().ToString())), new(RosterViewerWindow.FormatNumber(employeeViolation.Penalty())), new(employeeViolation.MinMax()), new(employeeViolation.Target()), new(employeeViolation.Provided()), new(string.IsNullOrEmpty(employeeViolation.Unit()) ? "" : employeeViolation.Unit()), new(RosterViewerWindow.FormatNumber(employeeViolation.Weight())), new(employeeViolation.Function()), new(employeeViolation.Label()));
                    }
                }
            }
            bool moreRowsExist = false;
            int rowCount = 0;
            foreach (var violation in otherViolations)
            {
                // rowCount is pre-incremented, so with maxRows 10000 the 10001st violation sets
                // the flag and stops the loop, leaving exactly 10000 rows; with maxRows 0 no cover
                // rows are added and the flag is set if any exist.
                if (maxRows >= 0 && ++rowCount > maxRows)
                {
                    moreRowsExist = true;
                    break;
                }
                StringBuilder sb = new();
                if (!string.IsNullOrEmpty(violation.Task()))
                    sb.Append("Task: " + violation.Task());
                if (!string.IsNullOrEmpty(violation.Skill()))
                    sb.Append(", Skill: " + violation.Skill());
                // Cover violations belong to no employee and show "-" there; their penalty fills
                // both penalty columns, and the unit column holds the task and skill text built
                // just above.
                ds.bodyRowSet.AddRow(new ContentAndStyle("-"), new(violation.ConstraintId()), new(RosterViewerWindow.FormatNumber(violation.Penalty())), new(violation.Start().ToString("yyyy-MM-dd'T'HH:mm:ss") + " to " + violation.End().ToString("yyyy-MM-dd'T'HH:mm:ss")), new(RosterViewerWindow.FormatNumber(violation.Penalty())), new(violation.MinMax()), new(violation.Target()), new(violation.Provided()), new(sb.ToString()), new(RosterViewerWindow.FormatNumber(violation.Weight())), new(violation.Function()), new(violation.Label()));
            }

            return (ds, moreRowsExist);
        }

        /// <summary>
        /// Any exception from ToXml is turned into its message, so the XML tab shows the error text
        /// instead of failing.
        /// </summary>
        protected override string BuildXml(bool forDownloads)
        {
            try
            {
                return CurrentRoster.ToXml(true);
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }
    }
}
