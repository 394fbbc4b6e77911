/*
 * Runs column generation on a roster to compute an LP-relaxation lower bound and returns a summary
 * together with a text listing of the fractional schedules. Solve first rejects rosters where an
 * employee has combination rules, or the roster is not feasible. It warns about constraint kinds
 * the bound ignores, then rejects empty employee, shift-type or day counts. After that it applies
 * the presolver, builds a ColumnGenerationSolver into the cgProblem field, marks each employee's
 * fixed and forbidden day/shift slots, and solves the root master problem. The cgProblem field
 * must stay alive through formatting and saving and is disposed only at the end. The async
 * wrappers and the explicit interface members all route into Solve and the public properties,
 * sharing one stop flag.
 */
using Rostering;
using ELTERO.NRP.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BranchAndPrice
{
  internal class LowerBoundSolver : IFilter, IBranchPriceSolver, IRosterReport
  {
    internal bool Verbose;
    internal bool SaveResults = true;
    internal int ColumnsPerRound = 10;
    internal int MaxRounds = 4;

    internal LowerBoundSolver()
    {
    }

    /// <summary>
    /// The explicit interface members forward to public members; IFilter.Active,
    /// IRosterReport.IsReady and IsStopRequested all read the same isStopRequested field, and
    /// Matches is always false because SupportsPausing returns false.
    /// </summary>
    bool IFilter.Matches() => SupportsPausing();
    bool IFilter.Active => ColumnGeneration;
    event EventHandler<RosterEventArgs> IRosterReport.Changed { add { SolutionUpdated += value; } remove { SolutionUpdated -= value; } }
    long IRosterReport.Version => Seed;
    bool IRosterReport.IsReady { get => IsStopRequested; set => IsStopRequested = value; }
    int IRosterReport.Count { get => Priority; set => Priority = value; }
    IHandler IRosterReport.State { get => Reporter; set => Reporter = value; }
    ManualResetEvent IRosterReport.Gate { get => StopEvent; set => StopEvent = value; }
    string IRosterReport.Build(Roster roster) => SolveToText(roster);
    Task<string> IRosterReport.BuildAsync(Roster roster, CancellationToken token) => SolveStringAsync(roster, token);

    /// <summary>
    /// This method solves an instance using the column generation method.
    /// The solution stops when the cancellationToken is cancelled.
    /// </summary>
    /// <param name="model">The instance to solved.</param>
    /// <param name="cancellationToken">The cancellationToken. This should be
    /// cancelled if this method should stop finding a solution.</param>
    /// <returns>Returns a string describing the outcome of the solver.</returns>
    public Task<string> SolveStringAsync(Roster model, CancellationToken cancellationToken)
    {
      // Cancelling the token sets the stop flag; if the token is already cancelled, Register runs
      // the callback at once.
      cancellationToken.Register(() => this.IsStopRequested = true);
      // Solve runs on a thread-pool thread and only the summary (Key) is returned; the solution
      // listing in Value is dropped.
      return Task.Run(() => this.Solve(model, cancellationToken).Key);
    }

    /// <summary>
    /// This method solves an instance using the column generation method.
    /// </summary>
    /// <param name="model">The instance to solved.</param>
    /// <returns>Returns a string describing the outcome of the solver.</returns>
    public string SolveToText(Roster model)
    {
      // Runs synchronously with no token, so the stop flag is reset to false at the start of
      // Solve.
      return this.Solve(model).Key;
    }

    internal System.Threading.Tasks.Task<NameValuePair> SolveAsync(Roster model, CancellationToken cancellationToken)
    {
      cancellationToken.Register(() => this.IsStopRequested = true);
      // Unlike SolveStringAsync, the whole pair is returned, so callers also get the solution
      // listing.
      return Task.Run(() => this.Solve(model, cancellationToken));
    }

    public NameValuePair Solve(Roster model)
    {
      return this.Solve(model, CancellationToken.None);
    }

    internal NameValuePair Solve(Roster model, CancellationToken cancellationToken)
    {
      // Overwrites any flag left from an earlier run with the token's current state; for
      // CancellationToken.None this is false.
      this.isStopRequested = cancellationToken.IsCancellationRequested;
      List<string> outputStr;
      List<string> unimplementedFeatureStr;
      int noOfEmployees;
      int noOfShiftTypes;
      int noOfDays;

      DateTime startTime;

      // Any employee with combination rules aborts the run, because the algorithm handles at most
      // one shift per day.
      outputStr = FindMultipleShiftViolations(model.problem);
      if (outputStr != null && outputStr.Count > 0)
      {
        System.Console.WriteLine("The following constraints have not yet been implemented in the column generation" + Environment.NewLine
                               + "algorithms and so the the column generation cannot be used on this instance: " + Environment.NewLine);
        foreach (string s in outputStr)
        {
          System.Console.WriteLine(s);
        }
        return new NameValuePair("Unable to start column generation algorithm", "");
      }
      if (!model.IsFeasible())
      {
        System.Console.WriteLine("The current roster is not feasible (i.e. it contains broken hard" + Environment.NewLine
                               + "constraints) and a feasible initial roster is required by the column" + Environment.NewLine
                               + "generation algorithm." + Environment.NewLine
                               + "Use the solver and/or relax some of the hard constraints to soft" + Environment.NewLine
                               + "constraints to create a feasible initial roster before calling the" + Environment.NewLine
                               + "column generation algorithm.");
        return new NameValuePair("Unable to start column generation algorithm", "");
      }

      // These unsupported features only produce a warning; the run continues and the bound stays
      // valid but may be weak.
      unimplementedFeatureStr = FindUnsupportedConstraints(model.problem);

      if (unimplementedFeatureStr != null && unimplementedFeatureStr.Count > 0)
      {
        System.Console.WriteLine("Warning: The following constraints have not yet been implemented in the column generation" + Environment.NewLine
                               + "algorithms and so the lower bound (although valid) may be a lot lower than the" + Environment.NewLine
                               + "optimal solution value: ");
        foreach (string s in unimplementedFeatureStr)
        {
          System.Console.WriteLine(s);
        }
      }

      noOfEmployees = model.employees.Length;
      noOfShiftTypes = model.problem.ShiftTypeCount();
      noOfDays = model.problem.DayCount;

      // The counts are checked before the presolver runs, so an empty instance returns without
      // changing the model.
      if (model.employees.Length == 0)
        return new NameValuePair("No employees defined.", "");
      if (noOfShiftTypes == 0)
        return new NameValuePair("No shift types defined.", "");
      if (noOfDays == 0)
        return new NameValuePair("No planning horizon defined.", "");


      startTime = DateTime.UtcNow;
      if (Verbose)
        System.Console.WriteLine("Applying presolver...");
      Report("Applying presolver...");
      PreSolver p = new PreSolver();
      p.Apply(model);

      // Create the model
      if (Verbose)
        System.Console.WriteLine("Creating model...");
      Report("Creating model...");
      int noManualFixVars = 0;
      // The count returned here decides, after solving, whether soft constraints are reset and the
      // roster re-evaluated.
      noManualFixVars = ColumnGenerationSolver.CountSoftViolations(model, model.GetTotalPenalty(), Verbose);
      // The solver is kept in a field because CGSolutionStr, SaveResultFiles and DeleteModel all
      // read it after this method's local work.
      cgProblem = new ColumnGenerationSolver(model, this, this, true, Verbose);
      if (Verbose)
        cgProblem.PrintSummary();

      // Each day gets one slot per shift type plus a final day-off slot, laid out day by day; with
      // 3 shift types, noOfShifts is 4, day 2 starts at index 8 and its day-off slot is 11.
      int noOfShifts = noOfShiftTypes + 1;
      int columnLength = model.problem.DayCount * noOfShifts;
      Rostering2.ConditionExpression.TriState[][] fixedCovariates = new Rostering2.ConditionExpression.TriState[noOfEmployees][];


      for (int i = 0; i < noOfEmployees; i++)
      {
        Employee emp = model.employees[i].Person;
        fixedCovariates[i] = new Rostering2.ConditionExpression.TriState[columnLength];

        for (int d = 0; d < noOfDays; d++)
        {
          int offset = d * noOfShifts;
          // On a fixed day every slot starts as Violated, then exactly one is set Satisfied: the
          // first k with FixedShifts[d * ShiftTypeCount + k] true, or the day-off slot if none is
          // set. With 3 types and FixedShifts true only for k = 1 on day 2, slot 9 becomes
          // Satisfied.
          if (emp.FixedDays[d])
          {
            // Day off
            int j;
            for (j = 0; j < noOfShifts; j++)
            {
              fixedCovariates[i][offset + j] = Rostering2.ConditionExpression.TriState.Violated;
            }
            j = noOfShifts - 1; // DO shift

            // shift_off
            for (int k = 0; k < model.problem.ShiftTypeCount(); k++)
            {
              if (emp.FixedShifts[d * model.problem.ShiftTypeCount() + k])
              {
                j = k;
                break;
              }
            }

            fixedCovariates[i][offset + j] = Rostering2.ConditionExpression.TriState.Satisfied;
          }
          else
          {
            // On a free day a shift slot stays open (Undetermined) only if the shift type is
            // active and CanWorkDay(j) is true; the day-off slot is always left open.
            for (int j = 0; j < noOfShiftTypes; j++)
            {
              if (model.problem.GetShiftType(j).IsActive && emp.CanWorkDay(j))
                fixedCovariates[i][offset + j] = Rostering2.ConditionExpression.TriState.Undetermined;
              else
                fixedCovariates[i][offset + j] = Rostering2.ConditionExpression.TriState.Violated;
            }
            fixedCovariates[i][offset + (noOfShifts - 1)] = Rostering2.ConditionExpression.TriState.Undetermined;
          }
        }
      }
      // The fixing grid is the root node's input to SolveMasterProblem, which generates up to
      // ColumnsPerRound columns per round for at most MaxRounds rounds.
      ScaledGrid solution = new ScaledGrid(0d, fixedCovariates, 0);

      System.Console.WriteLine("Solving root node... ");
      Report("Solving... ");
      bool solveRes = cgProblem.SolveMasterProblem(0d, solution, ColumnsPerRound, MaxRounds, true);

      StringBuilder str = new StringBuilder(128);
      // The listing is built whether or not solving succeeded, and before DeleteModel disposes the
      // solver it reads.
      string solutionStr = CGSolutionStr(model);

      if (solveRes)
      {
        str.AppendLine("LP relaxation solved. " + Environment.NewLine + "Objective function value (lower bound) = " + cgProblem.GetObjectiveValue().ToString());
      }
      else
      {
        str.AppendLine("Unable to solve instance.");
      }
      // Only IO and access errors are caught and printed; any other exception from saving
      // propagates out of Solve.
      if (SaveResults)
      {
        try
        {
          SaveResultFiles(model, solutionStr);
        }
        catch (IOException e)
        {
          System.Console.WriteLine("Unable to save results: " + e.Message);
        }
        catch (UnauthorizedAccessException e)
        {
          System.Console.WriteLine("Unable to save results: " + e.Message);
        }
      }

      // Only non-zero units are written; 65.3 s gives "1 minutes, 5 seconds", while 0.4 s gives
      // "400 milliseconds" because the millisecond part is added only when the total is under one
      // second.
      DateTime endTime = DateTime.UtcNow;
      TimeSpan time = endTime.Subtract(startTime);
      str.Append("Time elapsed : ");
      if (time.Days != 0)
      {
        str.Append(time.Days.ToString() + " days, ");
      }
      if (time.Hours != 0)
      {
        str.Append(time.Hours.ToString() + " hours, ");
      }
      if (time.Minutes != 0)
      {
        str.Append(time.Minutes.ToString() + " minutes, ");
      }
      if (time.Seconds != 0)
      {
        str.Append(time.Seconds.ToString() + " seconds");
      }
      if (time.TotalSeconds < 1)
      {
        str.Append(time.Milliseconds.ToString() + " milliseconds");
      }
      str.Append(Environment.NewLine);
      System.Console.Write(str);

      // These counters are read before DeleteModel disposes the solver.
      System.Console.WriteLine("ColumnsGenerated=" + cgProblem.columnsGenerated.ToString() + " DuplicateColumnCount=" + cgProblem.duplicateCount.ToString());
      System.Console.WriteLine("");

      DeleteModel();

      // Restores the soft constraints and re-evaluates the roster so later users see its penalties
      // in their normal state.
      if (noManualFixVars > 0)
      {
        ColumnGenerationSolver.ResetSoftConstraints(model.problem);
        // Reset solver since the constraints have been re-enabled
        model.EvaluateWithDetails(false);
      }

      return new NameValuePair(str.ToString(), solutionStr);
    }

    /// <summary>
    /// Returns an empty list when no employee has combination rules, and at most one message
    /// otherwise, since the loop stops at the first match.
    /// </summary>
    internal static List<string> FindMultipleShiftViolations(Calendar problem)
    {
      List<string> retLst = new List<string>(4);

      for (int i = 0; i < problem.EmployeeCount(); i++)
      {
        if (problem.GetEmployee(i).HasCombinationRules)
        {
          retLst.Add("One or more of the employees is allowed to work multiple shifts per day. This algorithm can currently only be applied to instances in which the employees can work a maximum of one shift per day");
          break;
        }
      }

      return retLst;
    }

    /// <summary>
    /// Each unsupported category is listed at most once; the per-employee and per-objective loops
    /// stop at their first match.
    /// </summary>
    internal static List<string> FindUnsupportedConstraints(Calendar problem)
    {
      List<string> retLst = new List<string>(4);

      if (problem.HasPairings)
      {
        retLst.Add("EmployeePairings");
      }
      if (problem.Rules.Length != 0)
      {
        retLst.Add("Rules");
      }
      if (problem.HasBlockCover)
      {
        retLst.Add("ShiftBlock cover");
      }
      for (int i = 0; i < problem.EmployeeCount(); i++)
      {
        if (problem.GetEmployee(i).Constraints.RuleSection != null)
        {
          retLst.Add("RestBetweenDates");
          break;
        }
      }
      for (int i = 0; i < problem.EmployeeCount(); i++)
      {
        if (problem.GetEmployee(i).Constraints.GoalSection != null)
        {
          retLst.Add("DailyRest");
          break;
        }
      }

      for (int i = 0; i < problem.Cover.Objectives.Length; i++)
      {
        if (problem.Cover.Objectives[i].Function == Objective.FunctionKind.Quadratic)
        {
          retLst.Add("Cover constraints with quadratic penalty function");
          break;
        }
      }

      return retLst;
    }

    /// <summary>
    /// Walks the solver's linked list of columns from listHead.Next while advancing an index into
    /// the LP solution from artificialColumnStart, so list order must match LP column order.
    /// Columns with a value above zero (by Dbl.GT) are grouped per employee group and printed
    /// twice: once pipe-separated, once tab-separated.
    /// </summary>
    private string CGSolutionStr(Roster model)
    {
      int noOfDays = model.problem.DayCount;

      
      StringBuilder str = new StringBuilder("Solution" + Environment.NewLine + "--------" + Environment.NewLine
                                           + "The Var column indicates the quantity of the schedule that is assigned" + Environment.NewLine
                                           + "to the employees in this integer-relaxed solution." + Environment.NewLine + Environment.NewLine);
      str.Append("Employees|");

      // The header padding is 2 * noOfDays - 1 characters; for 7 days that is 13.
      for (int n = 1; n < noOfDays * 2; n++)
      {
        str.Append(" ");
      }
      str.AppendLine("| Penalty|\tVar");

      str.Append("---------");
      for (int n = 1; n < noOfDays * 2; n++)
      {
        str.Append("-");
      }
      str.AppendLine("---------------------------------");



      double[] vars = cgProblem.GetColumnSolution();
      StringBuilder[] scheduleDetails = new StringBuilder[cgProblem.employeeGroups.Length];
      for (int i = 0; i < scheduleDetails.Length; i++)
        scheduleDetails[i] = new StringBuilder();

      Column node = cgProblem.listHead.Next;
      int columnPointer = cgProblem.artificialColumnStart;

      while (node != null)
      {
        double val = vars[columnPointer];
        if (Dbl.GT(val, 0d))
        {
          // In these columns ShiftType holds the employee-group index, which selects both the
          // group's ids and its output buffer.
          int empIndex = node.ShiftType;
          string empID = JoinShiftCodes(cgProblem.employeeGroups[empIndex]);

          StringBuilder sb = scheduleDetails[empIndex];
          sb.Append(empID + "\t|");
          sb.Append(ColumnGenerationSolver.JoinNames(model.problem, node.ShiftIndices, "|"));
          sb.AppendLine("\t" + node.Cost.ToString() + "|\t" + val.ToString());
        }
        columnPointer++;
        node = node.Next;
      }

      for (int i = 0; i < scheduleDetails.Length; i++)
      {
        str.Append(scheduleDetails[i].ToString());
      }
      str.AppendLine(Environment.NewLine);


      str.AppendLine("---------------------------------------------------------------------");
      str.AppendLine(" Schedules tab-separated (can be copied and pasted into RosterViewer)");
      str.AppendLine("---------------------------------------------------------------------");
      
      // The per-group buffers are cleared and reused for the tab-separated pass.
      for (int i = 0; i < scheduleDetails.Length; i++)
        scheduleDetails[i].Length = 0;

      node = cgProblem.listHead.Next;
      columnPointer = cgProblem.artificialColumnStart;

      while (node != null)
      {
        double val = vars[columnPointer];
        if (Dbl.GT(val, 0d))
        {
          int empIndex = node.ShiftType;
          string empID = JoinShiftCodes(cgProblem.employeeGroups[empIndex]);

          StringBuilder sb = scheduleDetails[empIndex];
          sb.Append(ColumnGenerationSolver.JoinNames(model.problem, node.ShiftIndices, "\t"));
          sb.AppendLine("\t|" + empID + "\t" + node.Cost.ToString() + "|\t" + val.ToString());
        }
        columnPointer++;
        node = node.Next;
      }

      for (int i = 0; i < scheduleDetails.Length; i++)
      {
        str.Append(scheduleDetails[i].ToString());
      }
      return str.ToString();
    }

    /// <summary>
    /// Joins the employees' Ids with commas; the array must hold at least one entry, since an empty
    /// one makes the last index -1 and throws.
    /// </summary>
    internal static string JoinShiftCodes(EmployeeSchedule[] employees)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < employees.Length - 1; i++)
      {
        sb.Append(employees[i].Person.Id + ",");
      }
      sb.Append(employees[employees.Length - 1].Person.Id);
      return sb.ToString();
    }

    private void SaveResultFiles(Roster model, string solutionStr)
    {
      double lowerBound = cgProblem.GetObjectiveValue();
      // Results go under a relative path; one tab-separated line (instance, bound, columns
      // generated, duplicates) is appended to LBs.txt, and the listing is written to a file whose
      // name includes the bound.
      string path = "..\\..\\..\\TestData\\";
      string instanceName = Path.GetFileNameWithoutExtension(model.problem.FilePath);
      StreamWriter lbWriter = new StreamWriter(path + "Results\\LBs.txt", true);
      lbWriter.WriteLine(instanceName + "\t" + lowerBound.ToString() + "\t" + cgProblem.columnsGenerated.ToString() + "\t" + cgProblem.duplicateCount.ToString());
      lbWriter.Close();
      StreamWriter solutionWriter = File.CreateText(path + "Results\\" + instanceName + "__" + lowerBound.ToString() + "__LB.txt");
      solutionWriter.Write(solutionStr);
      solutionWriter.Close();
    }

    private void DeleteModel()
    {
      if (cgProblem != null)
        cgProblem.Dispose();
    }

    /// <summary>
    /// Sends the status text both as a TextEventArgs and as a RosterEventArgs with a null roster.
    /// </summary>
    internal void Report(string status)
    {
      if (Status != null)
        Status.Invoke(this, new TextEventArgs(status));
      if (SolutionUpdated != null)
        SolutionUpdated.Invoke(this, new RosterEventArgs(status, null));
    }

    public bool SupportsPausing()
    {
      return false;
    }

    /// <summary>
    /// Returns the stop flag, which is what IFilter.Active reports.
    /// </summary>
    public bool ColumnGeneration
    {
      get { return isStopRequested; }
    }

    public bool IsStopRequested
    {
      get { return isStopRequested; }
      set { isStopRequested = value; }
    }

    public string Name
    {
      get { return "Column generation"; }
    }

    public long Seed
    {
      get { return seed; }
    }

    public int Priority
    {
      get { return priority; }
      set { priority = value; }
    }

    public ManualResetEvent StopEvent
    {
      get { return stopEvent; }
      set { stopEvent = value; }
    }

    public IHandler Reporter
    {
      get { return reporter; }
      set { reporter = value; }
    }

    public event EventHandler<RosterEventArgs> SolutionUpdated;

    public event EventHandler<TextEventArgs> Status;

    #region Members

    /// <summary>
    /// Set during Solve and read by the listing, saving and disposal helpers, so those helpers are
    /// only valid while a Solve call is running.
    /// </summary>
    ColumnGenerationSolver cgProblem;
    private bool isStopRequested;
    private long seed;
    private IHandler reporter;
    private ManualResetEvent stopEvent;
    private int priority = 1;

    #endregion
  }
}
