/*
 * Gathers the Constraint objects that an employee's constraint definitions return from
 * GetViolation. It also exposes the employee's name, penalty, description, id and contract ids
 * through getters. Build keeps only the non-null results, and AddConstraint appends one more
 * afterwards.
 */
namespace Scheduling {
    public class ConstraintSet {
        private readonly Employee employee;
        private App.Rules.Constraint[] constraints;

        internal ConstraintSet(Employee owner) {
            employee = owner;
            constraints = new App.Rules.Constraint[0];
        }

        internal void Build() {
            System.Collections.Generic.List<App.Rules.Constraint> results = new System.Collections.Generic.List<App.Rules.Constraint>(32);
            foreach (ConstraintDefinitionBase definition in employee.Definition.Constraints) {
                App.Rules.Constraint result = definition.GetViolation(employee, false);
                if (result != null) {
                    results.Add(result);
                }
            }

            // Replaces the whole array, so constraints added earlier through AddConstraint are
            // dropped when Build runs.
            constraints = results.ToArray();
        }

        internal void AddConstraint(App.Rules.Constraint constraint) {
            // Grows by exactly one slot per call.
            System.Array.Resize<App.Rules.Constraint>(ref constraints, constraints.Length + 1);
            constraints[constraints.Length - 1] = constraint;
        }

        public string GetName() {
            return employee.Definition.Name;
        }

        public double GetWeight() {
            return employee.Penalty;
        }

        public string GetDescription() {
            // Returns an empty string when the definition has no Context.
            return employee.Definition.Context != null ? employee.Definition.Context.description : "";
        }

        public string GetCode() {
            return employee.Definition.Id;
        }

        public string GetTerm() {
            return employee.Definition.ContractIds;
        }

        public App.Rules.Constraint[] GetConstraints() {
            return constraints;
        }
    }
}
