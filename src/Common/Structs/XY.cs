/*
 * An immutable 2D point with vector addition and subtraction, serialized through XYJsonConverter
 * as one "X,Y" string. Exact comparison goes through Equals, and rounding-based comparison goes
 * through AlmostEquals, either to a given number of decimal places or to 7.
 */
using Newtonsoft.Json;
using RalveZo.Common.JSON;
using System;

namespace RalveZo.Common.Structs
{
    [JsonConverter(typeof(XYJsonConverter))]
    public struct XY
    {
        readonly double _x;
        public double X => _x;

        readonly double _y;
        public double Y => _y;

        public XY(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public XY(XY xy)
        {
            _x = xy.X;
            _y = xy.Y;
        }

        public static XY operator +(XY a, XY b)
            => new XY(a.X + b.X, a.Y + b.Y);

        public static XY operator -(XY a, XY b)
            => new XY(a.X - b.X, a.Y - b.Y);

        /// <summary>
        /// Compares points using precision to the nth decimal in input is most significant.
        /// </summary>
        public bool AlmostEquals(XY other, Int32 decimalPlaces)
        {
            // Rounding happens before an exact comparison, so closeness alone is not enough: to 1
            // place, 0.21 and 0.24 both become 0.2 and match, while 0.24 and 0.26 become 0.2 and
            // 0.3 and do not.
            double myX = System.Math.Round(X, decimalPlaces);
            double myY = System.Math.Round(Y, decimalPlaces);

            double otherX = System.Math.Round(other.X, decimalPlaces);
            double otherY = System.Math.Round(other.Y, decimalPlaces);

            return myX.Equals(otherX) && myY.Equals(otherY);
        }

        /// <summary>
        /// Compares points using default precision = 7 decimal places due to Point coordinates use signle (4 bytes) to represent float value
        /// Float Range 1.5 * 10^-45 .. 3.4 * 10^38 (7 significant figures)
        /// </summary>
        public bool AlmostEquals(XY other)
        {
            double myX = System.Math.Round(X, 7);
            double myY = System.Math.Round(Y, 7);

            double otherX = System.Math.Round(other.X, 7);
            double otherY = System.Math.Round(other.Y, 7);

            return myX.Equals(otherX) && myY.Equals(otherY);
        }

        public override bool Equals(object obj)
        {
            // ValueType.Equals compares the struct's fields and returns false for an object that
            // is not an XY.
            return base.Equals(obj);
        }

        public bool Equals(XY other)
        {
            if (X.Equals(other.X))
            {
                return Y.Equals(other.Y);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                return (X.GetHashCode() * 397) ^ Y.GetHashCode();
            }
        }
    }
}
