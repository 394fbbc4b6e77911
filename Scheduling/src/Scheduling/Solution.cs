/*
 * Wraps a solver solution and reads everything through it: the penalty score, the violation count,
 * employee ids and per-employee constraint views. It also turns the solution into report rows.
 * BuildReport lists the work-period rows first, then one row per task, split by whether the solver
 * assigned it. The ReportEnabled flag controls every piece of report output, so setting it false
 * gives empty reports and views that were never built.
 */
using System.Collections.Generic;

using NORRELIX.ScheduleSolver.Core;

namespace Scheduling {
    public class Solution {
        /// <summary>
        /// The wrapped solver state; Clone copies it rather than sharing it.
        /// </summary>
        internal ScheduleSolution Solver;

        /// <summary>
        /// When false, FindTaskView returns a view without calling Build, and FindReports and
        /// BuildReport return empty arrays.
        /// </summary>
        internal bool ReportEnabled = true;

        internal Solution(ScheduleSolution solution) {
            this.Solver = solution;
        }

        internal Solution Clone() {
            Solution other = new Solution(this.Solver.Clone());
            // Scores are compared with a tolerance rather than exact equality. A mismatch is only
            // logged, and the copy is still returned.
            if (FloatComparer.AreNotEqual(other.Penalty, this.Penalty)) {
                App.Rules.Log.Write("Warning: sol.Penalty != this.Penalty @ CLONE1");
            }
            return other;
        }

        public Revision GetRevision() {
            return this.Solver.Summarize();
        }

        public double Penalty {
            get { return this.Solver.Score; }
        }

        internal int Overlaps {
            get { return this.Solver.ViolationCount; }
        }

        public string ToSummary() {
            return this.Solver.ToXml(false);
        }

        public string[] GetTaskNames() {
            // One id per employee, in the solver's employee order, taken from each employee's
            // definition.
            string[] solID = new string[this.Solver.Employees.Length];
            for (int i = 0; i < solID.Length; i++) {
                solID[i] = this.Solver.Employees[i].Definition.Id;
            }
            return solID;
        }

        public ConstraintSet FindTaskView(string task) {
            Employee assignment = this.Solver.FindEmployee(task);
            // An unknown name gives null rather than an empty view.
            if (assignment == null) {
                return null;
            }
            ConstraintSet t = new ConstraintSet(assignment);
            if (this.ReportEnabled) {
                t.Build();
            }
            return t;
        }

        internal SectionRecord[] FindReports(string color) {
            // The argument serves only as the employee lookup key; no match returns null, unlike
            // the empty array returned when reporting is off.
            Employee assignment = this.Solver.FindEmployee(color);
            if (assignment == null) {
                return null;
            }
            List<SectionRecord> ret = new List<SectionRecord>();

            // add in assignments
            if (this.ReportEnabled && this.Solver.Problem.WorkPeriods != null && this.Solver.Problem.WorkPeriods.Length > 0) {
                // Only work periods tied to this employee's definition are reported. Null results
                // from BuildResult are dropped, so the array may be shorter than the number of
                // periods.
                Candidates.RuleTemplate[] assigns = this.Solver.Problem.GetEmployeeWorkPeriods(assignment.Definition);
                if (assigns != null) {
                    for (int i = 0; i < assigns.Length; i++) {
                        SectionRecord a = assigns[i].BuildResult(this.Solver);
                        if (a != null) {
                            ret.Add(a);
                        }
                    }
                }
            }

            return ret.ToArray();
        }

        public SectionRecord[] BuildReport() {
            if (!this.ReportEnabled) {
                return new SectionRecord[0];
            }

            List<SectionRecord> ret = new List<SectionRecord>();

            // add in assignments
            if (this.Solver.Problem.WorkPeriods != null && this.Solver.Problem.WorkPeriods.Length > 0) {
                // All work periods are listed before any task rows, so callers see them first.
                for (int i = 0; i < this.Solver.Problem.WorkPeriods.Length; i++) {
                    SectionRecord a = this.Solver.Problem.WorkPeriods[i].BuildResult(this.Solver);
                    if (a != null) {
                        ret.Add(a);
                    }
                }
            }

            // add in all tasks
            for (int i = 0; i < this.Solver.Problem.Tasks.Length; i++) {
                TimeBlock task = this.Solver.Problem.Tasks[i];
                // Assignment is looked up by the task's position i in the problem's task array.
                if (!this.Solver.IsAssigned(i)) {
                    // unassigned
                    // output unassigned tasks
                    if (FloatComparer.IsGreaterThan(task.GetCost, 0)) {
                        SectionRecord a = new SectionRecord();
                        a.SetTitle("Task Unassigned");
                        a.SetCredits(task.GetCost);
                        // Room and Instructor are swapped between the unassigned ("0","1") and
                        // assigned ("1","0") branches.
                        a.SetRoom("0");
                        a.SetInstructor("1");
                        a.SetTerm(App.Rules.Format.Text(TaskLabel.Unassigned));
                        a.SetCampus("");
                        // The task's start and end times are the row's start and end times.
                        a.SetStartTime(task.Start);

                        a.SetEndTime(task.End);
                        a.SetHours(task.GetCost);
                        a.SetSubject(App.Rules.Format.Text(TaskCategory.Highlight));
                        // Duration is appended through TimeSpan formatting, so a 90-minute task
                        // reads "(01:30:00)".
                        a.SetSection("Task not assigned : " + task.GetDisplayName() + " (" + task.Duration + ")");
                        ret.Add(a);
                    }
                } else {
                    // assigned
                    // output assigned tasks
                    if (FloatComparer.IsGreaterThan(task.GetWeight, 0)) {
                        SectionRecord a = new SectionRecord();
                        a.SetTitle("Task assigned");
                        a.SetCredits(task.GetWeight);
                        a.SetRoom("1");
                        a.SetInstructor("0");
                        a.SetTerm(App.Rules.Format.Text(TaskLabel.Assigned));
                        a.SetCampus("");
                        a.SetStartTime(task.Start);

                        a.SetEndTime(task.End);
                        a.SetHours(task.GetWeight);
                        a.SetSubject(App.Rules.Format.Text(TaskCategory.Highlight));
                        a.SetSection("Task is assigned : " + task.GetDisplayName() + " (" + task.Duration + ")");
                        ret.Add(a);
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Orders employees by penalty from highest to lowest, treating penalties within tolerance
        /// as equal. For example, penalties 5 and 3 compare as -1, so 5 sorts first. The owner
        /// argument is not stored.
        /// </summary>
        private class DescendingComparer : IComparer<Employee> {
            internal DescendingComparer(Solution owner) {}
            public int Compare(Employee a, Employee b) {
                    if (FloatComparer.IsGreaterThan(a.Penalty, b.Penalty)) {
                        return -1;
                    } else if (FloatComparer.AreEqual(a.Penalty, b.Penalty)) {
                        return 0;
                    } else {
                        return 1;
                    }
            }
        }
    }
}
