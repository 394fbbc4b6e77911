/*
 * Keeps one totals slot per calendar day for an ObjectiveTerm; Size and Term start unset.
 */
namespace Rostering {
    internal class TermGroup {
        internal double[] Totals;
        internal int Size;
        internal ObjectiveTerm Term;
        internal TermGroup(Calendar calendar) {
            Totals = new double[calendar.DayCount];
        }
    }
}
