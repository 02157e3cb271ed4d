using System;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class LineUtil
    {
        private const double Tolerance = 1e-9;

        /// <summary>
        /// True where the (bound) line crosses or touches the plane.
        /// </summary>
        public static bool DoPlaneAndLineIntersect(this Plane plane, Line line)
        {
            if (line == null) return false;
            var d0 = plane.Normal.DotProduct(line.GetEndPoint(0) - plane.Origin);
            var d1 = plane.Normal.DotProduct(line.GetEndPoint(1) - plane.Origin);
            if (Math.Abs(d0) < Tolerance || Math.Abs(d1) < Tolerance) return true;
            return line.IsBound ? Math.Sign(d0) != Math.Sign(d1) : Math.Abs(plane.Normal.DotProduct(line.Direction)) > Tolerance;
        }

        /// <summary>
        /// Where the infinite line through the line meets the plane; the distance is that point's distance from the line's start.
        /// </summary>
        public static XYZ PlaneAndLineIntersection(this Plane plane, Line line, out double distance)
        {
            var start = line.GetEndPoint(0);
            var direction = line.Direction;
            var denominator = plane.Normal.DotProduct(direction);
            if (Math.Abs(denominator) < Tolerance)
            {
                distance = double.PositiveInfinity;
                return null;
            }
            var t = plane.Normal.DotProduct(plane.Origin - start) / denominator;
            var point = start + direction * t;
            distance = point.DistanceTo(start);
            return point;
        }
    }
}
