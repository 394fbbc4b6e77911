/*
 * Compares doubles with a fixed absolute tolerance of 1E-6 and passes common math calls through to
 * System.Math. EQ counts values closer than EPSILON as equal, LT and GT need a gap wider than
 * EPSILON, and LE and GE accept either a plain strict inequality or EQ.
 */
namespace ELTERO.NRP.Core
{
    // Dbl - Control double arithmetic properly using a "fuzzy factor"
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true, StripAfterObfuscation = true)]
    public class Dbl
    {
        /// <summary>
        /// The tolerance is absolute and does not scale with the operands: 1000000 and
        /// 1000000.0000005 are equal, while 0.000001 and 0.0000025 are not.
        /// </summary>
        public const double EPSILON = 1E-6;
        internal const double NEG_EPSILON = -EPSILON;
        public static bool EQ(double a, double b)
        {
            // The test is a strict less-than, so a difference of exactly EPSILON does not count as
            // equal. NaN on either side gives false.
            return System.Math.Abs(a - b) < EPSILON;
        }
        public static bool NE(double a, double b)
        {
            return !EQ(a, b);
        }
        public static bool LT(double a, double b)
        {
            // Example: LT(0.9999995, 1) is false because 0.9999995 is not below 0.999999, while
            // LT(0.99999, 1) is true.
            return a < b - EPSILON;
        }
        public static bool GT(double a, double b)
        {
            return a > b + EPSILON;
        }
        public static bool LE(double a, double b)
        {
            // Example: LE(1.0000005, 1) is true through EQ, and LE(0.5, 1) is true through the
            // plain comparison.
            return a < b || EQ(a, b);
        }
        public static bool GE(double a, double b)
        {
            return a > b || EQ(a, b);
        }
        public static double Abs(double value)
        {
            // NaN fails this comparison and is returned unchanged.
            if (value < 0)
            {
                return -value;
            }
            return value;
        }
        public static double Min(double a, double b)
        {
            return System.Math.Min(a, b);
        }
        public static double Max(double a, double b)
        {
            return System.Math.Max(a, b);
        }
        public static double Pow(double a, double b)
        {
            return System.Math.Pow(a, b);
        }
        public static double Round(double a, System.MidpointRounding mode)
        {
            return System.Math.Round(a, mode);
        }
        public static double Log(double a)
        {
            return System.Math.Log(a);
        }
        public static double Log10(double a)
        {
            return System.Math.Log10(a);
        }
        public static double Sqrt(double a)
        {
            return System.Math.Sqrt(a);
        }
        public static double Floor(double a)
        {
            return System.Math.Floor(a);
        }
        public static double Ceiling(double a)
        {
            return System.Math.Ceiling(a);
        }
    }
}
