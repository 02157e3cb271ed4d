using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;

namespace RalveZo.Common.Math
{
	public static class GiftWrapping
	{
        #region Gift Wrapping
        /// <summary>
        /// Graham scan that uses only X and Y, carrying Z along untouched. The hull starts at the
        /// lowest-Y point (lowest X on ties) and runs counter-clockwise on a Y-up axis. Fewer than
        /// two points are returned as a copy.
        /// </summary>
        public static IList<Vector3> GrahamScanCompute(IList<Vector3> initialPoints)
        {
            // Sanity check
            if (initialPoints.Count < 2) return initialPoints.ToList();

            // iMin identifies the Point having the minimum value for Y; if there are
            // multiple Points having the same minimum Y value then iMin identifies
            // the one of those having a minimum value for X, which becomes the
            // starting Point
            int iMin = Enumerable.Range(0, initialPoints.Count).Aggregate((jMin, jCur) =>
                initialPoints[jCur].Y < initialPoints[jMin].Y ? jCur :
                initialPoints[jCur].Y > initialPoints[jMin].Y ? jMin :
                initialPoints[jCur].X < initialPoints[jMin].X ? jCur : jMin);

            // Every other point has Y at least the minimum, so the angles fall in [0, π]. OrderBy
            // is stable, so equal angles keep their input order, and collinear runs are resolved
            // by WhichToRemoveFromBoundary.
            var candidates =
                from i in Enumerable.Range(0, initialPoints.Count)
                where i != iMin
                let alpha = System.Math.Atan2(initialPoints[i].Y - initialPoints[iMin].Y, initialPoints[i].X - initialPoints[iMin].X)
                orderby alpha
                select initialPoints[i];

            // candidates are the remaining points sorted by their polar angle
            // around initialPoints[iMin]

            var cgPoints = new List<Vector3>(initialPoints.Count);

            // The starting point comes first, followed by the sorted candidates
            cgPoints.Add(initialPoints[iMin]);
            cgPoints.AddRange(candidates);


            // M indexes the top of the hull stack, which is kept in place at cgPoints[0..M].
            // Accepted points are swapped down into it.
            int M = 0; // Initial size of set before invoking GrahamScan is 1
            for (int i = 1, n = cgPoints.Count; i < n; i++)
            {
                bool remove = true; // whether cgPoints[i] is pushed onto the hull

                if (M == 0)
                {
                    // cgPoints[i] is the 2nd candidate: skip it if it coincides
                    // with the starting point cgPoints[0]
                    remove = !NearlyEqual(cgPoints[0], cgPoints[i]);
                }
                else
                {
                    // Pop middle points until the last two stack points and the candidate make a
                    // left turn, or until only the start point remains.
                    while (true)
                    {
                        // check cgPoints[M-1], cgPoints[M] and cgPoints[i]
                        var relation = GiftWrapping.WhichToRemoveFromBoundary(cgPoints[M - 1], cgPoints[M], cgPoints[i]);

                        if (relation == RemovalFlag.None)
                        {
                            break;
                        }
                        else if (relation == RemovalFlag.MidPoint)
                        {
                            if (M > 0)
                            {
                                M--;
                            }
                            if (M == 0)
                            {
                                // cgPoints[M] is the very first point of
                                // the convex hull and is never thrown away
                                break;
                            }
                        }
                        else if (relation == RemovalFlag.EndPoint)
                        {
                            // The candidate doubles back along the last edge, so it is dropped
                            // rather than pushed.
                            remove = false;
                            break;
                        }
                        else
                            throw new Exception("Unknown RemovalFlag");
                    }
                }

                if (remove)
                {
                    // Push the candidate: it moves to position M, the new
                    // top of the stack
                    M++;

                    // The displaced point lands at i, which is already processed. It is never
                    // revisited and is cut off at the end.
                    Swap<Vector3>(cgPoints, M, i);
                }
            }

            // The convex hull list is now complete: remove all the
            // points after the ones forming the hull
            cgPoints.RemoveRange(M + 1, cgPoints.Count - M - 1);

            return cgPoints;
        }

        /// <summary>
        /// Relative tolerance that NearlyEqual uses for the near-collinear and coincidence tests.
        /// </summary>
        static double _RelativeTolerance = 1e-10;
        public static double RelativeTolerance => _RelativeTolerance;

        private static void Swap<T>(IList<T> list, int i, int j)
        {
            if (i != j)
            {
                var temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
        private static bool NearlyEqual(Vector3 a, Vector3 b) => NearlyEqual(a.X, b.X) && NearlyEqual(a.Y, b.Y);
        private static bool NearlyEqual(double a, double b) => NearlyEqual(a, b, RelativeTolerance);

        private static bool NearlyEqual(double a, double b, double epsilon)
        {
            // See this page for an extended discussion:
            // http://floating-point-gui.de/errors/comparison/
            // 
            // The first check covers differences or magnitudes so small
            // that they are treated as zero.
            //
            // The last check covers the usual case, dealing with the relative error
            // for numbers with larger absolute values.

            if (a == b) return true;

            double absA = System.Math.Abs(a);
            double absB = System.Math.Abs(b);
            double diff = System.Math.Abs(a - b);
            double sum = absA + absB;

            // 2e-323 is near the smallest positive double. Below it the relative test would divide
            // by a vanishing sum, so such values count as equal.
            if (diff < 2e-323 || sum < 2e-323)
                return true;
            // Example: 1.0 and 1.0 + 1e-11 give diff/sum ≈ 5e-12, which is below 1e-10, so they
            // count as equal.
            return diff / (absA + absB) < epsilon;
        }

        private enum RemovalFlag
        {
            None,
            MidPoint,
            EndPoint
        }

        /// <summary>
        /// Returns twice the signed area of the triangle, positive for a left turn. For (0,0),
        /// (1,0), (1,1): q1 = 1 and q2 = 0, so the result is 1. Near-equal products snap to 0, so
        /// almost straight triples count as collinear.
        /// </summary>
        private static double CCW(Vector3 p1, Vector3 p2, Vector3 p3)
        {

            double q1 = (p2.X - p1.X) * (p3.Y - p1.Y);
            double q2 = (p2.Y - p1.Y) * (p3.X - p1.X);

            // Fix for near-collinear cases
            if (NearlyEqual(q1, q2))
                return 0;
            return q1 - q2;
        }


        private static RemovalFlag WhichToRemoveFromBoundary(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            double ccw = CCW(p1, p2, p3); // if ccw > 0, this point is on the boundary

            // A clockwise turn: the middle point is not on the boundary
            if (ccw < 0)
                return RemovalFlag.MidPoint;
            // A counter-clockwise turn: all points stay
            if (ccw > 0)
                return RemovalFlag.None;

            // The three points are collinear
            float dotProduct = (p3.X - p2.X) * (p2.X - p1.X) + (p3.Y - p2.Y) * (p2.Y - p1.Y);

            // For collinear points, the dot product of the two edge vectors gives the direction.
            // Zero means a zero-length edge, negative means p3 doubles back, and positive means p3
            // continues past p2.
            if (NearlyEqual(dotProduct, 0.0))
            {
                // p2 coincides with p1 or p3
                return RemovalFlag.MidPoint;
            }
            else if(dotProduct  < 0.0)
            {
                // p3 turns back along segment p1p2
                return RemovalFlag.EndPoint;
            }
            else // ! (dotProduct < 0)
            {
                // p3 lies beyond p2, so p2 is a mid-point
                return RemovalFlag.MidPoint;
            }
        }
        #endregion GiftWrapping2D

        #region Jarvis - Gift Wrapping - O(nh)
        /// <summary>
        /// Jarvis march on integer points, O(n·h) for h hull points. It starts at the first point
        /// with the minimum X and stops when the walk returns there. At least three points are
        /// required.
        /// </summary>
        public static List<Point> ConvexHull(List<Point> points)
        {
            if (points.Count < 3)
            {
                throw new ArgumentException("At least 3 points reqired", "points");
            }

            List<Point> hull = new List<Point>();

            // get leftmost point
            Point vPointOnHull = points.First(p => p.X == points.Min(min => min.X));

            Point vEndpoint;
            do
            {
                hull.Add(vPointOnHull);
                vEndpoint = points[0];

                for (int i = 1; i < points.Count; i++)
                {
                    // The first test replaces a candidate equal to the current hull point, since
                    // that candidate gives no direction.
                    if ((vPointOnHull == vEndpoint)
                      || (Orientation(vPointOnHull, vEndpoint, points[i]) == -1))
                    {
                        vEndpoint = points[i];
                    }
                }
                vPointOnHull = vEndpoint;
            }
            while (vEndpoint != hull[0]);
            return hull;
        }


        private static int Orientation(Point p1, Point p2, Point p)
        {
            // Determinant
            int Orin = (p2.X - p1.X) * (p.Y - p1.Y) - (p.X - p1.X) * (p2.Y - p1.Y);

            if (Orin > 0)
                return -1; //          (* Orientaion is to the left-hand side  *)
            if (Orin < 0)
                return 1; // (* Orientaion is to the right-hand side *)

            return 0; //  (* Orientaion is neutral aka collinear  *)
        }
        #endregion 
    }
}
