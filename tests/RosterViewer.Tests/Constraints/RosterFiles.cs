using System;
using System.IO;
using Rostering;
using Rostering2;

namespace RosterViewer.Tests.Constraints
{
    /// <summary>
    /// Small AutoRoster problem and solution files for the tests: one week from Monday 2024-01-01,
    /// shift types D (08-16) and E (14-22), employees E1 and E2 on contract C.
    /// </summary>
    internal static class RosterFiles
    {
        internal const string ShiftTypes =
            "<ShiftTypes><Shift ID=\"D\"><StartTime>08:00:00</StartTime><EndTime>16:00:00</EndTime></Shift>" +
            "<Shift ID=\"E\"><StartTime>14:00:00</StartTime><EndTime>22:00:00</EndTime></Shift></ShiftTypes>";

        // A night shift type, 22:00 to 06:00 of the next day, for problems that add it to ShiftTypes.
        internal const string NightShift = "<Shift ID=\"N\"><StartTime>22:00:00</StartTime><EndTime>06:00:00</EndTime></Shift>";

        internal const string Employees =
            "<Employees><Employee ID=\"E1\"><ContractID>C</ContractID></Employee>" +
            "<Employee ID=\"E2\"><ContractID>C</ContractID></Employee></Employees>";

        internal static string Problem(string contract, string sections = "")
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SchedulingPeriod><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>" +
                ShiftTypes + "<Contracts><Contract ID=\"C\">" + contract + "</Contract></Contracts>" + Employees + sections + "</SchedulingPeriod>";
        }

        /// <summary>
        /// Assignments as "E1:0D 1E" etc., employees separated by '|'.
        /// </summary>
        internal static string Solution(string assignments)
        {
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Roster><SchedulingPeriodFile>p.xml</SchedulingPeriodFile>";
            foreach (string employee in assignments.Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = employee.Split(':');
                xml += "<Employee ID=\"" + parts[0].Trim() + "\">";
                foreach (string cell in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    xml += "<Assign><Day>" + cell.Substring(0, cell.Length - 1) + "</Day><Shift>" + cell.Substring(cell.Length - 1) + "</Shift></Assign>";
                }
                xml += "</Employee>";
            }
            return xml + "</Roster>";
        }

        internal static string WriteTemp(string name, string content)
        {
            string dir = Path.Combine(Path.GetTempPath(), "rv-constraints-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        internal static Roster Schedule(string problem, string assignments)
        {
            return new ScheduleLoader().TryParseSchedule(problem, Solution(assignments));
        }

        internal static string Shifts(Roster roster, string employeeId)
        {
            EmployeeSchedule schedule = roster.FindEmployee(employeeId);
            string text = "";
            for (int day = 0; day < schedule.Assignments.Length; day++)
            {
                int shift = schedule.Assignments[day];
                text += shift == roster.unassignedShift ? "-" : roster.problem.GetShiftType(shift).Code;
            }
            return text;
        }

        /// <summary>
        /// Sends the engine's log to a string for the life of the returned writer.
        /// </summary>
        internal static StringWriter CaptureLog()
        {
            StringWriter log = new StringWriter();
            Logger.Output = log;
            return log;
        }
    }
}
