/*
 * Builds small ScheduleSolver problem texts and parses them with the engine's log captured. Task
 * makes one Task element dated from the period start, and Problem wraps task text, contract
 * content and extras into a one-week document with one shift type. Load parses that text while
 * Log.Output points at a private writer.
 */
using System;
using System.IO;
using System.Text;
using App.Rules;
using Scheduling;

namespace RosterViewer.Tests.Scheduling
{
    /// <summary>
    /// Small ScheduleSolver problem files: one week from Monday 2024-01-01, shift type D, employee
    /// E1 (and E2 when asked) on contract C.
    /// </summary>
    internal static class ProblemFiles
    {
        internal static string Task(string id, int day, string start, string end, double unassignedWeight = 0, string inner = "")
        {
            DateTime date = new DateTime(2024, 1, 1).AddDays(day);
            DateTime s = date.Add(TimeSpan.Parse(start));
            DateTime e = date.Add(TimeSpan.Parse(end));
            // An end at or before the start runs past midnight: start "22:00" and end "06:00" on
            // day 0 give 2024-01-01T22:00 to 2024-01-02T06:00, and equal times give a full day.
            if (e <= s)
            {
                e = e.AddDays(1);
            }
            // UnassignedWeight appears only when positive, so the default 0 leaves it out; inner
            // goes in as raw XML.
            return "<Task ID=\"" + id + "\"><Start>" + s.ToString("yyyy-MM-dd'T'HH:mm:ss") + "</Start><End>" + e.ToString("yyyy-MM-dd'T'HH:mm:ss") + "</End><ShiftType>D</ShiftType>"
                + (unassignedWeight > 0 ? "<UnassignedWeight>" + unassignedWeight + "</UnassignedWeight>" : "") + inner + "</Task>";
        }

        internal static string Problem(string contract, string tasks, string fixedTasks = "", string extra = "", string employeeExtra = "", bool twoEmployees = false)
        {
            StringBuilder s = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ScheduleSolver ID=\"t\" InfoLabel=\"Test\"><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate>");
            s.Append("<ShiftTypes><Shift ID=\"D\"><Color>LightBlue</Color></Shift></ShiftTypes>");
            s.Append("<Tasks>" + tasks + "</Tasks>");
            s.Append("<Contracts><Contract ID=\"C\">" + contract + "</Contract></Contracts>");
            s.Append("<Employees><Employee ID=\"E1\"><ContractID>C</ContractID>" + employeeExtra + "</Employee>");
            if (twoEmployees)
            {
                s.Append("<Employee ID=\"E2\"><ContractID>C</ContractID></Employee>");
            }
            s.Append("</Employees>" + extra);
            if (fixedTasks.Length > 0)
            {
                s.Append("<FixedAssignments><Employee ID=\"E1\">");
                // Each comma-separated id, such as "t1,t2", becomes a fixed Task of E1; Split does
                // not trim, so spaces stay in the id.
                foreach (string id in fixedTasks.Split(','))
                {
                    s.Append("<Task ID=\"" + id + "\"/>");
                }
                s.Append("</Employee></FixedAssignments>");
            }
            s.Append("</ScheduleSolver>");
            return s.ToString();
        }

        /// <summary>
        /// Loads the text with the engine's log captured; the log text comes back in log.
        /// </summary>
        internal static SchedulingPeriod Load(string xml, out string log)
        {
            // The previous writer is restored in finally, so a load that throws does not leave
            // later code logging into this writer.
            TextWriter saved = Log.Output;
            StringWriter writer = new StringWriter();
            Log.Output = writer;
            try
            {
                return new ScheduleXmlReader().LoadFromString(xml);
            }
            finally
            {
                Log.Output = saved;
                log = writer.ToString();
            }
        }

        internal static string TempDir()
        {
            // A fresh GUID name keeps each test's folder apart; nothing here deletes it.
            string dir = Path.Combine(Path.GetTempPath(), "sched-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
