/*
 * Works out where to place a tag for one Revit element in a view, and which way it faces. The
 * constructor does all the work at once. It finds the element's center, mapped into host
 * coordinates when the element is linked, and keeps it as the leader end. It then pushes that
 * center by the configured offset in a direction picked from the view type and the element kind.
 * Center finding tries, in order, location, geometry solids or instances, and the view bounding
 * box. When no center is found, null flows through to the tag point.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    /// <summary>
    /// Every result is a settable property, so callers can adjust a placement after the constructor
    /// has filled it in.
    /// </summary>
    public class TagElement
    {
        /// <summary>
        /// Null when no center could be found; otherwise the center moved by the offset setting.
        /// </summary>
        public XYZ TagPoint { get; set; }
        /// <summary>
        /// The center before any offset. It stays null for room tags.
        /// </summary>
        public XYZ LeaderEndPoint { get; set; }
        public Element ElementBeingTagged { get; set; }
        public XYZ FacingDirection { get; set; }
        public Element TagType { get; set; }
        public BuiltInCategory TagCategory { get; set; }
        public BuiltInCategory CategoryBeingTagged { get; set; }
        public bool IsLinkedElement { get; set; }
        public string LinkedModelName { get; set; }
        /// <summary>
        /// Filled only when the tagged category is rebar and the element really is a Rebar with
        /// sub-elements.
        /// </summary>
        public Reference StoredReference { get; set; }

        public TagElement(Element element, Element tagType, View view, BuiltInCategory tagCategory,
            BuiltInCategory categoryBeingTagged, TagCreationSetting settings, bool isLinkedElement,
            string linkedName = "")
        {
            ElementBeingTagged = element;
            // Depends only on the element, so it can run before the other properties are set.
            StoredReference = categoryBeingTagged == BuiltInCategory.OST_Rebar ? GetRebarSubElementReference(element) : null;
            IsLinkedElement = isLinkedElement;
            LinkedModelName = linkedName;
            // Reads IsLinkedElement and LinkedModelName from the properties, so those two must be
            // assigned first.
            TagPoint = CreateTagPoint(element, IsLinkedElement, LinkedModelName, view, settings);
            TagCategory = tagCategory;
            CategoryBeingTagged = categoryBeingTagged;
            TagType = tagType;
            // Computes the center a second time, on its own path; the result equals the unoffset
            // center that CreateTagPoint started from.
            LeaderEndPoint = tagCategory != BuiltInCategory.OST_RoomTags ?
                FindElementCenter(element, view, IsLinkedElement, LinkedModelName) : null;
            // Chosen by FindElementFacingOrientation's own rules, which can differ from the
            // direction used to offset TagPoint. For walls in plan, for example, the offset goes
            // against the wall orientation while this returns it unnegated.
            FacingDirection = FindElementFacingOrientation(view, element);
        }

        /// <summary>
        /// Sends the element center to the plan rules or the elevation/section rules according to
        /// the view type.
        /// </summary>
        private XYZ CreateTagPoint(Element el, bool isLinkedElement, string linkedName, View view,
            TagCreationSetting settings)
        {
            XYZ point = FindElementCenter(el, view, isLinkedElement, linkedName);
            // With no center there is nothing to offset, so null is returned before the view type
            // is checked.
            if(point == null)
            {
                return null;
            }
            ViewType viewType = view.ViewType;
            // Detail views are split by their up direction: one not parallel to Z is handled like
            // a plan, one parallel to Z like an elevation.
            if(viewType == ViewType.AreaPlan || 
                viewType == ViewType.FloorPlan || 
                viewType == ViewType.EngineeringPlan ||
                viewType == ViewType.CeilingPlan ||
                (viewType == ViewType.Detail && !view.UpDirection.IsParallel(XYZ.BasisZ)))
            {
                return CreateTagPointForPlanView(point, view, el, settings.OffsetFromTag);
            }
            else if(viewType == ViewType.Elevation || 
                viewType == ViewType.Section || 
                (viewType == ViewType.Detail && view.UpDirection.IsParallel(XYZ.BasisZ)))
            {
                return CreateTagPointForElevationAndSection(point, view, el, settings.OffsetFromTag,
                    isLinkedElement, linkedName);
            }
            // Any other view type, such as a 3D view, gets the center unchanged.
            return point;
        }

        /// <summary>
        /// Picks one representative bar's reference from a rebar set.
        /// </summary>
        private Reference GetRebarSubElementReference(Element element)
        {
            // A non-Rebar element gives null even when the category says rebar.
            if(!(element is Rebar rebar))
            {
                return null;
            }

            IList<Subelement> subelements = element.GetSubelements();
            if (subelements.Count == 0)
            {
                return null;
            }
            else if(subelements.Count == 1 || subelements.Count == 2)
            {
                // Return first rebar component if only 1 or 2
                return subelements.FirstOrDefault().GetReference();
            }
            else if(subelements.Count > 2)
            {
                // Return a middle rebar component if more than 2
                // Calculate middle
                int index = subelements.Count / 2;
                // Integer division picks the middle bar: 5 sub-elements give index 2 (the third),
                // and 4 sub-elements also give index 2, the upper of the two middle ones.
                return subelements.ElementAt(index).GetReference();
            }
            return null;
        }

        /// <summary>
        /// The default push direction is down (-Z). Family instances may first have their Z moved
        /// and their direction flipped to up. Other elements keep the center and choose a direction
        /// by type. Every branch returns the center itself when the offset is zero.
        /// </summary>
        private XYZ CreateTagPointForElevationAndSection(XYZ point, View view, Element el,
            double offsetFromTag, bool isLinkedElement, string linkedNameAndId)
        {
            XYZ newPoint = point;
            XYZ direction = XYZ.BasisZ.Negate();
            if(el is FamilyInstance instance)
            {
                // The category is compared through its integer id value.
                if(FamilyElementUtil.GetElementIdInteger(el.Category.Id).Equals((int)BuiltInCategory.OST_StructuralColumns))
                {
                    direction = XYZ.BasisZ;
                    BoundingBoxXYZ boundingBox = instance.get_BoundingBox(view);
                    if (boundingBox != null)
                    {
                        // Keeps X and Y but sets Z to mid-height of the view bounding box. For
                        // example, Min.Z 0 and Max.Z 12 give Z 6.
                        newPoint = new XYZ(newPoint.X, newPoint.Y, boundingBox.Min.Z + (boundingBox.Max.Z - boundingBox.Min.Z) / 2);
                    }
                }
                else
                {
                    // Whether the top level offset parameter exists decides the branch. The
                    // level-based branch below runs only when this parameter is absent, not when
                    // its value is zero.
                    if(instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM) != null)
                    {
                        double heightOffset = instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).AsDouble();
                        if(heightOffset != 0)
                        {
                            direction = XYZ.BasisZ;
                            BoundingBoxXYZ boundingBox = instance.get_BoundingBox(view);
                            if (boundingBox != null)
                            {
                                XYZ center = (boundingBox.Max + boundingBox.Min) / 2;
                                newPoint = new XYZ(newPoint.X, newPoint.Y, center.Z);
                            }
                        }
                    }
                    else if(instance.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM) != null)
                    {
                        ElementId id = instance.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM).AsElementId();
                        if(id != null && id != ElementId.InvalidElementId)
                        {
                            Level level = view.Document.GetElement(id) as Level;
                            if(level != null)
                            {
                                double elevation = level.ProjectElevation;
                                // Only an instance whose center sits above its level's elevation
                                // is lifted to the bounding box top and pushed up. Otherwise it
                                // keeps its center and is pushed down.
                                if(newPoint.Z > elevation)
                                {
                                    direction = XYZ.BasisZ;
                                    BoundingBoxXYZ boundingBox = instance.get_BoundingBox(view);
                                    if (boundingBox != null)
                                    {
                                        newPoint = new XYZ(newPoint.X, newPoint.Y, boundingBox.Max.Z);
                                    }
                                }
                            }
                        }
                    }
                }
                // With zero offset the Z-adjusted point is still returned, so the column and
                // top-offset changes take effect even without an offset.
                if (offsetFromTag == 0)
                {
                    return newPoint;
                }
                return Transform.CreateTranslation(direction * offsetFromTag).OfPoint(newPoint);
            }
            // Family instances have all returned by now, so this zero-offset check covers every
            // other element type.
            if(offsetFromTag == 0)
            {
                return newPoint;
            }
            // A wall whose location line runs along a section's view direction is seen end-on and
            // is pushed sideways along the view's right. Other walls are pushed up the view.
            if (el is Wall wall)
            {
                if (wall.Location is LocationCurve locationCurve)
                {
                    Curve curve = locationCurve.Curve;
                    if (curve != null)
                    {
                        if (view.ViewType == ViewType.Section &&
                            curve.Direction().IsParallel(view.ViewDirection))
                        {
                            return Transform.CreateTranslation(view.RightDirection * offsetFromTag).OfPoint(newPoint);
                        }
                        return Transform.CreateTranslation(view.UpDirection * offsetFromTag).OfPoint(newPoint);
                    }
                }
            }
            // direction is still -Z here, so negating it pushes ceilings, floors and rooms upward.
            if(el is Ceiling || el is Floor)
            {
                return Transform.CreateTranslation(direction.Negate() * offsetFromTag).OfPoint(newPoint);
            }
            if(el is Room)
            {
                return Transform.CreateTranslation(direction.Negate() * offsetFromTag).OfPoint(newPoint);
            }
            // Rebar is pushed down along the unchanged -Z direction.
            if(el is Rebar)
            {
                newPoint = Transform.CreateTranslation(direction * offsetFromTag).OfPoint(newPoint);
                return newPoint;
            }
            // Curve-based elements are offset along the vector RotateUnitVector3D gives for the
            // curve direction, with the view direction and -π/2.
            if(el.Location is LocationCurve lineCurve)
            {
                Curve curve = lineCurve.Curve;
                if(curve != null)
                {
                    XYZ vector = curve.Direction().RotateUnitVector3D(view.ViewDirection, -Math.PI / 2);
                    return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                }
            }
            // A fabrication part without a usable curve of its own borrows its host part's curve.
            // If that also fails, it moves along the view's right direction.
            if(el is FabricationPart fabPart)
            {
                if(fabPart.Location is LocationCurve fabPartLocation)
                {
                    Curve curve = fabPartLocation.Curve;
                    if(curve != null)
                    {
                        XYZ vector = curve.Direction().RotateUnitVector3D(view.ViewDirection, -Math.PI / 2);
                        return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                    }
                }
                FabricationHostedInfo hostedInfo = fabPart.GetHostedInfo();
                if(hostedInfo != null)
                {
                    if(el.Document.GetElement(hostedInfo.HostId) is FabricationPart fabPartHost)
                    {
                        if(fabPartHost.Location is LocationCurve fabPartHostLocation)
                        {
                            Curve curve = fabPartHostLocation.Curve;
                            if(curve != null)
                            {
                                XYZ vector = curve.Direction().RotateUnitVector3D(view.ViewDirection, -Math.PI / 2);
                                return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                            }
                        }
                    }
                }
                return newPoint.MovePointByVectorAndDistance(view.RightDirection, offsetFromTag);
            }
            // Anything not matched above is pushed up (+Z).
            return Transform.CreateTranslation(direction.Negate() * offsetFromTag).OfPoint(newPoint);
        }

        /// <summary>
        /// Offsets the plan-view center sideways by element kind. Element types not listed keep the
        /// center.
        /// </summary>
        private XYZ CreateTagPointForPlanView(XYZ centerPoint, View view, Element el, double offsetFromTag)
        {
            XYZ newPoint = centerPoint;

            // Zero offset always gives the center, for every element kind.
            if(offsetFromTag == 0)
            {
                return centerPoint;
            }

            if(el is FamilyInstance instance)
            {
                // Math.Round(…, 0) uses banker's rounding, so a component counts as zero when its
                // size is 0.5 or less. A facing of (0.4, 0.4, 0.82) counts as vertical and falls
                // back to the hand orientation.
                XYZ facingOrientation = instance.FacingOrientation.Normalize();
                if(Math.Round(facingOrientation.X, 0) == 0 && Math.Round(facingOrientation.Y, 0) == 0)
                {
                    facingOrientation = instance.HandOrientation.Normalize();
                }
                return Transform.CreateTranslation(facingOrientation * offsetFromTag).OfPoint(centerPoint);
            }
            if(el is Wall wall)
            {
                // Walls move against their orientation vector.
                return Transform.CreateTranslation(wall.Orientation.Normalize().Negate() * offsetFromTag).OfPoint(centerPoint);
            }
            if(el is Room)
            {
                // Rooms move along the view's right direction.
                return Transform.CreateTranslation(view.RightDirection * offsetFromTag).OfPoint(newPoint);
            }
            if(el.Location is LocationCurve lineCurve)
            {
                Curve curve = lineCurve.Curve;
                if(curve != null)
                {
                    // In plan the curve direction goes through RotateUnitVector2D with -π/2, not
                    // through the 3D variant that uses the view direction.
                    var vector = curve.Direction().RotateUnitVector2D(-Math.PI / 2);
                    return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                }
            }
            // Same host-curve fallback as in elevations, but the last resort is the global X axis,
            // not the view's right.
            if(el is FabricationPart fabPart)
            {
                if(fabPart.Location is LocationCurve fabPartLocation)
                {
                    Curve curve = fabPartLocation.Curve;
                    if(curve != null)
                    {
                        var vector = curve.Direction().RotateUnitVector3D(view.ViewDirection, -Math.PI / 2);
                        return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                    }
                }
                FabricationHostedInfo hostedInfo = fabPart.GetHostedInfo();
                if(hostedInfo != null)
                {
                    if(el.Document.GetElement(hostedInfo.HostId) is FabricationPart fabPartHost)
                    {
                        if(fabPartHost.Location is LocationCurve fabPartHostLocation)
                        {
                            Curve curve = fabPartHostLocation.Curve;
                            if(curve != null)
                            {
                                XYZ vector = curve.Direction().RotateUnitVector3D(view.ViewDirection, -Math.PI / 2);
                                return newPoint.MovePointByVectorAndDistance(vector, offsetFromTag);
                            }
                        }
                    }
                }
                return newPoint.MovePointByVectorAndDistance(XYZ.BasisX, offsetFromTag);
            }
            return centerPoint;
        }

        /// <summary>
        /// In plan views, family instances give their facing direction (hand direction when the
        /// facing is near vertical), walls give their orientation, and everything else gives X. In
        /// every other view type, detail views included whatever their up direction, the result is
        /// +Z, the wall orientation or -Z.
        /// </summary>
        public XYZ FindElementFacingOrientation(View view, Element element)
        {
            if (view.ViewType == ViewType.EngineeringPlan ||
                view.ViewType == ViewType.FloorPlan ||
                view.ViewType == ViewType.CeilingPlan ||
                view.ViewType == ViewType.AreaPlan)
            {
                if (element is FamilyInstance instance)
                {
                    XYZ facingOrientation = instance.FacingOrientation.Normalize();
                    if (Math.Round(facingOrientation.X, 0) == 0 && Math.Round(facingOrientation.Y, 0) == 0)
                    {
                        return instance.HandOrientation.Normalize();
                    }
                    return facingOrientation;
                }
                if (element is Wall wall)
                {
                    return wall.Orientation.Normalize();
                }
            }
            else
            {
                XYZ direction = XYZ.BasisZ.Negate();
                if(element is FamilyInstance instance)
                {
                    // An instance with a nonzero top offset, or with no such parameter at all,
                    // faces up. A zero offset falls through to the -Z default.
                    if (instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM) != null)
                    {
                        double heightOffset = instance.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM).AsDouble();
                        if (heightOffset != 0)
                        {
                            return XYZ.BasisZ;
                        }
                    }
                    else
                    {
                        return XYZ.BasisZ;
                    }
                }
                if(element is Wall wall)
                {
                    return wall.Orientation.Normalize();
                }
                return direction;
            }
            return XYZ.BasisX;
        }

        /// <summary>
        /// Finds an elements center. Will find the transformed point because this can be used
        /// for linked elements. 
        /// </summary>
        public static XYZ FindElementCenter(Element el, View view, bool isLinkedElement, string linkedNameAndId)
        {
            // Works in the element's own document first, then maps the point into the view's
            // document when the element is linked.
            XYZ point = FindElementCenterInOriginalCoordinates(el, view);
            if (point == null)
            {
                return null;
            }
            if (isLinkedElement)
            {
                // The linked model name is passed so CommandHelpers can find the link whose
                // transform applies.
                return CommandHelpers.TransformPointToCurrentDocumentCoordinates(point,
                    view.Document, linkedNameAndId);
            }
            return point;
        }

        /// <summary>
        /// Finds the center point of a family instance from its largest solid.
        /// </summary>
        private static XYZ GetFamilyInstanceCenterPoint(FamilyInstance familyInstance, View view)
        {
            // The largest solid's centroid sets the height, and the location point or bounding box
            // sets X and Y. The location point alone is used when no solid qualifies.
            if (familyInstance == null)
                return null;
            // Hidden geometry is included, so invisible solids can count toward the largest-solid
            // choice.
            Options options = new Options
            {
                View = view,
                IncludeNonVisibleObjects = true
            };
            GeometryElement geoElement = familyInstance.get_Geometry(options);
            var solids = new List<Solid>();
            // Only solids nested in geometry instances (symbol geometry) are collected. Solids at
            // the top level of the geometry are not looked at.
            foreach (GeometryObject geoObject in geoElement)
            {
                if (geoObject is GeometryInstance geoInstance)
                {
                    GeometryElement geoElement2 = geoInstance.GetSymbolGeometry();
                    foreach (GeometryObject geoObject2 in geoElement2)
                    {
                        // A solid whose edges or centroid throws is skipped, and the loop goes on.
                        try
                        {
                            if (!(geoObject2 is Solid solid) || solid.Edges.IsEmpty || solid.ComputeCentroid() == null)
                                continue;

                            solids.Add(solid);
                        }
                        catch (Exception) { }
                    }
                }
            }
            // Picks the first solid with the greatest surface area; ties go to the earliest. On an
            // empty list FirstOrDefault never calls the predicate, so Max is not reached.
            Solid whichSolid = solids.FirstOrDefault(x => x.SurfaceArea.Equals(solids.Select(s => s.SurfaceArea).Max()));
            if (!solids.Any() || whichSolid == null)
            {
                if (familyInstance.Location is LocationPoint locationPoint)
                {
                    return (locationPoint as LocationPoint).Point;
                }
                return null;
            }

            // With a location point, X and Y come from it. Without one, the bounding box midpoint
            // is returned at once and the solid's centroid is not used.
            LocationPoint locPoint = familyInstance.Location as LocationPoint;
            XYZ centerPoint = null;
            if (locPoint != null)
            {
                centerPoint = locPoint.Point;
            }
            else
            {
                BoundingBoxXYZ bb = familyInstance.get_BoundingBox(view);
                if (bb != null)
                {
                    Line ln = Line.CreateBound(bb.Max, bb.Min);
                    return ln.Midpoint();
                }
            }

            // The symbol-geometry centroid's Z is raised by the level's project elevation: a
            // centroid Z of 3 on a level at 10 gives 13. With no level found, the raw centroid Z
            // is used.
            var centroid = whichSolid.ComputeCentroid();
            ElementId levelId = familyInstance.LevelId;
            if (familyInstance.Document.GetElement(levelId) is Level level)
            {
                return new XYZ(centerPoint.X, centerPoint.Y, centroid.Z + level.ProjectElevation);
            }
            return new XYZ(centerPoint.X, centerPoint.Y, centroid.Z);
        }

        /// <summary>
        /// Tries center sources in a fixed order: special cases for doors, family instances, rooms
        /// and walls, then location point or curve, grid, railing, geometry, and finally the
        /// bounding box.
        /// </summary>
        private static XYZ FindElementCenterInOriginalCoordinates(Element el, View view)
        {
            XYZ point = null;
            if (el is FamilyInstance familyInstance)
            {
                // A door hosted in a curve-based wall uses its view bounding box, not its
                // location. A null box gives null at once.
                if (FamilyElementUtil.GetElementIdInteger(familyInstance.Category.Id).Equals((int)BuiltInCategory.OST_Doors))
                {
                    if (familyInstance.Host is Wall hostedWall)
                    {
                        if (hostedWall.Location is LocationCurve locCurveWall)
                        {
                            BoundingBoxXYZ bBox = familyInstance.get_BoundingBox(view);
                            if(bBox == null)
                            {
                                return null;
                            }
                            if(bBox.ToSolid() != null)
                            {
                                return bBox.ToSolid().ComputeCentroid();
                            }
                            // Reached only when ToSolid gives null. X and Y come from the box
                            // middle and Z from the start of the host wall's line.
                            Line line = Line.CreateBound(bBox.Min, bBox.Max);
                            XYZ midPoint = line.Midpoint();
                            return new XYZ(midPoint.X, midPoint.Y, locCurveWall.Curve.GetEndPoint(0).Z);
                        }
                    }
                }
                if (familyInstance.Location is LocationCurve locCurve)
                {
                    return locCurve.Curve.Midpoint();
                }
                if (familyInstance.Location is LocationPoint locPoint)
                {
                    point = locPoint.Point;
                    // Snaps tiny negative Z values to zero: -0.004 becomes 0, but -0.02 is kept.
                    if(point.Z < 0 && point.Z > -0.01)
                    {
                        point = new XYZ(point.X, point.Y, 0);
                    }
                    return point;
                }
                // Reached only for instances whose location is neither a curve nor a point.
                return GetFamilyInstanceCenterPoint(familyInstance, view);
            }
            if(el is Room room)
            {
                // Only views whose up direction is parallel to Z get a room center here. Rooms in
                // plan views fall through to the generic location-point branch below.
                if(view.UpDirection.IsParallel(XYZ.BasisZ))
                {
                    BoundingBoxXYZ bb = el.get_BoundingBox(view);
                    if(bb != null)
                    {
                        XYZ center = new XYZ((bb.Max.X - bb.Min.X) / 2 + bb.Min.X,
                            (bb.Max.Y - bb.Min.Y) / 2 + bb.Min.Y,
                            (bb.Max.Z - bb.Min.Z) / 2 + bb.Min.Z);
                        return center;
                    }
                    if(el.Location is LocationPoint locationPoint)
                    {
                        // Without a bounding box, the room's location point is lifted by half its
                        // unbounded height.
                        return locationPoint.Point.MovePointByVectorAndDistance(XYZ.BasisZ,
                            room.UnboundedHeight / 2);
                    }
                }
            }
            if(el is Wall wall)
            {
                // In views whose up direction is parallel to Z, a wall's center is raised from its
                // base line to mid-height.
                if(view.UpDirection.IsParallel(XYZ.BasisZ))
                {
                    if(el.Location is LocationCurve locCurve)
                    {
                        XYZ curveMidpoint = locCurve.Curve.Midpoint();
                        if(curveMidpoint != null)
                        {
                            // The height comes from the wall's user height parameter. If it is
                            // missing, the height is 0 and the point stays at the base.
                            var topZ = curveMidpoint.Z + (el.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0);
                            var bottomZ = curveMidpoint.Z;
                            // Unclipped mid-height: a base at 0 with height 10 gives Z 5.
                            var unadjustedMid = curveMidpoint.MovePointByVectorAndDistance(XYZ.BasisZ, (topZ - bottomZ) / 2);
                            // With an active crop box, the height range is clipped to the view
                            // bounds. For a wall from 0 to 10 and a crop from 2 to 6, topZ becomes
                            // 6 and bottomZ 2, and the point rises (6-2)/2 = 2 from the base.
                            if(view.CropBoxActive)
                            {
                                BoundingBoxXYZ viewBB = CommandHelpers.GetViewBoundingBox(view);
                                if(viewBB != null)
                                {
                                    // If the View's Crop Box shows the whole wall
                                    if (bottomZ >= viewBB.Min.Z && topZ <= viewBB.Max.Z)
                                    {
                                        curveMidpoint = unadjustedMid;
                                    }
                                    else
                                    {
                                        // Figure how much of the wall is shown in the Crop Box
                                        if (topZ > viewBB.Max.Z)
                                        {
                                            topZ = viewBB.Max.Z;
                                        }
                                        if (bottomZ < viewBB.Min.Z)
                                        {
                                            bottomZ = viewBB.Min.Z;
                                        }
                                        curveMidpoint = curveMidpoint.MovePointByVectorAndDistance(XYZ.BasisZ, (topZ - bottomZ) / 2);
                                    }
                                }
                            }
                            else
                            {
                                curveMidpoint = unadjustedMid;
                            }
                            return curveMidpoint;
                        }
                    }
                }
            }
            if(el.Location is LocationPoint locPnt)
            {
                return locPnt.Point;
            }
            if(el.Location is LocationCurve locCurv)
            {
                return locCurv.Curve.Midpoint();
            }
            if(el is Grid grid)
            {
                return grid.Curve.Midpoint();
            }
            if(el is Railing railing)
            {
                // A railing uses the midpoint of the first curve of its path.
                return railing.GetPath().FirstOrDefault().Midpoint();
            }
            // The rebar bounding box center is only stored here. The geometry loop below can still
            // return first, and this value is used only if it does not.
            if(el is Rebar rebar)
            {
                BoundingBoxXYZ boundingBox = el.get_BoundingBox(view);
                if(boundingBox != null)
                {
                    point = (boundingBox.Max + boundingBox.Min) / 2;
                }
            }
            // Default options with no view. The first solid or geometry instance met decides the
            // result.
            Options options = new Options();
            GeometryElement geoElement = el.get_Geometry(options);
            foreach (GeometryObject geoObject in geoElement)
            {
                try
                {
                    if (geoObject is Solid solid)
                    {
                        var centroid = solid.ComputeCentroid();
                        // For ceilings and floors, the solid centroid keeps X and Y, but Z is the
                        // level elevation plus the height-offset parameter. An offset of 9 on a
                        // level at 100 gives Z 109.
                        if(el is Ceiling ceiling)
                        {
                            Level level = ceiling.Document.GetElement(ceiling.LevelId) as Level;
                            double heightOffset = ceiling.get_Parameter(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM).AsDouble();
                            double levelHeight = heightOffset + level.ProjectElevation;
                            centroid = new XYZ(centroid.X, centroid.Y, levelHeight);
                        }
                        else if(el is Floor floor)
                        {
                            Level level = floor.Document.GetElement(floor.LevelId) as Level;
                            double heightOffset = floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
                            double levelHeight = heightOffset + level.ProjectElevation;
                            centroid = new XYZ(centroid.X, centroid.Y, levelHeight);
                        }
                        return centroid;
                    }
                    else if(geoObject is GeometryInstance geoInstance)
                    {
                        // A geometry instance gives its transform's origin, not a centroid.
                        return geoInstance.Transform.Origin;
                    }
                }
                catch (Exception) { }
            }
            // The last fallback is the view bounding box center. If the box is also null, the
            // result is null and the tag point becomes null.
            if(point == null)
            {
                var bb = el.get_BoundingBox(view);
                if(bb != null)
                {
                    point = (bb.Max + bb.Min) / 2;
                }
            }
            return point;
        }
    }
}
