/*
 * Compares doubles with an absolute tolerance of 1e-6, so values that differ only by rounding
 * noise count as equal, while the strict ordering checks require a gap larger than that tolerance.
 */
using System;
using System.Reflection;

namespace NORRELIX.ScheduleSolver.Core {

    [Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    internal class FloatComparer {
        internal const double EPSILON = 1e-06;

        internal const double NEG_EPSILON = -1e-06;

        internal static bool AreEqual(double a, double b) {
            return Math.Abs(a - b) < EPSILON;
        }

        internal static bool AreNotEqual(double a, double b) {
            return !AreEqual(a, b);
        }

        internal static bool IsLessThan(double a, double b) {
            // a<b <=> b-a > EPSILON <=> b-a-EPSILON > 0
            // (b-a-EPSILON>0)==(b-EPSILON>a)
            return a < b - EPSILON;
        }

        internal static bool IsGreaterThan(double a, double b) {
            // Example: IsGreaterThan(1.0000005, 1.0) is false because the gap is below EPSILON.
            return a > b + EPSILON;
        }

        internal static bool IsLessOrEqual(double a, double b) {
            // Values within EPSILON count as equal, so IsLessOrEqual(1.0000005, 1.0) is true.
            return a < b || AreEqual(a, b);
        }

        internal static bool IsGreaterOrEqual(double a, double b) {
            return a > b || AreEqual(a, b);
        }

        internal static double Abs(double value) {
            return value < 0d ? -value : value;
        }

        internal static double ApproxSign(double value) {
            // Inputs within EPSILON of zero, such as 5e-7, return 0 rather than a sign.
            return AreEqual(value, 0d) ? 0d : value < 0d ? -1d : 1d;
        }

    }
}
