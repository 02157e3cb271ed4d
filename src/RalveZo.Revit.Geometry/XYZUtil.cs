using System;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class XYZUtil
    {
        /// <summary>
        /// The point moved the given distance along the direction.
        /// </summary>
        public static XYZ MovePointByVectorAndDistance(this XYZ point, XYZ direction, double distance) => point + direction.Normalize() * distance;

        /// <summary>
        /// The vector turned counter-clockwise about Z by the angle (in radians); its Z stays as it is.
        /// </summary>
        public static XYZ RotateUnitVector2D(this XYZ vector, double angle) =>
            new XYZ(vector.X * Math.Cos(angle) - vector.Y * Math.Sin(angle), vector.X * Math.Sin(angle) + vector.Y * Math.Cos(angle), vector.Z);

        public static XYZ FindDirection(XYZ from, XYZ to) => (to - from).Normalize();

        /// <summary>
        /// The vector turned about the axis by the angle (in radians), counter-clockwise looking down the axis.
        /// </summary>
        public static XYZ RotateUnitVector3D(this XYZ vector, XYZ axis, double angle) =>
            Transform.CreateRotation(axis, angle).OfVector(vector);
    }
}
