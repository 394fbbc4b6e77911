/*
 * Read-only record of one shift-group request: the shift set, the day index it applies to, and its
 * penalty weight.
 */
namespace App.Rules
{
    class GroupPenalty
    {
        internal readonly Scheduling.ShiftSet Group;
        internal readonly int DayIndex;
        internal readonly double Weight;

        internal GroupPenalty(Scheduling.ShiftSet group, int dayIndex, double weight)
        {
            this.Group = group;
            this.DayIndex = dayIndex;
            this.Weight = weight;
        }
    }
}
