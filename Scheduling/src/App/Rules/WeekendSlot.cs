/*
 * One weekend of a rule, as period day indices and tick bounds.
 */
namespace App.Rules
{
    internal class WeekendSlot
    {
        internal int FirstDay;
        internal int LastDay;
        internal long StartTicks;
        internal long EndTicks;
    }
}
