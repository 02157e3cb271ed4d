using System;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    public static class DimensionRefineryHelper
    {
        /// <summary>
        /// The unsigned distance from the point to the plane.
        /// </summary>
        public static double DistanceBetweenPlaneAndPoint(Plane plane, XYZ point) => Math.Abs(plane.Normal.DotProduct(point - plane.Origin));

        /// <summary>
        /// The line moved sideways in its XY plane by the distance (to the left of its direction for a positive distance).
        /// </summary>
        public static Line OffsetLineIn2D(Line line, double distance)
        {
            var side = XYZ.BasisZ.CrossProduct(line.Direction).Normalize() * distance;
            return line.IsBound
                ? Line.CreateBound(line.GetEndPoint(0) + side, line.GetEndPoint(1) + side)
                : Line.CreateUnbound(line.Origin + side, line.Direction);
        }
    }
}
