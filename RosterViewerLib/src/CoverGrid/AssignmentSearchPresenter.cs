/*
 * Hosts the assignment search view over a cloned roster state. When the view loads, it fills the
 * employee selector with one row per employee, optionally sorted by name. SearchAsync scans each
 * unassigned task at a given index against every employee on a background thread, collects the
 * resulting AssignmentCandidate moves and shows them in an AssignmentsWindow. When a move is
 * chosen, OnNotified applies it to a fresh clone and opens a comparison of the current and changed
 * solutions, so the state held here is never edited.
 */
using System;
using Roster = Scheduling.ScheduleSolution;
using Optimization;
using System.Threading.Tasks;
using RosterViewerLib;

namespace CoverGrid{
    class AssignmentSearchPresenter : IHost{
        internal AssignmentHost host;
        internal CoverRowItem[] rows;
        private readonly ClonedRosterState rosterState;
        internal ClonedRosterState Content(){ return rosterState;}
        internal override IRosterProgress Model{ get{
            return Content();
        } }
        internal new Roster InitializeLayout(){
            return Content().GetRoster();
        }
        internal override RosterViewerLib.RosterViewerWindow Window { get {
            return host.Window;
        } }
        internal AssignmentSearchPresenter(AssignmentHost host, ClonedRosterState rosterState) : base(){
            this.host = host;
            this.rosterState = rosterState;
            base.InitializeLayout();
        }

        /// <summary>
        /// After sorting, each row's Index is reset to its new position, so Index follows the
        /// selector order rather than the order of roster.Employees.
        /// </summary>
        protected override void OnViewLoaded(){
            Roster roster = this.Content().Solution.Solver;
            rows = new CoverRowItem[roster.Employees.Length];
            for(int i = 0; i<rows.Length; i++){
                rows[i] = new CoverRowItem(roster.Employees[i],i);
            }
            if(RosterViewerLib.RosterViewerWindow.Settings.SortEmployeesByName){
                Array.Sort(rows,(CoverRowItem X, CoverRowItem Y)=>{ return string.Compare(X.Record.Definition.Name,Y.Record.Definition.Name);});
                for(int i = 0; i<rows.Length; i++){
                    rows[i].Index = i;
                };
            }
            foreach(CoverRowItem u in rows){
                this.DataPanel.employeeSelector!.Items.Add(u.Record);
            }
        }       

        /// <summary>
        /// Only SearchScopeKind.Two gets a two-scope view; every other value falls back to One.
        /// </summary>
        internal override GridBuilder CreateView(SearchScopeKind scope){
            if(scope == SearchScopeKind.Two){
                GridBuilder r = new ScheduleHost(this,SearchScopeKind.Two);
                return r;
            } else {
                GridBuilder r = new ScheduleHost(this,SearchScopeKind.One);
                return r;
            }
        }

        /// <summary>
        /// Saves the open tab so that GetDefaultTab restores it the next time the view opens.
        /// </summary>
        protected override void OnClose(){
            RosterViewerLib.RosterViewerWindow.Settings.ScheduleSolverViewLevel = (int)this.CurrentTab;
        }
        internal override SearchScopeKind GetDefaultTab(){
            return (SearchScopeKind)RosterViewerLib.RosterViewerWindow.Settings.ScheduleSolverViewLevel;
        }

        /// <summary>
        /// A negative x ends the search before any dialog is shown.
        /// </summary>
        internal async void SearchAsync(int x){
            if(x < 0){
                return;
            }
            RosterViewerLib.RosterViewerWindow MainWindow = this.Window;
            App.Solver.Dialogs.ProgressDialog WaitFormLocals = new App.Solver.Dialogs.ProgressDialog(MainWindow);
            WaitFormLocals.Message = "Searching for assignments...";
            WaitFormLocals.Show(); 
            TopNCollector PossibleMoves = await Task.Run(()=>{
                Roster roster = this.Content().GetRoster();
                Scheduling.SchedulingPeriod problem = this.Content().GetRoster().Problem;
                bool feasible = roster.IsFeasible();
                double score = roster.Score;
                int violationCount = roster.ViolationCount;
                // Capacity is the largest number of offers possible, one per task and employee
                // pair; for example, 5 employees and 8 tasks give 40.
                TopNCollector collector = new TopNCollector(roster.Employees.Length*problem.Tasks.Length);
                for(int i = 0; i<problem.Tasks.Length; i++){
                    Scheduling.TimeBlock task = problem.Tasks[i];
                    // Only shifts whose Index matches the requested value and for which IsAssigned(Rank) is
                    // false are considered.
                    if(task.Index == x && !roster.IsAssigned(task.Rank)){
                        for(int n = 0; n<roster.Employees.Length; n++){
                            Scheduling.Assignment change = App.Solver.Dialogs.ScheduleTableView.BuildAssignmentChange(roster.Employees[n],task);
                            // When IsFeasible() is true, only changes with IsActive set are kept.
                            if(change.IsActive || !feasible){
                                // Both differences are measured against the roster before the
                                // move, which is what GetScore and GetCategory on
                                // AssignmentCandidate report.
                                int ShiftDifference = change.Priority - violationCount;
                                double SeriousnessDifference = change.Weight - score;
                                AssignmentCandidate r = new AssignmentCandidate(change,SeriousnessDifference,ShiftDifference,1);
                                collector.Offer(r);
                            }
                        }
                    }
                }
                return collector;
            });
            WaitFormLocals.Close();
            // Window size is the container size less 100, capped at 840 by 680 and never below 10.
            // For example, a container 700 wide gives a width of 600, and one 50 wide gives 10.
            App.Solver.Dialogs.AssignmentsWindow FWPM = new App.Solver.Dialogs.AssignmentsWindow(MainWindow,this){
                WindowSize = new RosterViewerLib.SimpleFramework.SSize(Math.Max(10,Math.Min(840,MainWindow.Container.Width-100)),Math.Max(10,Math.Min(680,MainWindow.Container.Height-100))),
            };
            FWPM.CenterOnParent();
            FWPM.PopulateTable(PossibleMoves, 10000);
            FWPM.Show();
        }
        /// <summary>
        /// The cast assumes the command came from SearchAsync. The candidate edits only the clone,
        /// which leaves this presenter's state intact for the comparison.
        /// </summary>
        internal override async void OnNotified(ICommand q){
            AssignmentCandidate Candidate = (AssignmentCandidate)q;
            ClonedRosterState Clone = this.Content().Clone();
            Candidate.Apply(Clone);
            await AssignmentHost.CompareSolutionsAsync(this.Content().Solution,Clone.Solution,this.Window);
        }
    }
}
