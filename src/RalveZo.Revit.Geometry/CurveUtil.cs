/*
 * Curve helpers for building Revit CurveLoops. OrderCurvesIntoContinuousCurveLoop chains an
 * unordered set of curves end to start. JoinAdjacentLinesInCurves runs on that result and merges
 * neighbouring lines of the same direction, including across the loop's closing seam. The other
 * two methods build an axis-aligned rectangle and list the intersection points of two curves.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Geometry
{
    public static class CurveUtil
    {
        /// <summary>
        /// Shared by end-point matching and direction comparison.
        /// </summary>
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Chains the curves end to start, reversing those that run the other way, into one loop.
        /// </summary>
        public static CurveLoop OrderCurvesIntoContinuousCurveLoop(IList<Curve> curves)
        {
            // Works on a copy so the caller's list is untouched; the first curve fixes the loop's
            // start and direction.
            var remaining = curves.ToList();
            var loop = new CurveLoop();
            if (remaining.Count == 0) return loop;
            var current = remaining[0];
            remaining.RemoveAt(0);
            loop.Append(current);
            while (remaining.Count > 0)
            {
                var end = current.GetEndPoint(1);
                // Prefers a curve that touches the current end within tolerance at either of its
                // ends. If none does, it takes the curve whose nearer end lies closest to the
                // current end.
                var next = remaining.FirstOrDefault(c => c.GetEndPoint(0).IsAlmostEqualTo(end, Tolerance) || c.GetEndPoint(1).IsAlmostEqualTo(end, Tolerance))
                           ?? remaining.OrderBy(c => System.Math.Min(c.GetEndPoint(0).DistanceTo(end), c.GetEndPoint(1).DistanceTo(end))).First();
                remaining.Remove(next);
                // Keeps the curve if its start is the nearer end and otherwise reverses it. E.g. a
                // line from (5,0) to (0,0) after an end at (0,0) is reversed to run from (0,0) to
                // (5,0).
                current = next.GetEndPoint(0).DistanceTo(end) <= next.GetEndPoint(1).DistanceTo(end) ? next : next.CreateReversed();
                loop.Append(current);
            }
            return loop;
        }

        /// <summary>
        /// Orders the curves into a loop and merges neighbouring lines that run on in one direction into one line.
        /// </summary>
        public static CurveLoop JoinAdjacentLinesInCurves(List<Curve> curves)
        {
            var ordered = OrderCurvesIntoContinuousCurveLoop(curves).ToList();
            var joined = new List<Curve>();
            foreach (var curve in ordered)
            {
                // When the direction matches within tolerance, the last line is replaced by one
                // running from its start to this line's end, e.g. (0,0)-(1,0) then (1,0)-(3,0)
                // become (0,0)-(3,0).
                if (joined.Count > 0 && joined[joined.Count - 1] is Line last && curve is Line line && last.Direction.IsAlmostEqualTo(line.Direction, Tolerance))
                    joined[joined.Count - 1] = Line.CreateBound(last.GetEndPoint(0), line.GetEndPoint(1));
                else
                    joined.Add(curve);
            }
            // At the seam, a last line running on into the first is fused with it into one line
            // that starts at the last line's start, so the loop's start point moves.
            if (joined.Count > 1 && joined[0] is Line first && joined[joined.Count - 1] is Line end && first.Direction.IsAlmostEqualTo(end.Direction, Tolerance))
            {
                joined[0] = Line.CreateBound(end.GetEndPoint(0), first.GetEndPoint(1));
                joined.RemoveAt(joined.Count - 1);
            }
            return CurveLoop.Create(joined);
        }

        /// <summary>
        /// A rectangle in the plane of the first corner, from its two opposite corners.
        /// </summary>
        public static CurveLoop CreateRectangleCurveLoopByCornerPoints(XYZ min, XYZ max)
        {
            // Every corner takes min.Z, so max.Z is ignored. The corners run from min to
            // (max.X,min.Y), then to (max.X,max.Y), then to (min.X,max.Y).
            var p0 = new XYZ(min.X, min.Y, min.Z);
            var p1 = new XYZ(max.X, min.Y, min.Z);
            var p2 = new XYZ(max.X, max.Y, min.Z);
            var p3 = new XYZ(min.X, max.Y, min.Z);
            return CurveLoop.Create(new List<Curve> { Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0) });
        }

        public static IList<XYZ> FindIntersectionsWithCurves(Curve curve, Curve other)
        {
            var points = new List<XYZ>();
            // Only an Overlap result is read for points; any other comparison result returns the
            // empty list.
            if (curve.Intersect(other, out IntersectionResultArray results) != SetComparisonResult.Overlap || results == null)
                return points;
            foreach (IntersectionResult result in results)
                points.Add(result.XYZPoint);
            return points;
        }
    }
}
