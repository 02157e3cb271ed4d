using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace RalveZo.Revit.Comparers
{
    /// <summary>
    /// Orders points by projection on the direction. Only the sign is used, so the direction need
    /// not be unit length.
    /// </summary>
    public class SortInDirectionXYZ : IComparer<XYZ>
    {
        private readonly XYZ _refDir;

        public SortInDirectionXYZ(XYZ inputDir)
        {
            _refDir = inputDir;
        }

        public int Compare(XYZ x, XYZ y)
        {
            // get vector direction from the 2 points
            XYZ dir = x - y;

            // get dot product of direction vector with our reference vector
            double d = dir.DotProduct(_refDir);
            if (d > 0)
                return 1;
            if (d < 0)
                return -1;
            // Zero only when the difference is exactly perpendicular. No tolerance is applied.
            return 0;
        }
    }
}
