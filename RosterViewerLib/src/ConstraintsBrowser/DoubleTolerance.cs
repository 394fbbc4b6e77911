/*
 * Compares doubles with a fixed absolute tolerance of 1e-6 instead of exact equality.
 */
using System;

namespace ConstraintsBrowser {
    public class DoubleTolerance { 
        public const double Epsilon = 1e-06;
        public const double NegativeEpsilon = -1e-06;
        public static double Abs(double value) {
            if (!(value < 0.0)) {
                return value;
            }
            return -value;
        }
        public static bool AreEqual(double left, double right) {
            // Example: AreEqual(1.0, 1.0000005) is true, while AreEqual(1.0, 1.000002) is false.
            return System.Math.Abs(left - right) < 1E-06;
        }
        public static bool AreNotEqual(double left, double right) {
            return !AreEqual(left, right);
        }
        public static bool IsLess(double left, double right) {
            // A value must be below right by more than the tolerance. So IsLess(1.0, 1.0000005) is
            // false, even though 1.0 < 1.0000005.
            return left < right - 1E-06;
        }
        public static bool IsGreater(double left, double right) {
            return left > right + 1E-06;
        }
        public static bool IsLessOrEqual(double left, double right) {
            // This is true for any strict less-than or for values within the tolerance. So it is
            // the complement of IsGreater.
            return left < right || AreEqual(left, right);
        }
        public static bool IsGreaterOrEqual(double left, double right) {
            return left > right || AreEqual(left, right);
        }

    }
}
