using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra.Double;

namespace RalveZo.Common.Math
{
    public static class Math
    {
        public static double Angle2Rads(double angle)
        {
            return angle * (System.Math.PI / 180.0);
        }

        public static double Rads2Angle(double rads)
        {
            return (180.0 / System.Math.PI) * rads;
        }

        public static double FtToIn(double feet) => feet * 12;
        public static double InToFt(double inches) => inches / 12;

        /// <summary>
        /// Both parts keep the sign of the input: 30 gives (2, 6) and -30 gives (-2, -6).
        /// </summary>
        public static Tuple<int, double> ToFeetInches(double inches) => new Tuple<int, double>((int)System.Math.Truncate(inches / 12), inches % 12);

        /// <summary>
        /// So we can compare real values with computed floating point calculations
        /// </summary>
        public static bool IsAlmostEqual(double a, double b, double tolerance = 1E-6)
        {
            // The comparison is strict, so a difference exactly equal to tolerance does not count
            // as equal.
            if (System.Math.Abs(a - b) < tolerance)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Tests whether the input is so close to 0 to be considered 0
        /// </summary>
        public static bool IsAlmostZero(double x, double tolerance = 1E-6) => IsAlmostEqual(x, 0.0, tolerance);

        /// <summary>
        /// The result lies in (0, π/2] for x ≥ 0 and in (−π/2, 0) for x &lt; 0. For example,
        /// Acot(1) = π/4 and Acot(0) = π/2.
        /// </summary>
        public static double Acot(double x) => (x < 0 ? -System.Math.PI / 2 : System.Math.PI / 2) - System.Math.Atan(x);

        /// <summary>
        /// Remaps a number from one range to another.
        /// </summary>
        public static double Map(double value, double minRange1, double maxRange1, double minRange2, double maxRange2)
        {
            // Example: Map(5, 0, 10, 100, 200) = 150. If minRange1 equals maxRange1, the division
            // is by zero and gives infinity or NaN.
            return minRange2 + (value - minRange1) * ((maxRange2 - minRange2) / (maxRange1 - minRange1));
        }
        /// <summary>
        /// Math.Round uses banker's rounding, so midpoints go to the even multiple: RoundTo(7.5, 5)
        /// = 10 and RoundTo(2.5, 5) = 0. RoundToNearestN behaves the same way.
        /// </summary>
        public static double RoundTo(double value, double interval) => System.Math.Round(value / interval) * interval;

        /// <summary>
        /// Round input to the nearest N
        /// </summary>
        /// <param name="input"> Number you would like to round </param>
        /// <param name="n"> Number you would like to round to the nearest of </param>
        /// <returns></returns>
        public static double RoundToNearestN(double input, double n) => System.Math.Round(input / n) * n;

        /// <summary>
        /// Floor input to the nearest N
        /// </summary>
        /// <param name="input"> Number you would like to floor </param>
        /// <param name="n"> Number you would like to floor to the nearest of </param>
        /// <returns></returns>
        public static double FloorToNearestN(double input, double n) => System.Math.Floor(input / n) * n;

        /// <summary>
        /// Ceiling input to the nearest N 
        /// </summary>
        /// <param name="input"> Number you would like to ceiling </param>
        /// <param name="n"> Number you would like to ceiling to the nearest of </param>
        /// <returns></returns>
        public static double CeilingToNearestN(double input, double n) => System.Math.Ceiling(input / n) * n;

        /// <summary>
        /// Get angle (in radians) from X co-ordinate of a unit vector with base origin 0, to the X co-ordinate of another unit vector
        /// </summary>
        public static double AngleOf2dUnitVector(double x, double y) => System.Math.Atan2(y, x);

        /// <summary>
        /// step must be positive, or the loop never ends when min ≤ max. Range(0, 1, 0.4) yields 0,
        /// 0.4, 0.8, then 1, while Range(0, 1, 0.5) stops at 1 without repeating it.
        /// </summary>
        public static IEnumerable<double> Range(double min, double max, double step)
        {
            double i = min;
            while (i <= max)
            {
                yield return i;
                i += step;
            }

            if (i != max + step)
                yield return max;
        }

    } // end class
} // end namespace
