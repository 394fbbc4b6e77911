/*
 * Loads rostering problems, or a solution with its problem, for three solver formats into the
 * viewer window, and loads shift solutions for side-by-side comparison. Each load follows the same
 * path. It shows the progress dialog and validates the XML against a schema, letting the user go
 * on after a failure. It parses and builds the viewer's model on worker threads, then closes the
 * current roster and opens the new one. While loading, the log output of three libraries goes into
 * one StringWriter whose text feeds error dialogs or the load log. Pair loaders that take that
 * writer leave capture and restore to their callers.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using App.Solver.Dialogs;
using CoverGrid;
using Rostering2;
using App.Rules;
using ShiftSolver;
namespace Optimization {
 /// <summary>
 /// Holds one progress dialog reused by every load and the writers saved by CaptureOutput. The
 /// saved writers sit in single fields, so each CaptureOutput must be matched by a RestoreOutput
 /// before the next capture. A nested capture would save the already redirected writer and lose the
 /// original.
 /// </summary>
 class RosterLoader {
  private RosterViewerWindow window;
  private ProgressDialog progress;
  /// <summary>
  /// Writers in force before the latest CaptureOutput, put back by RestoreOutput; before any
  /// capture they are null.
  /// </summary>
  private TextWriter savedAutoRosterOutput;
  private TextWriter savedShiftSolverOutput;
  private TextWriter savedScheduleSolverOutput;
  /// <summary>
  /// Passed as ExpressionLimit to every ScheduleXmlReader this class creates.
  /// </summary>
  private int problemLimit = 10000;
  internal RosterLoader(RosterViewerWindow window) {
   this.window = window;
   // Created once with the window as parent; each load sets Message, calls Show, and calls Close
   // when it finishes or fails.
   this.progress = new ProgressDialog(window);
  }
  /// <summary>
  /// Saves the three current log writers, then points all three logs at one new StringWriter, so
  /// messages from every library interleave in the order written. The caller keeps the returned
  /// writer to read the text later.
  /// </summary>
  private StringWriter CaptureOutput() {
   this.savedAutoRosterOutput = Logger.Output;
   this.savedShiftSolverOutput = ShiftSolverLog.Output;
   this.savedScheduleSolverOutput = App.Rules.Log.Output;
   StringWriter writer = new StringWriter();
   Logger.Output = writer;
   ShiftSolverLog.Output = writer;
   App.Rules.Log.Output = writer;
   return writer;
  }
  /// <summary>
  /// Puts back the writers saved by the latest CaptureOutput. The StringWriter keeps its text
  /// afterwards, so it can still be read; only further writes stop reaching it.
  /// </summary>
  private void RestoreOutput() {
   Logger.Output = this.savedAutoRosterOutput;
   ShiftSolverLog.Output = this.savedShiftSolverOutput;
   App.Rules.Log.Output = this.savedScheduleSolverOutput;
  }
  /// <summary>
  /// Shows a single-button 600 by 400 dialog with the given title and details, usually the captured
  /// log. It returns void, so the caller does not wait for the dialog to close.
  /// </summary>
  private void ShowError(string title, string details) {
   MessageDialog dialog = new MessageDialog(new string[] {
    "OK"
   }, 0, 0) { WindowSize = new SSize(600.0, 400.0) };
   dialog.SetTitle(title);
   dialog.SetDetails(details);
   dialog.CenterOnParent();
   dialog.Show();
  }
  /// <summary>
  /// Validation runs on a worker thread against the schema file. The reader stays open until it
  /// finishes, because the await sits inside the using block.
  /// </summary>
  internal async Task<bool> LoadSolutionPairAsync(IFile file, IFile schemaFile) {
   using (StreamReader reader = file.CreateStreamReader()) {
    // The whole file is read into a string on the worker thread and checked against the schema at
    // schemaFile's path; the Task yields the validator's result.
    return await Task.Run(() => Rostering2.SchemaValidator.ValidateText(reader.ReadToEnd(), schemaFile.FileName));
   }
  }
  /// <summary>
  /// Returns true at once when the file validates. Otherwise it closes the progress dialog so the
  /// question is not hidden, asks whether to open the file anyway, and shows the captured log,
  /// including the validator's messages, as details. The progress dialog is shown again only when
  /// the load goes on.
  /// </summary>
  private async Task<bool> ValidateOrConfirmAsync(IFile file, IFile schemaFile, StringWriter output) {
   if (await this.LoadSolutionPairAsync(file, schemaFile)) {
    return true;
   }
   this.progress.Close();
   MessageDialog dialog = new MessageDialog(new string[] {
    "Yes",
    "No"
   }, 0, 1) { WindowSize = new SSize(600.0, 400.0) };
   dialog.SetTitle("Xml not valid");
   dialog.SetMessage("The xml does not appear to be valid. Do you want to try and open the file anyway?");
   dialog.SetDetails(output.ToString());
   dialog.CenterOnParent();
   // Only a WindowResult.OK result continues; any other result, such as closing the dialog,
   // declines the load.
   if (await dialog.ShowAwaitClose() != WindowResult.OK) {
    return false;
   }
   this.progress.Show();
   return true;
  }
  /// <summary>
  /// Wraps LoadAutoRosterPairAsync in capture and restore. On success it replaces the open roster
  /// in primary mode, lists the solution file, not the problem file, among recent rosters, and
  /// shows the load log. The result is whatever OpenRoster returns.
  /// </summary>
  internal async Task<bool> LoadAutoRosterSolutionAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind) {
   StringWriter output = this.CaptureOutput();
   SearchSpaceItem item = await this.LoadAutoRosterPairAsync(solutionFile, problemFile, kind, output);
   if (item == null) {
    // The pair loader never restores output, so every exit here must.
    this.RestoreOutput();
    return false;
   }
   this.window.CloseRoster(true);
   bool opened = this.window.OpenRoster(item, SearchModeKind.Primary);
   this.window.AddRecentRoster(solutionFile, RecentInstance.InstanceType.AutoRoster);
   this.window.ShowLoadLog(output.ToString(), solutionFile.FileName);
   this.RestoreOutput();
   return opened;
  }
  /// <summary>
  /// Same shape as the auto-roster solution load, built on LoadShiftSolverCoreAsync and recorded as
  /// a shift-solver recent entry.
  /// </summary>
  internal async Task<bool> LoadShiftSolverSolutionAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind) {
   StringWriter output = this.CaptureOutput();
   SolverAdapter adapter = await this.LoadShiftSolverCoreAsync(solutionFile, problemFile, kind, output);
   if (adapter == null) {
    this.RestoreOutput();
    return false;
   }
   this.window.CloseRoster(true);
   bool opened = this.window.OpenRoster(adapter, SearchModeKind.Primary);
   this.window.AddRecentRoster(solutionFile, RecentInstance.InstanceType.ShiftSolver);
   this.window.ShowLoadLog(output.ToString(), solutionFile.FileName);
   this.RestoreOutput();
   return opened;
  }
  /// <summary>
  /// Same shape again for schedule-solver solutions, opening a ClonedRosterState.
  /// </summary>
  internal async Task<bool> LoadScheduleSolverSolutionAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind) {
   StringWriter output = this.CaptureOutput();
   ClonedRosterState state = await this.LoadScheduleSolverPairAsync(solutionFile, problemFile, kind, output);
   if (state == null) {
    this.RestoreOutput();
    return false;
   }
   this.window.CloseRoster(true);
   bool opened = this.window.OpenRoster(state, SearchModeKind.Primary);
   this.window.AddRecentRoster(solutionFile, RecentInstance.InstanceType.ScheduleSolver);
   this.window.ShowLoadLog(output.ToString(), solutionFile.FileName);
   this.RestoreOutput();
   return opened;
  }
  /// <summary>
  /// Loads an auto-roster problem without a solution and opens it in secondary mode. The calendar
  /// is parsed, wrapped in a Roster and a SearchSpaceItem, and reset on worker threads, then opened
  /// on the calling thread.
  /// </summary>
  internal async Task<bool> LoadAutoRosterFileAsync(IFile file, string path, SearchResultKindN kind) {
   this.progress.Message = "Validating XML...";
   this.progress.Show();
   StringWriter output = this.CaptureOutput();
   if (!await this.ValidateOrConfirmAsync(file, RosterViewerWindow.AutoRosterProblemSchema, output)) {
    this.RestoreOutput();
    return false;
   }
   try {
    this.progress.Message = "Parsing XML...";
    RosterParser reader = new RosterParser();
    Rostering.Calendar schedule;
    using (StreamReader stream = file.CreateStreamReader()) {
     schedule = await Task.Run(() => reader.ParseRoster(stream));
    }
    // A null calendar ends the load with the captured log as the error details and no exception.
    if (schedule == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + file.FileName, output.ToString());
     this.RestoreOutput();
     return false;
    }
    schedule.FilePath = file.FileName;
    this.progress.Message = "Initialising problem data...";
    SearchSpaceItem item = await Task.Run(() => new SearchSpaceItem(new Rostering.Roster(schedule)));
    // The detailed evaluation counts the violations and marks the violated days the grid shows.
    await Task.Run(item.Reset);
    this.window.CloseRoster(true);
    bool opened = this.window.OpenRoster(item, SearchModeKind.Secondary);
    this.RestoreOutput();
    // A failed OpenRoster returns false without an error dialog and without adding a recent entry;
    // output was already restored just above.
    if (!opened) {
     this.progress.Close();
     return false;
    }
    this.window.AddRecentRoster(file, RecentInstance.InstanceType.AutoRoster);
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details += Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + file.FileName, details);
    this.RestoreOutput();
    return false;
   }
   // Runs after RestoreOutput, yet the writer still holds the full log.
   this.window.ShowLoadLog(output.ToString(), file.FileName);
   this.progress.Close();
   return true;
  }
  /// <summary>
  /// Loads an auto-roster solution and its problem and returns the built SearchSpaceItem without
  /// opening it, or null on any failure. The caller supplies the capture writer and restores
  /// output.
  /// </summary>
  internal async Task<SearchSpaceItem> LoadAutoRosterPairAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind, StringWriter output) {
   this.progress.Message = "Validating solution XML...";
   this.progress.Show();
   // This validation sits outside the try block, so an exception from it reaches the caller rather
   // than the error dialog below.
   if (!await this.ValidateOrConfirmAsync(solutionFile, RosterViewerWindow.AutoRosterSolutionSchema, output)) {
    return null;
   }
   try {
    this.progress.Message = "Parsing solution XML...";
    Rostering2.ScheduleReader solutionReader = new Rostering2.ScheduleReader();
    ScheduleSolution solution;
    using (StreamReader stream = solutionFile.CreateStreamReader()) {
     solution = await Task.Run(() => solutionReader.Load(stream));
    }
    if (solution == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + solutionFile.FileName, output.ToString());
     return null;
    }
    // With no problem file given, the solution's Identifier() is taken as the problem path,
    // resolved against the solution's folder. For a solution at /data/run/sol.xml naming
    // "prob.xml", this yields /data/run/prob.xml. The process's current directory stays changed
    // after this method returns.
    if (problemFile == null) {
     Directory.SetCurrentDirectory(Path.GetDirectoryName(solutionFile.FileName));
     string problemPath = Path.GetFullPath(solution.Identifier());
     problemFile = new DiskFile(problemPath);
    }
    this.progress.Message = "Validating problem XML...";
    if (!await this.ValidateOrConfirmAsync(problemFile, RosterViewerWindow.AutoRosterProblemSchema, output)) {
     return null;
    }
    this.progress.Message = "Parsing problem XML...";
    RosterParser problemReader = new RosterParser();
    // The problem stream stays open until the roster is built and returned, because every later
    // step sits inside this using block.
    using (StreamReader stream = problemFile.CreateStreamReader()) {
     Rostering.Calendar schedule = await Task.Run(() => problemReader.ParseRoster(stream));
     if (schedule == null) {
      this.progress.Close();
      this.ShowError("Problem loading " + problemFile.FileName, output.ToString());
      return null;
     }
     schedule.FilePath = problemFile.FileName;
     this.progress.Message = "Initialising problem data...";
     // Assignments are applied before the constraint groups are initialised, so the groups start
     // from the solved roster rather than an empty one; placing a shift does not score it, so the
     // roster is scored again from the solved assignments, with the violation details the grid shows.
     Rostering.Roster roster = await Task.Run(() => {
      Rostering.Roster result = new Rostering.Roster(schedule);
      foreach (Rostering2.ShiftAssignment assignment in solution.ShiftList()) {
       ScheduleSolution.AssignShift(result, assignment);
      }
      // UnassignInvalidCombos runs on each employee group only after every assignment is placed,
      // and before the evaluation, so the score reflects its result.
      foreach (Rostering.EmployeeSchedule group in result.employees) {
       group.UnassignInvalidCombos();
      }
      result.EvaluateWithDetails(true);
      return result;
     });
     this.progress.Close();
     return new SearchSpaceItem(roster);
    }
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details = details + Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + solutionFile.FileName, details);
    return null;
   }
  }
  /// <summary>
  /// Loads a shift-solver problem alone and opens it in secondary mode. The parsed days become a
  /// RosterDataSet, which PrepareData and then Initialise process on a worker thread before a
  /// SolverAdapter wraps it.
  /// </summary>
  internal async Task<bool> LoadShiftSolverFileAsync(IFile file, string path, SearchResultKindN kind) {
   this.progress.Message = "Validating XML...";
   this.progress.Show();
   StringWriter output = this.CaptureOutput();
   if (!await this.ValidateOrConfirmAsync(file, RosterViewerWindow.ShiftSolverProblemSchema, output)) {
    this.RestoreOutput();
    return false;
   }
   try {
    this.progress.Message = "Parsing XML...";
    ShiftProblemReader reader = new ShiftProblemReader();
    RosterDays days;
    using (StreamReader stream = file.CreateStreamReader()) {
     days = await Task.Run(() => reader.Read(stream));
    }
    if (days == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + file.FileName, output.ToString());
     this.RestoreOutput();
     return false;
    }
    // Records the source file name on the parsed days before the data set is built from them.
    days.FileName = file.FileName;
    this.progress.Message = "Initialising problem data...";
    SolverAdapter adapter = await Task.Run(() => {
     RosterDataSet dataSet = new RosterDataSet(days);
     dataSet.PrepareData();
     dataSet.Initialise();
     return new SolverAdapter(dataSet);
    });
    this.window.CloseRoster(true);
    bool opened = this.window.OpenRoster(adapter, SearchModeKind.Secondary);
    this.RestoreOutput();
    if (!opened) {
     this.progress.Close();
     return false;
    }
    this.window.AddRecentRoster(file, RecentInstance.InstanceType.ShiftSolver);
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details += Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + file.FileName, details);
    this.RestoreOutput();
    return false;
   }
   this.window.ShowLoadLog(output.ToString(), file.FileName);
   this.progress.Close();
   return true;
  }
  /// <summary>
  /// Self-contained pair load: it captures and restores output itself and fixes the kind to
  /// Backward. A null problemFile lets the solution name its own problem. The adapter is returned
  /// unopened, which is how the comparison methods use it.
  /// </summary>
  internal async Task<SolverAdapter> LoadShiftSolverPairAsync(IFile solutionFile, IFile problemFile) {
   StringWriter output = this.CaptureOutput();
   SolverAdapter adapter = await this.LoadShiftSolverCoreAsync(solutionFile, problemFile, SearchResultKindN.Backward, output);
   this.RestoreOutput();
   return adapter;
  }
  /// <summary>
  /// Loads a shift solution and its problem into a SolverAdapter, or returns null on failure.
  /// Unlike the other pair loaders, the first validation is inside the try block, so its exceptions
  /// also end in the error dialog.
  /// </summary>
  private async Task<SolverAdapter> LoadShiftSolverCoreAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind, StringWriter output) {
   this.progress.Message = "Validating solution XML...";
   this.progress.Show();
   try {
    if (!await this.ValidateOrConfirmAsync(solutionFile, RosterViewerWindow.ShiftSolverSolutionSchema, output)) {
     return null;
    }
    this.progress.Message = "Parsing solution XML...";
    ShiftSolutionReader solutionReader = new ShiftSolutionReader();
    ShiftSolution solution;
    using (StreamReader stream = solutionFile.CreateStreamReader()) {
     solution = await Task.Run(() => solutionReader.Read(stream));
    }
    if (solution == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + solutionFile.FileName, output.ToString());
     return null;
    }
    // The problem path comes from GetProblemPath(), resolved against the solution's folder, which
    // becomes the current directory.
    if (problemFile == null) {
     Directory.SetCurrentDirectory(Path.GetDirectoryName(solutionFile.FileName));
     string problemPath = Path.GetFullPath(solution.GetProblemPath());
     problemFile = new DiskFile(problemPath);
    }
    this.progress.Message = "Validating problem XML...";
    if (!await this.ValidateOrConfirmAsync(problemFile, RosterViewerWindow.ShiftSolverProblemSchema, output)) {
     return null;
    }
    this.progress.Message = "Parsing problem XML...";
    ShiftProblemReader problemReader = new ShiftProblemReader();
    using (StreamReader stream = problemFile.CreateStreamReader()) {
     RosterDays days = await Task.Run(() => problemReader.Read(stream));
     if (days == null) {
      this.progress.Close();
      this.ShowError("Problem loading " + problemFile.FileName, output.ToString());
      return null;
     }
     days.FileName = problemFile.FileName;
     this.progress.Message = "Initialising problem data...";
     RosterDataSet dataSet = await Task.Run(() => {
      RosterDataSet result = new RosterDataSet(days);
      // The solution is applied to the fresh data set before PrepareData and Initialise, so both
      // steps run on data that already holds the solution.
      solution.ApplyTo(result);
      result.PrepareData();
      result.Initialise();
      return result;
     });
     this.progress.Close();
     return new SolverAdapter(dataSet);
    }
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details = details + Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + solutionFile.FileName, details);
    return null;
   }
  }
  /// <summary>
  /// Loads a schedule-solver problem alone and opens it in secondary mode. The parsed period is
  /// wrapped as a ScheduleSolution, a Solution and then a ClonedRosterState on a worker thread.
  /// </summary>
  internal async Task<bool> LoadScheduleSolverFileAsync(IFile file, string path, SearchResultKindN kind) {
   this.progress.Message = "Validating XML...";
   this.progress.Show();
   StringWriter output = this.CaptureOutput();
   if (!await this.ValidateOrConfirmAsync(file, RosterViewerWindow.ScheduleSolverProblemSchema, output)) {
    this.RestoreOutput();
    return false;
   }
   try {
    this.progress.Message = "Parsing XML...";
    // The source text of at most problemLimit (10000) rule expressions is kept; obsolete elements
    // are reported in the log.
    ScheduleXmlReader reader = new ScheduleXmlReader() { WarnObsolete = true, ExpressionLimit = this.problemLimit };
    Scheduling.SchedulingPeriod shifts;
    using (StreamReader stream = file.CreateStreamReader()) {
     shifts = await Task.Run(() => reader.ReadSchedule(stream));
    }
    if (shifts == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + file.FileName, output.ToString());
     this.RestoreOutput();
     return false;
    }
    // The file name is stored as the period's Title.
    shifts.Title = file.FileName;
    this.progress.Message = "Initialising problem data...";
    ClonedRosterState state = await Task.Run(() => new ClonedRosterState(new Scheduling.Solution(new Scheduling.ScheduleSolution(shifts))));
    this.window.CloseRoster(true);
    bool opened = this.window.OpenRoster(state, SearchModeKind.Secondary);
    this.RestoreOutput();
    if (!opened) {
     this.progress.Close();
     return false;
    }
    this.window.AddRecentRoster(file, RecentInstance.InstanceType.ScheduleSolver);
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details += Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + file.FileName, details);
    this.RestoreOutput();
    return false;
   }
   this.window.ShowLoadLog(output.ToString(), file.FileName);
   this.progress.Close();
   return true;
  }
  /// <summary>
  /// Loads a schedule-solver solution and its problem and returns the ClonedRosterState unopened,
  /// or null on failure. The caller owns capture and restore.
  /// </summary>
  internal async Task<ClonedRosterState> LoadScheduleSolverPairAsync(IFile solutionFile, IFile problemFile, SearchResultKindN kind, StringWriter output) {
   this.progress.Message = "Validating solution XML...";
   this.progress.Show();
   if (!await this.ValidateOrConfirmAsync(solutionFile, RosterViewerWindow.ScheduleSolverSolutionSchema, output)) {
    return null;
   }
   try {
    this.progress.Message = "Parsing solution XML...";
    App.Rules.ScheduleReader solutionReader = new App.Rules.ScheduleReader();
    ShiftAssigner solution;
    using (StreamReader stream = solutionFile.CreateStreamReader()) {
     solution = await Task.Run(() => solutionReader.LoadText(stream));
    }
    if (solution == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + solutionFile.FileName, output.ToString());
     return null;
    }
    // Without a problem file, the solution's Name is taken as the problem path, resolved against
    // the solution's folder.
    if (problemFile == null) {
     Directory.SetCurrentDirectory(Path.GetDirectoryName(solutionFile.FileName));
     string problemPath = Path.GetFullPath(solution.Name);
     problemFile = new DiskFile(problemPath);
    }
    this.progress.Message = "Validating problem XML...";
    if (!await this.ValidateOrConfirmAsync(problemFile, RosterViewerWindow.ScheduleSolverProblemSchema, output)) {
     return null;
    }
    this.progress.Message = "Parsing problem XML...";
    ScheduleXmlReader problemReader = new ScheduleXmlReader() { WarnObsolete = true, ExpressionLimit = this.problemLimit };
    using (StreamReader stream = problemFile.CreateStreamReader()) {
     Scheduling.SchedulingPeriod shifts = await Task.Run(() => problemReader.ReadSchedule(stream));
     if (shifts == null) {
      this.progress.Close();
      this.ShowError("Problem loading " + problemFile.FileName, output.ToString());
      return null;
     }
     shifts.Title = problemFile.FileName;
     this.progress.Message = "Initialising problem data...";
     Scheduling.Solution rules = await Task.Run(() => {
      Scheduling.ScheduleSolution roster = new Scheduling.ScheduleSolution(shifts);
      // The assignments are placed on the ScheduleSolution before it is wrapped, so the Solution
      // starts from the solved state.
      solution.Assign(roster);
      return new Scheduling.Solution(roster);
     });
     this.progress.Close();
     return new ClonedRosterState(rules);
    }
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details = details + Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + solutionFile.FileName, details);
    return null;
   }
  }
  /// <summary>
  /// Asks for two saved shift solutions and loads each with the problem it names. The first failure
  /// returns false before the second loads. Each load captures and restores output on its own, so
  /// the captures never nest. Their Schedule values are then compared.
  /// </summary>
  internal async Task<bool> CompareSavedSolutionsAsync() {
   CompareSolutionsWindow dialog = new CompareSolutionsWindow(this.window);
   if (await dialog.ShowAwaitClose() != WindowResult.OK) {
    return false;
   }
   SolverAdapter first = await this.LoadShiftSolverPairAsync(new DiskFile(dialog.SolutionOneTextBox.Text), null);
   if (first == null) {
    return false;
   }
   SolverAdapter second = await this.LoadShiftSolverPairAsync(new DiskFile(dialog.SolutionTwoTextBox.Text), null);
   if (second == null) {
    return false;
   }
   return await SolutionComparison.CompareSolutionsAsync(first.Schedule, second.Schedule, this.window);
  }
  /// <summary>
  /// Compares the comparison's current data with one more shift solution. That solution is applied
  /// to the problem data returned by comparison.GetDays() rather than to a problem file.
  /// </summary>
  internal async Task<bool> CompareToSavedSolutionAsync(SolutionComparison comparison) {
   CompareSolutionsWindow dialog = new CompareSolutionsWindow(this.window);
   // Only one solution is asked for; the other side of the comparison is the comparison's current
   // data.
   dialog.HideSecondSolution();
   if (await dialog.ShowAwaitClose() != WindowResult.OK) {
    return false;
   }
   this.progress.Message = "Validating XML...";
   this.progress.Show();
   // Taken before the new solution is loaded, so the new one cannot change which data counts as
   // the first side.
   RosterDataSet first = comparison.CurrentDataSet();
   RosterDataSet second = null;
   DiskFile file = new DiskFile(dialog.SolutionOneTextBox.Text);
   StringWriter output = this.CaptureOutput();
   try {
    if (!await this.ValidateOrConfirmAsync(file, RosterViewerWindow.ShiftSolverSolutionSchema, output)) {
     this.RestoreOutput();
     return false;
    }
    this.progress.Message = "Parsing XML...";
    ShiftSolutionReader reader = new ShiftSolutionReader();
    ShiftSolution solution;
    using (StreamReader stream = file.CreateStreamReader()) {
     solution = await Task.Run(() => reader.Read(stream));
    }
    if (solution == null) {
     this.progress.Close();
     this.ShowError("Problem loading " + file.FileName, output.ToString());
     this.RestoreOutput();
     return false;
    }
    this.progress.Message = "Initialising problem data...";
    second = await Task.Run(() => {
     // The new data set reuses the comparison's problem days, so no problem file is resolved,
     // validated or parsed here.
     RosterDataSet dataSet = new RosterDataSet(comparison.GetDays());
     solution.ApplyTo(dataSet);
     dataSet.PrepareData();
     dataSet.Initialise();
     return dataSet;
    });
    // Output is restored before the comparison runs, so the comparison's own log messages are not
    // captured.
    this.RestoreOutput();
   } catch (Exception ex) {
    this.progress.Close();
    string details = ex.Message + Environment.NewLine;
    details += Environment.NewLine + output.ToString();
    this.ShowError("Problem loading " + file.FileName, details);
    this.RestoreOutput();
    return false;
   }
   this.progress.Close();
   return await SolutionComparison.CompareSolutionsAsync(first, second, this.window);
  }
 }
}
