/*
 * Static helpers for Revit bounding boxes. They build boxes from two points, a point list or
 * several elements' view boxes, find a centre, push one corner along a face normal, and test
 * points and boxes against a box. The tests treat edges differently: UV containment and the Z-only
 * overlap are strict, while the others are inclusive. The XYZ point test also accepts points up to
 * 0.5 above the top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Revit.Geometry
{
    public static class BoundingBoxUtil
    {
        /// <summary>
        /// Takes the per-axis minimum and maximum, so the two points may be any pair of opposite
        /// corners. Example: (5,0,2) and (1,3,2) give Min (1,0,2) and Max (5,3,2), and equal Z
        /// values give a flat box.
        /// </summary>
        public static BoundingBoxXYZ ConstructBoundingBoxFromTwoPoints(XYZ pt1, XYZ pt2, out XYZ finalMin, out XYZ finalMax)
        {
            double minX;
            double minY;
            double minZ;

            if (pt1.X < pt2.X)
                minX = pt1.X;
            else
                minX = pt2.X;

            if (pt1.Y < pt2.Y)
                minY = pt1.Y;
            else
                minY = pt2.Y;

            if (pt1.Z < pt2.Z)
                minZ = pt1.Z;
            else
                minZ = pt2.Z;

            finalMin = new XYZ(minX, minY, minZ);

            double maxX;
            double maxY;
            double maxZ;

            if (pt1.X > pt2.X)
                maxX = pt1.X;
            else
                maxX = pt2.X;

            if (pt1.Y > pt2.Y)
                maxY = pt1.Y;
            else
                maxY = pt2.Y;

            if (pt1.Z > pt2.Z)
                maxZ = pt1.Z;
            else
                maxZ = pt2.Z;

            finalMax = new XYZ(maxX, maxY, maxZ);

            return new BoundingBoxXYZ()
            {
                Max = finalMax,
                Min = finalMin
            };
        }

        /// <summary>
        /// Subtracts half of each extent from Max, pairing GetWidth, GetHeight and GetZHeight with
        /// X, Y and Z. The result is in the box's own coordinates, because Transform is not
        /// applied.
        /// </summary>
        public static XYZ GetBoundingBoxCenter(this BoundingBoxXYZ bb)
        {
            double width = bb.GetWidth() / 2;
            double height = bb.GetHeight() / 2;
            double zHeight = bb.GetZHeight() / 2;

            XYZ max = bb.Max;

            double centerX = max.X - width;
            double centerY = max.Y - height;
            double centerZ = max.Z - zHeight;

            return new XYZ(centerX, centerY, centerZ);
        }

        public static BoundingBoxXYZ AdjustBoundingBoxPerJoinedWalls(BoundingBoxXYZ originalBoundingBox, Face joinedFace, double distanceAway)
        {
            // Only the normal at the face's centre is used, so a curved face is treated as flat at
            // that point.
            UV joinedFaceCenter = joinedFace.GetFaceCenter();
            XYZ joinedFaceNormal = joinedFace.ComputeNormal(joinedFaceCenter);

            XYZ bbMax = originalBoundingBox.Max;
            XYZ bbMin = originalBoundingBox.Min;

            XYZ joinedFaceCenterPoint = joinedFace.Evaluate(joinedFaceCenter);

            double distanceToMax = joinedFaceCenterPoint.DistanceTo(bbMax);
            double distanceToMin = joinedFaceCenterPoint.DistanceTo(bbMin);

            XYZ newBBMax = bbMax;
            XYZ newBBmin = bbMin;

            // Moves whichever corner is nearer to the face centre by distanceAway along the unit
            // normal; Max moves on a tie, and the other corner stays put. Example: Max 2 away, Min
            // 9 away, distanceAway 1 and normal (1,0,0) shift Max by +1 in X.
            if (distanceToMax <= distanceToMin)
            {
                newBBMax = bbMax + distanceAway * joinedFaceNormal.Normalize();
            }

            else
            {
                newBBmin = bbMin + distanceAway * joinedFaceNormal.Normalize();
            }

            BoundingBoxXYZ boundingBox = new BoundingBoxXYZ()
            {
                Enabled = true,
                Max = newBBMax,
                Min = newBBmin
            };

            return boundingBox;
        }

        public static BoundingBoxXYZ MakeBoundingBoxFromElements(View v, IList<Element> elements)
        {
            // Stays null when the list is empty or no element has a box in view v. Otherwise the
            // first box found is grown in place to enclose the others.
            BoundingBoxXYZ outBB = null;

            foreach (Element e in elements)
            {
                BoundingBoxXYZ bb = e.get_BoundingBox(v);
                if (bb != null)
                {
                    if (outBB == null)
                        outBB = bb;
                    else
                        ThirdParty.Revit.JtBoundingBoxXyzExtensionMethods.ExpandToContain(outBB, bb);
                }
            }

            return outBB;
        }

        public static bool Contains(this BoundingBoxUV bbox, UV point)
        {
            // The comparisons are strict, so a point on the box edge counts as outside.
            if (point.U > bbox.Min.U && point.U < bbox.Max.U && point.V > bbox.Min.V && point.V < bbox.Max.V)
            {
                return true;
            }

            return false;

        }

        public static bool Contains(this BoundingBoxXYZ bbox, XYZ point)
        {
            // Inclusive on every face, with 0.5 extra allowed above Max.Z (feet in Revit's
            // internal units). With Max.Z at 10, Z 10.4 is inside and Z 10.6 is outside.
            return
                point.X >= bbox.Min.X && point.X <= bbox.Max.X
    && point.Y >= bbox.Min.Y && point.Y <= bbox.Max.Y
    && point.Z >= bbox.Min.Z && point.Z <= bbox.Max.Z + 0.5;
        }

        public static BoundingBoxXYZ CreateBoundingBoxFromPoints(List<XYZ> points)
        {
            BoundingBoxXYZ boundingBox = new BoundingBoxXYZ();

            // Set the initial values for the minimum and maximum points
            boundingBox.Min = points[0];
            // Seeded with the first point, so an empty list throws from the indexer and a single
            // point gives a zero-size box.
            boundingBox.Max = points[0];

            // Iterate through the list of points and update the bounding box
            foreach (XYZ point in points.Skip(1))
            {
                boundingBox.Min = new XYZ(
                    Math.Min(boundingBox.Min.X, point.X),
                    Math.Min(boundingBox.Min.Y, point.Y),
                    Math.Min(boundingBox.Min.Z, point.Z)
                );

                boundingBox.Max = new XYZ(
                    Math.Max(boundingBox.Max.X, point.X),
                    Math.Max(boundingBox.Max.Y, point.Y),
                    Math.Max(boundingBox.Max.Z, point.Z)
                );
            }

            return boundingBox;
        }



        public static bool Contains(this BoundingBoxXYZ bbox, BoundingBoxXYZ outer)
        {

            // For well-formed boxes, full containment implies overlap, so the result matches
            // IsPartiallyInside. bbox is passed as the first argument to both checks.
            if (IsFullyInside(bbox, outer))
            {
                return true;
            }

            if (IsPartiallyInside(bbox, outer))
            {
                return true;
            }

            return false;
        }

        public static bool IsFullyInside(BoundingBoxXYZ inner, BoundingBoxXYZ outer)
        {
            return (inner.Min.X >= outer.Min.X && inner.Max.X <= outer.Max.X
                   && inner.Min.Y >= outer.Min.Y && inner.Max.Y <= outer.Max.Y
                   && inner.Min.Z >= outer.Min.Z && inner.Max.Z <= outer.Max.Z);
        }

        public static bool IsPartiallyInside(BoundingBoxXYZ inner, BoundingBoxXYZ outer)
        {
            // Inclusive on each axis, so boxes that only touch still count as overlapping.
            bool xOverlap = (inner.Max.X >= outer.Min.X && inner.Min.X <= outer.Max.X);
            bool yOverlap = (inner.Max.Y >= outer.Min.Y && inner.Min.Y <= outer.Max.Y);
            bool zOverlap = (inner.Max.Z >= outer.Min.Z && inner.Min.Z <= outer.Max.Z);

            return xOverlap && yOverlap && zOverlap;
        }

        public static bool IsPartiallyInsideZvalueOnly(BoundingBoxXYZ inner, BoundingBoxXYZ outer)
        {         
            // Strict, unlike IsPartiallyInside: Z ranges 0–3 and 3–6 only touch, so they return
            // false here.
            bool zOverlap = (inner.Max.Z > outer.Min.Z && inner.Min.Z < outer.Max.Z);

            return zOverlap;
        }

        public static bool IsFullyInsideZvalueOnly(BoundingBoxXYZ inner, BoundingBoxXYZ outer)
        {
            return inner.Min.Z >= outer.Min.Z && inner.Max.Z <= outer.Max.Z;
        }
    }
}
