using Autodesk.Revit.DB;

namespace ThirdParty.Revit
{
    /// <summary>
    /// Point and direction helpers for views and walls.
    /// </summary>
    public static class XYZMath
    {
        public static double FindDistance(XYZ p, XYZ q) => p.DistanceTo(q);

        public static XYZ FindMidPoint(XYZ p, XYZ q) => (p + q) / 2;

        /// <summary>
        /// The unit vector from <paramref name="from"/> towards <paramref name="to"/>.
        /// </summary>
        public static XYZ FindDirection(XYZ from, XYZ to) => (to - from).Normalize();

        /// <summary>
        /// The up direction of a view looking along <paramref name="viewDirection"/>: world Z for a view that looks sideways,
        /// world Y for a view that looks straight up or down.
        /// </summary>
        public static XYZ FindUpDirection(XYZ viewDirection)
        {
            var dir = viewDirection.Normalize();
            if (JtUtil.IsVertical(dir))
                return XYZ.BasisY;
            var right = FindRightDirection(dir);
            return dir.CrossProduct(right).Normalize();
        }

        /// <summary>
        /// The right direction of a view looking along <paramref name="viewDirection"/>, as Revit has it: up × view direction.
        /// </summary>
        public static XYZ FindRightDirection(XYZ viewDirection)
        {
            var dir = viewDirection.Normalize();
            if (JtUtil.IsVertical(dir))
                return dir.Z > 0 ? XYZ.BasisX : -XYZ.BasisX;
            return XYZ.BasisZ.CrossProduct(dir).Normalize();
        }

        public static XYZ FindLeftDirection(XYZ viewDirection) => FindRightDirection(viewDirection).Negate();
    }
}
