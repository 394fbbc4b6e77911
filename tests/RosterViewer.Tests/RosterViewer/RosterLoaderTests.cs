using System;
using System.IO;
using System.Threading.Tasks;
using CoverGrid;
using Optimization;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;

namespace RosterViewer.Tests.Viewer
{
    /// <summary>
    /// The window opening files as the program does: ChooseLoad, then the loader path of the kind
    /// (RosterLoader), then the roster panel. The settings folder is a temp folder (XDG_CONFIG_HOME),
    /// so the recent list the window saves lands there.
    /// </summary>
    [Collection("SimpleFramework")]
    public class RosterLoaderTests : IDisposable
    {
        public enum Engine { AutoRoster, ShiftSolver, ScheduleSolver }

        public enum Files { Problem, Solution, ProblemAndSolution }

        private readonly string savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string savedDirectory = Directory.GetCurrentDirectory();
        private readonly RosterViewerWindow window;

        public RosterLoaderTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ViewerFiles.TempDir());
            new RosterViewer.Tests.SimpleFrameworkCore.TestSurface();
            RosterViewerWindow.Settings = new ApplicationUserSettings();
            window = new RosterViewerWindow();
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(savedDirectory);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        }

        private static RosterFileKind ProblemKind(Engine engine) => RosterFileKind.AutoRosterProblem + 2 * (int)engine;

        /// <summary>
        /// The samples of ViewerFiles, but ShiftSolver files the stand-in engine reads: one day of
        /// four one-hour slots, one task with 1 person wanted in each slot (weight 10); the solution
        /// has E1 work it all day.
        /// </summary>
        private static string Xml(RosterFileKind kind)
        {
            switch (kind)
            {
                case RosterFileKind.ShiftSolverProblem:
                    return "<ShiftSolverProblem><StartDate>2024-01-01</StartDate><Days>1</Days><DayStart>08:00</DayStart><SlotsPerDay>4</SlotsPerDay><SlotMinutes>60</SlotMinutes>"
                        + "<Tasks><Task ID=\"T1\" Label=\"Desk\"/></Tasks><Contracts><Contract ID=\"C\"/></Contracts><Employees><Employee ID=\"E1\" Contract=\"C\"/></Employees>"
                        + "<Cover><Requirement Task=\"T1\" Day=\"0\" From=\"0\" To=\"3\" Min=\"1\" Weight=\"10\"/></Cover></ShiftSolverProblem>";
                case RosterFileKind.ShiftSolverSolution:
                    return "<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift Day=\"0\" Start=\"0\" Tasks=\"T1 T1 T1 T1\"/></Employee></ShiftSolverSolution>";
                default:
                    return Array.Find(ViewerFiles.Samples, s => s.Kind == kind).Xml;
            }
        }

        /// <summary>
        /// The problem is p.xml, the name each sample solution gives; a pair gets the problem under
        /// another name, so only a loader that takes the given file finds it.
        /// </summary>
        private static (DiskFile First, DiskFile Second, DiskFile Opened) Write(Engine engine, Files files)
        {
            string dir = ViewerFiles.TempDir();
            RosterFileKind problemKind = ProblemKind(engine);
            string problemXml = Xml(problemKind);
            string solutionXml = Xml(problemKind + 1);
            switch (files)
            {
                case Files.Problem:
                    DiskFile problem = ViewerFiles.Write(dir, "p.xml", problemXml);
                    return (problem, null, problem);
                case Files.Solution:
                    ViewerFiles.Write(dir, "p.xml", problemXml);
                    DiskFile solution = ViewerFiles.Write(dir, "s.xml", solutionXml);
                    return (solution, null, solution);
                default:
                    DiskFile givenProblem = ViewerFiles.Write(dir, "q.xml", problemXml);
                    DiskFile givenSolution = ViewerFiles.Write(dir, "s.xml", solutionXml);
                    return (givenProblem, givenSolution, givenSolution);
            }
        }

        /// <summary>
        /// Whether employee E1 works the sample solution's assignment in the model the panel shows.
        /// </summary>
        private static bool WorksTheSolution(IRosterProgress model)
        {
            switch (model)
            {
                case SearchSpaceItem item:
                    return item.roster.FindEmployee("E1").Assignments[0] == item.roster.problem.FindShiftType("D").Index;
                case ClonedRosterState state:
                    global::Scheduling.ScheduleSolution roster = state.GetRoster();
                    return roster.IsAssigned(roster.Problem.FindTask("T1").Rank);
                case SolverAdapter adapter:
                    return adapter.GetSchedule().RuleSets[0].ColumnActivities[0] != adapter.GetSchedule().UnassignedIndex;
                default:
                    throw new InvalidOperationException("no model of a known engine: " + model);
            }
        }

        /// <summary>
        /// One problem, one solution (naming its problem) or both together open through the loader
        /// path of their engine: the panel of that engine shows the problem, with the solution's
        /// assignment and its penalty when a solution was given (the empty roster's penalty: the
        /// cover short by one person on Monday x 100 / 4 slots x 10; the unassigned task, 1000),
        /// and the opened file goes to the front of the recent list that is saved at once.
        /// </summary>
        [Theory]
        [InlineData(Engine.AutoRoster, Files.Problem, 100)]
        [InlineData(Engine.AutoRoster, Files.Solution, 0)]
        [InlineData(Engine.AutoRoster, Files.ProblemAndSolution, 0)]
        [InlineData(Engine.ShiftSolver, Files.Problem, 40)]
        [InlineData(Engine.ShiftSolver, Files.Solution, 0)]
        [InlineData(Engine.ShiftSolver, Files.ProblemAndSolution, 0)]
        [InlineData(Engine.ScheduleSolver, Files.Problem, 1000)]
        [InlineData(Engine.ScheduleSolver, Files.Solution, 0)]
        [InlineData(Engine.ScheduleSolver, Files.ProblemAndSolution, 0)]
        public async Task AFileOpensThroughTheLoaderOfItsKind(Engine engine, Files files, double penalty)
        {
            (DiskFile first, DiskFile second, DiskFile opened) = Write(engine, files);

            Assert.True(await window.OpenFileAsync(first, second, SearchResultKindN.Default));

            Type[] panels = { typeof(SolutionComparer), typeof(SolutionComparison), typeof(AssignmentHost) };
            Assert.IsType(panels[(int)engine], window.currentRosterPanel);
            Assert.Equal(files != Files.Problem, WorksTheSolution(window.currentRosterPanel.GetSettings()));
            Assert.Equal(penalty, window.currentRosterPanel.GetSettings().GetTimeLimitSeconds(), 6);
            RecentInstance.InstanceType[] types = { RecentInstance.InstanceType.AutoRoster, RecentInstance.InstanceType.ShiftSolver, RecentInstance.InstanceType.ScheduleSolver };
            foreach (ApplicationUserSettings settings in new[] { RosterViewerWindow.Settings, RosterViewerWindow.LoadSettings(RosterViewerWindow.AppDataDir()) })
            {
                Assert.Equal(Path.GetFullPath(opened.FileName), settings.RecentRosters[0].FileName);
                Assert.Equal(types[(int)engine], settings.RecentRosters[0].Type);
            }
        }

        /// <summary>
        /// A roster that breaks a hard rule (MinTot 2 without weight; the solution has E1 work one
        /// day, the problem alone none) shows the violation in the employee summary on opening.
        /// </summary>
        [Theory]
        [InlineData(Files.Problem)]
        [InlineData(Files.ProblemAndSolution)]
        public async Task AnOpenedAutoRosterShowsItsHardViolations(Files files)
        {
            (DiskFile first, DiskFile second, DiskFile _) = Write(Engine.AutoRoster, files);
            File.WriteAllText(first.FileName, Xml(RosterFileKind.AutoRosterProblem).Replace("<MaxTot value=\"5\" shift=\"$\" weight=\"10\"/>", "<MinTot value=\"2\" shift=\"$\"/>"));

            Assert.True(await window.OpenFileAsync(first, second, SearchResultKindN.Default));

            ShiftSolverPresenter presenter = ((SolutionComparer)window.currentRosterPanel).GetPresenter();
            RowSet employees = ((ScheduleViewModel)presenter.ActiveView).EmployeeData.RowSets[1];
            Assert.Equal("1", employees.GetCellContent(presenter.FindItem("E1").Index, 4).Object);
        }

        /// <summary>
        /// A solution whose problem file is not there opens nothing, and every engine's log writer
        /// the load redirected is given back.
        /// </summary>
        [Theory]
        [InlineData(Engine.AutoRoster)]
        [InlineData(Engine.ShiftSolver)]
        [InlineData(Engine.ScheduleSolver)]
        public async Task ASolutionWithoutItsProblemOpensNothingAndGivesTheLogsBack(Engine engine)
        {
            string dir = ViewerFiles.TempDir();
            DiskFile solution = ViewerFiles.Write(dir, "s.xml", Xml(ProblemKind(engine) + 1));
            TextWriter autoRoster = Rostering2.Logger.Output, shiftSolver = ShiftSolver.ShiftSolverLog.Output, scheduleSolver = App.Rules.Log.Output;

            Assert.False(await window.OpenFileAsync(solution, null, SearchResultKindN.Default));

            Assert.Null(window.currentRosterPanel);
            Assert.Empty(RosterViewerWindow.Settings.RecentRosters);
            Assert.Same(autoRoster, Rostering2.Logger.Output);
            Assert.Same(shiftSolver, ShiftSolver.ShiftSolverLog.Output);
            Assert.Same(scheduleSolver, App.Rules.Log.Output);
        }
    }
}
