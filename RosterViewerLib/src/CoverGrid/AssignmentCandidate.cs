/*
 * Wraps one proposed shift assignment as a search command. The search records the score and
 * violation-count changes when it creates the candidate, and the result table reads them back
 * through GetScore, GetCategory and GetLevel. ComputeInfo builds a display summary on first
 * request and caches it. Apply replays the assignment on a cloned roster: it looks up the matching
 * employee, task and shift there by id and name, then commits the placement with the stored weight
 * and priority.
 */
using System;

namespace CoverGrid{
    class AssignmentCandidate : Optimization.ICommand{
        private double freedom;
        private int rank;
        private int index;
        private Optimization.ScanOptions? description;
        private Scheduling.Assignment change;
        internal AssignmentCandidate(Scheduling.Assignment PerShiftMap, double EstimatedFreedom,int Rank, int Index){
            this.change = PerShiftMap;
            freedom = EstimatedFreedom;
            rank = Rank;
            index = Index;
        }
        /// <summary>
        /// Holds the change in the roster's Score the move causes, not an absolute value.
        /// </summary>
        internal override double GetScore(){
            return freedom;
        }
        /// <summary>
        /// Holds the change in the roster's ViolationCount, e.g. 14 after the move against 12 now gives
        /// 2.
        /// </summary>
        internal override int GetCategory(){
            return rank;
        }
        /// <summary>
        /// Returns the index given at construction; the search in AssignmentSearchPresenter always
        /// passes 1.
        /// </summary>
        internal override int GetLevel(){
            return index;
        }
        /// <summary>
        /// The summary is built on the first call only and later calls return the cached object, so
        /// changes to the assignment after that first call do not show in it.
        /// </summary>
        internal override Optimization.ScanOptions ComputeInfo(){
            if(description == null){
                description = this.BuildDescription();
            }
            return description;
        }
        private Optimization.ScanOptions BuildDescription(){
            // The summary is the employee name in bold, a line break, then the shift's display
            // name; Shift must be non-null here.
            string s = "<b>" + change.Calendar.Definition.Name + "</b><br/>Assign "+change.Shift!.GetDisplayName();
            Optimization.ScanOptions options = new Optimization.ScanOptions(
                change.IsActive,
                freedom,
                rank,
                1,
                s
                );
            return options;
        }

        /// <summary>
        /// Works only on a ClonedRosterState, because the cast throws for any other type. Objects
        /// held in change belong to the roster the search ran on, so each is found again in the
        /// clone by employee id, task name or matching chain. If any lookup fails, a warning is
        /// printed and the clone is left unedited.
        /// </summary>
        internal override void Apply(Optimization.IRosterProgress progress) {
            Scheduling.ScheduleSolution roster = ((ClonedRosterState)progress).GetRoster();
            Scheduling.Employee PersonOnClonedRoster = roster.FindEmployee(change.Calendar.Definition.Id);
            if(PersonOnClonedRoster == null){
                System.Console.WriteLine("Warning: Cannot find matching person in cloned roster.");
                return;
            }
            Scheduling.TimeBlock TaskOnCloneRoster = roster.Problem.FindTask(change.Shift!.Name);
            if(TaskOnCloneRoster == null){
                System.Console.WriteLine("Warning: Cannot find matching task in cloned roster.");
                return;
            }
            Scheduling.TaskChain ShiftToAssignOnClonedRoster;
            // With no existing shift to reuse, a new one is created and filed under its day slot
            // before the edit.
            if(change.Worker == null) {
                ShiftToAssignOnClonedRoster = new Scheduling.TaskChain(TaskOnCloneRoster.Index, null);
                PersonOnClonedRoster.DayChains[ShiftToAssignOnClonedRoster.Index].Add(ShiftToAssignOnClonedRoster);
            } else {
                ShiftToAssignOnClonedRoster = PersonOnClonedRoster.FindMatchingChain(change.Worker);
                if(ShiftToAssignOnClonedRoster == null){
                    System.Console.WriteLine("Warning: Cannot find matching shift in cloned roster.");
                    return;
                }
            }
            Candidates.RosterSolver.CommitPlacement(
                PersonOnClonedRoster,
                ShiftToAssignOnClonedRoster,
                TaskOnCloneRoster,
                change.Weight,
                change.Priority);
            
        }
    }
}
