/*
 * Wraps a Revit element in a view-framing record: a base line in plan, a direction and facing in
 * plan, bottom and top copies of the base line, and a level, all worked out once in the
 * constructor. Elements without a location line get one from their location point, facing and
 * bounding box, or from the largest face of their bounding box. The static helpers turn such a
 * record, or a plain or linked element's bounding box, into a closed four-line CurveLoop grown by
 * up, right, down and left offsets for plan or elevation crops. When the element has no level, the
 * nearest level by elevation is looked up in the document.
 */
#region Namespaces

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using ThirdParty.Revit;

#endregion

namespace RalveZo.Glyph.Revit.Commands.Views.Helpers
{
    /// <summary>
    /// Every public field is filled by the constructor. Each is a plain field, so callers can
    /// overwrite it later.
    /// </summary>
    public class ElementRefined {
        #region Private Fields

        /// <summary>
        /// Document used for level lookups and for the short-curve tolerance while the base curve
        /// is built.
        /// </summary>
        private Document doc;

        #endregion

        #region Public Properties
        public string Name;

        public Element Element;
        public XYZ LineMidpoint;

        /// <summary>
        /// Horizontal facing vector. It may be replaced while BaseCurve is built, as the
        /// constructor notes.
        /// </summary>
        public XYZ ElOrient;
        public XYZ ElementDirection;
        public Curve BaseCurve;

        /// <summary>
        /// BaseCurve moved up by the wall base offset. It feeds LineMidpoint and the elevation
        /// crop.
        /// </summary>
        public Curve BottomProfileCurve;

        /// <summary>
        /// BottomProfileCurve moved up by the element height. For example, a base at Z 0 with
        /// offset 1 and height 10 gives a bottom at Z 1 and a top at Z 11.
        /// </summary>
        public Curve TopProfileCurve;

        public ElementId LevelId;
        public Level Level;

        #endregion

        #region Private Properties

        /// <summary>
        /// Only walls get a non-zero value (WALL_BASE_OFFSET). Every other element gets 0.
        /// </summary>
        private double baseOffset;

        #endregion
        public ElementRefined(Document _doc, Element el) {
            doc = _doc;
            Name = el.Name;
            Element = el;
            LevelId = el.LevelId;
            // An element with no level of its own gets the closest level found in the document.
            if (LevelId == ElementId.InvalidElementId)
                LevelId = FindClosestLevel(el).Id;
            baseOffset = GetElementBaseOffset(el);
            // This must run before GetOrCreateBaseLocationCurve. On the bounding-box path,
            // FindDirectionOfElement overwrites ElOrient with the largest face's normal, and that
            // later value is the one that stays.
            ElOrient = GetElementOrientation(el);
            BaseCurve = GetOrCreateBaseLocationCurve(el);
            ElementDirection = BaseCurve.Direction();

            BottomProfileCurve = BaseCurve.CreateTransformed(Transform.CreateTranslation(baseOffset * XYZ.BasisZ));
            TopProfileCurve = BottomProfileCurve.CreateTransformed(Transform.CreateTranslation(GetElementHeight(el) * XYZ.BasisZ));

            // Only the bottom curve's endpoints are averaged, so for a curved base the point is
            // the chord midpoint, not a point on the arc.
            LineMidpoint = JtUtil.Midpoint(BottomProfileCurve.GetEndPoint(0), BottomProfileCurve.GetEndPoint(1));
        }

        /// <summary>
        /// Walls use their Orientation, negated when the wall is not flipped. Family instances use
        /// FacingOrientation. Other line-based elements use their line direction turned a quarter
        /// turn counter-clockwise in plan. Anything else gets +Y.
        /// </summary>
        public XYZ GetElementOrientation(Element el) {
            XYZ orient = null;
            switch (el) {
                case Wall wall:
                    orient = wall.Orientation;
                    if (!wall.Flipped) { orient = orient.Negate(); }
                    break;
                case FamilyInstance f: orient = f.FacingOrientation; break;
            }

            if (orient == null && el.Location is LocationCurve locationCurve) {
                XYZ normDirNorm = locationCurve.Curve.Direction();
                // This is about a quarter turn, so (x, y) maps to about (-y, x). For example,
                // direction (1,0,0) gives about (0,1,0). The cosine is not exactly zero, so a tiny
                // residue remains.
                var angle = 1.57079632679;
                var cos = Math.Cos(angle);
                var sin = Math.Sin(angle);
                orient = new XYZ(cos * normDirNorm.X - sin * normDirNorm.Y, sin * normDirNorm.X + cos * normDirNorm.Y, 0);
            } else if (orient == null) {
                orient = XYZ.BasisY;
            }

            // Z is dropped to keep the vector in plan. It is not renormalized, so a tilted input
            // leaves a vector shorter than one.
            orient = new XYZ(orient.X, orient.Y, 0);

            return orient;
        }

        /// <summary>
        /// Builds a plan crop rectangle at the element's bounding-box bottom elevation. Positive
        /// offsets push the edges outward and negative ones pull them in. Any exception is
        /// swallowed, so the caller may get an empty or partly built loop.
        /// </summary>
        public static CurveLoop MakePlanCrop
            (Element element, (double up, double right, double down, double left) planOffsetTb) {
            var cropPlanCurveLoop = new CurveLoop();

            try {
                var bb = element.get_BoundingBox(null);
                var bBoxMin = bb.Min;
                // These three moves produce the other bottom corners: (minX, maxY), (maxX, maxY)
                // taken from Max dropped to minZ, and (maxX, minY).
                var point2 = XYZUtil.MovePointByVectorAndDistance(bBoxMin, XYZ.BasisY, bb.Max.Y - bb.Min.Y);
                var point3 = XYZUtil.MovePointByVectorAndDistance(bb.Max, XYZ.BasisZ.Negate(), bb.Max.Z - bb.Min.Z);
                var point4 = XYZUtil.MovePointByVectorAndDistance(bBoxMin, XYZ.BasisX, bb.Max.X - bb.Min.X);

                // The corners are moved only when at least one offset is non-zero. For example, a
                // box from (0,0,0) to (10,5,3) with up 1, right 2, down 1, left 2 gives corners
                // (-2,-1,0), (-2,6,0), (12,6,0) and (12,-1,0).
                if (planOffsetTb is { up: not 0 } or { right: not 0 } or { down: not 0 } or { left: not 0 }) {
                    var (up, right, down, left) = planOffsetTb;

                    //Bottom Left Point
                    bBoxMin = XYZUtil.MovePointByVectorAndDistance(bBoxMin, new XYZ(-1, 0, 0), left);
                    bBoxMin = XYZUtil.MovePointByVectorAndDistance(bBoxMin, new XYZ(0, -1, 0), down);
                    //Top Left Point
                    point2 = XYZUtil.MovePointByVectorAndDistance(point2, new XYZ(-1, 0, 0), left);
                    point2 = XYZUtil.MovePointByVectorAndDistance(point2, new XYZ(0, 1, 0), up);
                    //Top Right Point
                    point3 = XYZUtil.MovePointByVectorAndDistance(point3, new XYZ(1, 0, 0), right);
                    point3 = XYZUtil.MovePointByVectorAndDistance(point3, new XYZ(0, 1, 0), up);
                    //Bottom Right Point
                    point4 = XYZUtil.MovePointByVectorAndDistance(point4, new XYZ(1, 0, 0), right);
                    point4 = XYZUtil.MovePointByVectorAndDistance(point4, new XYZ(0, -1, 0), down);
                }

                // The first corner is repeated so that the four segments close the loop in order:
                // bottom-left, top-left, top-right, bottom-right.
                IList<XYZ> linesList = new List<XYZ> {
                    bBoxMin,
                    point2,
                    point3,
                    point4,
                    bBoxMin
                };

                // Create lines connecting those points
                for (int q = 0; q < linesList.Count() - 1; q++) {
                    // Line.CreateBound throws on a segment shorter than Revit's tolerance, such as
                    // a box with no X or Y extent. The catch below then stops the loop part way.
                    Line lne = Line.CreateBound(linesList[q], linesList[q + 1]);
                    cropPlanCurveLoop.Append(lne);
                }
            } catch (Exception) {
                // ignored
            }

            return cropPlanCurveLoop;
        }

        /// <summary>
        /// Same rectangle as MakePlanCrop, but built from a ModelElement that may live in a linked
        /// model. Exceptions are swallowed in the same way.
        /// </summary>
        public static CurveLoop MakeRoomPlanCrop
            (ModelElement modelElement, (double up, double right, double down, double left) planOffsetTb) {
            var cropPlanCurveLoop = new CurveLoop();

            try {
                var bb = modelElement.Element.get_BoundingBox(null);
                var bbMin = bb.Min;
                var point2 = XYZUtil.MovePointByVectorAndDistance(bbMin, XYZ.BasisY, bb.Max.Y - bb.Min.Y);
                var point3 = XYZUtil.MovePointByVectorAndDistance(bb.Max, XYZ.BasisZ.Negate(), bb.Max.Z - bb.Min.Z);
                var point4 = XYZUtil.MovePointByVectorAndDistance(bbMin, XYZ.BasisX, bb.Max.X - bb.Min.X);

                // The offsets are applied before the link transform, so they run along the link
                // model's axes, not the host's.
                if (planOffsetTb is { up: not 0 } or { right: not 0 } or { down: not 0 } or { left: not 0 }) {
                    var (up, right, down, left) = planOffsetTb;

                    //Bottom Left Point
                    bbMin = XYZUtil.MovePointByVectorAndDistance(bbMin, new XYZ(-1, 0, 0), left);
                    bbMin = XYZUtil.MovePointByVectorAndDistance(bbMin, new XYZ(0, -1, 0), down);
                    //Top Left Point
                    point2 = XYZUtil.MovePointByVectorAndDistance(point2, new XYZ(-1, 0, 0), left);
                    point2 = XYZUtil.MovePointByVectorAndDistance(point2, new XYZ(0, 1, 0), up);
                    //Top Right Point
                    point3 = XYZUtil.MovePointByVectorAndDistance(point3, new XYZ(1, 0, 0), right);
                    point3 = XYZUtil.MovePointByVectorAndDistance(point3, new XYZ(0, 1, 0), up);
                    //Bottom Right Point
                    point4 = XYZUtil.MovePointByVectorAndDistance(point4, new XYZ(1, 0, 0), right);
                    point4 = XYZUtil.MovePointByVectorAndDistance(point4, new XYZ(0, -1, 0), down);
                }

                // For a linked element, each corner is mapped into the host document's
                // coordinates. The helper is called with a key made of the link document's title,
                // "@", and the link instance id.
                if (modelElement.IsLinkedElement) {
                    bbMin = CommandHelpers.TransformPointToCurrentDocumentCoordinates(bbMin, RevitState.Document,
                        $"{modelElement.RevitLinkInstance.GetLinkDocument().Title}@{modelElement.RevitLinkInstance.Id}");

                    point2 = CommandHelpers.TransformPointToCurrentDocumentCoordinates(point2, RevitState.Document,
                        $"{modelElement.RevitLinkInstance.GetLinkDocument().Title}@{modelElement.RevitLinkInstance.Id}");

                    point3 = CommandHelpers.TransformPointToCurrentDocumentCoordinates(point3, RevitState.Document,
                        $"{modelElement.RevitLinkInstance.GetLinkDocument().Title}@{modelElement.RevitLinkInstance.Id}");

                    point4 = CommandHelpers.TransformPointToCurrentDocumentCoordinates(point4, RevitState.Document,
                        $"{modelElement.RevitLinkInstance.GetLinkDocument().Title}@{modelElement.RevitLinkInstance.Id}");
                }

                IList<XYZ> linesList = new List<XYZ> {
                    bbMin,
                    point2,
                    point3,
                    point4,
                    bbMin
                };

                // Create lines connecting those points
                for (int q = 0; q < linesList.Count() - 1; q++) {
                    Line lne = Line.CreateBound(linesList[q], linesList[q + 1]);
                    cropPlanCurveLoop.Append(lne);
                }
            } catch (Exception) {
                // ignored
            }

            return cropPlanCurveLoop;
        }

        /// <summary>
        /// Builds an elevation crop in the element's vertical plane. Left and right run along
        /// ElementDirection and up and down along Z. Unlike the plan helpers, exceptions reach the
        /// caller.
        /// </summary>
        public static CurveLoop MakeElementRefinedElevationCrop(ElementRefined elementRefined, (double up, double right, double down, double left) elevOffsetTb) {
            var (up, right, down, left) = elevOffsetTb;
            // For example, a bottom curve from (0,0,0) to (10,0,0) with its top at Z 10 and all
            // offsets 1 gives the corners (-1,0,-1), (-1,0,11), (11,0,11) and (11,0,-1).
            var bottomLeft = elementRefined.BottomProfileCurve.GetEndPoint(0) - elementRefined.ElementDirection * left - XYZ.BasisZ * down;
            var topLeft = elementRefined.TopProfileCurve.GetEndPoint(0) - elementRefined.ElementDirection * left + XYZ.BasisZ * up;
            var topRight = elementRefined.TopProfileCurve.GetEndPoint(1) + elementRefined.ElementDirection * right + XYZ.BasisZ * up;
            var bottomRight = elementRefined.BottomProfileCurve.GetEndPoint(1) + elementRefined.ElementDirection * right - XYZ.BasisZ * down;

            IList<XYZ> linesList = new List<XYZ> {
                bottomLeft,
                topLeft,
                topRight,
                bottomRight,
                bottomLeft
            };

            var cropClevCurveLoop = new CurveLoop();

            // Create lines connecting those points
            for (int q = 0; q < linesList.Count() - 1; q++) {
                Line lne = Line.CreateBound(linesList[q], linesList[q + 1]);
                cropClevCurveLoop.Append(lne);
            }

            return cropClevCurveLoop;
        }

        #region Private Methods

        /// <summary>
        /// Returns the wall base offset in internal units. It returns 0 for every element that is
        /// not a Wall.
        /// </summary>
        public double GetElementBaseOffset(Element element) {
            double offset = 0.0;

            if (element is Wall wall) {
                offset = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();
            }

            return offset;
        }

        /// <summary>
        /// Chooses the height source by category. A wall uses its unconnected height. A floor uses
        /// its thickness when that parameter exists. Everything else uses the bounding box's Z
        /// extent.
        /// </summary>
        public double GetElementHeight(Element element) {
            double elementHeight = 0.0;

            switch ((BuiltInCategory)element.Category.Id.GetElementIdInteger()) {
                // If the Walls category is matched by an element that is not a Wall, the guard
                // fails and control reaches the default bounding-box case.
                case BuiltInCategory.OST_Walls when element is Wall:
                    elementHeight = element.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
                    break;
                case BuiltInCategory.OST_Floors:
                    if (element.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) != null) {
                        elementHeight = element.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble();
                    } else {
                        var bb = element.get_BoundingBox(null);
                        elementHeight = bb.GetZHeight();
                    }
                    break;
                default:
                    var boundingBox = element.get_BoundingBox(null);
                    elementHeight = boundingBox.GetZHeight();
                    break;
            }

            return elementHeight;
        }


        /// <summary>
        /// The checks run in order: an existing location curve, then a family instance placed by a
        /// point or with no location, then any other element via its bounding box. A non-family
        /// element with a location point takes the bounding-box path.
        /// </summary>
        private Curve GetOrCreateBaseLocationCurve(Element element) {
            Curve locationCurve = null;
            Location location = element.Location;
            var bBox = element.get_BoundingBox(null);

            if (location is LocationCurve curve) {
                locationCurve = curve.Curve;
            } else if (location is LocationPoint && element is FamilyInstance famInst) {
                XYZ normDirNorm = famInst.FacingOrientation.Normalize();
                locationCurve = CreateLocationCurveFromPoint(element, normDirNorm, bBox);
            } else if (location == null && element is FamilyInstance fInst) {
                XYZ normDirNorm = fInst.FacingOrientation.Normalize();
                locationCurve = CreateLocationCurveFromPoint(element, normDirNorm, bBox);
            } else if (element is not null) {
                locationCurve = CreateBaseCurveFromBoundingBox(bBox);
            }

            return locationCurve;
        }

        /// <summary>
        /// Makes a horizontal line through the bounding box's centre at its bottom Z. Its direction
        /// and length come from the box's largest face.
        /// </summary>
        private Curve CreateBaseCurveFromBoundingBox(BoundingBoxXYZ boundingBox) {
            // Get Some Points
            var bBoxLine = Line.CreateBound(boundingBox.Min, boundingBox.Max);
            // The midpoint of the Min–Max diagonal is the box centre. The next line drops it to
            // the box's bottom.
            var centroid = bBoxLine.Midpoint();
            var point = XYZUtil.MovePointByVectorAndDistance(centroid, XYZ.BasisZ.Negate(), centroid.Z - boundingBox.Min.Z);
            var eDir = FindDirectionOfElement(boundingBox, out var width);
            var p1 = XYZUtil.MovePointByVectorAndDistance(point, eDir.Negate(), width / 2);
            var p2 = XYZUtil.MovePointByVectorAndDistance(point, eDir, width / 2);
            var baseCurve = Line.CreateBound(p1, p2);
            return baseCurve;
        }

        /// <summary>
        /// Falls back to +X with the box's X extent when the box gives no solid or the solid has no
        /// faces. Otherwise it picks the face with the largest area and takes the width from that
        /// face's V span.
        /// </summary>
        private XYZ FindDirectionOfElement(BoundingBoxXYZ boundingBox, out double width) {
            // convert the bounding box to a solid
            var transformBoundBoxSolid = boundingBox.ToSolid();

            //exit if empty
            if (transformBoundBoxSolid == null) {
                width = boundingBox.Max.X - boundingBox.Min.X;

                return XYZ.BasisX;
            } else {
                var boundSolidFaces = transformBoundBoxSolid.Faces;
                //check to see if empty
                if (boundSolidFaces.Size.Equals(0)) {
                    width = boundingBox.Max.X - boundingBox.Min.X;

                    return XYZ.BasisX;

                } else {
                    var listOfFaces = new List<(double Item1, Face Item2)>();

                    foreach (Face f in boundSolidFaces) {
                        listOfFaces.Add((f.Area, f));
                    }

                    // On an area tie, the first face enumerated wins.
                    var face = listOfFaces.FirstOrDefault(x => x.Item1.Equals(listOfFaces.Select(a => a.Item1).Max())).Item2;

                    var bboxFaceUV = face.GetBoundingBox();

                    width = bboxFaceUV.Max.V - bboxFaceUV.Min.V;

                    //set orient
                    ElOrient = face.FaceNormal();

                    return face.FaceNormal().RotateUnitVector2D(-System.Math.PI / 2);
                }
            }
        }

        /// <summary>
        /// Builds a plan line through the bounding-box centre, perpendicular to the given facing
        /// vector. Z is taken from the location point, or from the box bottom when there is no
        /// location point.
        /// </summary>
        private Curve CreateLocationCurveFromPoint(Element element, XYZ vector, BoundingBoxXYZ bBox) {
            var bBoxCenter = bBox.GetBoundingBoxCenter();
            LocationPoint p = element.Location as LocationPoint;
            XYZ locPt = null;
            XYZ startPointLine = null;
            XYZ endPointLine = null;

            //exit if null
            if (p == null) {
                locPt = new XYZ(bBoxCenter.X, bBoxCenter.Y, bBox.Min.Z);
            } else {
                locPt = new XYZ(bBoxCenter.X, bBoxCenter.Y, p.Point.Z);
            }

            var angle = 1.57079632679;
            var cos = Math.Cos(angle);
            var sin = Math.Sin(angle);
            // This is the same quarter turn as in GetElementOrientation. For example, facing
            // (0,1,0) gives tempDir of about (-1,0,0), which then takes the X-parallel branch.
            var tempDir = new XYZ(cos * vector.X - sin * vector.Y, sin * vector.X + cos * vector.Y, 0);

            // A direction that follows an axis spans the box's width (along X) or GetHeight (along
            // Y), half on each side of the centre.
            if (tempDir.IsParallel(XYZ.BasisX)) {
                startPointLine =
                    locPt + (bBox.GetWidth() / 2) * (tempDir);
                endPointLine =
                    locPt + (bBox.GetWidth() / 2) * (tempDir).Negate();
            } else if (tempDir.IsParallel(XYZ.BasisY)) {
                startPointLine =
                    locPt + (bBox.GetHeight() / 2) * (tempDir);
                endPointLine =
                    locPt + (bBox.GetHeight() / 2) * (tempDir).Negate();
            } else {
                // For a skewed direction, the four bottom edges of the box are intersected with an
                // unbound line through the centre.
                var lines = new List<Line>() {
                    Line.CreateBound(bBox.Min, new XYZ(bBox.Min.X, bBox.Max.Y, bBox.Min.Z)),
                    Line.CreateBound(new XYZ(bBox.Min.X, bBox.Max.Y, bBox.Min.Z), new XYZ(bBox.Max.X, bBox.Max.Y, bBox.Min.Z)),
                    Line.CreateBound(new XYZ(bBox.Max.X, bBox.Max.Y, bBox.Min.Z), new XYZ(bBox.Max.X, bBox.Min.Y, bBox.Min.Z)),
                    Line.CreateBound(new XYZ(bBox.Max.X, bBox.Min.Y, bBox.Min.Z), bBox.Min),
                };
                var lPt = new XYZ(bBoxCenter.X, bBoxCenter.Y, bBox.Min.Z);
                List<XYZ> pIntersections = new List<XYZ>();
                List<(double X, double Y)> pIntersectionsCoords = new List<(double X, double Y)>();
                var oppoLine = Line.CreateUnbound(lPt, tempDir);

                // for each line in the set - test intersection    
                foreach (Line line in lines) {
                    IntersectionResultArray results = new IntersectionResultArray();
                    var result = line.Intersect(oppoLine, out results);

                    if (result == SetComparisonResult.Overlap) {
                        var resultPt = results.get_Item(0).XYZPoint;

                        // Hits are compared by X and Y rounded to three decimals. A line through a
                        // box corner meets two edges at the same point, and this keeps that point
                        // once.
                        if (!pIntersectionsCoords.Contains((Math.Round(resultPt.X, 3), Math.Round(resultPt.Y, 3)))) {
                            pIntersections.Add(resultPt);
                            pIntersectionsCoords.Add((Math.Round(resultPt.X, 3), Math.Round(resultPt.Y, 3)));
                        }
                    }
                }

                // The endpoints are set only when exactly two distinct hits are found. They are
                // placed at the chosen Z.
                if (pIntersections.Count == 2) {
                    startPointLine = new XYZ(pIntersections.FirstOrDefault().X, pIntersections.FirstOrDefault().Y, locPt.Z);
                    endPointLine = new XYZ(pIntersections.LastOrDefault().X, pIntersections.LastOrDefault().Y, locPt.Z);
                }
            }

            Line curve = null;

            // Error control code: in case the calculated location line is of 0 length
            if (startPointLine.DistanceTo(endPointLine) > doc.Application.ShortCurveTolerance) {
                curve = Line.CreateBound(startPointLine, endPointLine);
            } else {
                startPointLine = bBox.Min;
                endPointLine = new XYZ(bBox.Max.X, bBox.Max.Y, bBox.Min.Z);
                curve = Line.CreateBound(startPointLine, endPointLine);
            }

            return curve;
        }

        /// <summary>
        /// Picks the level whose ProjectElevation is nearest the location Z: the curve midpoint for
        /// line-based elements, the point itself for point-based ones. OrderBy is stable, so on
        /// ties the earlier level in collector order wins.
        /// </summary>
        private Level FindClosestLevel(Element element) {
            Level closestLevel = null;

            #region Find closest level
            Location location = element.Location;
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            IList<Level> levList = fec.OfCategory(BuiltInCategory.OST_Levels).WhereElementIsNotElementType().OfType<Level>().ToList();

            switch (location) {
                case LocationCurve locationCurve: {
                    var point = locationCurve.Curve.Midpoint();
                    closestLevel = levList.OrderBy(item => Math.Abs(point.Z - item.ProjectElevation)).First();
                    break;
                }
                case LocationPoint locationPoint: {
                    var point = locationPoint.Point;
                    closestLevel = levList.OrderBy(item => Math.Abs(point.Z - item.ProjectElevation)).First();
                    break;
                }
            }

            // Elements with any other kind of location fall back by type. Stairs use their base
            // level. Railings use the element in HOST_ID_PARAM, which yields null unless that
            // element is a Level. Topography uses its LevelId.
            if (closestLevel == null) {
                switch (element) {
                    case Stairs stairElement: {
                        ElementId stairBaseLevelId = stairElement.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId();
                        closestLevel = doc.GetElement(stairBaseLevelId) as Level;
                        break;
                    }
                    case Railing railingElement: {
                        ElementId hostLevelId = railingElement.get_Parameter(BuiltInParameter.HOST_ID_PARAM).AsElementId();
                        closestLevel = doc.GetElement(hostLevelId) as Level;
                        break;
                    }
                    case TopographySurface topo:
                        closestLevel = doc.GetElement(topo.LevelId) as Level;
                        break;
                }
            }

            if (closestLevel == null) {
                // The last resort is the first level in the collector, or null when the document
                // has no levels.
                closestLevel = levList.FirstOrDefault();
            }

            #endregion

            return closestLevel;
        }

        #endregion
    }
}
