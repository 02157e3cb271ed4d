/*
 * Compares face edges by the lines they trace on one face, counting collinear lines as equal
 * through JtUtil.IsCollinear. Collinear edges unbound to the same line, so they hash alike.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using ThirdParty.Revit;

namespace RalveZo.Revit.Comparers
{
    public class CollinearEdgeComparer : IEqualityComparer<Edge>
    {
        /// <summary>
        /// Every edge is read as a curve following this face.
        /// </summary>
        private Face f;
        public CollinearEdgeComparer(Face face)
        {
            this.f = face;
        }
        public bool Equals(Edge x, Edge y)
        {
            if (!(x.AsCurveFollowingFace(f) is Line line1 && y.AsCurveFollowingFace(f) is Line line2)) return false;
            return JtUtil.IsCollinear(line1, line2);
        }

        public int GetHashCode(Edge obj)
        {
            Curve c = obj.AsCurveFollowingFace(f);
            // For a curve that is not a line, the point at raw parameter 0 is hashed instead.
            c.MakeUnbound();
            // get sample point: foot of the perpendicular from the origin, shared by collinear lines
            XYZ p = c is Line line
                ? line.Origin - line.Direction * line.Origin.DotProduct(line.Direction)
                : c.Evaluate(0, false);
            int h = JtUtil.PointString(p).GetHashCode();
            return h;
        }
    }
}
