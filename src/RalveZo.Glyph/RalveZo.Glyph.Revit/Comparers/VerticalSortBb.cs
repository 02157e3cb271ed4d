/*
 * Orders bounding boxes bottom to top by the Z of each box's centre, which is the midpoint of its
 * Max-to-Min line. For example, centres at Z 5 and Z 2 compare as 1.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RalveZo.Revit.Comparers
{
    public class VerticalSortBb : IComparer<BoundingBoxXYZ>
    {
        public int Compare(BoundingBoxXYZ x, BoundingBoxXYZ y)
        {
            // get vector direction from the 2 points
            Line l1 = Line.CreateBound(x.Max, x.Min);
            Line l2 = Line.CreateBound(y.Max, y.Min);

            // get centerpoint
            XYZ cp1 = l1.Evaluate(0.5, true);
            XYZ cp2 = l2.Evaluate(0.5, true);

            if (cp1.Z > cp2.Z)
                return 1;
            if (cp2.Z > cp1.Z)
                return -1;
            return 0;
        }
    }
}
