/*
 * Tests the schedule solver end to end: reading problem XML, scoring rosters against each
 * constraint family, the per-employee and report views, the local search, and reading solution
 * files back. Each test builds problem text with the ProblemFiles helpers (Problem, Task, Load,
 * TempDir) and loads it into a SchedulingPeriod. It then wraps that period in a ScheduleSolution,
 * which places the tasks named in Problem's third argument on E1. Assertions then compare
 * penalties, violation counts or captured log text. Tests that read or swap the static Log.Output
 * depend on the shared test collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Rules;
using Candidates;
using Scheduling;
using static RosterViewer.Tests.Scheduling.ProblemFiles;

namespace RosterViewer.Tests.Scheduling
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, so the swap of the static Log.Output in
    /// SolutionFileBreakingAHardRuleIsRefused cannot leak into another test's log.
    /// </summary>
    [Collection("ScheduleSolverLog")]
    public class ScheduleSolverTests
    {
        /// <summary>
        /// Task's second argument is the day index, so these are three identical 07:00-15:00 day
        /// shifts on days 0, 1 and 2; none has a fifth argument, so leaving them unassigned costs
        /// nothing.
        /// </summary>
        private static readonly string Week = Task("T0", 0, "07:00", "15:00") + Task("T1", 1, "07:00", "15:00") + Task("T2", 2, "07:00", "15:00");

        [Fact]
        public void LoadFileReadsTheProblem()
        {
            // LoadFile is given a real path because the period's Title is taken from the path it
            // was read from.
            string path = Path.Combine(TempDir(), "p.xml");
            File.WriteAllText(path, Problem("<MinRestTime>660</MinRestTime>", Week));
            SchedulingPeriod period = new ScheduleXmlReader().LoadFile(path);
            Assert.NotNull(period);
            Assert.Equal(path, period.Title);
            Assert.Equal("Test", period.Name);
            // Seven days come from the Problem helper, not from the tasks, which only reach day 2.
            Assert.Equal(7, period.DayCount);
            Assert.Equal(3, period.Tasks.Length);
            Assert.Equal(2, period.FindTask("T2").Index);
            // The contract value 660 is stored as given, with no conversion, as the expected 660
            // shows.
            Assert.Equal(660, period.FindEmployee("E1").Context.Teachers.MinRestHours);
        }

        /// <summary>
        /// Each case adds one mistake; the loader logs a warning, carries on and still returns a
        /// period with exactly the three Week tasks.
        /// </summary>
        [Theory]
        [InlineData("task", "Warning: Unable to add Task: 'T9' because the Task is not within the scheduling period.")]
        [InlineData("element", "Warning: Unknown element <Colour>")]
        [InlineData("limit", "Warning: Unknown element <Colour>")]
        [InlineData("employee", "Warning: Employee ID: 'E7' in FixedAssignments not defined in Employees")]
        public void HarmlessMistakeIsLoggedAndSkipped(string mistake, string expected)
        {
            string tasks = Week;
            string extra = "";
            string contract = "";
            if (mistake == "task")
            {
                // Day 20 lies past the seven-day period, so T9 is dropped and the task count stays
                // at 3.
                tasks += Task("T9", 20, "07:00", "15:00");
            }
            else if (mistake == "element")
            {
                contract = "<Colour>red</Colour>";
            }
            else if (mistake == "limit")
            {
                // An unknown element nested inside a known rule gives the same warning as one at
                // contract level.
                contract = "<ShiftEndTimes><Colour>red</Colour></ShiftEndTimes>";
            }
            else
            {
                // E7 is not an employee, so the fixed assignment is skipped rather than failing
                // the load.
                extra = "<FixedAssignments><Employee ID=\"E7\"><Task ID=\"T0\"/></Employee></FixedAssignments>";
            }
            string log;
            // Problem takes contract, tasks, fixed tasks and extra sections in that order; Load
            // returns the period and hands back the log text.
            SchedulingPeriod period = Load(Problem(contract, tasks, "", extra), out log);
            Assert.NotNull(period);
            Assert.Contains(expected, log);
            Assert.Equal(3, period.Tasks.Length);
        }

        [Theory]
        [InlineData("<ScheduleSolver><StartDate>2024-01-07</StartDate><EndDate>2024-01-01</EndDate></ScheduleSolver>", "Error: End date is earlier than start date")]
        [InlineData("<ScheduleSolver><StartDate>2024-01-01</StartDate><EndDate>2024-01-07</EndDate></ScheduleSolver>", "Error: Unexpected end tag.")]
        public void BrokenFileGivesNullAndItsError(string body, string expected)
        {
            // The reader skips the three bytes of a UTF-8 preamble, so a file needs the <?xml line
            // (or a byte-order mark) in front; the second case has neither.
            string xml = expected.StartsWith("Error: End") ? "<?xml version=\"1.0\"?>" + body : body;
            string log;
            // A failed load gives null, and the reason is only in the log.
            Assert.Null(Load(xml, out log));
            Assert.Contains(expected, log);
        }

        [Fact]
        public void SolutionReportsPenaltyViolationsAndHtml()
        {
            string extra = "<Requests><OffDay date=\"2024-01-01\" weight=\"5\" employee=\"E1\"/></Requests>";
            // The fifth Task argument is the penalty for leaving a task unassigned: 50 for T3,
            // while the unassigned T2 adds 0, giving 5 + 50 = 55.
            string tasks = Week + Task("T3", 4, "07:00", "15:00", 50);
            string log;
            SchedulingPeriod period = Load(Problem("<MinRestTime>660</MinRestTime>", tasks, "T0,T1", extra), out log);
            ScheduleSolution roster = new ScheduleSolution(period);
            Solution solution = new Solution(roster);

            // Fixed T0 and T1 are assigned; the OffDay request on day 0 costs 5, unassigned T3 50.
            Assert.True(roster.IsAssigned(period.FindTask("T0").Rank));
            Assert.False(roster.IsAssigned(period.FindTask("T2").Rank));
            Assert.Equal(55, solution.Penalty, 6);

            // Only the request appears for E1, because the fixed T0 and T1 keep 16 h of rest,
            // above 660 min, so MinRestTime is not broken.
            ConstraintSet view = solution.FindTaskView("E1");
            App.Rules.Constraint request = Assert.Single(view.GetConstraints());
            Assert.Equal("Requests", request.GetName());
            Assert.Equal(5, request.GetWeight(), 6);
            // The item index is the day of the broken request, day 0 where E1 works T0.
            Assert.Equal(0, Assert.Single(request.GetItems()).GetIndex());
            // An unknown employee id gives null, not an empty set.
            Assert.Null(solution.FindTaskView("nobody"));

            // The report holds only the unassigned-task penalty; the employee's request penalty of
            // 5 is not one of its rows.
            SectionRecord row = Assert.Single(solution.BuildReport());
            Assert.Equal("Task Unassigned", row.GetTitle());
            Assert.Equal(50, row.GetCredits(), 6);

            Employee employee = roster.FindEmployee("E1");
            // The requests describe themselves only through their violations.
            foreach (ConstraintDefinitionBase constraint in employee.Definition.Constraints)
            {
                // Every other constraint returns an HTML paragraph, so the check is true for each
                // rule and inverted for Requests.
                Assert.Equal(constraint.Name() != "Requests", constraint.GetHtmlReport(employee).StartsWith("<p"));
            }
            // 660 minutes is shown both as minutes and as hours:minutes, 11:00.
            Assert.Contains("Min rest time = 660 minutes (11:00)", employee.Definition.Constraints.OfType<MinRestTimeConstraint>().Single().GetHtmlReport(employee));
        }

        /// <summary>
        /// E1 works T0 on day 0; each broken request reports what was asked (building) and what
        /// was assigned (origin), which the violation label shows as "Assigned".
        /// </summary>
        [Theory]
        [InlineData("<OffDay date=\"2024-01-01\" weight=\"5\" employee=\"E1\"/>", "DayOff", "0", "1")]
        [InlineData("<OnDay date=\"2024-01-04\" weight=\"5\" employee=\"E1\"/>", "DayOn", "1", "0")]
        [InlineData("<OffShiftType date=\"2024-01-01\" shift=\"D\" weight=\"5\" employee=\"E1\"/>", "ShiftOff", "0", "1")]
        [InlineData("<OnShiftType date=\"2024-01-04\" shift=\"D\" weight=\"5\" employee=\"E1\"/>", "ShiftOn", "1", "0")]
        public void BrokenRequestReportsAskedAndAssigned(string request, string kind, string asked, string assigned)
        {
            string log;
            // T0 is the only fixed task, so E1 works day 0 and no other day; each request is
            // placed so that it is broken.
            SchedulingPeriod period = Load(Problem("", Week, "T0", "<Requests>" + request + "</Requests>"), out log);
            Solution solution = new Solution(new ScheduleSolution(period));
            SessionRecord item = Assert.Single(Assert.Single(solution.FindTaskView("E1").GetConstraints()).GetItems());
            // The kind names the request type (Off/On, Day/Shift), independent of the XML element
            // name.
            Assert.Equal(kind, item.GetKind());
            Assert.Equal(asked, item.GetBuilding());
            Assert.Equal(assigned, item.GetOrigin());
        }

        /// <summary>
        /// One roster per constraint family, E1 fixed to the listed tasks; the penalties are worked
        /// out in the comments.
        /// </summary>
        [Theory]
        // Three 8 h days = 1440 min of work against a maximum of 960: 480 over, weight 1.
        [InlineData("workload", "<Workload><TimeUnits><Max><Count>960</Count><Weight>1</Weight></Max></TimeUnits></Workload>", "T0,T1,T2", "", "", 480)]
        // Three worked days against at most one: two over, weight 10.
        [InlineData("sequence", "<MaxTot value=\"1\" shift=\"$\" weight=\"10\"/>", "T0,T1,T2", "", "", 20)]
        // Saturday worked against no weekends: one over, weight 10.
        [InlineData("weekend", "<MaxTotWeekends value=\"0\" weight=\"10\"/>", "T5", "", "", 10)]
        // Working on the requested day off (5) and not on the requested day on (3).
        [InlineData("requests", "", "T0", "<Requests><OffDay date=\"2024-01-01\" weight=\"5\" employee=\"E1\"/><OnDay date=\"2024-01-04\" weight=\"3\" employee=\"E1\"/></Requests>", "", 8)]
        // Two shifts using skill S at 4 each.
        [InlineData("skills", "", "S0,S1", "", "<Skills><Skill penaltyForUsing=\"4\">S</Skill></Skills>", 8)]
        // Ends 15:00 against a latest end of 14:00: 60 min at weight 1.
        [InlineData("end", "<ShiftEndTimes><Max><Time>14:00:00</Time><Weight>1</Weight></Max></ShiftEndTimes>", "T0", "", "", 60)]
        // Starts 07:00 against an earliest start of 08:00: 60 min at weight 2.
        [InlineData("start", "<ShiftStartTimes><Min><Time>08:00:00</Time><Weight>2</Weight></Min></ShiftStartTimes>", "T0", "", "", 120)]
        // An 8 h shift against at most 420 min: 60 over at weight 1.
        [InlineData("length", "<ShiftLengths><Max><Length units=\"ShiftLength\">420</Length><Weight>1</Weight></Max></ShiftLengths>", "T0", "", "", 60)]
        // Rests of 1 Jan 00:00 - 3 Jan 00:00 are 7 h, 16 h (15:00 to 07:00) and 9 h; 40 h needed: 1440 min short.
        [InlineData("restperiod", "<MinRestInPeriod start=\"2024-01-01T00:00:00\" end=\"2024-01-03T00:00:00\" weight=\"1\">2400</MinRestInPeriod>", "T0,T1", "", "", 1440)]
        // 06:00-20:00 leaves at most 6 h of rest that day, 11 h needed: 300 min short at weight 2.
        [InlineData("dailyrest", "<DailyRest weight=\"2\">660</DailyRest>", "L0", "", "", 600)]
        // Three D shifts in the week against at most one: 10 per shift over.
        [InlineData("expression", "", "T0,T1,T2", "<Expressions><Expr ID=\"X\"><Constraint>sum[\"E1\"][0..7][\"D\"] &lt;= 1</Constraint><Penalty>10 * (sum[\"E1\"][0..7][\"D\"] - 1)</Penalty></Expr></Expressions>", "", 20)]
        public void RosterBreakingAFamilyScoresItsPenalty(string family, string contract, string fixedTasks, string extra, string employeeExtra, double expected)
        {
            // Tasks carrying this skill can use the skill penalty that the "skills" case adds
            // through employeeExtra.
            string skill = "<Skills><Skill>S</Skill></Skills>";
            // Every case shares one task set: T5 on day 5, skill tasks S0 and S1 on days 3 and 4,
            // and the 14 h L0 on day 0; each case fixes only the tasks it needs.
            string tasks = Week + Task("T5", 5, "07:00", "15:00") + Task("S0", 3, "07:00", "15:00", 0, skill) + Task("S1", 4, "07:00", "15:00", 0, skill) + Task("L0", 0, "06:00", "20:00");
            string log;
            SchedulingPeriod period = Load(Problem(contract, tasks, fixedTasks, extra, employeeExtra), out log);
            // The log is put in the failure message so a load error shows which family's XML was
            // refused.
            Assert.True(period != null, family + ": " + log);
            ScheduleSolution roster = new ScheduleSolution(period);
            Assert.Equal(expected, roster.Score, 6);
            // Every rule here has a weight, so breaking it adds penalty and never a hard
            // violation.
            Assert.Equal(0, roster.ViolationCount);
            // Scoring from scratch again gives the same.
            Assert.Equal(expected, roster.Evaluate().GetPenalty(), 6);
        }

        /// <summary>
        /// A hard rule counts one violation per breach: the workload maximum is one total over the
        /// week, giving 1, while start and end limits are checked per shift, giving 3 for the three
        /// fixed shifts.
        /// </summary>
        [Theory]
        // Rules without a weight are hard and count violations: a workload maximum, a start
        // window and a latest end.
        [InlineData("<Workload><TimeUnits><Max><Count>960</Count></Max></TimeUnits></Workload>", 1)]
        [InlineData("<ShiftStartEndTimes><Shift><MinStart>08:00:00</MinStart></Shift></ShiftStartEndTimes>", 3)]
        [InlineData("<ShiftEndTimes><Max><Time>14:00:00</Time></Max></ShiftEndTimes>", 3)]
        public void HardRulesCountViolations(string contract, int expected)
        {
            string log;
            SchedulingPeriod period = Load(Problem(contract, Week, "T0,T1,T2"), out log);
            ScheduleSolution roster = new ScheduleSolution(period);
            Assert.Equal(expected, roster.ViolationCount);
            // Any hard violation makes the roster infeasible whatever its penalty.
            Assert.False(roster.IsFeasible());
        }

        [Fact]
        public void SolverImprovesAndWritesItsSolution()
        {
            // Each task costs 100 while unassigned; T2 and T3 are on the same day and overlap from
            // 08:00 to 15:00.
            string tasks = Task("T0", 0, "07:00", "15:00", 100) + Task("T1", 1, "07:00", "15:00", 100) + Task("T2", 2, "07:00", "15:00", 100) + Task("T3", 2, "08:00", "16:00", 100);
            string extra = "<Requests><OffDay date=\"2024-01-02\" weight=\"5\" employee=\"E1\"/></Requests>";
            string log;
            // Nothing is fixed; the final true is what every test that needs employee E2 passes.
            SchedulingPeriod period = Load(Problem("<MinRestTime>660</MinRestTime>", tasks, "", extra, "", true), out log);
            Solution start = new Solution(new ScheduleSolution(period));
            // With nothing assigned the penalty is 4 × 100 = 400; the day-off request costs
            // nothing yet because E1 works no day.
            Assert.Equal(400, start.Penalty, 6);

            RosterSolver solver = new RosterSolver();
            // The time limit bounds the search so the test finishes even if it never reaches zero.
            solver.SetTimeLimit(TimeSpan.FromSeconds(2));
            Solution result = solver.Solve(start);

            // All four tasks fit (T2 and T3 overlap, so they go to different employees) and E1 is
            // kept off day 1.
            Assert.True(result.Penalty <= start.Penalty);
            Assert.Equal(0, result.Penalty, 6);
            string path = Path.Combine(TempDir(), "solution.xml");
            // The summary is solution XML with one Shift element per assigned task, written to
            // disk to test the round trip.
            File.WriteAllText(path, result.ToSummary());
            string written = File.ReadAllText(path);
            foreach (string id in new[] { "T0", "T1", "T2", "T3" })
            {
                Assert.Contains("<Shift ID=\"" + id + "\"", written);
            }

            // Reading the file back and applying it to a fresh roster must give the same penalty
            // as the search's own result.
            ShiftAssigner assigner = new ScheduleReader().LoadFile(path);
            ScheduleSolution reread = new ScheduleSolution(period);
            assigner.Assign(reread);
            Assert.Equal(result.Penalty, reread.Score, 6);
        }

        /// <summary>
        /// The search scores each trial move on the changed days only; the score it predicts must
        /// be the one the committed move gives, and the running totals must equal those of a copy
        /// scored from scratch.
        /// </summary>
        [Fact]
        public void IncrementalScoringMatchesAFreshEvaluation()
        {
            // Seven days of four tasks each: A and B overlap from 14:00 to 15:00, C runs past
            // midnight into the next day, and E lies inside A; A, B and C cost 100 unassigned, E
            // 30.
            StringBuilder tasks = new StringBuilder();
            for (int day = 0; day < 7; day++)
            {
                tasks.Append(Task("A" + day, day, "07:00", "15:00", 100) + Task("B" + day, day, "14:00", "22:00", 100) + Task("C" + day, day, "22:00", "06:00", 100) + Task("E" + day, day, "09:00", "13:00", 30));
            }
            // Each weighted family is switched on so that every insertion passes through each
            // family's incremental scoring, and multiple shifts per day are allowed so that
            // overlapping days can be built.
            string contract = "<MinRestTime>300</MinRestTime><MultipleShiftsPerDay/><MaxSeq value=\"3\" shift=\"$\" weight=\"50\"/><MaxTotWeekends value=\"1\" weight=\"20\"/>"
                + "<Workload><TimeUnits><Max><Count>2400</Count><Weight>1</Weight></Max></TimeUnits></Workload><DailyRest weight=\"1\">720</DailyRest>"
                + "<ShiftStartTimes><Min><Time>06:00:00</Time><Weight>1</Weight></Min></ShiftStartTimes><ShiftEndTimes><Max><Time>23:00:00</Time><Weight>1</Weight></Max></ShiftEndTimes>"
                + "<ShiftLengths><Max><Length units=\"ShiftLength\">600</Length><Weight>1</Weight></Max></ShiftLengths>"
                + "<MinRestInPeriod start=\"2024-01-02T00:00:00\" end=\"2024-01-05T00:00:00\" weight=\"1\">2000</MinRestInPeriod>";
            string extra = "<Requests><OffDay date=\"2024-01-01\" weight=\"5\" employee=\"E1\"/><OnDay date=\"2024-01-04\" weight=\"3\" employee=\"E2\"/></Requests>"
                + "<Expressions><Expr ID=\"X\"><Constraint>sum[\"E1\"][0..7][\"D\"] &lt;= 3</Constraint><Penalty>10 * (sum[\"E1\"][0..7][\"D\"] - 3)</Penalty></Expr></Expressions>";
            string log;
            // A0 is fixed on E1 before the loop, so the roster starts non-empty.
            SchedulingPeriod period = Load(Problem(contract, tasks.ToString(), "A0", extra, "", true), out log);
            ScheduleSolution roster = new ScheduleSolution(period);
            int placed = 0;
            // Tasks are walked from last to first, and each is offered to the employees in order.
            foreach (TimeBlock task in period.Tasks.Reverse())
            {
                foreach (Employee employee in roster.Employees)
                {
                    // Once an earlier employee has taken the task, it is not offered again, so no
                    // task is committed twice.
                    if (roster.IsAssigned(task.Rank))
                    {
                        break;
                    }
                    // EvaluateInsertion predicts the move and its resulting score without changing
                    // the roster; an inactive candidate is one that cannot be placed.
                    Assignment candidate = RosterSolver.EvaluateInsertion(employee, task, false, 0, 0, true);
                    if (candidate.IsActive)
                    {
                        RosterSolver.CommitCandidate(candidate, candidate.Weight, candidate.Priority);
                        // The candidate's Weight is the predicted total score after the move, so
                        // it must equal the roster's score once the move is committed.
                        Assert.Equal(candidate.Weight, roster.Score, 6);
                        placed++;
                    }
                }
            }
            // At least 15 of the 28 tasks must be placed, so the comparison below covers a
            // well-filled roster; the count is shown on failure.
            Assert.True(placed >= 15, placed.ToString());
            // The clone is scored from scratch, so any drift in the running totals shows up as a
            // difference here.
            ScheduleSolution fresh = roster.Clone();
            Assert.Equal(fresh.Score, roster.Score, 6);
            Assert.Equal(fresh.ViolationCount, roster.ViolationCount);
        }

        [Fact]
        public void SolutionFileAppliesToTheSamePenalty()
        {
            string extra = "<Requests><OffDay date=\"2024-01-01\" weight=\"5\" employee=\"E1\"/></Requests>";
            string log;
            SchedulingPeriod period = Load(Problem("", Week, "", extra, "", true), out log);
            string path = Path.Combine(TempDir(), "s.xml");
            // The file gives E1 T0 and E2 T1 and T2; shiftID sets the label of the shift, and it
            // is optional, as T1 shows.
            File.WriteAllText(path, "<Schedule><ProblemFile>p.xml</ProblemFile><Employee ID=\"E1\"><Shift ID=\"T0\" shiftID=\"A\"/></Employee><Employee ID=\"E2\"><Shift ID=\"T1\"/><Shift ID=\"T2\" shiftID=\"A\"/></Employee></Schedule>");

            ShiftAssigner assigner = new ScheduleReader().LoadFile(path);
            // The assigner's Name is the ProblemFile element's text.
            Assert.Equal("p.xml", assigner.Name);
            ScheduleSolution roster = new ScheduleSolution(period);
            assigner.Assign(roster);

            // E1 is the first employee, index 0.
            Assert.Equal(0, roster.EmployeeForTask(period.FindTask("T0")).Index);
            Assert.Equal("E2", roster.EmployeeForTask(period.FindTask("T1")).Definition.Id);
            Assert.Equal("E2", roster.EmployeeForTask(period.FindTask("T2")).Definition.Id);
            Assert.Equal("A", roster.FindEmployee("E1").FindShift("A").Label);
            // All tasks are assigned and cost nothing; the only penalty is E1 working T0 on the
            // requested day off, weight 5.
            Assert.Equal(5, roster.Score, 6);
        }

        [Theory]
        // 20:00-04:00 on day 0 leaves 5 h before the 07:00 shift on day 1, below the 11 h rest.
        [InlineData("N0", "T1", "hard constraints [MinRestTime]")]
        // Two shifts on one day are refused without MultipleShiftsPerDay.
        [InlineData("T0", "M0", "hard constraints [MultipleShiftsPerDay")]
        public void SolutionFileBreakingAHardRuleIsRefused(string first, string second, string expected)
        {
            // N0 runs overnight from day 0 into day 1; M0 is a second shift on day 0 that does not
            // overlap T0.
            string tasks = Week + Task("N0", 0, "20:00", "04:00") + Task("M0", 0, "17:00", "19:00");
            string log;
            SchedulingPeriod period = Load(Problem("<MinRestTime>660</MinRestTime>", tasks), out log);
            // LoadText reads the solution from any reader, here from an in-memory string, so no
            // file is needed.
            ShiftAssigner assigner = new ScheduleReader().LoadText(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                "<Schedule><Employee ID=\"E1\"><Shift ID=\"" + first + "\" shiftID=\"a\"/><Shift ID=\"" + second + "\" shiftID=\"b\"/></Employee></Schedule>"))));
            ScheduleSolution roster = new ScheduleSolution(period);
            // The refusal is reported only through the log, so Log.Output is redirected to a
            // StringWriter and restored in finally even if Assign throws.
            TextWriter saved = Log.Output;
            StringWriter writer = new StringWriter();
            Log.Output = writer;
            try
            {
                assigner.Assign(roster);
            }
            finally
            {
                Log.Output = saved;
            }
            Assert.Contains(expected, writer.ToString());
            // The first shift is kept and the second is refused, so E1 has one task and the roster
            // breaks no hard rule.
            Assert.Equal(1, roster.Employees[0].TaskCount);
            Assert.True(roster.IsFeasible());
        }
    }
}
