namespace Rostering {
	/// <summary>
	/// Shrinks the instance before a search: a free day on which the employee can take no shift
	/// type (none is active and allowed by the contract) is fixed as unassigned, so the searches
	/// and the column generation no longer branch on it. No penalty changes.
	/// </summary>
	internal class PreSolver {
		internal void Apply(Roster roster) {
			Calendar problem = roster.problem;
			int shiftCount = problem.ShiftTypeCount();
			foreach (EmployeeSchedule schedule in roster.employeesCopy) {
				Employee person = schedule.Person;
				bool canWork = false;
				for (int shift = 0; shift < shiftCount; shift++) {
					if (problem.GetShiftType(shift).IsActive && person.CanWorkDay(shift)) canWork = true;
				}
				if (canWork) continue;
				for (int day = 0; day < problem.DayCount; day++) {
					if (!person.FixedDays[day] && schedule.CountShiftsOnDay(day) == 0) schedule.SetFixed(day, true);
				}
			}
		}
	}
}
