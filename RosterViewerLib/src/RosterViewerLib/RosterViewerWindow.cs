using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Optimization;
using RosterViewerLib.SimpleFramework;
using RosterViewerLib.SimpleFramework.Controls;
using RosterViewerLib.SimpleFramework.Input;
using RosterViewerLib.SimpleFramework.Media;

namespace RosterViewerLib
{
    /// <summary>
    /// The kinds of file the viewer opens, told apart by their root element.
    /// </summary>
    public enum RosterFileKind
    {
        Unknown,
        AutoRosterProblem,
        AutoRosterSolution,
        ShiftSolverProblem,
        ShiftSolverSolution,
        ScheduleSolverProblem,
        ScheduleSolverSolution
    }

    /// <summary>
    /// The main window: menu strip, toolbar, the main panel (the start page or the open roster)
    /// and a status line. It holds the user settings, the icons, the schemas the loader validates
    /// against, and opens the files it is given.
    /// </summary>
    public partial class RosterViewerWindow : MainSimpleWindow
    {
        internal const string ProgramTitle = "Roster Viewer";

        internal const double FrozenOutlineWidth = 16;
        internal const double FrozenOutlineHeight = 12;

        private const string SettingsFileName = "Settings.xml";
        private const int RecentRosterCount = 10;

        internal static ApplicationUserSettings Settings = new ApplicationUserSettings();

        internal static Navigator Navigator;

        internal static readonly IconProvider imageProvider = new IconProvider();

        internal static IFile AutoRosterProblemSchema => SchemaFile("AutoRosterProblem.xsd");
        internal static IFile AutoRosterSolutionSchema => SchemaFile("AutoRosterSolution.xsd");
        internal static IFile ShiftSolverProblemSchema => SchemaFile("ShiftSolverProblem.xsd");
        internal static IFile ShiftSolverSolutionSchema => SchemaFile("ShiftSolverSolution.xsd");
        internal static IFile ScheduleSolverProblemSchema => SchemaFile("ScheduleSolverProblem.xsd");
        internal static IFile ScheduleSolverSolutionSchema => SchemaFile("ScheduleSolverSolution.xsd");

        /// <summary>
        /// Holds the start page or the open roster's tabs.
        /// </summary>
        internal readonly SimpleGrid MainPanel = new SimpleGrid(1, 1);

        /// <summary>
        /// The save dialog of the solution export, made on first use and kept.
        /// </summary>
        internal IFileDialog exportDialog;

        private readonly SimpleGrid layout = new SimpleGrid(1, 4);
        private readonly SimpleLabel statusLabel = new SimpleLabel { FontSize = 11, Margin = new SimpleThickness(4, 3, 0, 0) };
        private readonly SimpleLabel pointerLabel = new SimpleLabel { FontSize = 11, Margin = new SimpleThickness(4, 3, 0, 0) };
        private readonly SimpleGrid statusBar = new SimpleGrid(2, 1);
        private readonly RecentFilesPanel startPage = new RecentFilesPanel(null);
        private IFileDialog openFileDialog;
        private IFile openedFile;
        private IFile openedProblemFile;

        /// <summary>
        /// The program loads Settings and makes the theme from them before it makes this window.
        /// </summary>
        public RosterViewerWindow()
        {
            Navigator = new Navigator(this);

            layout.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            layout.SetRowHeight(0, 0, new SimpleGridLength(22, SimpleGridUnitType.Pixel));
            layout.SetRowHeight(1, 0, new SimpleGridLength(26, SimpleGridUnitType.Pixel));
            layout.SetRowHeight(2, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            layout.SetRowHeight(3, 0, new SimpleGridLength(20, SimpleGridUnitType.Pixel));
            MainPanel.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            MainPanel.SetRowHeight(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            AddBars(layout);
            layout.SetCellContent(0, 2, MainPanel);
            statusBar.SetColWidth(0, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            statusBar.SetColWidth(1, 0, new SimpleGridLength(1, SimpleGridUnitType.Star));
            statusBar.SetCellContent(0, 0, statusLabel);
            statusBar.SetCellContent(1, 0, pointerLabel);
            layout.SetCellContent(0, 3, statusBar);
            AddChild(layout);
            ShowStartPage();

            WindowInterface.Current.WindowLeft = Settings.MainFormDesktopLocationX;
            WindowInterface.Current.WindowTop = Settings.MainFormDesktopLocationY;
            WindowInterface.Current.SetWindowSize(Settings.MainFormSizeWidth, Settings.MainFormSizeHeight);
            if (Settings.MainFormWindowStateMaximized)
            {
                WindowInterface.Current.WindowState = SWindowState.Maximized;
            }
            WindowInterface.Current.Closing += OnClosing;
            InputInterface.Current.Drop += OnDrop;
        }

        /// <summary>
        /// The folder of the settings file, made if missing. Recent roster names are resolved
        /// against it.
        /// </summary>
        internal static string AppDataDir()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "RosterViewer");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Reads the settings from the folder; defaults when there is no settings file or it
        /// cannot be read.
        /// </summary>
        internal static ApplicationUserSettings LoadSettings(string folder)
        {
            string fileName = Path.Combine(folder, SettingsFileName);
            if (!File.Exists(fileName))
            {
                return new ApplicationUserSettings();
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(fileName))
                {
                    return (ApplicationUserSettings)new XmlSerializer(typeof(ApplicationUserSettings)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine("Settings not read: " + e.Message);
                return new ApplicationUserSettings();
            }
        }

        internal static void SaveSettings(ApplicationUserSettings settings, string folder)
        {
            using (StreamWriter writer = new StreamWriter(Path.Combine(folder, SettingsFileName)))
            {
                new XmlSerializer(typeof(ApplicationUserSettings)).Serialize(writer, settings);
            }
        }

        /// <summary>
        /// Puts the file first in the recent list, once.
        /// </summary>
        internal static void AddRecentRoster(ApplicationUserSettings settings, string fileName, RecentInstance.InstanceType type)
        {
            RecentInstance recent = new RecentInstance(fileName, type);
            settings.RecentRosters.RemoveAll(r => r.IsEqualTo(recent));
            settings.RecentRosters.Insert(0, recent);
            if (settings.RecentRosters.Count > RecentRosterCount)
            {
                settings.RecentRosters.RemoveRange(RecentRosterCount, settings.RecentRosters.Count - RecentRosterCount);
            }
        }

        internal void AddRecentRoster(IFile file, RecentInstance.InstanceType type)
        {
            if (!file.OnDisk)
            {
                return;
            }
            AddRecentRoster(Settings, Path.GetFullPath(file.FileName), type);
            SaveSettings(Settings, AppDataDir());
            RecentRostersChanged();
        }

        internal static string FormatNumber(double value)
        {
            return value.ToString(Settings.NumberFormat);
        }

        /// <summary>
        /// Tells the user and returns true while a solver or another search is shown running over
        /// the window, so a second one is not started.
        /// </summary>
        internal static bool CheckSolvingOrFixing(string algorithm)
        {
            foreach (SimpleFrameworkElement child in MainSimpleWindow.Current.children)
            {
                if (child is SimpleWindow && !(child is MessageDialog) && !(child is DialogWindowBase))
                {
                    MessageDialog dialog = new MessageDialog(MessageDialog.ERROR_WINDOW, 0, 0);
                    dialog.SetTitle("Unable to start " + algorithm);
                    dialog.SetMessage("Another run is in progress. Wait for it to finish or stop it first.");
                    dialog.CenterOnParent();
                    dialog.Show();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every feature of the viewer is available; nothing is locked.
        /// </summary>
        internal static bool IsFeatureUnavailable(string feature)
        {
            return false;
        }

        /// <summary>
        /// The desktop host can close its window, so Exit closes the program rather than only the
        /// open roster.
        /// </summary>
        internal static bool ShouldCloseRosterOnExit()
        {
            return false;
        }

        private static IFile SchemaFile(string name)
        {
            return new DiskFile(Path.Combine(AppContext.BaseDirectory, "Schemas", name));
        }

        /// <summary>
        /// The kind of a roster file, from the name of its root element.
        /// </summary>
        internal static RosterFileKind GetRosterFileKind(IFile file)
        {
            try
            {
                using (StreamReader stream = file.CreateStreamReader())
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    reader.MoveToContent();
                    switch (reader.LocalName)
                    {
                        case "SchedulingPeriod": return RosterFileKind.AutoRosterProblem;
                        case "Roster": return RosterFileKind.AutoRosterSolution;
                        case "ShiftSolverProblem": return RosterFileKind.ShiftSolverProblem;
                        case "ShiftSolverSolution": return RosterFileKind.ShiftSolverSolution;
                        case "ScheduleSolver": return RosterFileKind.ScheduleSolverProblem;
                        case "Schedule": return RosterFileKind.ScheduleSolverSolution;
                    }
                }
            }
            catch (Exception e) when (e is XmlException || e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("Not a roster file: " + e.Message);
            }
            return RosterFileKind.Unknown;
        }

        /// <summary>
        /// Picks what the loader opens from one or two files: a problem or a solution alone (the
        /// solution names its problem), or a solution with its problem given beside it in either
        /// order. Unknown when a file is of no known kind or the two are not a problem and a
        /// solution of one engine.
        /// </summary>
        internal static RosterFileKind ChooseLoad(IFile first, IFile second, out IFile file, out IFile problemFile)
        {
            file = first;
            problemFile = null;
            RosterFileKind kind = GetRosterFileKind(first);
            if (second == null)
            {
                return kind;
            }
            RosterFileKind secondKind = GetRosterFileKind(second);
            if (IsSolution(kind) && secondKind == kind - 1)
            {
                problemFile = second;
                return kind;
            }
            if (IsSolution(secondKind) && kind == secondKind - 1)
            {
                file = second;
                problemFile = first;
                return secondKind;
            }
            return RosterFileKind.Unknown;
        }

        private static bool IsSolution(RosterFileKind kind)
        {
            return kind == RosterFileKind.AutoRosterSolution || kind == RosterFileKind.ShiftSolverSolution || kind == RosterFileKind.ScheduleSolverSolution;
        }

        /// <summary>
        /// Opens a problem, a solution, or a solution with its problem (second may be null).
        /// </summary>
        internal async Task<bool> OpenFileAsync(IFile first, IFile second, SearchResultKindN resultKind)
        {
            RosterFileKind kind = ChooseLoad(first, second, out IFile file, out IFile problemFile);
            Task<bool> load = StartLoad(kind, file, problemFile, resultKind);
            if (load == null)
            {
                MessageDialog dialog = new MessageDialog(MessageDialog.ERROR_WINDOW, 0, 0);
                dialog.SetTitle("Unable to open " + Path.GetFileName(first.FileName));
                dialog.SetMessage(second == null
                    ? "The file is not a roster problem or solution that can be opened here."
                    : "The two files are not a problem and a solution of the same kind.");
                dialog.CenterOnParent();
                dialog.Show();
                return false;
            }
            bool opened = await load;
            if (opened)
            {
                openedFile = file;
                openedProblemFile = problemFile;
            }
            return opened;
        }

        /// <summary>
        /// Opens the files of the roster shown again, dropping its unsaved changes.
        /// </summary>
        internal async Task ReloadAsync()
        {
            if (openedFile != null)
            {
                await OpenFileAsync(openedFile, openedProblemFile, SearchResultKindN.Default);
            }
        }

        /// <summary>
        /// File > Open: one file, or a problem and its solution together.
        /// </summary>
        internal async Task OpenRosterAsync()
        {
            if (openFileDialog == null)
            {
                openFileDialog = WindowInterface.Current.CreateOpenFileDialog();
                openFileDialog.Title = "Open Roster";
                openFileDialog.Filter = "Roster files (*.xml;*.ros;*.roster)|*.xml;*.ros;*.roster|All files (*.*)|*.*";
                openFileDialog.FilterIndex = 0;
                openFileDialog.RestoreDirectory = false;
                openFileDialog.Multiselect = true;
            }
            if (await openFileDialog.ShowDialog())
            {
                await OpenFilesAsync(openFileDialog.Files, SearchResultKindN.Default);
            }
        }

        private async Task OpenFilesAsync(IFile[] files, SearchResultKindN resultKind)
        {
            if (files.Length == 0)
            {
                return;
            }
            await OpenFileAsync(files[0], files.Length > 1 ? files[1] : null, resultKind);
        }

        private async void OnDrop(object sender, SimpleDragEventArgs e)
        {
            if (e.GetFileDataPresent())
            {
                await OpenFilesAsync(e.GetFiles(), SearchResultKindN.Default);
            }
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IWindowInterface host = WindowInterface.Current;
            Settings.MainFormWindowStateMaximized = host.WindowState == SWindowState.Maximized;
            if (host.WindowState == SWindowState.Normal)
            {
                Settings.MainFormDesktopLocationX = host.WindowLeft;
                Settings.MainFormDesktopLocationY = host.WindowTop;
                Settings.MainFormSizeWidth = host.WindowWidth;
                Settings.MainFormSizeHeight = host.WindowHeight;
            }
            SaveSettings(Settings, AppDataDir());
        }

        /// <summary>
        /// Shows the recent files page in the main panel and clears the status line.
        /// </summary>
        internal void ShowStartPage()
        {
            MainPanel.SetCellContent(0, 0, startPage);
            statusLabel.Text = "";
            pointerLabel.Text = "";
            Title = ProgramTitle;
        }

        /// <summary>
        /// Shows the penalty and label of the open roster's model in the status line.
        /// </summary>
        internal void SetActiveView(IRosterProgress model)
        {
            statusLabel.Text = "Penalty: " + FormatNumber(model.GetTimeLimitSeconds()) + "    " + model.GetLabel();
            statusLabel.Refresh();
        }

        /// <summary>
        /// Shows what the pointer is over in a roster grid beside the penalty; "" clears it.
        /// </summary>
        internal void SetStatusText(string text)
        {
            pointerLabel.Text = text;
            pointerLabel.Refresh();
        }

        /// <summary>
        /// Shows what the readers wrote while loading, when they wrote anything.
        /// </summary>
        internal void ShowLoadLog(string log, string fileName)
        {
            if (string.IsNullOrWhiteSpace(log))
            {
                return;
            }
            MessageDialog dialog = new MessageDialog(new string[] { "OK" }, 0, 0) { WindowSize = new SSize(600.0, 400.0) };
            dialog.SetTitle("Load log");
            dialog.SetMessage(Path.GetFileName(fileName));
            dialog.SetDetails(log);
            dialog.CenterOnParent();
            dialog.Show();
        }

        internal async void ShowOptions()
        {
            OptionsWindow options = new OptionsWindow(this);
            if (await options.ShowAwaitClose() == WindowResult.OK)
            {
                SaveSettings(Settings, AppDataDir());
                Refresh();
            }
        }

        internal void ShowAbout()
        {
            MessageDialog dialog = new MessageDialog(new string[] { "OK" }, 0, 0);
            dialog.SetTitle("About " + ProgramTitle);
            dialog.SetMessage(ProgramTitle + " " + typeof(RosterViewerWindow).Assembly.GetName().Version + Environment.NewLine
                + "Solvers: VDS 3.11, Branch & Price (0.5 beta)");
            dialog.CenterOnParent();
            dialog.Show();
        }
    }
}
