/*
 * Creates Revit plan, callout, 3D, elevation and section views that are fitted to rooms, levels,
 * elements or scope boxes. Most methods open a transaction only when the document is not already
 * modifiable, so they work either standalone or inside a caller's transaction, and they commit
 * only what they started. Geometry is taken from the target element (room boundary, closed shell,
 * bounding box or scope box curves) and reduced to a curve loop, a solid or a box. That shape then
 * drives cropping, marker placement, rotation or section box sizing. The helper methods at the end
 * build the oriented bounding boxes that CreateSection hands to the Revit API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Common.Enums.Revit;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Rooms;
using MathExtensions = RalveZo.Common.Math.Math;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Revit.Views
{
    public static class ViewCreation
    {

        /// <summary>
        /// Resolves the id and casts the element to Room, then delegates to the Room overload; an
        /// id that is not a room fails the cast.
        /// </summary>
        public static ViewPlan CreateRoomPlan(Document doc, ElementId roomId, ElementId planViewTypeId, double cropOffset, bool rotate)
        {
            var room = (Room)doc.GetElement(roomId);

            return CreateRoomPlan(doc, room, planViewTypeId, cropOffset, rotate);
        }

        public static ViewPlan CreateRoomPlan(Document doc, Room room, ElementId planViewTypeId, double cropOffset, bool rotate)
        {
            // The transaction starts only when no other transaction is open, and HasStarted guards
            // each commit, so a caller's open transaction is never committed here.
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                var levelId = room.LevelId;
                if (!doc.IsModifiable) t.Start("Create Room Views");

                // Get the room boundary
                var curveloop = RoomUtil.GetRoomOuterBoundary(room, cropOffset);

                // Create a plan for the room
                var roomPlan = ViewPlan.Create(doc, planViewTypeId, levelId);

                // End the method if the curveloop was not able to be pulled
                if (curveloop == null)
                {
                    // When no boundary loop could be read, the plan is still created and returned,
                    // just without rotation or crop.
                    if (t.HasStarted()) t.Commit();
                    return roomPlan;
                }

                // Rotate the room plan
                if (rotate)
                {
                    // The angle is rounded to four decimals before it is compared with zero and
                    // with the 90 degree value, and those two cases leave the view unrotated.
                    var rotatedAngle = Math.Round(ViewUtil.FindAngleToRotate(curveloop), 4);
                    if (rotatedAngle != MathExtensions.Angle2Rads(90) && rotatedAngle != 0)
                    {
                        ViewUtil.RotateView(roomPlan, rotatedAngle);
                    }
                }
              
                // The loop already includes cropOffset from GetRoomOuterBoundary, so the crop sits
                // that far outside the room's outer boundary.
                ViewCropUtil.CropViewToCurveLoop(roomPlan, curveloop);

                if (t.HasStarted()) t.Commit();
                return roomPlan;
            }
        }

        public static View3D CreateRoom3DView(Room r, ElementId threeDViewType, double cropOffset)
        {
            return CreateElement3DView(r, threeDViewType, cropOffset);
        }

        /// <summary>
        /// Starts no transaction, so the caller must have one open, because creating a View3D
        /// modifies the document.
        /// </summary>
        public static View3D CreateElement3DView(Element r, ElementId threeDViewType, double cropOffset)
        {
            var doc = r.Document;
            var view3D = View3D.CreateIsometric(doc, threeDViewType);

            // Passing a null view returns the element's model bounding box rather than one seen in
            // a specific view.
            var boundingBox = r.get_BoundingBox(null);

            // The offset is applied along the box's own transform axes. With an identity
            // transform, a box from (0,0,0) to (10,10,10) and cropOffset 2 becomes (-2,-2,-2) to
            // (12,12,12).
            var xMov = boundingBox.Transform.BasisX * cropOffset;
            var yMov = boundingBox.Transform.BasisY * cropOffset;
            var zMov = boundingBox.Transform.BasisZ * cropOffset;

            boundingBox.Max = boundingBox.Max + xMov + yMov + zMov;
            boundingBox.Min = boundingBox.Min - xMov - yMov - zMov;

            view3D.SetSectionBox(boundingBox);

            return view3D;
        }

        /// <summary>
        /// The string is looked up as an element unique id, and that element's Id is used as the 3D
        /// view type.
        /// </summary>
        public static View3D CreateElement3DView(Document doc, Element r, string threeDViewType, double cropOffset)
        {
            var iso = doc.GetElement(threeDViewType);
            return CreateElement3DView(r, iso.Id, cropOffset);
        }

        /// <summary>
        /// Places one elevation marker at the room's centroid and creates four elevations on
        /// roomPlan. It rotates the marker by the given angle, then adjusts each elevation's crop
        /// according to elevationCrop. The views are returned through the out list and their ids as
        /// the return value, in the same order.
        /// </summary>
        public static IEnumerable<ElementId> CreateRoomElevationsCardinal(ViewPlan roomPlan, Room r, double rotate, RoomElevationHeight elevationCrop, ElementId elevationViewTypeId, out IList<ViewSection> elevationViews, int scale = 48)
        {
            var doc = roomPlan.Document;
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                elevationViews = new List<ViewSection>();
                var closedShell = r.ClosedShell;
                Solid mass;

                // With more than one solid in the closed shell, the largest by volume is used;
                // otherwise the only solid, or null when the shell is empty.
                if (closedShell.Any() && closedShell.Count() > 1)
                {
                    mass = closedShell.OrderBy(geo => ((Solid) geo).Volume).Last() as Solid;
                }
                else
                {
                    mass = closedShell.FirstOrDefault() as Solid;
                }

                var center = mass.ComputeCentroid();
                // The marker sits at the solid's plan centroid but at the level's project
                // elevation rather than at the centroid's height.
                var origin = new XYZ(center.X, center.Y, r.Level.ProjectElevation);
                IList<ElementId> cardinalViewIds = new List<ElementId>();

                if (doc.IsModifiable) return cardinalViewIds;
                t.Start("Create Elevation Views");

                if (elevationViewTypeId == null) return cardinalViewIds;
                var roomElevationMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, origin, scale);
                var roomName = r.Name;
                var roomNum = r.Number;

                // Marker slots 0 to 3 are named North, West, South and East in that order, and
                // views and ids are appended in that same order.
                var northElevation = roomElevationMarker.CreateElevation(doc, roomPlan.Id, 0);
                northElevation.Name = $"{roomNum} - {roomName} - North";
                var westElevation = roomElevationMarker.CreateElevation(doc, roomPlan.Id, 1);
                westElevation.Name = $"{roomNum} - {roomName} - West";
                var southElevation = roomElevationMarker.CreateElevation(doc, roomPlan.Id, 2);
                southElevation.Name = $"{roomNum} - {roomName} - South";
                var eastElevation = roomElevationMarker.CreateElevation(doc, roomPlan.Id, 3);
                eastElevation.Name = $"{roomNum} - {roomName} - East";

                elevationViews.Add(northElevation);
                elevationViews.Add(westElevation);
                elevationViews.Add(southElevation);
                elevationViews.Add(eastElevation);

                cardinalViewIds.Add(northElevation.Id);
                cardinalViewIds.Add(westElevation.Id);
                cardinalViewIds.Add(southElevation.Id);
                cardinalViewIds.Add(eastElevation.Id);

                // A vertical axis through the marker origin, so the rotation only turns the marker
                // in plan.
                var axis = Line.CreateBound(origin, origin + XYZ.BasisZ);

                // Angles between 3 and 3.3 radians are applied as two equal half turns, so the
                // total stays the same. For example, 3.1416 is applied as 1.5708 twice.
                if (rotate > 3 && rotate < 3.3)
                {
                    rotate = rotate / 2;
                    ElementTransformUtils.RotateElement(doc, roomElevationMarker.Id, axis, rotate);
                }

                ElementTransformUtils.RotateElement(doc, roomElevationMarker.Id, axis, rotate);

                // The transaction is committed before the crop callbacks run, so those adjustments
                // happen after the elevations exist in the document.
                if (t.HasStarted()) t.Commit();

                Func<ViewSection, object, ViewSection> callback;
                // Any value without its own case falls back to the room height adjustment.
                switch (elevationCrop)
                {
                    case RoomElevationHeight.RoomHeight:
                        callback = (section, room) => ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, room as Room);
                        break;
                    case RoomElevationHeight.BottomOfFloorOrRoof:
                        callback = (section, room) => ViewCropUtil.AdjustElevationCropBoundaryToFloorRoofAbove(section, room as Room);
                        break;
                    case RoomElevationHeight.TopOfWall:
                        callback = (section, room) => ViewCropUtil.AdjustElevationCropBoundaryToTopOfWall(section, room as Room);
                        break;
                    default:
                        callback = (section, room) => ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, room as Room);
                        break;
                }

                foreach (var section in elevationViews)
                {
                    callback(section, r);
                }

                return cardinalViewIds;
            }
        }

        /// <summary>
        /// Creates a callout in parentview from a rectangle that encloses the room with a one foot
        /// margin. The view is then rotated from the angle of that rectangle.
        /// </summary>
        public static View CreateRoomPlanAsCallout(Document doc, Room room, View parentview, ElementId planViewTypeId, double cropOffset)
        {
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                XYZ minPnt = null;
                XYZ maxPnt = null;
                CurveLoop roomBoundary = null;
                if (!doc.IsModifiable) t.Start("Create Room Views");
                // Boundaries are measured at wall finish faces, and free boundary faces are stored
                // as well.
                var opt = new SpatialElementBoundaryOptions()
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                    StoreFreeBoundaryFaces = true
                };
                var roomBounds = room.GetBoundarySegments(opt);
                if (roomBounds != null && roomBounds.Count > 0)
                {
                    // Only the first boundary loop is used, so holes or extra loops do not affect
                    // the callout extents.
                    var boundSegs = roomBounds.ElementAt(0).ToList();
                    List<Curve> boundaryCurves = new List<Curve>();
                    foreach (var boundSeg in boundSegs)
                    {
                        boundaryCurves.Add(boundSeg.GetCurve());
                    }

                    roomBoundary = CurveUtil.JoinAdjacentLinesInCurves(boundaryCurves);
                    
                    // Extents come from each curve's start point only. In a closed loop, every
                    // vertex is some curve's start point.
                    var xmin = roomBoundary.Cast<Curve>().Select(x => x.GetEndPoint(0).X).Min();
                    var ymin = roomBoundary.Cast<Curve>().Select(x => x.GetEndPoint(0).Y).Min();
                    var xmax = roomBoundary.Cast<Curve>().Select(x => x.GetEndPoint(0).X).Max();
                    var ymax = roomBoundary.Cast<Curve>().Select(x => x.GetEndPoint(0).Y).Max();

                    minPnt = new XYZ(xmin, ymin, roomBoundary.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);
                    maxPnt = new XYZ(xmax, ymax, roomBoundary.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);

                    // Adds one unit (one foot in Revit internal units) on each side in plan. Start
                    // points spanning x 0 to 20 and y 0 to 15 give corners (-1,-1) and (21,16).
                    minPnt = minPnt + XYZ.BasisX.Negate() + XYZ.BasisY.Negate();
                    maxPnt = maxPnt + XYZ.BasisX + XYZ.BasisY;

                    // The rectangle replaces the joined boundary, so the rotation angle below is
                    // computed from the rectangle, not from the room's own outline.
                    roomBoundary  = CurveUtil.CreateRectangleCurveLoopByCornerPoints(minPnt, maxPnt);
                }

                var roomCallout = ViewSection.CreateCallout(doc, parentview.Id, planViewTypeId, minPnt, maxPnt);
                var rotatedAngle = Math.Round(ViewUtil.FindAngleToRotate(roomBoundary), 4);
                if (rotatedAngle != MathExtensions.Angle2Rads(90) && rotatedAngle != 0)
                {
                    ViewUtil.RotateView(roomCallout, rotatedAngle);
                }

                if (t.HasStarted()) t.Commit();
                return roomCallout;
            }
        }

        /// <summary>
        /// Creates a plan on the given level with the given view type, then assigns the scope box,
        /// which controls the crop.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, ElementId scopeBoxId, ElementId levelId,
            ElementId planViewTypeId)
        {
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                if (!doc.IsModifiable) t.Start("Create Scope Box Views");
                var viewPlan = ViewPlan.Create(doc, planViewTypeId, levelId);
                ViewCropUtil.SetViewScopeBox(viewPlan, scopeBoxId);
                if (t.HasStarted()) t.Commit();
                return viewPlan;
            }
        }

        /// <summary>
        /// All three strings are element unique ids; each is resolved and its Id passed on.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, string scopeBoxId, string levelId, string planViewTypeId)
        {
            var scopeBoxIdElem = doc.GetElement(scopeBoxId);
            var levelIdElem = doc.GetElement(levelId);
            var planViewTypeIdElem = doc.GetElement(planViewTypeId);
            return CreatePlanByScopeBox(doc, scopeBoxIdElem.Id, levelIdElem.Id, planViewTypeIdElem.Id);
        }

        /// <summary>
        /// Duplicates v with the given option, assigns the scope box and names the copy "&lt;view
        /// name&gt; - &lt;scope box name&gt;". Returns null when the duplicate is not a View.
        /// Starts no transaction, so one must already be open.
        /// </summary>
        public static View DuplicateViewByScopeBox(Document doc, View v, Element scopeBox, ViewDuplicateOption ops)
        {
            var newViewId = v.Duplicate(ops);
            if (doc.GetElement(newViewId) is View newView)
            {
                // This built-in parameter holds the scope box assigned to the view.
                newView.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBox.Id);
                var vName = v.Name;
                newView.Name = $"{vName} - {scopeBox.Name}";
                return newView;
            }
            else
                return null;
        }

        /// <summary>
        /// Builds a flat loop from the scope box and extrudes it to get its vertical side faces.
        /// For four quarter-turn directions, it places a marker at the side face facing closest to
        /// that direction. Each marker gets one elevation, using slots 0 to 3 in turn. Starts no
        /// transaction of its own.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByScopeBox(ViewPlan levelPlan, Element scopeBox, ElementId elevationViewTypeId, int scale = 48)
        {
            var doc = levelPlan.Document;
            IList<ViewSection> cardinalViewIds = new List<ViewSection>();

            // Project north is (0,1,0) turned by the angle of the active project location at the
            // origin.
            var projAngle = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero).Angle;
            var northDir = new XYZ(0, 1, 0);
            var rotation = XYZUtil.RotateUnitVector2D(northDir, projAngle);

            var curveLoopTest = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);

            // With no usable loop, an empty list is returned and no markers are created.
            if (curveLoopTest == null) return cardinalViewIds;

            IList<CurveLoop> loop = new List<CurveLoop>() { curveLoopTest };
            // The extrusion height of one unit only matters for producing side faces; top and
            // bottom faces are filtered out next.
            var testSolid = GeometryCreationUtilities.CreateExtrusionGeometry(loop, XYZ.BasisZ, 1);
            var faceListA = testSolid.Faces.ToList().Where(f =>
            {
                var facePoint = FaceUtil.GetFaceCenter(f);
                var faceDirection = f.ComputeNormal(facePoint);
                return !faceDirection.IsAlmostEqualTo(XYZ.BasisZ) && !faceDirection.IsAlmostEqualTo(-XYZ.BasisZ);
            }).ToList();

            IEnumerable<string> compassDir = new string[] { "East", "South", "West", "North" };
            double findAngleToRotate = ViewUtil.FindAngleToRotate(curveLoopTest);
            // The first target direction is project north turned by -90 degrees, and each later
            // loop pass turns it another -90 degrees.
            var directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(rotation, MathExtensions.Angle2Rads(-90));
            int i = 0;
            foreach (var direction in compassDir)
            {
                // Picks the side face whose normal makes the smallest angle with the current
                // target direction.
                var face = faceListA.OrderBy(f => f.ComputeNormal(FaceUtil.GetFaceCenter(f)).AngleTo(directionToMatchFaceNormal)).FirstOrDefault();
                var elevation = CreateElevationMarkerAtFace(face, levelPlan, elevationViewTypeId, scale, findAngleToRotate);
                var viewSection = elevation.CreateElevation(doc, levelPlan.Id, i);
                cardinalViewIds.Add(viewSection);
                directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(directionToMatchFaceNormal, MathExtensions.Angle2Rads(-90));
                i++;
            }

            return cardinalViewIds;
        }

        /// <summary>
        /// Extrudes the scope box into a solid and keeps one side face per normal axis. It then
        /// creates two sections through the solid's centroid, one facing each kept normal, sized
        /// from the edges of those faces. Each section is tied to the scope box.
        /// </summary>
        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, ElementId viewFamilyTypeId)
        {
            var doc = plan.Document;
            IList<ViewSection> sectionViewIds = new List<ViewSection>();
            using (var t = new Transaction(doc).SetErrorHandling())
            {

                var testSolid = MakeCubeFromScopeBox(plan, scopeBox);

                IList<Face> faceListA = testSolid.Faces.ToList().Where(f =>
                {
                    var facePoint = FaceUtil.GetFaceCenter(f);
                    var faceDirection = f.ComputeNormal(facePoint);
                    return !faceDirection.IsAlmostEqualTo(XYZ.BasisZ) && !faceDirection.IsAlmostEqualTo(-XYZ.BasisZ);
                }).ToList();

                var faceListB = new List<Face> { };
                foreach (var f in faceListA)
                {
                    // Faces whose normal is parallel to one already kept are skipped, so opposite
                    // faces of the box collapse to one entry per axis.
                    if (!faceListB.Any(x => x.FaceNormal().IsParallel(f.FaceNormal())))
                        faceListB.Add(f);
                }

                var center = testSolid.ComputeCentroid();

                var firstFaceX = faceListB[0];
                var faceNormal = firstFaceX.FaceNormal();
                var firstFaceXEdge = faceListB[0].GetEdgesAsCurveLoops().First();
                var sectionDepth = 1.0;
                var sectionHeight = 1.0;
                // Vertical edges are visited first to record the height, then the first horizontal
                // edge sets the depth and ends the loop; 1.0 remains when no such edge exists.
                foreach (var loop in firstFaceXEdge.OrderBy(c => c.Direction().IsParallel(XYZ.BasisZ) ? 0 : 1))
                {
                    if (loop.Direction().IsParallel(XYZ.BasisZ))
                        sectionHeight = loop.Length;
                    else
                    {
                        sectionDepth = loop.Length;
                        break;
                    }
                }

                var firstFaceY = faceListB[1];
                var faceNormal2 = firstFaceY.FaceNormal();
                var firstFaceYEdge = faceListB[1].GetEdgesAsCurveLoops().First();
                var sectionWidth = 1.0;
                foreach (var loop in firstFaceYEdge)
                {
                    if (!loop.Direction().IsParallel(XYZ.BasisZ))
                    {
                        sectionWidth = loop.Length;
                        break;
                    }
                }

                // The transaction opens only after all geometry has been measured, just before
                // elements are created.
                if (!doc.IsModifiable) t.Start("Create Elevation Views");
                var elId = scopeBox.Id;

                // Width and depth swap between the two sections. If the first kept face faces
                // along X on a 40 by 30 box (X by Y), 12 high, the first section is 30 wide and 40
                // deep and the second is 40 wide and 30 deep.
                var viewSection = CreateSection(doc, viewFamilyTypeId, center, faceNormal, sectionDepth, sectionHeight, sectionWidth);
                var p6 = viewSection.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                p6.Set(elId);
                sectionViewIds.Add(viewSection);
                var viewSection2 = CreateSection(doc, viewFamilyTypeId, center, faceNormal2, sectionWidth, sectionHeight, sectionDepth);
                var p7 = viewSection2.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
                p7.Set(elId);
                sectionViewIds.Add(viewSection2);
                if (t.HasStarted()) t.Commit();
            }

            return sectionViewIds;
        }

        /// <summary>
        /// The string is resolved as a unique id, and the found element's Id is used as the section
        /// view family type.
        /// </summary>
        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, string sectionViewId)
        {
            var doc = plan.Document;
            var baseSectionViewId = doc.GetElement(sectionViewId);
            return CreateSectionsByScopeBox(plan, scopeBox, baseSectionViewId.Id);
        }

        /// <summary>
        /// Reads the scope box curves as drawn in levelPlan and drops each line to the lowest start
        /// point height. The flattened lines are then ordered into one continuous loop.
        /// </summary>
        public static CurveLoop MakeCurveLoopFromScopeBoxInPlanView(ViewPlan levelPlan, Element scopeBox)
        {
            var opt = new Options() { View = levelPlan };
            var scopeBoxBoundary = scopeBox.get_Geometry(opt).Cast<Curve>().ToList();
            var zMin = scopeBoxBoundary.Min(c => c.GetEndPoint(0).Z);
            IList<Curve> flatCurves = new List<Curve>();
            foreach (var curve in scopeBoxBoundary)
            {
                // Only Line curves are kept; any other curve type is left out of the loop.
                if (curve is Line line)
                {
                    var start = line.GetEndPoint(0);
                    var startPnt = new XYZ(start.X, start.Y, zMin);
                    var end = line.GetEndPoint(1);
                    var endPnt = new XYZ(end.X, end.Y, zMin);
                    var newLine = Line.CreateBound(startPnt, endPnt);
                    flatCurves.Add(newLine);
                }
            }

            return CurveUtil.OrderCurvesIntoContinuousCurveLoop(flatCurves);
        }

        /// <summary>
        /// The flat loop at the lowest height is extruded upward by the span of start point
        /// heights. Curves starting at z 0 and z 10 give a solid 10 tall.
        /// </summary>
        public static Solid MakeCubeFromScopeBox(ViewPlan levelPlan, Element scopeBox)
        {
            var opt = new Options() { View = levelPlan };
            var scopeBoxBoundary = scopeBox.get_Geometry(opt).Cast<Curve>().ToList();
            var zMin = scopeBoxBoundary.Min(c => c.GetEndPoint(0).Z);
            var zMax = scopeBoxBoundary.Max(c => c.GetEndPoint(0).Z);
            var loop = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);

            IList<CurveLoop> bound = new List<CurveLoop> { loop };
            return GeometryCreationUtilities.CreateExtrusionGeometry(bound, XYZ.BasisZ, zMax - zMin);
        }

        /// <summary>
        /// Finds the level's extents from a temporary 3D view and places four elevation markers at
        /// the midpoints of the edges of that box, at the level's elevation. Throws
        /// ArgumentException when levelPlan is null.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByLevel(ViewPlan levelPlan, ElementId elevationViewTypeId, IList<string> existingViewNames, double cropOffset, int scale = 48)
        {
            if (levelPlan == null) throw new ArgumentException("Plan not found.", nameof(levelPlan));
            var doc = levelPlan.Document;
            var level = levelPlan.GenLevel;
            IList<ViewSection> cardinalViewIds = new List<ViewSection>();

            using (var t = new Transaction(doc).SetErrorHandling())
            {
                // The 3D view created here is rolled back below; the document is modifiable at
                // this point, so CreateLevel3DView runs inside this transaction without starting
                // its own.
                t.Start("TEMP DO NOT COMMIT");
                var threeDViewTypeId = ViewUtil.GetViewTypeIdByType(doc, ViewType.ThreeD);
                View3D levelIso = CreateLevel3DView(level, threeDViewTypeId, cropOffset);

                // We need to regenerate the document to make sure the crop boundary updates to the view.
                // We can roll back the transaction later.
                doc.Regenerate();

                // Get Bounding Box
                BoundingBoxXYZ levelBounding = level.get_BoundingBox(levelIso);
                // The min and max points are copied out as plain values before the rollback
                // removes the temporary view.
                XYZ levelBoundingMin = levelBounding.Min;
                XYZ levelBoundingMax = levelBounding.Max;

                // Rollback the doc to revert the temp crop box
                t.RollBack();

                // Unit of feet
                var zDefault = level.ProjectElevation;
                // Midpoints of the box's sides at level height. With min (0,0), max (100,60) and
                // elevation 10, east is (100,30,10), south (50,0,10), west (0,30,10) and north
                // (50,60,10).
                var maxPoint = new XYZ(levelBoundingMax.X, levelBoundingMax.Y, zDefault);
                var minPoint = new XYZ(levelBoundingMin.X, levelBoundingMin.Y, zDefault);
                var midPoint = new XYZ(levelBoundingMin.X, levelBoundingMax.Y, zDefault);
                var midPoint2 = new XYZ(levelBoundingMax.X, levelBoundingMin.Y, zDefault);
                var eastPoint = ThirdParty.Revit.XYZMath.FindMidPoint(maxPoint, midPoint2);
                var southPoint = ThirdParty.Revit.XYZMath.FindMidPoint(midPoint2, minPoint);
                var westPoint = ThirdParty.Revit.XYZMath.FindMidPoint(minPoint, midPoint);
                var northPoint = ThirdParty.Revit.XYZMath.FindMidPoint(midPoint, maxPoint);

                // After the rollback the transaction can start again, this time for elements that
                // are kept.
                if (!doc.IsModifiable) t.Start("Create Elevation Views");
                var levelName = level.Name;
                IEnumerable<string> compassDir = new string[] { "East", "South", "West", "North" };
                // Names, origins and marker slots are paired by index: the first name goes with
                // westPoint and slot 0, and so on through all four.
                IList<XYZ> cardinalOrigins = new XYZ[] { westPoint, northPoint, eastPoint, southPoint };
                var i = 0;
                foreach (var direction in compassDir)
                {
                    var newElevation = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, cardinalOrigins[i], scale);
                    var newView = newElevation.CreateElevation(doc, levelPlan.Id, i);

                    // Update the view name.
                    newView.UpdateName($"{levelName} - {direction}", existingViewNames);

                    cardinalViewIds.Add(newView);
                    i++;
                }

                if (t.HasStarted()) t.Commit();
            }

            return cardinalViewIds;
        }

        /// <summary>
        /// Creates an isometric view whose section box covers the level up to the level named in
        /// its up-to-level parameter, or 10 feet above when none is set. The box is grown by
        /// cropOffset on every side.
        /// </summary>
        public static View3D CreateLevel3DView(Level level, ElementId threeDViewType, double cropOffset)
        {
            var doc = level.Document;
            View3D levelIso;
            using (var t = new Transaction(doc).SetErrorHandling())
            {
                if (!doc.IsModifiable) t.Start(nameof(CreateLevel3DView));
                // Create an isometric view
                levelIso = View3D.CreateIsometric(doc, threeDViewType);

                // We need to regenerate the document to make sure the crop boundary updates to the view.
                doc.Regenerate();
                var levelBounding = level.get_BoundingBox(levelIso);
                // Reads the level set as this level's up-to level; a null result selects the fixed
                // height fallback below.
                var getAboveLevel = (Level)doc.GetElement(level.get_Parameter(BuiltInParameter.LEVEL_UP_TO_LEVEL)
                    .AsElementId());

                var min = levelBounding.Min - new XYZ(cropOffset, cropOffset, cropOffset);
                XYZ max;
                if (getAboveLevel != null)
                {
                    var aboveLvlBounding = getAboveLevel.get_BoundingBox(levelIso);
                    max = aboveLvlBounding.Max;
                }
                else
                {
                    // With no level above, a level box whose max z is 0 and cropOffset 1 gives a
                    // section box max z of 0 + 10 + 1 = 11.
                    max = levelBounding.Max + 10 * XYZ.BasisZ;
                }
                max = max + new XYZ(cropOffset, cropOffset, cropOffset);

                var boundingBox = new BoundingBoxXYZ()
                {
                    Enabled = true,
                    Max = max,
                    Min = min
                };

                levelIso.SetSectionBox(boundingBox);
                if (t.HasStarted()) t.Commit();
            }

            return levelIso;
        }

        #region Helper Methods
        /// <summary>
        /// Places an elevation marker one unit off the center of the face along its normal, at the
        /// plan level's elevation. It then rotates the marker about a vertical axis by
        /// findAngleToRotate. Returns null when the marker could not be created.
        /// </summary>
        public static ElevationMarker CreateElevationMarkerAtFace(Face face, ViewPlan plan, ElementId elevationViewTypeId, int scale, double findAngleToRotate)
        {
            var doc = plan.Document;
            var facePoint = FaceUtil.GetFaceCenter(face);
            var faceNormal = face.ComputeNormal(facePoint);
            var f = face.Evaluate(facePoint);
            // The face point keeps its X and Y, but its height is replaced by the level elevation
            // before the normal offset is added.
            var origin = new XYZ(f.X, f.Y, plan.GenLevel.ProjectElevation) + faceNormal.Normalize();
            var elevation = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, origin, scale);
            if (elevation == null) return null;
            var axis = Line.CreateBound(origin, origin + XYZ.BasisZ);
            // Same split as in the room elevations: an angle between 3 and 3.3 radians is applied
            // as two half turns.
            if (findAngleToRotate > 3 && findAngleToRotate < 3.3)
            {
                findAngleToRotate = findAngleToRotate / 2;
                ElementTransformUtils.RotateElement(doc, elevation.Id, axis, findAngleToRotate);
            }
            ElementTransformUtils.RotateElement(doc, elevation.Id, axis, findAngleToRotate);
            return elevation;
        }

        /// <summary>
        /// Builds a frame at pt whose Z axis is the view direction, with X and Y taken from the
        /// right and up directions derived from it.
        /// </summary>
        private static Transform GenerateSectionTransform(XYZ pt, XYZ viewDir)
        {
            var transform = Transform.Identity;
            transform.Origin = pt;
            var xdir = ThirdParty.Revit.XYZMath.FindRightDirection(viewDir);
            var ydir = ThirdParty.Revit.XYZMath.FindUpDirection(viewDir);
            transform.set_Basis(0, xdir);
            transform.set_Basis(1, ydir);
            transform.set_Basis(2, viewDir);
            return transform;
        }

        /// <summary>
        /// The local box is centered on width and height and runs from the center point forward by
        /// depth along the view direction.
        /// </summary>
        private static BoundingBoxXYZ GenerateSectionBoundingBox(XYZ centerPt, XYZ viewDirection, double width, double height, double depth)
        {
            var sectionBox = new BoundingBoxXYZ();

            sectionBox.Enabled = true;
            // Width 30, height 12 and depth 40 give a local min of (-15,-6,0) and a max of
            // (15,6,40).
            var v = new XYZ(width / 2, height / 2, depth);
            var w = new XYZ(-width / 2, -height / 2, 0);
            sectionBox.Max = v;
            sectionBox.Min = w;


            // Generate Transform
            var transform = GenerateSectionTransform(centerPt, viewDirection);
            if (transform == null) return null;

            sectionBox.Transform = transform; 
            return sectionBox;
        }

        /// <summary>
        /// Returns null when no box could be built; otherwise the section is created from the
        /// oriented box. This needs an open transaction.
        /// </summary>
        public static ViewSection CreateSection(Document doc, ElementId viewFamilyTypeId, XYZ centerPt, XYZ viewDir, double width, double height, double depth)
        {
            var box = GenerateSectionBoundingBox(centerPt, viewDir, width, height, depth);
            if (box == null) return null;
            return ViewSection.CreateSection(doc, viewFamilyTypeId, box);
        }

        #endregion
    }
}
