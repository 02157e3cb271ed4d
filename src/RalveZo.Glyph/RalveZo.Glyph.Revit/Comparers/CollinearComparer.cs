/*
 * Treats two curves as equal only when both are lines and the second lies on the unbounded
 * extension of the first. GetHashCode returns a constant, so hashed lookups compare every pair
 * with Equals.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RalveZo.Revit.Comparers
{
    public class CollinearComparer : IEqualityComparer<Curve>
    {
        public bool Equals(Curve x, Curve y)
        {
            if (!(x is Line line1 && y is Line lin2)) return false;

            // Cloning keeps MakeUnbound from changing the caller's line.
            Line l1 = line1.Clone() as Line;
            l1.MakeUnbound();
            SetComparisonResult result = l1.Intersect(lin2);
            if (result == SetComparisonResult.Superset || result == SetComparisonResult.Equal)
                return true;
            else
                return false;
        }

        public int GetHashCode(Curve obj)
        {
            return 0;
        }
    }
}
