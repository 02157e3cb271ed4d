using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry.Extensions
{
    public static class CurveExtensions
    {
        /// <summary>
        /// The unit vector from the curve's start to its end.
        /// </summary>
        public static XYZ Direction(this Curve curve) => (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();

        public static XYZ Midpoint(this Curve curve) => curve.Evaluate(0.5, true);
    }
}
