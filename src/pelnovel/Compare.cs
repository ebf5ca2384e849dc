/*
 * Extension methods that compare doubles with a fixed tolerance of 0.001. Equality holds within
 * that tolerance, and the ordering tests need a gap larger than it.
 */
using System;

namespace pelnovel
{
    /// <summary>
    /// Compares two doubles within the tolerance used for model distances and angles.
    /// </summary>
    public static class Compare
    {
        public const double EPSILON = 0.001;

        public static bool EQ(this double a, double b) => Math.Abs(a - b) <= EPSILON;
        public static bool NE(this double a, double b) => !EQ(a, b);
        /// <summary>
        /// A gap must exceed EPSILON. For example, 5.0005 is not GT 5, since 0.0005 &lt;= 0.001, so
        /// EQ holds instead.
        /// </summary>
        public static bool GT(this double a, double b) => a - b > EPSILON;
        public static bool LT(this double a, double b) => b - a > EPSILON;
        /// <summary>
        /// GE and LE negate the strict tests, so two values within tolerance pass both.
        /// </summary>
        public static bool GE(this double a, double b) => !LT(a, b);
        public static bool LE(this double a, double b) => !GT(a, b);
        public static bool ZR(this double a) => EQ(a, 0);
        public static bool NZ(this double a) => !ZR(a);
    }
}
