/*
 * Helpers for Revit walls. They find the endpoints of a wall relative to the way it faces, pull
 * solids, faces and edges from wall geometry, walk curtain-wall grids, panels and mullions, raise
 * a wall's top to whatever lies above it, and find the ring of outer walls in a view. Most
 * geometry helpers start from GetWallSolid and sample faces at FaceUtil.GetFaceCenter. Curtain
 * walls follow a separate branch that reads each panel's instance geometry instead of the wall's
 * own solid. ExtendWallToFloorOrRoofAbove and FindExteriorBuildingWallsInView write to the
 * document: the first opens a transaction only when none is open, and the second does its work
 * inside a transaction group that it rolls back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using static RalveZo.Revit.Handlers;
using ThirdParty.Revit;
using static System.Math;
using JtUtil = ThirdParty.Revit.JtUtil;

namespace RalveZo.Revit.Elements
{
	public static class WallUtil
    {
        /// <summary>
        /// Chooses which endpoint GetSpecifiedEndPointOfWall returns. Left is the endpoint nearer a
        /// probe point one unit from the midpoint, and Right is the other endpoint.
        /// </summary>
        public enum WallEndPoint { Left, Right }

        /// <summary>
        /// Orders the two location-curve endpoints by their distance to a probe point. The probe is
        /// the midpoint shifted one unit along the facing vector rotated by -90°. A wall without a
        /// LocationCurve makes the cast yield null and the call throw.
        /// </summary>
        public static XYZ GetSpecifiedEndPointOfWall(Wall wall, WallEndPoint wallEndPoint)
        {
            var wallPt = wall.Midpoint();
            // Curtain walls use GetCurtainWallOrientation, which reverses Orientation unless the
            // wall is flipped, so both kinds of wall are measured from a consistent facing.
            var wallOrientation = wall.IsCurtainWall() ? GetCurtainWallOrientation(wall) : wall.Orientation;
            var rotatedVector = wallOrientation.RotateUnitVector2D(-PI / 2);
            // Example: a wall from (0,0,0) to (10,0,0) has its midpoint at (5,0,0). If the probe
            // lands at (6,0,0), then dist0 is 6 and dist1 is 4, so start becomes (10,0,0).
            var wallSidePt = wallPt + rotatedVector;
            var wallCurve = (wall.Location as LocationCurve).Curve;
            XYZ cPt0 = wallCurve.GetEndPoint(0);
            XYZ cPt1 = wallCurve.GetEndPoint(1);
            var dist0 = XYZMath.FindDistance(cPt0, wallSidePt);
            var dist1 = XYZMath.FindDistance(cPt1, wallSidePt);
            XYZ start, end;
            // Equal distances fall to the else branch, which makes endpoint 1 the start.
            if (dist0 < dist1)
            {
                start = cPt0;
                end = cPt1;
            }
            else
            {
                start = cPt1;
                end = cPt0;
            }

            return wallEndPoint == WallEndPoint.Left ? start : end;
        }

        /// <summary>
        /// Uses only the curve's two endpoints, so for a curved wall the point lies on the chord
        /// rather than on the arc. A wall without a LocationCurve throws here.
        /// </summary>
        public static XYZ Midpoint(this Wall wall)
            => XYZMath.FindMidPoint((wall.Location as LocationCurve).Curve.GetEndPoint(0),
                                    (wall.Location as LocationCurve).Curve.GetEndPoint(1));

        /// <summary>
        /// Returns null instead of throwing when the wall is not curve-based, unlike Midpoint.
        /// </summary>
        public static Curve GetCurve(this Wall wall) => (wall.Location as LocationCurve)?.Curve;

        /// <summary>
        /// Does nothing for walls without a LocationCurve. Assigning the curve edits the model, so
        /// the caller must already have a transaction open.
        /// </summary>
        public static void UpdateWallLocationCurve(Wall w, Curve c)
        {
            if (w.Location is LocationCurve lCurve)
                lCurve.Curve = c;
        }

        /// <summary>
        /// At wall end index (0 or 1), takes the wall's face nearest that end and looks at the
        /// other walls joined there. It returns the first joined wall's face that has the same
        /// normal and is offset from this face by more than 0.0001, with that offset in distance.
        /// When nothing qualifies it returns null and distance stays 0.
        /// </summary>
        public static Face? GetParallelOutsideFaceOfJoinedWalls(Wall w, int index, out double distance)
        {
            distance = 0;
            var parallelWallFaces = new List<Face>();
            var lCurve = w.Location as LocationCurve;
            var wallCurvePt = lCurve!.Curve.GetEndPoint(index);
            var wallSolid = GetWallSolid(w);
            if (wallSolid != null)
            {
                // Faces are ranked by the distance from their center point to the endpoint. The
                // first one for which JtUtil.IsVertical is false on its center normal is kept.
                // First throws InvalidOperationException if no face passes.
                var oFace = wallSolid.Faces.Cast<Face>().OrderBy(f => f.Evaluate(FaceUtil.GetFaceCenter(f)).DistanceTo(wallCurvePt))
                                                        .First(f => !JtUtil.IsVertical(f.ComputeNormal(FaceUtil.GetFaceCenter(f))));
                var oUv = FaceUtil.GetFaceCenter(oFace);
                var oPt = oFace.Evaluate(oUv);
                var originalWallFaceNormal = oFace.ComputeNormal(oUv);
                var elems = lCurve.get_ElementsAtJoin(index);
                // ElementsAtJoin can include non-wall elements and the wall itself, so both are
                // filtered out.
                var otherJoinedWalls = elems.Cast<Element>().Where(e => e as Wall != null && e.Id != w.Id).Cast<Wall>().ToList();

                foreach (var otherWall in otherJoinedWalls)
                {
                    var otherWallLocationCurve = (otherWall.Location as LocationCurve)!.Curve;
                    var otherWallVector = XYZMath.FindDirection(otherWallLocationCurve.GetEndPoint(0), otherWallLocationCurve.GetEndPoint(1));
                    // A joined wall that runs along this face's normal is skipped. Only walls
                    // running across that direction are searched for a matching face.
                    if (!otherWallVector.IsParallel(originalWallFaceNormal))
                    {
                        var oWallSolid = GetWallSolid(otherWall);
                        // Matches a face whose normal equals the original normal within
                        // IsAlmostEqualTo tolerance, so only a face pointing the same way counts.
                        var parallelWallFace = oWallSolid.Faces.Cast<Face>()
                           .FirstOrDefault(f => f.ComputeNormal(FaceUtil.GetFaceCenter(f)).IsAlmostEqualTo(originalWallFaceNormal));
                        
                        if (parallelWallFace != null)
                        {
                            parallelWallFaces.Add(parallelWallFace);
                            var oWallParallelFaceSurface = parallelWallFace.GetSurface();
                            // Project gives the distance from this wall's face center to the other
                            // face's surface. Coplanar faces give about 0 and fail the 0.0001
                            // test, so the loop moves on to the next joined wall.
                            oWallParallelFaceSurface.Project(oPt, out _, out var projectedDistance);
                            if (projectedDistance > 0.0001)
                            {
                                distance = projectedDistance;
                                return parallelWallFace;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Casts a ray straight up from the wall's centroid. If a floor or roof is hit and
        /// setTopConstraint is true, the wall's top constraint becomes that element's level, with
        /// an offset up to the hit point. Otherwise it sets the unconnected height to reach the
        /// hit. If nothing is hit, the nearest level the ray meets becomes the top constraint.
        /// </summary>
        public static void ExtendWallToFloorOrRoofAbove(Document currentDoc, View3D view3d, Wall w, bool setTopConstraint)
        {
            var floorFilter = new ElementClassFilter(typeof(Floor));
            var roofFilter = new ElementClassFilter(typeof(RoofBase));
            var logicalFilter = new LogicalOrFilter(floorFilter, roofFilter);

            // Get the wall centroid as the XYZ origin of the ray
            var midpoint = w.GetWallCentroid();

            // Use ReferenceIntersector using a 3d view to find the nearest face
            // that will intersect our ray.
            // We will target only real 3d geometry
            var referenceIntersector = new ReferenceIntersector(logicalFilter,
                FindReferenceTarget.Face, view3d);
            // FindNearest returns the closest face of a floor or roof in the +Z direction.
            // ReferenceIntersector needs a 3D view, which is why view3d is a parameter.
            var referenceWithContext = referenceIntersector.FindNearest(midpoint, XYZ.BasisZ);
            if (referenceWithContext != null)
            {
                Reference reference = referenceWithContext.GetReference();
                XYZ intersectionPoint = reference.GlobalPoint;
                var element = currentDoc.GetElement(reference, out Document _);
                // LevelId can be InvalidElementId. In that case the else branch below sets the
                // unconnected height, even if setTopConstraint is true.
                var elemLvlId = element.LevelId;

                // Starting the transaction only when the document is not modifiable lets a caller
                // that already holds a transaction call this method inside it.
                using var t = new Transaction(currentDoc).SetErrorHandling();
                if (!currentDoc.IsModifiable)
                    t.Start("Set Wall Top Constraint and Offset");

                if (setTopConstraint && elemLvlId != ElementId.InvalidElementId)
                {
                    var level = (Level)currentDoc.GetElement(elemLvlId);
                    // The offset is measured from the level's elevation. Example: a hit at Z 12.5
                    // with the level at 10.0 gives a top offset of 2.5.
                    var topOffset = intersectionPoint.Z - level.ProjectElevation;
                
                    // If either Set call throws, the exception is swallowed and the wall keeps
                    // whatever values were already applied.
                    try
                    {
                        w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)!.Set(elemLvlId);
                        w.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET)!.Set(topOffset);
                    }
                    catch {
                        // ignored
                    }

                    if (t.HasStarted())
                        t.Commit();
                }
                else
                {
                    // The height is measured from the center of the wall's lowest face. Example: a
                    // bottom face at Z 0 and a hit at Z 12.5 give an unconnected height of 12.5.
                    GetTopAndBottomFacesOfWall(w, out _, out var bottomFace);
                    var bottomUv = FaceUtil.GetFaceCenter(bottomFace);
                    var bottomPt = bottomFace.Evaluate(bottomUv);
                    var unconnectedHeight = intersectionPoint.Z - bottomPt.Z;
                    var unconnectedHeightParameter = w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)!; // -1001105
                    try
                    {
                        unconnectedHeightParameter.Set(unconnectedHeight);
                    }
                    catch
                    {
                        // ignored
                    }
                }

                if (t.HasStarted())
                    t.Commit();
            }
            else
            {
                // Use ReferenceIntersector to find nearest level above that will intersect our ray and set it as the top constraint
                var levelFilter = new ElementClassFilter(typeof(Level));
                // Fallback when no floor or roof lies above: the same ray from the same centroid
                // is tested against Level elements only.
                var referenceIntersector2 = new ReferenceIntersector(levelFilter,
                    FindReferenceTarget.Face, view3d);
                var referenceWithContext2 = referenceIntersector2.FindNearest(midpoint, XYZ.BasisZ);
                if (referenceWithContext2 != null)
                {
                    var reference = referenceWithContext2.GetReference();
                    using var t2 = new Transaction(currentDoc).SetErrorHandling();
                    if (!currentDoc.IsModifiable)
                        t2.Start("Set Wall Top Constraint");
                    // Only the top constraint changes here; the top offset keeps its current
                    // value.
                    w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)!.Set(reference.ElementId);
                    if (t2.HasStarted())
                        t2.Commit();
                }
            }
            
        }

        /// <summary>
        /// Uses only the first exterior side-face reference. Returns null when the wall reports
        /// none or when the referenced object is not a Face.
        /// </summary>
        public static Face? GetExteriorWallFace(Wall wall)
        {
            var sideFaces = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior);
            if(sideFaces.FirstOrDefault() is { } r)
                return wall.Document.GetElement(r).GetGeometryObjectFromReference(r) as Face;
            return null;
        }

        /// <summary>
        /// Sorts the wall's edges into vertical edges (parallel to Z) and horizontal edges
        /// (parallel to the location curve's direction). Edges matching neither are dropped. Both
        /// lists are empty when the wall has no LocationCurve or no curve.
        /// </summary>
        public static void GetWallEdges(this Wall wall, out List<Edge> horizontalEdges, out List<Edge> verticalEdges)
        {
            horizontalEdges = new List<Edge>();
            verticalEdges = new List<Edge>();
            if (wall.Location is not LocationCurve wallCurveLocation) return;
            var wallCurve = wallCurveLocation.Curve;
            if (wallCurve is null) return;
            // Curtain walls are read panel by panel through the panels' GeometryInstance objects
            // rather than from the wall's own geometry.
            if (wall.WallType.Kind == WallKind.Curtain)
            {
                var panels = GetCurtainWallPanels(wall);
                if (panels is null || !panels.Any()) return;
                var panOption = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = false };
                foreach (var p in panels)
                {
                    var panGeom = p.get_Geometry(panOption);
                    foreach (GeometryObject o1 in panGeom)
                    {
                        if (o1 is not GeometryInstance geomInstance) continue;
                        // GetInstanceGeometry returns the panel geometry with the instance
                        // transform applied, so the edge directions are in model coordinates and
                        // can be compared with the wall curve.
                        var instanceGeometry = geomInstance.GetInstanceGeometry();
                        foreach (GeometryObject o2 in instanceGeometry)
                        {
                            if (o2 is not Solid solid) continue;
                            var edges = solid.Edges;
                            foreach (Edge e in edges)
                            {
                                var edgeCurve = e.AsCurve();
                                // Closed (cyclic) curves have no single direction to test. Edges
                                // with no reference are skipped, so every collected edge carries a
                                // reference.
                                if (edgeCurve.IsCyclic || e.Reference is null) continue;
                                // The vertical test runs first, so an edge that passes both tests
                                // is counted as vertical.
                                if (edgeCurve.Direction().IsParallel(XYZ.BasisZ))
                                    verticalEdges.Add(e);
                                else if (edgeCurve.Direction().IsParallel(wallCurve.Direction()))
                                    horizontalEdges.Add(e);
                            }
                        }
                    }
                }
            }
            else
            {
                Options options = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = false };
                GeometryElement geomElement = wall.get_Geometry(options);
                foreach (GeometryObject o2 in geomElement)
                {
                    if (o2 is not Solid solid) continue;
                    var edges = solid.Edges;
                    foreach (Edge e in edges)
                    {
                        var edgeCurve = e.AsCurve();
                        if (edgeCurve.IsCyclic || e.Reference is null) continue;
                        if (edgeCurve.Direction().IsParallel(XYZ.BasisZ))
                            verticalEdges.Add(e);
                        else if (edgeCurve.Direction().IsParallel(wallCurve.Direction()))
                            horizontalEdges.Add(e);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts faces by the normal at their center. A normal along Z puts the face in
        /// horizontalFaces (top and bottom). A normal along the wall direction puts it in
        /// verticalFaces (the ends). A normal across the wall and not along Z puts it in
        /// exteriorAndInteriorFaces (the two sides). Sloped faces are dropped.
        /// </summary>
        public static void GetWallFaces(Wall wall, out List<Face> horizontalFaces, out List<Face> exteriorAndInteriorFaces,
                                       out List<Face> verticalFaces)
        {
            horizontalFaces = new List<Face>();
            exteriorAndInteriorFaces = new List<Face>();
            verticalFaces = new List<Face>();
            if (wall.Location is not LocationCurve wallCurveLocation) return;
            var wallCurve = wallCurveLocation.Curve;
            if (wallCurve is null) return;
            // Curtain walls gather faces from each panel's instance geometry, the same way
            // GetWallEdges gathers edges.
            if (wall.WallType.Kind == WallKind.Curtain)
            {
                var panels = GetCurtainWallPanels(wall);
                if (panels is null || !panels.Any()) return;
                var panOption = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = false };
                foreach (var p in panels)
                {
                    var panGeom = p.get_Geometry(panOption);
                    foreach (GeometryObject o1 in panGeom)
                    {
                        if (o1 is not GeometryInstance geomInstance) continue;
                        var instanceGeometry = geomInstance.GetInstanceGeometry();
                        foreach (GeometryObject o2 in instanceGeometry)
                        {
                            if (o2 is not Solid solid) continue;
                            var faces = solid.Faces;
                            foreach (Face f in faces)
                            {
                                // Faces without a reference are skipped, so every returned face
                                // carries a reference.
                                if (f.Reference == null) continue;
                                var faceNormal = f.ComputeNormal(FaceUtil.GetFaceCenter(f));
                                if (faceNormal.IsParallel(XYZ.BasisZ))
                                    horizontalFaces.Add(f);
                                else if (faceNormal.IsParallel(wallCurve.Direction()))
                                    verticalFaces.Add(f);
                                else if (faceNormal.IsPerpendicular(wallCurve.Direction()) && !faceNormal.IsParallel(XYZ.BasisZ))
                                    exteriorAndInteriorFaces.Add(f);
                            }
                        }
                    }
                }
            }
            else
            {
                Options options = new Options() { ComputeReferences = true, IncludeNonVisibleObjects = false };
                GeometryElement geomElement = wall.get_Geometry(options);
                foreach (GeometryObject o2 in geomElement)
                {
                    if (o2 is not Solid solid) continue;
                    var faces = solid.Faces;
                    foreach (Face f in faces)
                    {
                        if (f.Reference == null) continue;
                        var faceNormal = f.ComputeNormal(FaceUtil.GetFaceCenter(f));
                        if (faceNormal.IsParallel(XYZ.BasisZ))
                            horizontalFaces.Add(f);
                        else if (faceNormal.IsParallel(wallCurve.Direction()))
                            verticalFaces.Add(f);
                        else if (faceNormal.IsPerpendicular(wallCurve.Direction()) && !faceNormal.IsParallel(XYZ.BasisZ))
                            exteriorAndInteriorFaces.Add(f);
                    }
                }
            }
        }

        /// <summary>
        /// Collects wall types, not wall instances, and keeps those whose Kind is Curtain.
        /// </summary>
        public static IList<WallType> GetCurtainWallTypes(Document doc)
        {
            var allWalls = new FilteredElementCollector(doc);
            IList<WallType> curtainWallTypes = allWalls.OfClass(typeof(WallType)).Cast<WallType>().Where(w => w.Kind == WallKind.Curtain).ToList();
            return curtainWallTypes;
        }

        /// <summary>
        /// Treats any wall with a CurtainGrid as a curtain wall, whereas GetWallEdges and
        /// GetWallFaces test WallType.Kind instead.
        /// </summary>
        public static bool IsCurtainWall(this Wall wall)
        {
            if (wall.CurtainGrid != null) return true;
            return false;
        }

        /// <summary>
        /// Rotating a unit vector by PI reverses it, so (0,1,0) becomes (0,-1,0) for an unflipped
        /// curtain wall. Flipped walls keep Orientation as it is.
        /// </summary>
        public static XYZ GetCurtainWallOrientation(Wall wall)
        {
            var curtainWallOrientation = wall.Orientation;
            if (!wall.Flipped) curtainWallOrientation = curtainWallOrientation.RotateUnitVector2D(PI);
            return curtainWallOrientation;
        }

        /// <summary>
        /// Adds up every parameter whose name contains "Width on side", using a case-sensitive
        /// match. Example: sides of 0.1 and 0.15 give 0.25. Returns 0 when no name matches.
        /// </summary>
        public static double CalcMullionWidth(this MullionType mullionType)
        {
            ParameterSet parSet = mullionType.Parameters;
            double width = 0;
            foreach (Parameter par in parSet)
            {
                if (!par.Definition.Name.Contains("Width on side")) continue;
                var sideWidth = par.AsDouble();
                width += sideWidth;
            }

            return width;
        }

        /// <summary>
        /// Follows StackedWallOwnerId upward until an owner id reads -1, so the result is the
        /// topmost owner. A wall with no owner is returned unchanged.
        /// </summary>
        public static Wall GetHostCurtainWall(Document doc, Wall curtainWall)
        {
            var fwCurtainWall = curtainWall;
            while (fwCurtainWall.StackedWallOwnerId.GetElementIdInteger() != -1)
                fwCurtainWall = doc.GetElement(fwCurtainWall.StackedWallOwnerId) as Wall;
            return fwCurtainWall;
            
        }

        /// <summary>
        /// Selects which id list GetNestedCurtainWallElements collects.
        /// </summary>
        public enum NnestedCurtainWallElementType { UGridlines, VGridlines, Mullions }

        /// <summary>
        /// Gathers the requested ids from this wall's grid. Then, for every panel whose
        /// FindHostPanel id resolves to a Wall, it recurses into that wall's grid, so elements from
        /// nested curtain walls are appended after the outer ones. The wall must have a
        /// CurtainGrid.
        /// </summary>
        public static List<ElementId> GetNestedCurtainWallElements(Document doc, Wall curtainWall, NnestedCurtainWallElementType cwElementType)
        {
            var nestedElements = new List<ElementId>();
            if (cwElementType == NnestedCurtainWallElementType.UGridlines)
                nestedElements.AddRange(curtainWall.CurtainGrid.GetUGridLineIds());
            if (cwElementType == NnestedCurtainWallElementType.VGridlines)
                nestedElements.AddRange(curtainWall.CurtainGrid.GetVGridLineIds());
            if (cwElementType == NnestedCurtainWallElementType.Mullions)
            {
                var mullionIds = curtainWall.CurtainGrid.GetMullionIds();
                foreach (var mullionId in mullionIds)
                {
                    if (doc.GetElement(mullionId) is not Mullion m) continue;
                    // Invisible mullions are left out, so only visible mullions are returned.
                    if (m.Invisible) continue;
                    nestedElements.Add(m.Id);
                }
            }
            var panelIds = curtainWall.CurtainGrid.GetPanelIds();
            foreach (var panelId in panelIds)
            {
                if (doc.GetElement(panelId) is not Panel p) continue;
                var hostId = p.FindHostPanel();
                // An id that reads -1 means the panel has no host, so that panel adds nothing.
                if (hostId.GetElementIdInteger() == -1) continue;
                if (doc.GetElement(hostId) is not Wall hostWall) continue;
                var subCWElements = GetNestedCurtainWallElements(doc, hostWall, cwElementType);
                if (subCWElements != null && subCWElements.Count() > 0)
                    nestedElements.AddRange(subCWElements);
            }

            return nestedElements;
        }

        /// <summary>
        /// Flattens the segment curves of every gridline into one list. An id that is not a
        /// CurtainGridLine makes the cast throw InvalidCastException.
        /// </summary>
        public static ICollection<Curve> GetGridLineSegments(Document doc, IEnumerable<ElementId> ids)
        {
            IList<Curve> gridLineSegments = new List<Curve>();
            foreach (var id in ids)
            {
                CurtainGridLine cgLine = (CurtainGridLine)doc.GetElement(id);
                CurveArray segments = cgLine.AllSegmentCurves;
                foreach (Curve curve in segments) gridLineSegments.Add(curve);
            }
            return gridLineSegments;
        }

        /// <summary>
        /// Ids that resolve to something other than a Panel are filtered out, so the list can be
        /// shorter than GetPanelIds.
        /// </summary>
        public static List<Panel> GetCurtainWallPanels(Wall curtainWall)
        {
            return (from panelId in curtainWall.CurtainGrid.GetPanelIds()
                    let element = curtainWall.Document.GetElement(panelId)
                    where element is Panel
                    select element as Panel).ToList();
        }

        /// <summary>
        /// Default options compute references and include non-visible objects.
        /// </summary>
        public static Solid? GetWallSolid(Wall w) => GetWallSolid(w, null);

        /// <summary>
        /// Returns the first top-level Solid that has faces, skipping empty solids. Solids nested
        /// inside a GeometryInstance are not searched, and the result is null when no solid
        /// qualifies.
        /// </summary>
        public static Solid? GetWallSolid(Wall w, Options? o)
        {
            Options opt = o ?? new Options() { ComputeReferences = true, IncludeNonVisibleObjects = true };
            GeometryElement geomElement = w.get_Geometry(opt);
            foreach (GeometryObject o2 in geomElement)
            {
                if (o2 is Solid solid && solid.Faces.Size > 0)
                    return solid;
            }
            return null;
        }

        /// <summary>
        /// Ranks faces by the Z of their center point; the highest becomes topFace and the lowest
        /// bottomFace. Both stay null when the wall has no solid.
        /// </summary>
        public static void GetTopAndBottomFacesOfWall(Wall w, out Face? topFace, out Face? bottomFace)
        {
            var solid = GetWallSolid(w);
            topFace = null;
            bottomFace = null;
            if (solid != null)
            {
                var faceList = solid.Faces.ToList();
                var orderedFaces = faceList.OrderByDescending(f => f.Evaluate(FaceUtil.GetFaceCenter(f)).Z).ToList();
                topFace = orderedFaces.First();
                bottomFace = orderedFaces.Last();
            }
        }

        public static XYZ GetWallCentroid(this Wall w)
        {
            var solid = GetWallSolid(w);
            // The null-forgiving operator does no check, so a wall without a solid throws
            // NullReferenceException.
            return solid!.ComputeCentroid();
        }

        /// <summary>
        /// CURVE_ELEM_LENGTH is read in Revit's internal length units.
        /// </summary>
        public static double Length(this Wall w) => w.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH)!.AsDouble();

        /// <summary>
        /// Draws room-boundary lines around an enlarged box that holds every wall visible in the
        /// view, then places a room just inside the box's corner. That room fills the space between
        /// the box and the building, so its boundary segments are the outer walls. Returns one list
        /// per boundary loop, or null when no box or room is made. The view must have a GenLevel.
        /// </summary>
        public static List<List<(Wall wall, Line line)>>? FindExteriorBuildingWallsInView(View view)
        {
            var doc = view.Document;
            const double footToMeters = 3.28084;
            var enlargedBoundingBox = GetBoundingBoxAroundAllWalls(doc, view);
            if (enlargedBoundingBox == null) return null;
            // Each of Min and Max moves 3.28084 units in X and Y, widening the box on all four
            // horizontal sides.
            var drop = footToMeters * (XYZ.BasisX + XYZ.BasisY);
            enlargedBoundingBox.Min -= drop;
            enlargedBoundingBox.Max += drop;
            var bottomCorners = enlargedBoundingBox.GetBottomCorners();
            var bottomCurves = new CurveArray();
            // The wrap of k back to 0 closes the loop: with n corners this makes n lines, and the
            // last line joins the final corner to the first.
            for (var j = 0; j < bottomCorners.Length; j++)
            {
                var k = j < bottomCorners.Length - 1 ? j + 1 : 0;
                bottomCurves.Append(Line.CreateBound(bottomCorners[j], bottomCorners[k]));
            }

            using var txnGroup = new TransactionGroup(doc);
            Room? room = null;
            txnGroup.Start("Find Outermost Walls");
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                t.Start("Create New Room Boundary Lines");
                var fh = t.GetFailureHandlingOptions();
                fh.SetFailuresPreprocessor(new WarningErrorHandler());
                t.SetFailureHandlingOptions(fh);
                var sketchPlane = SketchPlane.Create(doc, view.GenLevel.Id);
                var roomBoundaryModelLines = doc.Create.NewRoomBoundaryLines(sketchPlane, bottomCurves, view);
                var dropz = 1.9685; // 0.6 meters
                // The point sits 1.9685 units inside the enlarged Min corner. That is less than
                // the 3.28084 enlargement, so the room lands between the boundary lines and the
                // walls.
                var p = new UV(enlargedBoundingBox.Min.X + dropz, enlargedBoundingBox.Min.Y + dropz);
                room = doc.Create.NewRoom(view.GenLevel, p);
                if (room == null)
                {
                    t.RollBack();
                    return null;
                }
                t.Commit();
            }
            // Boundaries are read while the room still exists, because rolling back the group
            // removes the room and the lines.
            var roomBoundaryWalls = RetrieveWallsGeneratingRoomBoundaries(doc, room);
            // Rolling back the group undoes the committed transaction, leaving the model as it was
            // before the call.
            txnGroup.RollBack();
            return roomBoundaryWalls;
        }

        /// <summary>
        /// Grows a new box around the view-specific bounding box of each wall visible in the view.
        /// The box is returned even when no wall qualifies.
        /// </summary>
        public static BoundingBoxXYZ? GetBoundingBoxAroundAllWalls(Document doc, View view)
        {
            if (doc is null || view is null) return null;
            var enlargedBoundingBox = new BoundingBoxXYZ();
            var walls = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Where(w => w.get_BoundingBox(view) != null)
                                                         .Select(x => x as Wall).ToList();
            foreach (var w in walls) enlargedBoundingBox.ExpandToContain(w.get_BoundingBox(view));
            return enlargedBoundingBox;
        }

        /// <summary>
        /// Turns each boundary loop of the room into a list of (wall, segment) pairs. Segments from
        /// non-wall elements are skipped, and within one loop a wall is kept only at its first
        /// segment, matched by UniqueId. Loops with no walls are dropped.
        /// </summary>
        private static List<List<(Wall wall, Line line)>> RetrieveWallsGeneratingRoomBoundaries(Document doc, Room room)
        {
            var allClosedLoopWallsLines = new List<List<(Wall wall, Line line)>>();
            var boundSegArr = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
            foreach (var outerBoundSegment in boundSegArr)
            {
                var closedLoopWallLines = new List<(Wall wall, Line line)>();
                var matchingWallIds = new List<string>();
                foreach (var innerBoundSegment in outerBoundSegment)
                {
                    var boundingElem = doc.GetElement(innerBoundSegment.ElementId);
                    if (boundingElem == null) continue;
                    if (matchingWallIds.Contains(boundingElem.UniqueId)) continue;
                    if (boundingElem is not Wall w) continue;
                    // The cast yields null for a boundary segment that is not a straight Line.
                    closedLoopWallLines.Add((w, innerBoundSegment.GetCurve() as Line));
                    matchingWallIds.Add(boundingElem.UniqueId);
                }

                if (closedLoopWallLines.Any()) allClosedLoopWallsLines.Add(closedLoopWallLines);
            }
            return allClosedLoopWallsLines;
        }

        /// <summary>
        /// Lists the walls joined at both ends of the wall, excluding the wall itself. A wall
        /// joined at both ends appears twice. When exteriorWalls has entries, only walls whose
        /// UniqueId appears in it are kept. The wall must have a LocationCurve.
        /// </summary>
        public static List<Wall> GetJoinedWalls(Wall wall, out Wall? leftOrLowWall, out Wall? rightOrHighWall,
                                                List<(Wall, Line)> exteriorWalls = null)
        {
            leftOrLowWall = null;
            rightOrHighWall = null;
            if (wall == null) return new List<Wall>();
            var lCurve = wall!.Location as LocationCurve;
            var elems0 = lCurve!.get_ElementsAtJoin(0);
            var joinedWalls = new List<Wall>();
            foreach (Element e in elems0)
            {
                if (!(e is Wall joinedWall) || joinedWall.UniqueId.Equals(wall.UniqueId)) continue;
                joinedWalls.Add(joinedWall);
            }

            var elems1 = lCurve.get_ElementsAtJoin(1);
            foreach (Element e in elems1)
            {
                if (!(e is Wall joinedWall) || joinedWall.UniqueId.Equals(wall.UniqueId)) continue;
                joinedWalls.Add(joinedWall);
            }

            if (!joinedWalls.Any())
                return joinedWalls;

            if (exteriorWalls is not null && exteriorWalls.Any())
                joinedWalls = joinedWalls.Where(w => exteriorWalls.Any(e => e.Item1.UniqueId.Equals(w.UniqueId))).ToList();
            XYZ startPt;
            XYZ endPt;
            var wallLocationCurve = lCurve.Curve;
            // A wall parallel to Y orders its endpoints by Y; any other wall orders them by X.
            // startPt is the low or left end and endPt the high or right end.
            if (wallLocationCurve.Direction().IsParallel(XYZ.BasisY))
            {
                var y1 = wallLocationCurve.GetEndPoint(0).Y;
                var y2 = wallLocationCurve.GetEndPoint(1).Y;
                startPt = y1 < y2 ? wallLocationCurve.GetEndPoint(0) : wallLocationCurve.GetEndPoint(1);
                endPt = y1 > y2 ? wallLocationCurve.GetEndPoint(0) : wallLocationCurve.GetEndPoint(1);
            }
            else // if parallels X
            {
                var x1 = wallLocationCurve.GetEndPoint(0).X;
                var x2 = wallLocationCurve.GetEndPoint(1).X;
                startPt = x1 < x2 ? wallLocationCurve.GetEndPoint(0) : wallLocationCurve.GetEndPoint(1);
                endPt = x1 > x2 ? wallLocationCurve.GetEndPoint(0) : wallLocationCurve.GetEndPoint(1);
            }
            // The loop stops once both neighbours are found. One wall can fill both slots if its
            // curve passes near both endpoints.
            foreach (Wall jW in joinedWalls)
            {
                if (leftOrLowWall != null && rightOrHighWall != null) break;
                var lCurve2 = jW.Location as LocationCurve;
                var c2 = lCurve2!.Curve;
                if (c2 == null) continue;
                // 0.2 is the distance tolerance in internal units. Example: a joined wall whose
                // curve passes 0.1 from startPt becomes leftOrLowWall.
                if (c2.Distance(startPt) < 0.2) leftOrLowWall = jW;
                if (c2.Distance(endPt) < 0.2) rightOrHighWall = jW;
            }
            return joinedWalls;
        }
    }
}
