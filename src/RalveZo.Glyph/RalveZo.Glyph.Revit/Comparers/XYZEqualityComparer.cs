/*
 * Matches points using IsAlmostEqualTo and hashes them through JtUtil.PointString.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using ThirdParty.Revit;

namespace RalveZo.Revit.Comparers
{
    public class XYZEqualityComparer : IEqualityComparer<XYZ>
    {
        public bool Equals(XYZ p, XYZ q)
        {
            return p.IsAlmostEqualTo(q);
        }

        public int GetHashCode(XYZ p)
        {
            return JtUtil.PointString(p).GetHashCode();
        }
    }
}
