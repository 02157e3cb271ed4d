/*
 * Reshapes the crop regions of room elevation views and turns elevation markers to line up with a
 * room boundary. The room-boundary method draws a new rectangular crop shape from where the room
 * boundary meets the elevation, keeping the current crop height. The two "LeftAndRightOnly"
 * methods only pull in the sides of the existing crop, one by rebuilding the crop shape and one by
 * editing the crop box. Each method switches the crop box on and, except the room-boundary one,
 * regenerates before reading the crop, so the crop it reads matches the crop just enabled.
 */
namespace RalveZo.Glyph.Revit.Commands.Views;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Glyph.Core.State;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;

public partial class CreateViewsByRoomCommand : GlyphExternalCommand
{
    /// <summary>
    /// Works in host-document coordinates and returns early, leaving the crop unchanged, if there
    /// is no room line, no vertical crop edge, not exactly two intersection points, or no valid
    /// loop. Only the topRight and bottomRight parts of viewCropOffset are read.
    /// </summary>
    private static void AdjustViewCropBoxForRoomBoundaryLine(View elevation, ModelElement modelElement,
        Plane viewPlane, ViewCropRegionShapeManager viewCropRegionShapeManager, Curve currentBottomCurve,
        CurveLoop elevationCurveLoop, CurveLoop curveRoomLoop, (double topLeft, double topRight, double bottomLeft, double bottomRight) viewCropOffset)
    {
        elevation.CropBoxActive = true;
        elevation.CropBoxVisible = true;
        var curveListToIntersectElevation = new List<Curve> ();
         
        // Curves of a room from a linked model are moved into this document's coordinates through
        // the link instance so they can meet the elevation's crop curves.
        if (modelElement.IsLinkedElement)
        {
            foreach (var curveRoomLoopCurve in curveRoomLoop)
            {
                curveListToIntersectElevation.Add(
                    CommandHelpers.TransformCurveToCurrentDocumentCoordinates(
                        modelElement.RevitLinkInstance, curveRoomLoopCurve));
            }
        }
        else
        {
            foreach (var curve in curveRoomLoop)
            {
                curveListToIntersectElevation.Add(curve);
            }
        }

        //Adjust bottom cut of elevation to match the room boundary
        if (elevationCurveLoop != null && curveListToIntersectElevation != null)
        {
            // The first straight room curve gives the height of the room boundary, and the first
            // vertical crop curve gives the crop's bottom and height.
            if (curveListToIntersectElevation.FirstOrDefault(x => x is Line) is not Line roomLine)
                return;

            if (elevationCurveLoop.FirstOrDefault(x => x.Direction().IsParallel(XYZ.BasisZ)) is not Line elevationLine)
                return;

            // The bottom crop curve is moved up or down to the room boundary's height so both lie
            // at the same Z. For example, a room line at Z 3.0 and a bottom curve at Z 0.0 give a
            // shift of 3.0.
            var heightBetweenCurves = roomLine.GetEndPoint(0).Z - currentBottomCurve.GetEndPoint(0).Z;

            var adjustedCurve = currentBottomCurve as Line;

            if (!heightBetweenCurves.Equals(0))
            {
                adjustedCurve = Line.CreateBound(
                    currentBottomCurve.GetEndPoint(0).MovePointByVectorAndDistance(XYZ.BasisZ, heightBetweenCurves),
                    currentBottomCurve.GetEndPoint(1).MovePointByVectorAndDistance(XYZ.BasisZ, heightBetweenCurves));
            }
             
            //we need two points of intersection to establish the lines that need to be adjusted
            var intersectionPoints = new List<XYZ>();
            // Keeps the first intersection point found with each room curve and stops once two are
            // found, which are used as the left and right edges of the crop.
            foreach (var roomLoopCurve in curveListToIntersectElevation)
            {
                if (intersectionPoints.Count() == 2)
                    break;

                var result = adjustedCurve.Intersect(roomLoopCurve, out var res);
                if (result == SetComparisonResult.Overlap && res.Size != 0)
                {
                    IntersectionResult item = res[0];
                    XYZ itemXyzPoint = item.XYZPoint;
                    intersectionPoints.Add(itemXyzPoint);
                }
            }

           // If the moved bottom curve does not give exactly two points, the points are taken
           // again from where the room lines cross the view plane.
           if (intersectionPoints.Count() != 2)
            {
                intersectionPoints = new List<XYZ>(); 
                foreach (var roomLoopCurve in curveListToIntersectElevation)
                {
                    if (intersectionPoints.Count() == 2)
                        break;

                    if (viewPlane.DoPlaneAndLineIntersect(roomLoopCurve as Line))
                    {
                         
                        var intersectionPoint = viewPlane.PlaneAndLineIntersection(roomLoopCurve as Line, out double param);
                        intersectionPoints.Add(intersectionPoint);
                    }
                }
            }

            if (intersectionPoints.Count() != 2)
                return;

            XYZ leftMostIntersectionPoint = null;
            XYZ rightMostIntersectionPoint= null;

            // Sorts the two points into left and right as seen from the view. A direction counts
            // as negative when its value, rounded to one decimal, prints with a minus sign. For a
            // view whose right direction runs along Y and whose ViewDirection is (-1,0,0), the
            // point with the smaller Y becomes the left point.
            if (elevation.RightDirection.IsParallel(XYZ.BasisY))
            {
                if (Math.Round(elevation.ViewDirection.X, 1).ToString().Contains('-'))
                {
                    leftMostIntersectionPoint =
                        intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Min()));
                    rightMostIntersectionPoint =
                        intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Max()));
                }
                else
                {
                    leftMostIntersectionPoint =
                        intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Max()));
                    rightMostIntersectionPoint =
                        intersectionPoints.FirstOrDefault(x => x.Y.Equals(intersectionPoints.Select(p => p.Y).Min()));
                }
            }
           else if (Math.Round(elevation.ViewDirection.Y, 1).ToString().Contains('-'))
            {
                leftMostIntersectionPoint =
                    intersectionPoints.FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Max()));
                rightMostIntersectionPoint =
                    intersectionPoints.FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Min()));
            }
           else
            {
                leftMostIntersectionPoint =
                    intersectionPoints.FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Min()));
                rightMostIntersectionPoint =
                    intersectionPoints.FirstOrDefault(x => x.X.Equals(intersectionPoints.Select(p => p.X).Max()));
            }

            if (leftMostIntersectionPoint == null || rightMostIntersectionPoint == null)
                return;
              
            // The new rectangle starts at the lower end of the vertical crop edge and uses that
            // edge's length as its height, so the crop height stays the same.
            var lowestZValue = elevationLine.GetEndPoint(0).Z > elevationLine.GetEndPoint(1).Z? 
                elevationLine.GetEndPoint(1).Z : elevationLine.GetEndPoint(0).Z;
             
            var lowerLeftPoint = new XYZ(leftMostIntersectionPoint.X, leftMostIntersectionPoint.Y, lowestZValue);
            var lowerRightPoint = new XYZ(rightMostIntersectionPoint.X, rightMostIntersectionPoint.Y, lowestZValue);

            var upperLeftPoint = new XYZ (lowerLeftPoint.X, lowerLeftPoint.Y,
                lowerLeftPoint.MovePointByVectorAndDistance( XYZ.BasisZ,elevationLine.Length).Z);
            var upperRightPoint = new XYZ(lowerRightPoint.X, lowerRightPoint.Y,
                lowerRightPoint.MovePointByVectorAndDistance(XYZ.BasisZ,elevationLine.Length).Z); 


            // Left corners move along RightDirection by topRight, and right corners move against
            // it by bottomRight. With positive values the two sides move toward each other, for
            // example 0.5 and 0.5 narrow a 10-unit width to 9.
            if (viewCropOffset.topLeft != 0 || viewCropOffset.topRight != 0 ||
                viewCropOffset.bottomLeft != 0 || viewCropOffset.bottomRight != 0)
            {
                var horizontalVOffsetValue = viewCropOffset.topRight;
                var horizontalOffsetValue = viewCropOffset.bottomRight;

                lowerLeftPoint =
                    lowerLeftPoint.MovePointByVectorAndDistance (elevation.RightDirection.Normalize(), horizontalVOffsetValue);
                upperLeftPoint =
                    upperLeftPoint.MovePointByVectorAndDistance (elevation.RightDirection.Normalize(), horizontalVOffsetValue);

                upperRightPoint =
                    upperRightPoint.MovePointByVectorAndDistance (elevation.RightDirection.Negate().Normalize(), horizontalOffsetValue);
                lowerRightPoint =
                    lowerRightPoint.MovePointByVectorAndDistance (elevation.RightDirection.Negate().Normalize(), horizontalOffsetValue);
            }

            // The four lines join end to start (lower right, lower left, upper left, upper right,
            // then back to lower right), which CurveLoop.Create needs to build one closed
            // rectangle.
            var newLeftSideLine = Line.CreateBound (lowerRightPoint, lowerLeftPoint);
            var newTopLine = Line.CreateBound (lowerLeftPoint, upperLeftPoint);
            var newRightLine = Line.CreateBound (upperLeftPoint, upperRightPoint);
            var newBottomLine = Line.CreateBound (upperRightPoint, lowerRightPoint);

            var lines = new List<Curve> { newLeftSideLine, newTopLine, newRightLine, newBottomLine };
            var newCropShapeLoops = CurveLoop.Create(lines);

            if (newCropShapeLoops == null)
                return;

            viewCropRegionShapeManager.SetCropShape(newCropShapeLoops);
        }
    }

    /// <summary>
    /// Turns the marker about a vertical axis through the given point by the angle from
    /// FindAngleToRotate on the room loop, rounded to 8 decimals.
    /// </summary>
    private void RotateElevationMarket(Document doc, ElevationMarker elevationMarker, XYZ elevationMakerMarkerPoint,
        CurveLoop roomLoop)
    { 
        var rotationAxis = Line.CreateBound(elevationMakerMarkerPoint, elevationMakerMarkerPoint + XYZ.BasisZ);

        var angleToRotate = Math.Round(roomLoop.FindAngleToRotate(), 8);
        // An angle between 3 and 3.3 radians is applied as two equal half turns, one here and one
        // below. Any other angle is applied in one turn, so the total turn always equals the
        // rounded angle.
        if (angleToRotate > 3 && angleToRotate < 3.3)
        {
            angleToRotate = angleToRotate / 2;
            ElementTransformUtils.RotateElement(doc, elevationMarker.Id, rotationAxis, angleToRotate);
        }
        ElementTransformUtils.RotateElement(doc, elevationMarker.Id, rotationAxis, angleToRotate);
    }


    /// <summary>
    /// Rebuilds the current crop shape as a rectangle from the ends of its bottom curve and the
    /// height of its top curve, then pulls the sides in by viewCropOffset. A missing loop or bottom
    /// curve returns the view unchanged.
    /// </summary>
    public ViewSection AdjustElevationCropBoundaryLeftAndRightOnly(ViewSection elevation, Room r,
        double viewCropOffset = 0)
    {
        elevation.CropBoxActive = true;
        elevation.CropBoxVisible = true;
        r.Document.Regenerate();

        var viewCropRegionManager = elevation.GetCropRegionShapeManager();
        var curveLoop = viewCropRegionManager.GetCropShape().First();
        if (curveLoop == null)
            return elevation;

        // Sorting by start Z, then end Z, puts the bottom horizontal edge first, ahead of a side
        // that starts at the bottom and rises. It also puts the top edge last, after a side that
        // starts at the top and falls.
        var orderedCurves = curveLoop.OrderBy(c => c.GetEndPoint(0).Z).ThenBy(c => c.GetEndPoint(1).Z).ToList();

        var currentBottomCurve = orderedCurves.FirstOrDefault();
        if (currentBottomCurve == null)
            return elevation;

        var xyz1LowerLeft = currentBottomCurve.GetEndPoint(0);
        var xyz2LowerRight = currentBottomCurve.GetEndPoint(1);

        // The bottom Z stays the same, and the upper corners take the Z of the top curve's start
        // point.
        var newLowerZValue = xyz1LowerLeft.Z;

        var topCurve = orderedCurves.LastOrDefault();
        var rightZValue = topCurve.GetEndPoint(0).Z;

        var newPoint1LowerLeft = new XYZ(xyz1LowerLeft.X, xyz1LowerLeft.Y, newLowerZValue);
        var newPoint2LowerRight = new XYZ(xyz2LowerRight.X, xyz2LowerRight.Y, newLowerZValue);

        var newPoint3UpperRight = new XYZ(newPoint2LowerRight.X, newPoint2LowerRight.Y, rightZValue);
        var newPoint4UpperLeft = new XYZ(newPoint1LowerLeft.X, newPoint1LowerLeft.Y, rightZValue);

        // Points 1 and 4 move along RightDirection, and points 2 and 3 move against it. With
        // RightDirection (1,0,0) and an offset of 1, a bottom edge from X 0 to X 10 becomes X 1 to
        // X 9.
        if (viewCropOffset != 0)
        {
            newPoint1LowerLeft -= elevation.RightDirection.Negate() * viewCropOffset;
            newPoint2LowerRight -= elevation.RightDirection * viewCropOffset;
            newPoint3UpperRight += elevation.RightDirection.Negate() * viewCropOffset;
            newPoint4UpperLeft += elevation.RightDirection * viewCropOffset;
        }

        //create new lines
        var newLeftSideLine = Line.CreateBound(newPoint1LowerLeft, newPoint2LowerRight);
        var newTopLine = Line.CreateBound(newPoint2LowerRight, newPoint3UpperRight);
        var newRightLine = Line.CreateBound(newPoint3UpperRight, newPoint4UpperLeft);
        var newBottomLine = Line.CreateBound(newPoint4UpperLeft, newPoint1LowerLeft);

        //create curveloop
        var lines = new List<Curve> { newLeftSideLine, newTopLine, newRightLine, newBottomLine };
        var newCropShapeLoops = CurveLoop.Create(lines);

        if (newCropShapeLoops == null)
            return elevation;

        viewCropRegionManager.SetCropShape(newCropShapeLoops);
        return elevation;
    }


    /// <summary>
    /// Changes only the X extent of the crop box, in the crop box's own coordinates: Min is moved
    /// by bottomRight and Max by topRight. Y, Z and the transform stay as they are. topLeft and
    /// bottomLeft are not read.
    /// </summary>
    public ViewSection AdjustElevationCropBoxLeftAndRightOnly(ViewSection elevation, ModelElement modelElement,
        (double topLeft, double topRight, double bottomLeft, double bottomRight) viewCropOffset)
    {
        elevation.CropBoxActive = true;
        elevation.CropBoxVisible = true;

        RevitState.Document.Regenerate();

        var viewCropRegionManager = elevation.GetCropRegionShapeManager();
        var curveLoop = viewCropRegionManager.GetCropShape().First();
        var currentCropBox = elevation.CropBox;
         
        if (curveLoop == null)
            return elevation;

        var orderedCurves = curveLoop.OrderBy(c => c.GetEndPoint(0).Z).ThenBy(c => c.GetEndPoint(1).Z).ToList();

        var currentBottomCurve = orderedCurves.FirstOrDefault();
        if (currentBottomCurve == null) 
            return elevation; 

        var xyz1LowerLeft = currentCropBox.Min;
        // Each value is negated and then applied along the outward direction (negative X for Min,
        // positive X for Max), so a positive offset moves that side inward.
        var horizontalVOffsetValue = -viewCropOffset.bottomRight; //leftside
        var horizontalOffsetValue = -viewCropOffset.topRight; //rightside
        var newPoint1LowerLeft =
            xyz1LowerLeft.MovePointByVectorAndDistance(XYZ.BasisX.Negate(), horizontalVOffsetValue);
        var newPoint3UpperRight =
            currentCropBox.Max.MovePointByVectorAndDistance(XYZ.BasisX, horizontalOffsetValue);
             

        // Copying the current transform keeps the new Min and Max in the same crop-box coordinate
        // system as the old ones.
        var newCropBox = new BoundingBoxXYZ
        {
            Transform = currentCropBox.Transform,
            Min = newPoint1LowerLeft,
            Max = newPoint3UpperRight
        };
         
        elevation.CropBox = newCropBox;
        return elevation;
    }
}
