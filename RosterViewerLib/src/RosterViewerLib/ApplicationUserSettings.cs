/*
 * Holds the user preferences as public read-write properties with initial values, so a new
 * instance carries the defaults. The parameterless ColumnDef constructor and settable properties
 * let these objects be built empty and filled property by property. Column layouts for three views
 * each come as an employee grid and a cover grid. Each layout is an array of ColumnDef that is
 * replaced or edited as a whole. Most numeric solver options are kept as strings, with a few as
 * int or bool.
 */
using System.Collections.Generic;

namespace RosterViewerLib
{
    public class ApplicationUserSettings
    {
        /// <summary>
        /// These constants repeat the initial values of the matching properties below. A default
        /// changed in one place must also be changed in the other. Setting8 and Setting9 through
        /// Setting25 have no constant.
        /// </summary>
        internal const string Setting1_Default = "60";
        internal const string Setting2_Default = "1";
        internal const string Setting3_Default = "1000000";
        internal const bool Setting6_Default = true;
        internal const string SettingV_3_Default = "300";
        internal const string SettingV_4_Default = "2";
        internal const string SettingV_5_Default = "5";
        internal const int SettingV_6_Default = 2;
        internal const string SettingV_7_Default = "VDS";
        /// <summary>
        /// SettingV_8 has no initializer, so it starts at false, which matches this constant.
        /// </summary>
        internal const bool SettingV_8_Default = false;

        public bool SortEmployeesByName { get; set; }

        public bool DarkBackground { get; set; }

        public bool SettingV_8 { get; set; }

        public bool Setting8 { get; set; }

        /// <summary>
        /// New settings start as a first run until something sets this to false.
        /// </summary>
        public bool FirstRun { get; set; } = true;

        public double CoverGridHeight { get; set; } = 200;

        public double LeftColumnWidth { get; set; } = 270;

        public double EmployeeConstraintGridHeight { get; set; } = 100;

        /// <summary>
        /// The default window is 800 by 600 at (100, 100). It starts maximized, so these sizes take
        /// effect only once the window is restored.
        /// </summary>
        public double MainFormDesktopLocationX { get; set; } = 100;

        public double MainFormDesktopLocationY { get; set; } = 100;

        public double MainFormSizeWidth { get; set; } = 800;

        public double MainFormSizeHeight { get; set; } = 600;

        public bool MainFormWindowStateMaximized { get; set; } = true;

        public bool HighlightRosterViolations { get; set; } = true;

        /// <summary>
        /// "G" is the .NET general numeric format string.
        /// </summary>
        public string NumberFormat { get; set; } = "G";

        /// <summary>
        /// An empty string is the default for the data directory.
        /// </summary>
        public string InitialDataDir { get; set; } = "";

        /// <summary>
        /// This is a public field, not a property, and it starts as an empty list on every
        /// instance.
        /// </summary>
        public List<RecentInstance> RecentRosters = new List<RecentInstance>();

        /// <summary>
        /// Each entry gives visibility, header text, width, header alignment and cell alignment, in
        /// that order. Text columns align left and numeric columns align right, while every header
        /// is centred.
        /// </summary>
        public ColumnDef[] AutoRosterEmployeeGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true, "Employee",   80, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true, "Penalty",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "Days on",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "Days off",   50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "Violations", 50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "WorkTime",   50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "Skills",     50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true, "Contract",   50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left)
        };
        /// <summary>
        /// The second cover column has an empty header. It is 20 wide, like the Skills column.
        /// </summary>
        public ColumnDef[] AutoRosterCoverGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true, "Skills",     20, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true, "",           20, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true, "Penalty",    60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true, "Violations", 60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right)
        };

        /// <summary>
        /// This layout has the same leading columns as the AutoRoster employee grid. ShiftLength
        /// and WorkTime are present but hidden by default, and there is no Violations column.
        /// </summary>
        public ColumnDef[] ShiftSolverEmployeeGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true,  "Employee",    80, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Penalty",     50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Days on",     50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Days off",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(false, "ShiftLength", 50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(false, "WorkTime",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Skills",      50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Contract",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left)
        };

        /// <summary>
        /// This is the AutoRoster cover layout without its Violations column.
        /// </summary>
        public ColumnDef[] ShiftSolverCoverGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true,  "Skills",  20, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "",        20, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Penalty", 60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right)
        };

        /// <summary>
        /// The view level is an integer that defaults to 3 here and to 2 for the schedule solver.
        /// </summary>
        public int ShiftSolverViewLevel { get; set; } = 3;

        /// <summary>
        /// This matches the ShiftSolver employee layout with a visible Violations column appended
        /// as a ninth entry.
        /// </summary>
        public ColumnDef[] ScheduleSolverEmployeeGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true,  "Employee",    80, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Penalty",     50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Days on",     50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Days off",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(false, "ShiftLength", 50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(false, "WorkTime",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Skills",      50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Contract",    50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Left),
            new ColumnDef(true,  "Violations",  50, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right)
        };

        /// <summary>
        /// All three cover columns are 60 wide and right-aligned.
        /// </summary>
        public ColumnDef[] ScheduleSolverCoverGridColumns { get; set; } = new ColumnDef[]
        {
            new ColumnDef(true,  "Expressions",   60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Assigned",      60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right),
            new ColumnDef(true,  "Not assigned",  60, SimpleFramework.Controls.ColumnHorizontalAlignment.Center, SimpleFramework.Controls.ColumnHorizontalAlignment.Right)
        };

        public int ScheduleSolverViewLevel { get; set; } = 2;

        public string Setting1 { get; set; } =  "60";
        public string Setting2 { get; set; } =   "1";
        public string Setting3 { get; set; } =   "1000000";

        public bool Setting6 { get; set; } = true;

        public string SettingV_3 { get; set; } = "300";
        public string SettingV_4 { get; set; } = "2";
        public string SettingV_5 { get; set; } = "5";
        public int SettingV_6 { get; set; } = 2;
        public string SettingV_7 { get; set; } = "VDS";

        /// <summary>
        /// These string settings have no constant counterpart, so the initializer is their only
        /// default.
        /// </summary>
        public string Setting9 { get; set; } = "30";
        public string Setting10 { get; set; } = "8";
        public string Setting11 { get; set; } = "100";
        public string Setting12 { get; set; } = "10000";

        /// <summary>
        /// These follow the same pattern: numeric text with defaults written only here.
        /// </summary>
        public string Setting21 { get; set; } = "3600";
        public string Setting22 { get; set; } = "1";
        public string Setting23 { get; set; } = "840";
        public string Setting24 { get; set; } = "3600";
        public string Setting25 { get; set; } = "1";
    }

    /// <summary>
    /// Describes one grid column. The property initializers give a parameterless instance a
    /// visible, 80-wide column with an empty header and a right-aligned header.
    /// ContentHorizontalAlignment stays at the enum's default value.
    /// </summary>
    public class ColumnDef
    {
        public bool Visible { get; set; } = true;
        public string Header { get; set; } = "";
        public int Width { get; set; } = 80;
        public SimpleFramework.Controls.ColumnHorizontalAlignment HeaderHorizontalAlignment { get; set; } = SimpleFramework.Controls.ColumnHorizontalAlignment.Right;
        public SimpleFramework.Controls.ColumnHorizontalAlignment ContentHorizontalAlignment { get; set; }

        public ColumnDef()
        {
        }

        /// <summary>
        /// This sets all five properties, overriding every initializer.
        /// </summary>
        public ColumnDef(bool visible, string header, int width, SimpleFramework.Controls.ColumnHorizontalAlignment headerHorizontalAlignment, SimpleFramework.Controls.ColumnHorizontalAlignment contentHorizontalAlignment)
        {
            Visible = visible;
            Header = header;
            Width = width;
            HeaderHorizontalAlignment = headerHorizontalAlignment;
            ContentHorizontalAlignment = contentHorizontalAlignment;
        }
    }
}
