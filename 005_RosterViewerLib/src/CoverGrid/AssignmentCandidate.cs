using System;

namespace CoverGrid{
    /// <summary>
    /// One candidate move: putting a staff member on a shift, rated by how it changes the roster
    /// relative to its current state.
    /// </summary>
    class AssignmentCandidate : Optimization.ICommand{
        private double freedom;
        private int rank;
        private int index;
        private Optimization.ScanOptions? description;
        private C.AssignmentChange change;
        internal AssignmentCandidate(C.AssignmentChange PerShiftMap, double EstimatedFreedom,int Rank, int Index){
            this.change = PerShiftMap;
            freedom = EstimatedFreedom;
            rank = Rank;
            index = Index;
        }
        /// <summary>
        /// Holds the change in the roster's E() value the move causes, not an absolute value.
        /// </summary>
        internal override double Score(){
            return freedom;
        }
        /// <summary>
        /// Holds the change in the roster's ov count, e.g. 14 after the move against 12 now gives
        /// 2.
        /// </summary>
        internal override int Position(){
            return rank;
        }
        internal override int Weight(){
            return index;
        }
        internal override Optimization.ScanOptions Description(){
            // Built once on first request and reused afterwards.
            if(description == null){
                description = this.BuildDescription();
            }
            return description;
        }
        private Optimization.ScanOptions BuildDescription(){
            string s = "<b>" + ((B.ScheduledEntry)change).LK.A().OU + "</b><br/>Assign "+change.pe!.H();
            Optimization.ScanOptions EN = new Optimization.ScanOptions(
                ((B.ScheduledEntry)change).Ll,
                freedom,
                rank,
                1,
                s
                );
            return EN;
        }

        /// <summary>
        /// The change refers to objects of the roster it was computed on, so each person, task and
        /// shift is looked up again in the cloned roster. Changes then go only to the clone.
        /// </summary>
        internal override void Apply(Optimization.IRosterProgress ROB) {
            C.Roster ROS = ((ClonedRosterState)ROB).c();
            C.ConstraintBlock PersonOnClonedRoster = ROS.A(((B.ScheduledEntry)change).LK.A().A());
            // Every failed lookup only warns and returns before anything is edited, so the clone
            // stays unchanged.
            if(PersonOnClonedRoster == null){
                System.Console.WriteLine("Warning: Cannot find matching person in cloned roster.");
                return;
            }
            C.Shift TaskOnCloneRoster = ROS.A().B(change.pe!.Ph);
            if(TaskOnCloneRoster == null){
                System.Console.WriteLine("Warning: Cannot find matching task in cloned roster.");
                return;
            }
            C.Shift2 ShiftToAssignOnClonedRoster;
            // With no existing shift to reuse, a new one is created and filed under its oU slot
            // before the edit.
            if(change.pF == null) {
                ShiftToAssignOnClonedRoster = new C.Shift2(TaskOnCloneRoster.Pi, null);
                PersonOnClonedRoster.Ob[ShiftToAssignOnClonedRoster.oU].Add(ShiftToAssignOnClonedRoster);
            } else {
                ShiftToAssignOnClonedRoster = PersonOnClonedRoster.C(change.pF);
                if(ShiftToAssignOnClonedRoster == null){
                    System.Console.WriteLine("Warning: Cannot find matching shift in cloned roster.");
                    return;
                }
            }
            global::B.ScheduleEditor.A(
                PersonOnClonedRoster,
                ShiftToAssignOnClonedRoster,
                TaskOnCloneRoster,
                ((B.ScheduledEntry)change).Lk,
                ((B.ScheduledEntry)change).LL);
            
        }
    }
}
