/*
 * Builds elevation views around a room plan by copying an existing elevation marker, then fits the
 * crop and annotation crop of the resulting views. Both creation methods copy the given marker
 * once along the north elevation's view direction. They copy that intermediate marker three more
 * times along vectors turned from that direction, and delete the intermediate marker at the end.
 * The first variant creates a fresh elevation on each copy. The second rotates each copy and fits
 * the section it hosts to the room loop. Results come back in an order set by the elevation
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using CommonMath = RalveZo.Common.Math.Math;

namespace RalveZo.Glyph.Revit.Commands.Views
{
    public partial class CreateViewsByRoomCommand : GlyphExternalCommand
    {
        private static List<ViewSection> CreateElevationsWithMultipleElevationMarkersAndMultipleElevationsAllowed(Document doc, View roomPlan, ElevationMarker elevationMarker, View northElevation, double offset, ElevationDirection elevationsDirection)
        {
            List<ViewSection> elevations = new List<ViewSection>();

            ViewSection northViewSection = null;
            ViewSection eastViewSection = null;
            ViewSection westViewSection = null;

            // ViewDirection.Negate() times -offset equals ViewDirection times offset; for a view
            // direction of (0, -1, 0) and an offset of 10, the marker moves by (0, -10, 0).
            var vector = northElevation.ViewDirection.Negate() * -offset;

            var copy = ElementTransformUtils.CopyElement(doc, elevationMarker.Id, vector);

            // CopyElement can return several ids, and the first one that resolves to an
            // ElevationMarker is taken.
            var newElevationMarker = copy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            // Without the intermediate marker none of the three copies can be made, so an empty
            // list is returned rather than three null entries.
            if (newElevationMarker == null)
            {
                return elevations;
            }

            ElementFilter elementFilter = new ElementClassFilter(typeof(ViewSection));

            // Each direction's shift is the view direction rotated in plan, normalized and scaled
            // by offset; the north copy uses a turn of -π/2.
            var northVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, -Math.PI / 2).Normalize() * offset;

            var northElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, northVector);

            var northElevationMarker = northElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (northElevationMarker != null)
            {
                // The section the copy already hosts is looked up before CreateElevation runs, so
                // the lookup cannot pick up the new view; that old section is deleted once its
                // replacement exists.
                var northViewSectionElement = northElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                // The index selects the slot on the marker: 0 here, 3 for west and 2 for east,
                // each elevation hosted in the room plan.
                northViewSection = northElevationMarker.CreateElevation(doc, roomPlan.Id, 0);

                if (northViewSectionElement != null)
                {
                    doc.Delete(northViewSectionElement.Id);
                }
            }

            // West uses a half turn with a negative scale, unlike the positive scale used for
            // north and east.
            var westVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, Math.PI).Normalize() * -offset;

            var westElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, westVector);

            var westElevationMarker = westElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (westElevationMarker != null)
            {
                var westViewSectionElement = westElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                westViewSection = westElevationMarker.CreateElevation(doc, roomPlan.Id, 3);

                if (westViewSectionElement != null)
                {
                    doc.Delete(westViewSectionElement.Id);
                }
            }

            var eastVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, Math.PI / 2).Normalize() * offset;

            var eastElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, eastVector);

            var eastElevationMarker = eastElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (eastElevationMarker != null)
            {
                var eastViewSectionElement = eastElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                eastViewSection = eastElevationMarker.CreateElevation(doc, roomPlan.Id, 2);

                if (eastViewSectionElement != null)
                {
                    doc.Delete(eastViewSectionElement.Id);
                }
            }

            // Clockwise yields east, west, north, and any other value yields north, west, east;
            // the list always has three entries here, null where a copy produced no marker.
            if (elevationsDirection == ElevationDirection.Clockwise)
            {
                elevations.Add(eastViewSection);
                elevations.Add(westViewSection);
                elevations.Add(northViewSection);
            }
            else
            {
                elevations.Add(northViewSection);
                elevations.Add(westViewSection);
                elevations.Add(eastViewSection);
            }

            // The intermediate marker only serves as the source of the three copies, so it is
            // removed after all of them have been made.
            doc.Delete(newElevationMarker.Id);

            return elevations;
        }

        private static List<ViewSection> CreateElevationsWithMultipleElevationMarkersAndSingleElevationsAllowed(Document doc, View roomPlan, ElevationMarker elevationMarker, View northElevation, double offset, ElevationDirection elevationsDirection, CurveLoop roomLoop)
        {
            List<ViewSection> elevations = new List<ViewSection>();

            ViewSection northViewSection = null;
            ViewSection eastViewSection = null;
            ViewSection westViewSection = null;

            var vector = northElevation.ViewDirection.Negate() * -offset;

            var copy = ElementTransformUtils.CopyElement(doc, elevationMarker.Id, vector);

            var newElevationMarker = copy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            // As in the first variant, a failed first copy ends the method with an empty list.
            if (newElevationMarker == null)
            {
                return elevations;
            }

            // The center of the intermediate marker's box in the room plan is the common origin
            // for all three rotation pivots.
            BoundingBoxXYZ bounding = newElevationMarker.get_BoundingBox(roomPlan);

            XYZ centerPt = (bounding.Max + bounding.Min) / 2;

            ElementFilter elementFilter = new ElementClassFilter(typeof(ViewSection));

            var northVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, -Math.PI / 2).Normalize() * offset;

            var northElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, northVector);

            var northElevationMarker = northElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (northElevationMarker != null)
            {
                // The pivot starts offset along this direction's shift from the center, then steps
                // 0.85 against the north shift and 0.5 against the view direction.
                XYZ northViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(centerPt, northVector, offset);
                northViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(northViewSectionLocationCurveEndPoint0, northVector.Normalize().Negate(), 0.85);
                northViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(northViewSectionLocationCurveEndPoint0, northElevation.ViewDirection.Negate(), 0.5);

                // A vertical line of length 1 through the pivot serves as the rotation axis;
                // Line.CreateBound needs two distinct points, so the axis cannot have zero length.
                var northViewSectionLocationCurve = Line.CreateBound(northViewSectionLocationCurveEndPoint0, XYZUtil.MovePointByVectorAndDistance(northViewSectionLocationCurveEndPoint0, XYZ.BasisZ, 1));

                // North turns 90 degrees about its axis, west 180 and east -90, each converted to
                // radians by Angle2Rads.
                ElementTransformUtils.RotateElement(doc, northElevationMarker.Id, northViewSectionLocationCurve, CommonMath.Angle2Rads(90));

                // Unlike the first variant, no elevation is created: the section already hosted by
                // the rotated copy is used, and the slot stays null if there is none.
                northViewSection = northElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                // The crop is fitted to the room loop using the same pivot the marker was rotated
                // around.
                AdjustCropBoxToMatchRoomCurveLoop(northViewSectionLocationCurveEndPoint0, northViewSection, roomLoop);
            }

            var westVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, Math.PI).Normalize() * -offset;

            var westElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, westVector);

            var westElevationMarker = westElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (westElevationMarker != null)
            {
                XYZ westViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(centerPt, westVector, offset);
                // West and east also step back along the north shift, not along their own shift,
                // so all three pivots share that 0.85 offset direction.
                westViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(westViewSectionLocationCurveEndPoint0, northVector.Normalize().Negate(), 0.85);
                westViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(westViewSectionLocationCurveEndPoint0, northElevation.ViewDirection.Negate(), 0.5);

                var westViewSectionLocationCurve = Line.CreateBound(westViewSectionLocationCurveEndPoint0, XYZUtil.MovePointByVectorAndDistance(westViewSectionLocationCurveEndPoint0, XYZ.BasisZ, 1));

                ElementTransformUtils.RotateElement(doc, westElevationMarker.Id, westViewSectionLocationCurve, CommonMath.Angle2Rads(180));

                westViewSection = westElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                AdjustCropBoxToMatchRoomCurveLoop(westViewSectionLocationCurveEndPoint0, westViewSection, roomLoop);
            }

            var eastVector = XYZUtil.RotateUnitVector2D(northElevation.ViewDirection, Math.PI / 2).Normalize() * offset;

            var eastElevationMarkerCopy = ElementTransformUtils.CopyElement(doc, newElevationMarker.Id, eastVector);

            var eastElevationMarker = eastElevationMarkerCopy.Where(x => doc.GetElement(x) != null).Select(x => doc.GetElement(x)).OfType<ElevationMarker>().FirstOrDefault();

            if (eastElevationMarker != null)
            {
                XYZ eastViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(centerPt, eastVector, offset);
                eastViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(eastViewSectionLocationCurveEndPoint0, northVector.Normalize().Negate(), 0.85);
                eastViewSectionLocationCurveEndPoint0 = XYZUtil.MovePointByVectorAndDistance(eastViewSectionLocationCurveEndPoint0, northElevation.ViewDirection.Negate(), 0.5);

                var eastViewSectionLocationCurve = Line.CreateBound(eastViewSectionLocationCurveEndPoint0, XYZUtil.MovePointByVectorAndDistance(eastViewSectionLocationCurveEndPoint0, XYZ.BasisZ, 1));

                ElementTransformUtils.RotateElement(doc, eastElevationMarker.Id, eastViewSectionLocationCurve, CommonMath.Angle2Rads(-90));

                eastViewSection = eastElevationMarker.GetDependentElements(elementFilter).Select(x => doc.GetElement(x)).OfType<ViewSection>().FirstOrDefault();

                AdjustCropBoxToMatchRoomCurveLoop(eastViewSectionLocationCurveEndPoint0, eastViewSection, roomLoop);
            }

            // The same ordering rule as the first variant applies, with null entries kept in
            // place.
            if (elevationsDirection == ElevationDirection.Clockwise)
            {
                elevations.Add(eastViewSection);
                elevations.Add(westViewSection);
                elevations.Add(northViewSection);
            }
            else
            {
                elevations.Add(northViewSection);
                elevations.Add(westViewSection);
                elevations.Add(eastViewSection);
            }

            // The intermediate marker is deleted only after the three copies have been taken from
            // it.
            doc.Delete(newElevationMarker.Id);

            return elevations;
        }

        /// <summary>
        /// Turns on the annotation crop of a view and sets all four of its offsets to the same
        /// value; views without a crop manager, or that cannot have an annotation crop, are left
        /// unchanged.
        /// </summary>
        public static void AdjustViewAnnotationCrop(View view, double offset)
        {
            var viewCropManager = view.GetCropRegionShapeManager();

            if (viewCropManager == null || !viewCropManager.CanHaveAnnotationCrop)
            {
                return;
            }

            // Set Annotation Crop = ON
            view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).Set(1);

            // Using one value for every side keeps annotations the same distance outside the crop
            // on all four edges.
            viewCropManager.RightAnnotationCropOffset = offset;
            viewCropManager.BottomAnnotationCropOffset = offset;
            viewCropManager.LeftAnnotationCropOffset = offset;
            viewCropManager.TopAnnotationCropOffset = offset;
        }

        /// <summary>
        /// For each view, finds the lowest crop edge parallel to the view's right direction and
        /// tests the room boundary lines against a plane through it. On the first line that meets
        /// the plane, the crop is adjusted in its own committed transaction, and processing moves
        /// to the next view.
        /// </summary>
        private void AdjustCropBoxToMatchRoomBoundaries(ModelElement modelElement, CurveLoop roomLoop, List<View> elevations, List<BoundarySegment> boundarySegments, Transaction t, (double WidthTolerancePerc, double HeightTolerancePerc, double MaxWidthTolerance, double MaxHeightTolerance) viewCropOffset)
        {
            foreach (var elevation in elevations)
            {
                // Views without a crop box, a crop manager or a crop loop are skipped without any
                // change.
                var cropBox = CreateViewsByCategoryCommand.GetViewCropBox(elevation);

                if (cropBox == null)
                {
                    continue;
                }

                var cropRegionShapeManager = elevation.GetCropRegionShapeManager();

                if (cropRegionShapeManager == null)
                {
                    continue;
                }

                // Only the first loop of the crop shape is examined.
                var viewCropManagerLoop = cropRegionShapeManager.GetCropShape().FirstOrDefault();

                if (viewCropManagerLoop == null)
                {
                    continue;
                }

                var viewCropManagerCurve = viewCropManagerLoop.Select(x => x).ToList();
                // Edges parallel to RightDirection are the horizontal edges of the crop as seen in
                // the view.
                var horizontalCurves = viewCropManagerCurve.Where(x => x.Direction().IsParallel(elevation.RightDirection)).ToList();

                // Find the lowest horizontal curve by Z value
                var viewCropManagerLowerHorizontalCurve = horizontalCurves.FirstOrDefault(x => x.GetEndPoint(0).Z.Equals(horizontalCurves.Select(b => b.GetEndPoint(0).Z).Min()));

                // The plane passes through the start of the lowest edge and is spanned by the
                // right and up directions, so it is parallel to the view plane; for horizontal
                // edges at Z = 0 and Z = 10, the edge at 0 is used.
                var viewCropManagerLowerHorizontalPlane = Plane.CreateByThreePoints(viewCropManagerLowerHorizontalCurve.GetEndPoint(0), XYZUtil.MovePointByVectorAndDistance(viewCropManagerLowerHorizontalCurve.GetEndPoint(0), elevation.RightDirection, 1), XYZUtil.MovePointByVectorAndDistance(viewCropManagerLowerHorizontalCurve.GetEndPoint(0), elevation.UpDirection, 1));

                List<Curve> boundarySegmentsCurves = new List<Curve>();

                // Boundary curves of a linked room are moved into the host document's coordinates,
                // so they can be compared with the host view's plane; the list is rebuilt for
                // every view.
                foreach (var boundarySegment in boundarySegments)
                {
                    var curve = boundarySegment.GetCurve();

                    if (modelElement.IsLinkedElement)
                    {
                        curve = CommandHelpers.TransformCurveToCurrentDocumentCoordinates(modelElement.RevitLinkInstance, curve);
                    }

                    boundarySegmentsCurves.Add(curve);
                }

                foreach (var curve in boundarySegmentsCurves)
                {
                    // Arcs are skipped, so only straight segments are tested against the plane.
                    if (curve is Arc)
                    {
                        continue;
                    }

                    if (LineUtil.DoPlaneAndLineIntersect(viewCropManagerLowerHorizontalPlane, curve as Line))
                    {
                        // The transaction must be idle on entry, because it is started here for
                        // each adjusted view and committed before the loop moves on.
                        t.Start("Adjust crop box");
                        AdjustViewCropBoxForRoomBoundaryLine(elevation, modelElement, viewCropManagerLowerHorizontalPlane, cropRegionShapeManager, viewCropManagerLowerHorizontalCurve, viewCropManagerLoop, roomLoop, viewCropOffset);
                        t.Commit();
                        // The break limits the adjustment to the first intersecting boundary line
                        // of each view.
                        break;
                    }
                }
            }
        }
    }
}
