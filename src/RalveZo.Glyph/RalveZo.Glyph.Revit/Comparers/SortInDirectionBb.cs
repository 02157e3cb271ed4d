using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RalveZo.Revit.Comparers
{
    /// <summary>
    /// Orders boxes by the projection of their centers on the given direction, smaller projection
    /// first.
    /// </summary>
    public class SortInDirectionBb : IComparer<BoundingBoxXYZ>
    {
        private readonly XYZ _refDir;

        public SortInDirectionBb(XYZ inputDir)
        {
            _refDir = inputDir;
        }

        public int Compare(BoundingBoxXYZ x, BoundingBoxXYZ y)
        {
            // get vector direction from the 2 points
            Line l1 = Line.CreateBound(x.Max, x.Min);
            // Line.CreateBound rejects points closer than Revit's short-curve tolerance, so Max
            // and Min must be apart.
            Line l2 = Line.CreateBound(y.Max, y.Min);

            // get centerpoint
            XYZ cp1 = l1.Evaluate(0.5, true);
            // The midpoint of the Max–Min diagonal is the box center.
            XYZ cp2 = l2.Evaluate(0.5, true);
            // get vector from centerpoints
            XYZ dir = cp1 - cp2;

            // get dot product of direction vector with our reference vector
            double d = dir.DotProduct(_refDir);
            // Example: direction (1,0,0), centers (3,0,0) and (1,5,0) give dot 2, so x sorts after
            // y.
            if (d > 0)
                return 1;
            if (d < 0)
                return -1;
            return 0;
        }
    }
}
