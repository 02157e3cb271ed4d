using System;
using System.Globalization;
using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    /// <summary>
    /// Tolerant comparisons of points, vectors and lines.
    /// </summary>
    public static class JtUtil
    {
        private const double Eps = 1.0e-9;

        public static bool IsZero(double a, double tolerance = Eps) => Math.Abs(a) < tolerance;

        /// <summary>
        /// True for a vector with no horizontal component.
        /// </summary>
        public static bool IsVertical(XYZ v) => IsZero(v.X) && IsZero(v.Y);

        public static XYZ Midpoint(XYZ p, XYZ q) => (p + q) / 2;

        /// <summary>
        /// True where both lines lie on one infinite line.
        /// </summary>
        public static bool IsCollinear(Line a, Line b)
        {
            var v = a.Direction;
            var w = b.Origin - a.Origin;
            return v.CrossProduct(b.Direction).IsZeroLength()
                && (w.IsZeroLength() || v.CrossProduct(w.Normalize()).IsZeroLength());
        }

        /// <summary>
        /// A point as text, rounded to two decimals (so that points equal within Revit's tolerance give the same text).
        /// </summary>
        public static string PointString(XYZ p) =>
            string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", RealString(p.X), RealString(p.Y), RealString(p.Z));

        public static string RealString(double a) => (IsZero(Math.Round(a, 2), 0.005) ? 0 : a).ToString("0.##", CultureInfo.InvariantCulture);
    }

    public static class JtBoundingBoxXyzExtensionMethods
    {
        /// <summary>
        /// Grows the box to take in the other box.
        /// </summary>
        public static void ExpandToContain(this BoundingBoxXYZ bb, BoundingBoxXYZ other)
        {
            bb.Min = new XYZ(Math.Min(bb.Min.X, other.Min.X), Math.Min(bb.Min.Y, other.Min.Y), Math.Min(bb.Min.Z, other.Min.Z));
            bb.Max = new XYZ(Math.Max(bb.Max.X, other.Max.X), Math.Max(bb.Max.Y, other.Max.Y), Math.Max(bb.Max.Z, other.Max.Z));
        }

        /// <summary>
        /// The four corners of the box's bottom face, counter-clockwise from its minimum point.
        /// </summary>
        public static XYZ[] GetBottomCorners(this BoundingBoxXYZ bb)
        {
            var z = bb.Min.Z;
            return new[] { new XYZ(bb.Min.X, bb.Min.Y, z), new XYZ(bb.Max.X, bb.Min.Y, z), new XYZ(bb.Max.X, bb.Max.Y, z), new XYZ(bb.Min.X, bb.Max.Y, z) };
        }
    }

    public static class JtPlaneExtensionMethods
    {
        /// <summary>
        /// The foot of the perpendicular from the point onto the plane.
        /// </summary>
        public static XYZ ProjectOnto(this Plane plane, XYZ p)
        {
            var distance = plane.Normal.DotProduct(p - plane.Origin);
            return p - plane.Normal * distance;
        }
    }
}
