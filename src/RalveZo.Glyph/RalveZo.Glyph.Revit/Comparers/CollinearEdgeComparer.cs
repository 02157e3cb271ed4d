using Autodesk.Revit.DB;
using System.Collections.Generic;
using ThirdParty.Revit;

namespace RalveZo.Revit.Comparers
{
    public class CollinearEdgeComparer : IEqualityComparer<Edge>
    {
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
            c.MakeUnbound();
            // get sample points
            XYZ _p = c.Evaluate(-1, false);
            XYZ p = c.Evaluate(0, false);
            XYZ q = c.Evaluate(1, false);
            int hc1 = JtUtil.PointString(_p).GetHashCode();
            int hc2 = JtUtil.PointString(p).GetHashCode();
            int hc3 = JtUtil.PointString(q).GetHashCode();
            int h = hc1 + hc2 + hc3;
            return h;
        }
    }
}
