/*
 * Tests for the viewer window's static helpers: saving and loading user settings with the
 * recent-roster list, checking each of the six sample kinds against every schema, and choosing
 * which loader a pair of files goes to. ViewerFiles holds one sample document per kind and writes
 * them into a fresh temporary directory, so no test reads files another test wrote. The schema
 * tests validate the sample strings directly, while the dispatch tests go through files written to
 * disk.
 */
using System;
using System.IO;
using RosterViewerLib;
using RosterViewerLib.SimpleFramework;
using Rostering2;

namespace RosterViewer.Tests.Viewer
{
    /// <summary>
    /// One small file of each kind the viewer opens, in the forms the engines' readers read.
    /// </summary>
    internal static class ViewerFiles
    {
        /// <summary>
        /// Six entries, one per kind the viewer loads. The ScheduleSolver problem starts with a
        /// byte order mark character; SchemaTests strips it before validating, but Sample writes it
        /// to disk unchanged.
        /// </summary>
        internal static readonly (RosterFileKind Kind, string Xml)[] Samples =
        {
            (RosterFileKind.AutoRosterProblem, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SchedulingPeriod ID=\"t\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>"
                + "<ShiftTypes><Shift ID=\"D\"><StartTime>08:00:00</StartTime><EndTime>16:00:00</EndTime></Shift></ShiftTypes>"
                + "<Contracts><Contract ID=\"C\"><MaxTot value=\"5\" shift=\"$\" weight=\"10\"/></Contract></Contracts>"
                + "<Employees><Employee ID=\"E1\"><ContractID>C</ContractID></Employee></Employees>"
                + "<CoverRequirements><CoverReq><Day>Monday</Day><Cover><Shift>D</Shift><Min weight=\"100\">1</Min></Cover></CoverReq></CoverRequirements></SchedulingPeriod>"),
            (RosterFileKind.AutoRosterSolution, "<Roster><SchedulingPeriodFile>p.xml</SchedulingPeriodFile><Employee ID=\"E1\"><Assign><Day>0</Day><Shift>D</Shift></Assign></Employee></Roster>"),
            (RosterFileKind.ShiftSolverProblem, "<ShiftSolverProblem><StartDate>2024-01-01</StartDate><Employees><Employee ID=\"E1\"/></Employees></ShiftSolverProblem>"),
            (RosterFileKind.ShiftSolverSolution, "<ShiftSolverSolution><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"/></ShiftSolverSolution>"),
            (RosterFileKind.ScheduleSolverProblem, "\uFEFF<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ScheduleSolver ID=\"x\" InfoLabel=\"Demo\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>"
                + "<ShiftTypes><Shift ID=\"E\"><Color>LightBlue</Color></Shift></ShiftTypes>"
                + "<Tasks><Task ID=\"T1\"><Start>2024-01-01T07:00:00</Start><End>2024-01-01T15:00:00</End><ShiftType>E</ShiftType><UnassignedWeight>1000</UnassignedWeight></Task></Tasks>"
                + "<Contracts><Contract ID=\"FT\"><MinRestTime>660</MinRestTime><MaxTot value=\"5\" shift=\"$\" weight=\"100\"/></Contract></Contracts>"
                + "<Employees><Employee ID=\"E1\"><ContractID>FT</ContractID></Employee></Employees></ScheduleSolver>"),
            (RosterFileKind.ScheduleSolverSolution, "<Schedule><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift ID=\"T1\" shiftID=\"E\"/></Employee></Schedule>"),
        };

        /// <summary>
        /// The GUID in "N" format is 32 hex digits with no hyphens, so each call gets a new,
        /// distinct directory. Nothing here deletes these directories.
        /// </summary>
        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "rv-viewer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Overwrites any file of the same name in dir and returns a DiskFile for the written path.
        /// </summary>
        internal static DiskFile Write(string dir, string name, string content)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return new DiskFile(path);
        }

        /// <summary>
        /// The file is named after the kind, for example AutoRosterProblem.xml, so different kinds
        /// can share one directory. Writing the same kind twice into one directory overwrites the
        /// first file. Array.Find returns the first entry with a matching kind.
        /// </summary>
        internal static DiskFile Sample(string dir, RosterFileKind kind)
        {
            return Write(dir, kind + ".xml", Array.Find(Samples, s => s.Kind == kind).Xml);
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsAreSavedAndLoadedBackWithTheRecentRosters()
        {
            string dir = ViewerFiles.TempDir();
            ApplicationUserSettings settings = new ApplicationUserSettings { NumberFormat = "0.00", DarkBackground = true, SettingV_6 = 4, MainFormSizeWidth = 1024 };
            settings.AutoRosterEmployeeGridColumns[1].Visible = false;
            // AddRecentRoster puts the newest entry first, so after these two calls the list is b
            // then a, which is the order checked after loading.
            RosterViewerWindow.AddRecentRoster(settings, "/data/a.xml", RecentInstance.InstanceType.AutoRoster);
            RosterViewerWindow.AddRecentRoster(settings, "/data/b.xml", RecentInstance.InstanceType.ScheduleSolver);

            // Save and load use the same directory; the test checks that what comes back matches
            // what was saved.
            RosterViewerWindow.SaveSettings(settings, dir);
            ApplicationUserSettings loaded = RosterViewerWindow.LoadSettings(dir);

            Assert.Equal("0.00", loaded.NumberFormat);
            Assert.True(loaded.DarkBackground);
            Assert.Equal(4, loaded.SettingV_6);
            Assert.Equal(1024, loaded.MainFormSizeWidth);
            // Only Visible was changed on column 1, yet the loaded array must still hold eight
            // columns, and column 1 must still have its Penalty header.
            Assert.Equal(8, loaded.AutoRosterEmployeeGridColumns.Length);
            Assert.False(loaded.AutoRosterEmployeeGridColumns[1].Visible);
            Assert.Equal("Penalty", loaded.AutoRosterEmployeeGridColumns[1].Header);
            Assert.Equal(new[] { "/data/b.xml", "/data/a.xml" }, loaded.RecentRosters.ConvertAll(r => r.FileName));
            Assert.Equal(new[] { RecentInstance.InstanceType.ScheduleSolver, RecentInstance.InstanceType.AutoRoster }, loaded.RecentRosters.ConvertAll(r => r.Type));
        }

        [Fact]
        public void ARosterOpenedAgainMovesToTheFrontOnceAndTheListKeepsTheLatestTen()
        {
            ApplicationUserSettings settings = new ApplicationUserSettings();
            // Adding files 0 to 11 keeps the ten newest, which are 11 down to 2, so 0 and 1 are
            // dropped.
            for (int i = 0; i < 12; i++)
            {
                RosterViewerWindow.AddRecentRoster(settings, "/data/" + i + ".xml", RecentInstance.InstanceType.AutoRoster);
            }
            // Re-adding 5 with a different type moves it to the front and replaces its type. The
            // list becomes 5, 11, 10, 9, 8, 7, 6, 4, 3, 2. That gives index 1 = 11 and index 9 =
            // 2, with 5 appearing only once.
            RosterViewerWindow.AddRecentRoster(settings, "/data/5.xml", RecentInstance.InstanceType.ShiftSolver);

            Assert.Equal(10, settings.RecentRosters.Count);
            Assert.Equal("/data/5.xml", settings.RecentRosters[0].FileName);
            Assert.Equal(RecentInstance.InstanceType.ShiftSolver, settings.RecentRosters[0].Type);
            Assert.Single(settings.RecentRosters, r => r.FileName == "/data/5.xml");
            Assert.Equal("/data/11.xml", settings.RecentRosters[1].FileName);
            Assert.Equal("/data/2.xml", settings.RecentRosters[9].FileName);
        }

        /// <summary>
        /// A null content writes no file at all, so that case covers a missing settings file; "not
        /// xml" covers a file that exists but cannot be read.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("not xml")]
        public void AMissingOrUnreadableSettingsFileGivesTheDefaults(string content)
        {
            string dir = ViewerFiles.TempDir();
            if (content != null)
            {
                // Writes the unreadable text under the settings file name inside the fresh
                // directory.
                File.WriteAllText(Path.Combine(dir, "Settings.xml"), content);
            }

            ApplicationUserSettings loaded = RosterViewerWindow.LoadSettings(dir);

            Assert.Equal("G", loaded.NumberFormat);
            Assert.Empty(loaded.RecentRosters);
            Assert.Equal(8, loaded.AutoRosterEmployeeGridColumns.Length);
        }
    }

    public class SchemaTests
    {
        /// <summary>
        /// Maps a kind to its schema file. The default branch serves ScheduleSolverSolution and any
        /// other value, including Unknown.
        /// </summary>
        private static IFile Schema(RosterFileKind kind)
        {
            switch (kind)
            {
                case RosterFileKind.AutoRosterProblem: return RosterViewerWindow.AutoRosterProblemSchema;
                case RosterFileKind.AutoRosterSolution: return RosterViewerWindow.AutoRosterSolutionSchema;
                case RosterFileKind.ShiftSolverProblem: return RosterViewerWindow.ShiftSolverProblemSchema;
                case RosterFileKind.ShiftSolverSolution: return RosterViewerWindow.ShiftSolverSolutionSchema;
                case RosterFileKind.ScheduleSolverProblem: return RosterViewerWindow.ScheduleSolverProblemSchema;
                default: return RosterViewerWindow.ScheduleSolverSolutionSchema;
            }
        }

        /// <summary>
        /// Each schema accepts the file of its own kind and rejects the five others, through the
        /// validator the loader calls.
        /// </summary>
        [Theory]
        [InlineData(RosterFileKind.AutoRosterProblem)]
        [InlineData(RosterFileKind.AutoRosterSolution)]
        [InlineData(RosterFileKind.ShiftSolverProblem)]
        [InlineData(RosterFileKind.ShiftSolverSolution)]
        [InlineData(RosterFileKind.ScheduleSolverProblem)]
        [InlineData(RosterFileKind.ScheduleSolverSolution)]
        public void ASchemaAcceptsItsOwnKindOnly(RosterFileKind schemaKind)
        {
            IFile schema = Schema(schemaKind);
            // Checking Exists first makes a missing schema fail here, instead of showing up as a
            // wrong rejection inside the loop.
            Assert.True(schema.Exists());
            foreach ((RosterFileKind kind, string xml) in ViewerFiles.Samples)
            {
                // Across the six theory cases this checks a 6 by 6 grid: a sample is valid only
                // where its kind equals the schema's kind. The message names the failing pair.
                Assert.True(SchemaValidator.ValidateText(xml.TrimStart('\uFEFF'), schema.FileName) == (kind == schemaKind), kind + " against " + schemaKind);
            }
        }
    }

    public class OpenFileDispatchTests
    {
        /// <summary>
        /// RosterLoaderTests opens a problem given before its solution; given after it, the
        /// problem still goes beside the solution.
        /// </summary>
        [Fact]
        public void ASolutionGivenBeforeItsProblemGoesToTheSolutionLoader()
        {
            // Both files share one directory; Sample's per-kind names keep them apart.
            string dir = ViewerFiles.TempDir();
            DiskFile problemFile = ViewerFiles.Sample(dir, RosterFileKind.AutoRosterProblem);
            DiskFile solutionFile = ViewerFiles.Sample(dir, RosterFileKind.AutoRosterSolution);

            // The solution is passed first and the problem second. ChooseLoad still returns the
            // solution kind, hands back the solution as chosen, and returns the problem through
            // the second out parameter.
            Assert.Equal(RosterFileKind.AutoRosterSolution, RosterViewerWindow.ChooseLoad(solutionFile, problemFile, out IFile chosen, out IFile problem));
            Assert.Same(solutionFile, chosen);
            Assert.Same(problemFile, problem);
        }

        [Theory]
        [InlineData(RosterFileKind.AutoRosterProblem, RosterFileKind.ScheduleSolverSolution)]
        [InlineData(RosterFileKind.ShiftSolverSolution, RosterFileKind.AutoRosterSolution)]
        [InlineData(RosterFileKind.ScheduleSolverProblem, RosterFileKind.ScheduleSolverProblem)]
        public void TwoFilesThatAreNotAProblemAndItsSolutionAreNotOpened(RosterFileKind first, RosterFileKind second)
        {
            // Each file gets its own directory, so in the case with two ScheduleSolver problems
            // the second write cannot overwrite the first.
            DiskFile firstFile = ViewerFiles.Sample(ViewerFiles.TempDir(), first);
            DiskFile secondFile = ViewerFiles.Sample(ViewerFiles.TempDir(), second);

            // The three cases pair a problem with another engine's solution, two different
            // solutions, and two problems. None of them is a problem with its own solution, so
            // each gives Unknown.
            Assert.Equal(RosterFileKind.Unknown, RosterViewerWindow.ChooseLoad(firstFile, secondFile, out _, out _));
        }

        [Theory]
        [InlineData("<Timetable/>")]
        [InlineData("no xml at all")]
        public void AFileOfNoKnownKindIsNotOpened(string content)
        {
            // One case is well-formed XML whose root element matches no schema; the other is not
            // XML at all.
            DiskFile file = ViewerFiles.Write(ViewerFiles.TempDir(), "x.xml", content);

            // With no second file, a single unrecognised file still gives Unknown.
            Assert.Equal(RosterFileKind.Unknown, RosterViewerWindow.ChooseLoad(file, null, out _, out _));
        }
    }
}
