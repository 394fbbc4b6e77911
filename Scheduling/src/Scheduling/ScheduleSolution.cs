/*
 * Holds one candidate schedule for a SchedulingPeriod: which employee holds each task, how tasks
 * are grouped into per-day task chains, and the costs that follow. The insert and remove methods
 * keep TaskEmployee, the unassigned and assigned totals and each employee's per-day shift ids in
 * step, and RefreshDay then adjusts TermValues by the shift ids that changed. Evaluate rebuilds
 * every employee's penalty and all totals from scratch. ComputeDelta re-scores only the work
 * periods touched by given employees and days, using a stamp to visit each period once per pass.
 * Construction places the fixed assignments and evaluates; Clone and CopyFrom rebuild another
 * solution's chains here, and ToXml writes the chains out with shift labels.
 */
using App.Rules;
using Candidates;
using NORRELIX.ScheduleSolver.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace Scheduling {
    //Writing to the instance of the solution may not be thread safe.
    internal class ScheduleSolution {
        private SchedulingPeriod problem;
        internal SchedulingPeriod Problem {
            get { return problem; }
            private set { problem = value; }
        }
        /// <summary>
        /// Sum of the hard-violation counts of all employees, written only by Evaluate; IsFeasible
        /// tests it against zero.
        /// </summary>
        internal int ViolationCount;
        /// <summary>
        /// Sum of all employee penalties, written only by Evaluate; added to TotalDeficit to give
        /// Score.
        /// </summary>
        internal double EmployeeCost;
        /// <summary>
        /// Unassigned task cost plus assigned task weight plus group penalty; for example 10, 2 and
        /// 3 give 15.
        /// </summary>
        internal double TotalDeficit { get { return this.UnassignedHours + this.AssignedHours + this.GroupPenalty; } }

        /// <summary>
        /// Index into Employees of the employee holding each task, indexed by task Rank; -1 marks
        /// an unassigned task, which IsAssigned tests.
        /// </summary>
        internal int[] TaskEmployee;

        private int unassignedCount;
        /// <summary>
        /// Starts at the number of tasks and moves by one in AssignTask and UnassignTask;
        /// RecomputeTotals does not reset it.
        /// </summary>
        internal int UnassignedCount {
            get { return unassignedCount; }
            set { unassignedCount = value; }
        }

        private double unassignedHours;
        internal double UnassignedHours {
            get { return unassignedHours; }
            set { unassignedHours = value; }
        }

        private double assignedHours;
        internal double AssignedHours {
            get { return assignedHours; }
            set { assignedHours = value; }
        }

        private double groupPenalty;
        internal double GroupPenalty {
            get { return groupPenalty; }
            set { groupPenalty = value; }
        }

        /// <summary>
        /// Lookup from employee Id to its Employee, filled in the constructor; Dictionary.Add
        /// throws if two employees share an Id.
        /// </summary>
        private Dictionary<string, Employee> employeesById;

        /// <summary>
        /// Assignments by employee index.
        /// </summary>
        internal Employee[] Employees;
        /// <summary>
        /// Violation costs for cross employee constraints.
        /// </summary>
        internal double[] TermValues;

        /// <summary>
        /// Pass counter for GroupState.Stamp; each increment lets every state be visited again.
        /// </summary>
        private ulong stamp;
        /// <summary>
        /// One state per work period, or null when the problem has none, which turns all group
        /// penalty bookkeeping off.
        /// </summary>
        private GroupState[] groupStates;

        /// <summary>
        /// Spare list that is swapped in when the task ids of a day are refreshed, to avoid many small allocations.
        /// </summary>
        private List<int> spareTaskIds = new List<int>();

        /// <summary>
        /// Order matters here: the arrays and employees must exist before ApplyFixedAssignments
        /// inserts chains, and because AssignTask moves UnassignedHours and AssignedHours from
        /// their zero start, the final Evaluate is what sets the totals to their real values.
        /// </summary>
        internal ScheduleSolution(SchedulingPeriod period) {
            this.Problem = period;
            // TermValues stays null when there are no unique blocks; RefreshDay then only
            // refreshes shift ids and ApplyGroupChange is never reached.
            if (period.UniqueBlocks != null && period.UniqueBlocks.Count > 0) {
                TermValues = new double[period.UniqueBlocks.Count];
            }
            if (period.WorkPeriods != null && period.WorkPeriods.Length > 0) {
                groupStates = new GroupState[period.WorkPeriods.Length];
                for (int i1 = 0; i1 < groupStates.Length; i1++) { groupStates[i1] = new GroupState(); }
            }
            var employees = period.EmployeeCount;
            Employees = new Employee[employees];
            employeesById = new Dictionary<string, Employee>(employees);
            for (int j = 0; j < period.EmployeeCount; j++) {
                var personkey = period.EmployeeAt(j);
                var person = new Employee(this, personkey, j);
                employeesById.Add(personkey.Id, person);
                Employees[j] = person;
            }
            this.UnassignedCount = period.Tasks.Length;
            TaskEmployee = new int[period.Tasks.Length];
            // -1 marks every task as unassigned before any fixed assignment is placed.
            for (int k = 0; k < TaskEmployee.Length; k++) { TaskEmployee[k] = -1; }
            ApplyFixedAssignments();
            Evaluate();
        }

        /// <summary>
        /// Assign the fixed assignments of every employee, grouping tasks that share a shift id into one shift.
        /// </summary>
        internal void ApplyFixedAssignments() {
            // Counter for generated _Fixed labels, shared by all employees so the numbers keep
            // rising.
            int nextLabel = 1;
            // Labels already given to a chain, across all employees; used to warn on duplicate
            // shift ids and to keep generated labels distinct.
            HashSet<string> usedLabels = new HashSet<string>();
            foreach (Employee emp in Employees) {
                if (emp.Definition.FixedAssignments.Count == 0) { continue; }
                // First pass: gather the employee's labelled tasks by label; a task listed twice
                // under one label is kept once, and tasks with a null label wait for the second
                // pass.
                Dictionary<string, List<TimeBlock>> groups = new Dictionary<string, List<TimeBlock>>();
                foreach (KeyValuePair<TimeBlock, string> pair in emp.Definition.FixedAssignments) {
                    TimeBlock task = pair.Key;
                    string label = pair.Value;
                    if (label == null) { continue; }
                    List<TimeBlock> tasks;
                    if (groups.TryGetValue(label, out tasks)) {
                        if (!tasks.Contains(task)) { tasks.Add(task); }
                    } else {
                        groups.Add(label, new List<TimeBlock> { task });
                    }
                }
                foreach (KeyValuePair<string, List<TimeBlock>> group in groups) {
                    // Starts past the last day so the smallest Index among the free tasks wins; it
                    // is used only when at least one task is free.
                    int day = this.Problem.DayCount + 1;
                    List<TimeBlock> free = new List<TimeBlock>();
                    foreach (TimeBlock task in group.Value) {
                        // Tasks already held are skipped with a warning, so a group can be placed
                        // with fewer tasks than listed, or not at all.
                        if (this.IsAssigned(task.Rank)) {
                            if (this.EmployeeForTask(task) != emp) {
                                Log.Write("Warning: Task already assigned to another person at MFA (1)");
                            } else {
                                Log.Write("Warning: Task ID=" + task.Name + " is part of more than one fixed assignment.");
                            }
                        } else {
                            free.Add(task);
                            if (task.Index < day) { day = task.Index; }
                        }
                    }
                    if (free.Count > 0) {
                        TaskChain chain = new TaskChain(day, group.Key);
                        for (int k = 0; k < free.Count; k++) { chain.InsertSorted(free[k]); }
                        // GetInsertIndex gives the chain's position within its day's list;
                        // InsertShiftAt then assigns every task in the chain.
                        this.InsertShiftAt(emp, chain, emp.GetInsertIndex(chain.Index));
                        // A label is recorded only once its chain is placed, and labels are unique
                        // keys within one employee, so the warning fires when a later employee
                        // reuses a label.
                        if (!usedLabels.Contains(group.Key)) {
                            usedLabels.Add(group.Key);
                        } else {
                            Log.Write("Warning: Multiple employees have FixedAssignments with the same shiftID (" + group.Key + "). FixedAssignment shiftID's must be unique across all employees.");
                        }
                    }
                }
                // Second pass: each unlabelled task joins the first chain already on its day,
                // which may be a labelled chain from the first pass, or else a new chain; only a
                // chain still without a label gets a generated _Fixed label.
                foreach (KeyValuePair<TimeBlock, string> pair in emp.Definition.FixedAssignments) {
                    TimeBlock task = pair.Key;
                    if (pair.Value != null) { continue; }
                    if (this.IsAssigned(task.Rank)) {
                        if (this.EmployeeForTask(task) != emp) {
                            Log.Write("Warning: Task already assigned to another person at MFA (2)");
                        } else {
                            Log.Write("Warning: Task ID=" + task.Name + " is part of more than one fixed assignment.");
                        }
                    } else {
                        TaskChain chain;
                        if (emp.DayChains[task.Index].Count > 0) {
                            chain = emp.DayChains[task.Index][0];
                        } else {
                            chain = new TaskChain(task.Index, (string)null);
                            emp.DayChains[task.Index].Add(chain);
                        }
                        this.AppendTask(emp, chain, task);
                        if (chain.Label == null) { chain.Label = this.NextFixedLabel(usedLabels, ref nextLabel); }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first _FixedN label, counting up from next, that is not yet in usedLabels,
        /// and records it. With next 1 and _Fixed1 taken, next becomes 2 and _Fixed2 is returned;
        /// next stays at 2, so the following call finds _Fixed2 taken and moves on.
        /// </summary>
        private string NextFixedLabel(HashSet<string> usedLabels, ref int next) {
            string label = "_Fixed" + next.ToString();
            while (usedLabels.Contains(label)) {
                next++;
                label = "_Fixed" + next.ToString();
            }
            usedLabels.Add(label);
            return label;
        }

        /// <summary>
        /// Load in the current state of the given solution to this solution.
        /// </summary>
        /// <param name="other"></param>
        internal void CopyFrom(ScheduleSolution other) {
            // Clearing first removes every current chain, fixed ones included, so only the
            // source's chains remain. Employees are then matched by array position, so both
            // solutions must list the same employees in the same order; CopyAssignments matches by
            // Id instead.
            ClearAssignments();
            for (int i1 = 0; i1 < other.Employees.Length; i1++) {
                Employee j = other.Employees[i1];
                Employee k = this.Employees[i1];
                this.LoadShifts(k, j.DayChains);
            }
            Evaluate();
            // FloatComparer absorbs rounding differences; a real mismatch between the two scores
            // is only logged, not corrected.
            if (FloatComparer.AreNotEqual(this.Score, other.Score)) { Log.Write("Warning: P != r2.P @ SetR(). " + this.Score.ToString() + " != " + other.Score.ToString()); }
        }

        /// <summary>
        /// Returns the shift indices of the shifts assigned to the employee on the given day. If there is no assignment, returns an empty list.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        internal List<int> GetDayTaskIds(Employee emp, int day) {
            // Each chain on the day becomes one shift index through ResolveShift, in the day's
            // chain order; the one-chain branch gives the same result as the loop.
            List<TaskChain> j = emp.DayChains[day];
            List<int> k = new List<int>();
            if (j.Count == 0) { return k; }
            if (j.Count == 1) {
                k.Add(this.ResolveShift(j[0]).Index);
            } else {
                for (int i1 = 0; i1 < j.Count; i1++) {
                    k.Add(this.ResolveShift(j[i1]).Index);
                }
            }
            return k;
        }

        /// <summary>
        /// Refill the stored shift indices of the employee for the given day from the assigned shifts.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="day"></param>
        internal void RefreshDayTaskIds(Employee emp, int day) {
            // Refills the employee's own stored list in place, clearing it first; RefreshDay swaps
            // a spare list in beforehand so the old ids survive for comparison.
            List<TaskChain> j = emp.DayChains[day];
            List<int> k = emp.ShiftTypesByDay[day];
            k.Clear();
            if (j.Count == 0) { return; }
            if (j.Count == 1) {
                k.Add(this.ResolveShift(j[0]).Index);
            } else {
                for (int i1 = 0; i1 < j.Count; i1++) {
                    k.Add(this.ResolveShift(j[i1]).Index);
                }
            }
        }

        /// <summary>
        /// Convert a task chain into a shift definition from the problem context.
        /// </summary>
        /// <param name="chain"></param>
        /// <returns></returns>
        internal Shift ResolveShift(TaskChain chain) {
            // A one-task chain uses that task's own shift; a longer chain asks the problem for a
            // shift matching the span from its first task's start to its last task's end on the
            // chain's day.
            if (chain.Count == 1) { return this.GetTaskShift(chain.FirstNode.Item); }
            return this.Problem.SelectShiftOption(chain.FirstStart, chain.LastEnd, chain.Index);
        }

        /// <summary>
        /// Convert a task into a shift definition from the problem context.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        internal Shift GetTaskShift(TimeBlock task) { return task.GetLocation; }

        /// <summary>
        /// Returns true if there are no violations, regardless of costs.
        /// </summary>
        /// <returns></returns>
        internal bool IsFeasible() { return this.ViolationCount == 0; }

        /// <summary>
        /// Full violation costs. This value is to be minimized.
        /// </summary>
        internal double Score { get { return this.TotalDeficit + EmployeeCost; } }

        internal Employee FindEmployee(string id) {
            Employee emp;
            // An unknown id leaves emp null, and null is returned; CopyAssignments skips such
            // employees.
            employeesById.TryGetValue(id, out emp);
            return emp;
        }

        internal Employee EmployeeForTask(int task) {
            // Only valid for assigned tasks: an unassigned task's entry is -1, which is out of
            // range for Employees, so callers check IsAssigned first as ApplyFixedAssignments
            // does.
            return Employees[TaskEmployee[task]];
        }

        internal Employee EmployeeForTask(TimeBlock task) {
            return this.EmployeeForTask(task.Rank);
        }

        internal void WriteXml(TextWriter writer) {
            // First pass: collect every existing chain label so that numeric labels generated
            // below cannot clash with them; a repeated label is reported on the console and the
            // first chain keeps the entry.
            Dictionary<string, TaskChain> labels = new Dictionary<string, TaskChain>();
            foreach (Employee emp in Employees) {
                for (int day = 0; day < this.Problem.DayCount; day++) {
                    foreach (TaskChain chain in emp.DayChains[day]) {
                        if (chain.Label == null) { continue; }
                        if (!labels.ContainsKey(chain.Label)) {
                            labels.Add(chain.Label, chain);
                        } else {
                            Console.WriteLine("Warning: Non-unique shiftIDs found in solution.");
                        }
                    }
                }
            }
            // Second pass: one Employee element per employee and one Shift element per task, each
            // carrying its chain's label, so all tasks of a chain share one shiftID.
            int next = 1;
            foreach (Employee emp in Employees) {
                writer.Write("<Employee ID=\"" + emp.Definition.Id + "\">");
                for (int day = 0; day < this.Problem.DayCount; day++) {
                    foreach (TaskChain chain in emp.DayChains[day]) {
                        string label = this.GetShiftLabel(labels, chain, ref next);
                        for (Node<TimeBlock> node = chain.FirstNode; node != null; node = node.Next) {
                            writer.Write("<Shift ID=\"" + node.Item.Name + "\" shiftID=\"" + label + "\"/>");
                        }
                    }
                }
                writer.Write("</Employee>");
            }
        }

        /// <summary>
        /// An unlabelled chain gets the smallest number, counting up from next, that is not yet a
        /// label; it is added to labels so the next chain gets another. With "1" and "2" present
        /// and next 1, the chain gets "3". The label is not stored on the chain.
        /// </summary>
        private string GetShiftLabel(Dictionary<string, TaskChain> labels, TaskChain chain, ref int next) {
            if (chain.Label != null) { return chain.Label; }
            while (labels.ContainsKey(next.ToString())) { next++; }
            string label = next.ToString();
            labels.Add(label, chain);
            return label;
        }

        internal string ToXml(bool compact) {
            StringWriter writer = new StringWriter();
            writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + Environment.NewLine + "<Schedule xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:noNamespaceSchemaLocation=\"Schedule.xsd\">");
            this.WriteXml(writer);
            writer.Write("</Schedule>");
            // Compaction runs on the complete document text, after the closing Schedule tag is
            // written.
            if (compact) { return Compactor.Compact(writer.ToString()); }
            return writer.ToString();
        }

        internal ScheduleSolution Clone() {
            // The new solution's constructor already places fixed assignments and evaluates;
            // CopyAssignments then clears all of that and loads this solution's chains, and the
            // second Evaluate scores the result.
            ScheduleSolution copy = new ScheduleSolution(this.Problem);
            copy.CopyAssignments(this);
            copy.Evaluate();
            return copy;
        }

        /// <summary>
        /// Evaluate every employee from scratch and recalculate the totals.
        /// </summary>
        internal ComputeResult Evaluate() {
            // Each employee's result is kept on the employee as Penalty and Violations and also
            // summed; UpdateTotals then recomputes the task totals and group penalty, so after
            // this call Score matches the current assignment.
            double cost = 0d;
            int violations = 0;
            for (int i = 0; i < Employees.Length; i++) {
                Employee emp = Employees[i];
                ComputeResult result = emp.Evaluate();
                emp.Penalty = result.GetPenalty();
                emp.Violations = result.GetHardCount();
                cost += emp.Penalty;
                violations += emp.Violations;
            }
            EmployeeCost = cost;
            ViolationCount = violations;
            UpdateTotals();
            return new ComputeResult(this.Score, ViolationCount, false);
        }

        internal void CopyAssignments(ScheduleSolution other) {
            // Clears every day of every employee, then loads each source employee's chains into
            // the employee with the same Id; source employees without a match are skipped, and
            // scoring is left to the caller's Evaluate.
            int days = this.Problem.DayCount;
            for (int i = 0; i < Employees.Length; i++) {
                this.ClearDayRange(Employees[i], 0, days);
            }
            for (int i = 0; i < other.Employees.Length; i++) {
                Employee source = other.Employees[i];
                Employee target = this.FindEmployee(source.Definition.Id);
                if (target != null) { this.LoadShifts(target, source.DayChains); }
            }
        }

        internal void ClearAssignments() {
            for (int i = 0; i < Employees.Length; i++) {
                this.ClearDayRange(Employees[i], 0, this.Problem.DayCount);
            }
        }

        /// <summary>
        /// Inserts the task node after the given node, or at the start when there is none, and assigns the task to the employee.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="sh"></param>
        /// <param name="previous"></param>
        /// <param name="node"></param>
        internal void InsertTaskAfter(Employee emp, TaskChain sh, Node<TimeBlock> previous, Node<TimeBlock> node) {
            // The day is read before the edit, and the task is linked into the chain before
            // AssignTask and RefreshDay, so the refreshed shift ids include it.
            int toLoc = sh.Index;
            TimeBlock task = node.Item;
            if (previous == null) {
                sh.Tasks.InsertAtStart(node);
            } else {
                sh.Tasks.InsertAfter(previous, node);
            }
            AssignTask(emp, task);
            this.RefreshDay(emp, toLoc); ;
        }

        /// <summary>
        /// Adds the task to the shift and assigns it to the employee.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="sh"></param>
        /// <param name="b"></param>
        internal void AppendTask(Employee emp, TaskChain sh, TimeBlock b) {
            int toLoc = sh.Index;
            // The chain changes first and the counters after, so RefreshDay resolves the day with
            // the new task included.
            sh.InsertSorted(b);
            AssignTask(emp, b);
            this.RefreshDay(emp, toLoc);
        }

        /// <summary>
        /// Removes the task after the given node from the shift and from the employee. An emptied shift is removed too.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="sh"></param>
        /// <param name="previous"></param>
        /// <param name="b"></param>
        internal void RemoveTaskAfter(Employee emp, TaskChain sh, Node<TimeBlock> previous, TimeBlock b) {
            int toLoc = sh.Index;
            // previous is the node before the task, as GetPreviousNode supplies in RemoveTask. An
            // emptied chain leaves the day's list before RefreshDay, so it yields no shift id.
            sh.Tasks.RemoveAfter(previous);
            if (sh.Count == 0) {
                List<TaskChain> list = emp.DayChains[sh.Index];
                int at = IndexOfShift(list, sh);
                list.RemoveAt(at);
            }
            this.UnassignTask(emp, b);
            this.RefreshDay(emp, toLoc);
        }

        private int IndexOfShift(List<TaskChain> shifts, TaskChain chain) {
            // A one-chain list returns 0 without comparing, so the chain passed must come from
            // this list; otherwise chains are matched by reference, and -1 is returned when none
            // matches.
            if (shifts.Count == 1) { return 0; }
            for (int i1 = 0; i1 < shifts.Count; i1++) { if (shifts[i1] == chain) { return i1; } }
            return -1;
        }

        /// <summary>
        /// The task is removed from the employee. Given shift and task of that shift.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="sh"></param>
        /// <param name="task"></param>
        internal void RemoveTask(Employee emp, TaskChain sh, TimeBlock task) {
            Node<TimeBlock> previous = sh.Tasks.GetPreviousNode(task);
            RemoveTaskAfter(emp, sh, previous, task);
        }

        /// <summary>
        /// Refreshes the task ids of the day and updates the terms of those ids that changed.
        /// 
        /// To be called very often so optimized.
        /// </summary>
        /// <param name="emp"></param>
        /// <param name="day"></param>
        private void RefreshDay(Employee emp, int day) {
            // Without TermValues there is nothing to adjust beyond the stored shift ids.
            if (this.TermValues == null) { RefreshDayTaskIds(emp, day); return; }
            // The old list is set aside and the spare list swapped in to be filled; the old list
            // then becomes the next spare, so no list is allocated per call.
            List<int> oldConstraints = emp.ShiftTypesByDay[day];
            emp.ShiftTypesByDay[day] = this.spareTaskIds;
            this.RefreshDayTaskIds(emp, day);
            List<int> constraints = emp.ShiftTypesByDay[day];
            this.spareTaskIds = oldConstraints;
            // Ids are compared slot by slot: each old id whose slot changed or vanished is
            // withdrawn, and each new id whose slot changed or is new is added. Old [3,5] and new
            // [5] withdraw 3 at slot 0 and 5 at slot 1, then add 5 at slot 0, a net removal of 3.
            if (oldConstraints != null) {
                if (constraints == null) {
                    for (int i1 = 0; i1 < oldConstraints.Count; i1++) {
                        this.ApplyGroupChange(emp, day, oldConstraints[i1], false);
                    }
                } else {
                    for (int i1 = 0; i1 < oldConstraints.Count; i1++) {
                        if (i1 >= constraints.Count || oldConstraints[i1] != constraints[i1]) {
                            this.ApplyGroupChange(emp, day, oldConstraints[i1], false);
                        }
                    }
                }
            }
            if (constraints != null) {
                if (oldConstraints == null) {
                    for (int i1 = 0; i1 < constraints.Count; i1++) {
                        this.ApplyGroupChange(emp, day, constraints[i1], true);
                    }
                    return;
                }
                for (int i1 = 0; i1 < constraints.Count; i1++) {
                    if (i1 >= oldConstraints.Count || constraints[i1] != oldConstraints[i1]) {
                        this.ApplyGroupChange(emp, day, constraints[i1], true);
                    }
                }
            }
        }

        private void ApplyGroupChange(Employee emp, int day, int taskId, bool add) {
            // Sign of the change: +1 when the shift id is added on that day, -1 when it is
            // removed.
            double v = add ? 1 : -1;
            IndexGroup[] constraints = this.Problem.GetContracts(emp, day, taskId);
            if (constraints != null) {
                for (int i = 0; i < constraints.Length; i++) {
                    IndexGroup group = constraints[i];
                    // A Tag of 0 or more weights the change by the shift type's stored value for
                    // that tag and day, and a group with no stored value is skipped; a negative
                    // Tag counts one. A stored value of 1.5 adds 1.5 to TermValues[Capacity] on
                    // add and subtracts 1.5 on remove.
                    if (group.Tag >= 0) {
                        double x;
                        if (!this.Problem.ShiftTypeAt(taskId).TryGetValue(group.Tag, day, out x)) continue;
                        this.TermValues[group.Capacity] += v * x;
                    } else {
                        this.TermValues[group.Capacity] += v;
                    }
                }
            }
        }

        internal void InsertShiftAt(Employee emp, TaskChain sh, int i) {
            int day = sh.Index;
            // The chain must hold at least one task, since the loop uses FirstNode before any null
            // check; after placing the chain, each task is assigned and the day refreshed once.
            emp.DayChains[day].Insert(i, sh);
            Node<TimeBlock> node = sh.FirstNode;
            do {
                AssignTask(emp, node.Item);
                node = node.Next;
            } while (node != null);
            this.RefreshDay(emp, day);
        }

        /// <summary>
        /// Each source chain goes in through Clone() at position j, so every day keeps the source's
        /// chain order.
        /// </summary>
        internal void LoadShifts(Employee emp, List<TaskChain>[] arrayOfShifts) {
            for (int i = 0; i < arrayOfShifts.Length; i++) {
                List<TaskChain> list = arrayOfShifts[i];
                for (int j = 0; j < list.Count; j++) {
                    InsertShiftAt(emp, list[j].Clone(), j);
                }
            }
        }

        internal void RemoveShift(Employee emp, TaskChain sh) {
            int day = sh.Index;
            List<TaskChain> list = emp.DayChains[sh.Index];
            // The chain leaves the day's list before its tasks are unassigned and the day is
            // refreshed; as with InsertShiftAt, the chain must not be empty.
            int k = IndexOfShift(list, sh);
            list.RemoveAt(k);
            Node<TimeBlock> node = sh.FirstNode;
            do {
                UnassignTask(emp, node.Item);
                node = node.Next;
            } while (node != null);
            this.RefreshDay(emp, day);
        }

        internal void ClearDayRange(Employee emp, int i, int j) {
            // j is a number of days starting at day i, not an end day: (0, DayCount) clears all
            // days. Each day's last chain is removed until the list is empty; RemoveShift shrinks
            // the list, which ends the loop.
            for (int i1 = 0; i1 < j; i1++) {
                List<TaskChain> list = emp.DayChains[i + i1];
                while (list.Count > 0) {
                    TaskChain sh = list[list.Count - 1];
                    this.RemoveShift(emp, sh);
                }
            }
        }

        private void AssignTask(Employee emp, TimeBlock task) {
            // The counters move incrementally here; RecomputeTotals later rebuilds both hour
            // totals from scratch but leaves UnassignedCount as it is.
            this.TaskEmployee[task.Rank] = emp.Index;
            int s = this.UnassignedCount;
            this.UnassignedCount = s - 1;
            this.UnassignedHours = this.UnassignedHours - task.GetCost;
            this.AssignedHours = this.AssignedHours + task.GetWeight;
            emp.TaskCount++;
            // A locked task at link position 0 marks its crew on every index in the crew's range.
            // UnassignTask clears the same range.
            if (task.IsLocked && task.LinkPosition == 0) {
                for (int i = task.GetCrew.StartPeriod; i <= task.GetCrew.EndPeriod; i++) { emp.FixedChains[i] = task.GetCrew; }
            }
        }

        private void UnassignTask(Employee emp, TimeBlock task) {
            // Mirrors AssignTask step for step, so an assign followed by an unassign returns
            // TaskEmployee, the counters and the crew marks to where they were.
            this.TaskEmployee[task.Rank] = -1;
            int s = this.UnassignedCount;
            this.UnassignedCount = s + 1;
            this.UnassignedHours = this.UnassignedHours + task.GetCost;
            this.AssignedHours = this.AssignedHours - task.GetWeight;
            emp.TaskCount--;
            if (task.IsLocked && task.LinkPosition == 0) {
                for (int i = task.GetCrew.StartPeriod; i <= task.GetCrew.EndPeriod; i++) { emp.FixedChains[i] = null; }
            }
        }

        internal bool IsAssigned(int task) { return TaskEmployee[task] >= 0; }

        /// <summary>
        /// Calculate the task totals and the group penalty from scratch.
        /// </summary>
        internal void UpdateTotals() {
            this.RecomputeTotals();
            this.RecomputeGroupPenalty();
        }

        internal void RecomputeTotals() {
            // Walks every task in the problem, adding its cost when unassigned or its weight when
            // assigned, which replaces the incrementally kept values.
            this.UnassignedHours = 0;
            this.AssignedHours = 0;
            for (int i = 0; i < this.Problem.Tasks.Length; i++) {
                TimeBlock task = this.Problem.Tasks[i];
                if (!this.IsAssigned(task.Rank)) {
                    UnassignedHours = this.UnassignedHours + task.GetCost;
                } else {
                    AssignedHours = this.AssignedHours + task.GetWeight;
                }
            }
        }

        /// <summary>
        /// Calculate the group penalty of all work periods from scratch.
        /// </summary>
        private void RecomputeGroupPenalty() {
            // The new stamp marks every state as visited in this pass. States are stored here by
            // position in WorkPeriods, while CollectDelta reads them by period.Weight, so the two
            // agree only where each period's Weight equals its position.
            if (groupStates == null) { return; }
            stamp++;
            this.GroupPenalty = 0;
            RuleTemplate[] periods = this.Problem.WorkPeriods;
            for (int i = 0; i < periods.Length; i++) {
                var period = periods[i];
                double v = TermValue(period);
                this.GroupPenalty = this.GroupPenalty + v;
                GroupState state = groupStates[i];
                state.Cost = v;
                state.Stamp = stamp;
            }
        }

        /// <summary>
        /// Returns the number of employees without a 0 violation result.
        /// </summary>
        /// <returns></returns>
        internal int CountInactiveEmployees {
            get {
                int v = 0;
                // Counts the employees whose IsIdle() returns false.
                for (int i = 0; i < Employees.Length; i++) { if (!Employees[i].IsIdle()) { v++; } }
                return v;
            }
        }

        /// <summary>
        /// Sort tasks by start, using the end as a tie breaker.
        /// </summary>
        /// <param name="tasks"></param>
        internal static void SortShiftsByStart(List<TimeBlock> tasks) {
            // Insertion sort: each task moves past earlier tasks that start later, or start at the
            // same time but end later, and equal tasks keep their order. Tasks (2,5), (1,9), (1,4)
            // end as (1,4), (1,9), (2,5).
            for (int j = 1; j < tasks.Count; j++) {
                TimeBlock task = tasks[j];
                int i1 = j - 1;
                for (; i1 >= 0 && (tasks[i1].startTicks > task.startTicks || (tasks[i1].startTicks == task.startTicks && tasks[i1].endTicks > task.endTicks)); i1--) { tasks[i1 + 1] = tasks[i1]; }
                tasks[i1 + 1] = task;
            }
        }

        /// <summary>
        /// Sort shifts by start, using the end as a tie breaker.
        /// </summary>
        /// <param name="shifts"></param>
        internal static void SortShiftsByStart(List<TaskChain> shifts) {
            // The same insertion sort on chains, by first start, then by last end.
            for (int j = 1; j < shifts.Count; j++) {
                TaskChain chain = shifts[j];
                int i1 = j - 1;
                for (; i1 >= 0 && (shifts[i1].FirstStart > chain.FirstStart || (shifts[i1].FirstStart == chain.FirstStart && shifts[i1].LastEnd > chain.LastEnd)); i1--) { shifts[i1 + 1] = shifts[i1]; }
                shifts[i1 + 1] = chain;
            }
        }

        /// <summary>
        /// Sort shifts by end, using the start as a tie breaker.
        /// </summary>
        /// <param name="shifts"></param>
        internal static void SortShiftsByEnd(List<TaskChain> shifts) {
            // Insertion sort by last end, then first start; a chain ending at 10 sorts before one
            // ending at 12 whatever their starts.
            for (int j = 1; j < shifts.Count; j++) {
                TaskChain chain = shifts[j];
                int i1 = j - 1;
                for (; i1 >= 0 && (shifts[i1].LastEnd > chain.LastEnd || (shifts[i1].LastEnd == chain.LastEnd && shifts[i1].FirstStart > chain.FirstStart)); i1--) { shifts[i1 + 1] = shifts[i1]; }
                shifts[i1 + 1] = chain;
            }
        }

        /// <summary>
        /// Clone a shift list, without cloning the actual shifts in the list. Used for daily variations.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        internal static List<TaskChain> CopyShifts(List<TaskChain> list) {
            // The new list holds the same chain objects, so a change made to a chain through one
            // list shows through the other; only adding or removing entries is independent.
            List<TaskChain> j = new List<TaskChain>(list.Count);
            j.AddRange(list);
            return j;
        }

        /// <summary>
        /// Convert solution into a new summary object.
        /// </summary>
        /// <returns></returns>
        internal Revision Summarize() {
            // Evaluate refreshes ViolationCount first; Number then gains one for every
            // employee-day whose GetDayViolations is non-empty, so 2 violations and 3 such days
            // give 5.
            this.Evaluate();
            var stats = new Revision();
            stats.Number = this.ViolationCount;
            Revision list = stats;
            for (int i = 0; i < Employees.Length; i++) {
                Employee emp = Employees[i];
                for (int i1 = 0; i1 < emp.DayChains.Length; i1++) {
                    if (emp.GetDayViolations(i1).Length > 0) {
                        list.Number = list.Number + 1;
                    }
                }
            }
            return list;
        }

        internal double EvaluateDelta(Employee emp, int from, int to, bool commit) {
            // Group-penalty change for one employee over days from through to; zero when there are
            // no work periods.
            if (groupStates == null) { return 0d; }
            return this.ComputeDelta(emp, null, from, to, commit);
        }

        /// <summary>
        /// Change of the group penalty over the given days for one or two employees. Stores the new values when commit is set.
        /// </summary>
        internal double ComputeDelta(Employee first, Employee second, int from, int to, bool commit) {
            if (groupStates == null) { return 0d; }
            // A fresh stamp lets CollectDelta visit each work period once in this call, even when
            // it spans several days or both employees. TermValues must already hold the changed
            // state, because each period is re-scored from them. Without commit the stored costs
            // and GroupPenalty stay as they were, so a change can be probed and discarded.
            stamp++;
            double delta = 0d;
            this.CollectDelta(first, from, to, commit, ref delta);
            if (second != null) {
                this.CollectDelta(second, from, to, commit, ref delta);
            }
            if (commit) {
                this.GroupPenalty = this.GroupPenalty + delta;
            }
            return delta;
        }

        private void CollectDelta(Employee emp, int from, int to, bool commit, ref double delta) {
            // Days run from from through to, inclusive. Each period not yet stamped adds its new
            // value minus its stored cost: a stored 4 and a new 6.5 add 2.5.
            for (int day = from; day <= to; day++) {
                RuleTemplate[] periods = this.Problem.GetEmployeeDayWorkPeriods(emp.Definition, day);
                if (periods == null) { continue; }
                for (int k = 0; k < periods.Length; k++) {
                    RuleTemplate period = periods[k];
                    GroupState state = groupStates[period.Weight];
                    if (state.Stamp == stamp) { continue; }
                    state.Stamp = stamp;
                    double value = this.TermValue(period);
                    delta += value - state.Cost;
                    if (commit) { state.Cost = value; }
                }
            }
        }

        internal double TermValue(RuleTemplate period) {
            // A period scores its ComputeCost only when IsFeasible on TermValues fails; a feasible
            // period costs 0.
            if (!period.IsFeasible(TermValues)) { return period.ComputeCost(TermValues); }
            return 0d;
        }
    }

    /// <summary>
    /// Last stored group-penalty value of one work period and the stamp of the pass that last
    /// visited it.
    /// </summary>
    internal class GroupState {
        internal double Cost;
        internal ulong Stamp;
    }
}
