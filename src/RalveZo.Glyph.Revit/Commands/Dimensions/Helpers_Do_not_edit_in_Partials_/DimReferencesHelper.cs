/*
 * Builds Revit ReferenceArrays for automated dimension strings, choosing references by the
 * category of the elements being dimensioned and by the selected reference options.
 * GetDimElementReferences is the entry point: it calls GetDimensionReferenceBasedOnSettings, which
 * dispatches on BuiltInCategory to family-instance, wall, door/window, edge, element or railing
 * helpers. Unless the tie condition is TieToWall or the category is grids, it then appends grid
 * and level references through AddGridOrLevelsReferences. Most wall-layer references are rebuilt
 * as stable-representation strings from the wall's UniqueId and parsed back with
 * Reference.ParseFromStableRepresentation, with core exterior and interior picks driven by a
 * static lookup table. The core helpers also add points to
 * dimensionRefinery.Settings.PointsToReviseWallReferences, which is the only shared state this
 * class changes.
 */
using Autodesk.Revit.DB;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using ThirdParty.Revit;
using Autodesk.Revit.Attributes;
using RalveZo.Revit.Geometry;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Enums;
using ViewType = Autodesk.Revit.DB.ViewType;
using RalveZo.Glyph.Core;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    public static partial class DimReferencesHelper
    {
        /// <summary>
        /// Takes only the first reference of the requested type. If the instance has none, it
        /// returns null and the out line stays null. Otherwise GetReferencePlaneLine supplies both
        /// results, so the returned reference belongs to the matching line in the symbol geometry,
        /// not to the instance reference found here.
        /// </summary>
        internal static Reference GetSpecialFamilyReference(View view, FamilyInstance inst, FamilyInstanceReferenceType refType, out Line referencePlaneLine)
        {
            var doc = view.Document;
            referencePlaneLine = null;
            var refToUse = inst.GetReferences(refType).FirstOrDefault();
            if (refToUse == null)
            {
                return null;
            }

            return GetReferencePlaneLine(view, inst, refToUse, out referencePlaneLine);
        }

        /// <summary>
        /// The line, in the instance's geometry, of the reference plane that a reference of the instance stands for, and the line's own reference.
        /// </summary>
        internal static Reference GetReferencePlaneLine(View view, FamilyInstance inst, Reference refToUse, out Line referencePlaneLine)
        {
            var doc = view.Document;
            referencePlaneLine = null;
            var stableRef = refToUse.ConvertToStableRepresentation(doc)
                .Replace("SURFACE", "LINEAR");
            // ComputeReferences is required for l.Reference to be filled in.
            // IncludeNonVisibleObjects keeps lines that are not visible in the view, so they can
            // still be matched. Setting View returns the geometry as it appears in that view.
            var opt = new Options
            {
                ComputeReferences = true,
                View = view,
                IncludeNonVisibleObjects = true
            };
            // Only the first GeometryInstance of the instance is searched. Other geometry objects
            // at the top level are ignored.
            var geomObj = inst.get_Geometry(opt).FirstOrDefault(g => g is GeometryInstance);
            if (!(geomObj is GeometryInstance instance))
            {
                return null;
            }
            // Symbol geometry is in the family's own coordinates. That is why a matching line is
            // moved by GetTotalTransform before it is handed back, so callers receive it in model
            // coordinates.
            var instGeom = instance.GetSymbolGeometry();
            if (instGeom == null)
            {
                return null;
            }

            // The first line whose reference matches wins. Both the transformed line and the
            // line's reference are set together only here, so a non-null out line always comes
            // with a non-null return value.
            foreach (var geomObjInst in instGeom)
            {
                if (geomObjInst is Line l)
                {
                    var refLine = l.Reference;
                    if (refLine != null && refLine.ConvertToStableRepresentation(doc).Equals(stableRef))
                    {
                        referencePlaneLine = l.CreateTransformed(inst.GetTotalTransform()) as Line;
                        return refLine;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Tries every FamilyInstanceReferenceType except NotAReference and keeps a pair only when
        /// a matching line was found. The two outputs stay index-aligned: arr[i] belongs with
        /// refPlaneCurves[i]. Both are empty when the instance has no matchable reference planes.
        /// </summary>
        internal static IList<Reference> GetAllReferencePlanes(FamilyInstance inst, View v, out List<Line> refPlaneCurves)
        {
            IList<Reference> arr = new List<Reference>();
            refPlaneCurves = new List<Line>();
            foreach (FamilyInstanceReferenceType refType in Enum.GetValues(typeof(FamilyInstanceReferenceType)))
            {
                const FamilyInstanceReferenceType Invalid = FamilyInstanceReferenceType.NotAReference;

                if (refType != Invalid)
                {
                    // The filter checks the out line rather than r, because GetReferencePlaneLine
                    // sets the line only in the branch that also returns a reference.
                    Reference r = GetSpecialFamilyReference(v, inst, refType, out Line refPlaneCurve);
                    if (refPlaneCurve != null)
                    {
                        arr.Add(r);
                        refPlaneCurves.Add(refPlaneCurve);
                    }
                }
            }
            return arr;
        }
        /// <summary>
        /// Casts categoryId to BuiltInCategory and routes to one helper per category. For a
        /// category that is not listed, it logs a failed TaskLog and returns null, not an empty
        /// array, so callers must handle null.
        /// </summary>
        public static ReferenceArray GetDimensionReferenceBasedOnSettings(View view, DimensionRefinery dimensionRefinery, int categoryId, List<int> references)
        {
            var elements = dimensionRefinery.ElementsBeingDimensioned;
            BuiltInCategory category = (BuiltInCategory)categoryId;
            switch (category)
            {
                // Casework, generic models, furniture, specialty equipment, electrical and
                // lighting fixtures and equipment, and plumbing fixtures all share
                // GetFamilyInstanceReferences. Doors and windows share GetDoorOrWindowReferences.
                case BuiltInCategory.OST_Casework: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_Walls: return GetWallDimensionReferences(view, dimensionRefinery, references);
                case BuiltInCategory.OST_Doors: return GetDoorOrWindowReferences(view, dimensionRefinery.ElementsBeingDimensioned, dimensionRefinery.Line, references);
                case BuiltInCategory.OST_Windows: return GetDoorOrWindowReferences(view, dimensionRefinery.ElementsBeingDimensioned, dimensionRefinery.Line, references);
                case BuiltInCategory.OST_GenericModel: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_Furniture: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_SpecialityEquipment: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_ElectricalFixtures: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_ElectricalEquipment: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_LightingFixtures: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_PlumbingFixtures: return GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references);
                // Floors, ceilings and structural foundations use the Edge already stored on each
                // DimElement. Grids and levels use whole-element references, and railings choose
                // between faces and curve end points.
                case BuiltInCategory.OST_Floors: return GetEdgeReferences(elements);
                case BuiltInCategory.OST_Ceilings: return GetEdgeReferences(elements);
                case BuiltInCategory.OST_StructuralFoundation: return GetEdgeReferences(elements);
                case BuiltInCategory.OST_Grids: return GetElementReferences(elements);
                case BuiltInCategory.OST_Levels: return GetElementReferences(elements);
                case BuiltInCategory.OST_StairsRailing: return GetRailingReferences(elements);
                default:
                    // The TaskLog carries the category id as its ElementId, so the log shows which
                    // category had no reference mapping.
                    GlyphLogger.Log(new TaskLog
                    {
                        ElementId = categoryId.ToString(),
                        ElementAction = ElementAction.CategorySupported,
                        Status = Status.Failed,
                        Notes = $"Category {category} reference is not set"
                    });
                    return null;
            }
        }
        /// <summary>
        /// Collects the Bottom and Top family references of each casework instance and keeps at
        /// most one reference per rounded height. Bottoms and tops share the same height list.
        /// elements[0] is read to get the document, so an empty list throws before any work is
        /// done.
        /// </summary>
        public static ReferenceArray GetBottomAndTopCaseworkReferences(IList<DimElement> elements)
        {
            var refArray = new ReferenceArray();
            var planes = new List<double>();
            var doc = elements[0].ModelElement.Element.Document;
            // SketchPlane.Create changes the document, so it needs an open transaction. The
            // transaction is rolled back at the end, so no sketch plane stays in the model; each
            // plane exists only to read the Z of its origin.
            using (var t = new Transaction(doc, "Create sketchplane"))
            {
                t.Start();
                foreach (var element in elements)
                {
                    
                    if (element.ModelElement.Element is FamilyInstance familyInstance)
                    {
                        var botRef = familyInstance.GetReferences(FamilyInstanceReferenceType.Bottom).FirstOrDefault();
                        if (botRef != null)
                        {
                            var sketchPlane = SketchPlane.Create(doc, botRef);
                            if (sketchPlane != null)
                            {
                                var pointOnPlane = sketchPlane.GetPlane().Origin;
                                
                                // Heights are rounded to whole internal units (feet) before
                                // comparing. Math.Round rounds halves to even. For example, a
                                // bottom at Z 0.3 gives 0, and a top at Z 0.5 also gives 0, so the
                                // top is skipped. A later top at Z 2.6 gives 3 and is appended.
                                if (!planes.Contains(Math.Round(pointOnPlane.Z)))
                                {
                                    refArray.Append(botRef);
                                    planes.Add(Math.Round(pointOnPlane.Z));
                                }
                            }
                        }
                        
                        // The top reference is handled the same way and checked against the same
                        // list. A top whose rounded height equals any earlier bottom or top is
                        // dropped.
                        var topRef = familyInstance.GetReferences(FamilyInstanceReferenceType.Top).FirstOrDefault();
                        if (topRef != null)
                        {
                            var sketchPlane = SketchPlane.Create(doc, topRef);
                            if (sketchPlane != null)
                            {
                                var pointOnPlane = sketchPlane.GetPlane().Origin;
                                
                                if (!planes.Contains(Math.Round(pointOnPlane.Z)))
                                {
                                    refArray.Append(topRef);
                                    planes.Add(Math.Round(pointOnPlane.Z));
                                }
                            }
                        }
                    }
                }
                t.RollBack();
            }
            return refArray;
        }
        /// <summary>
        /// Appends one Edge reference per DimElement, in input order, with no filtering. Every
        /// DimElement must carry an Edge, or the loop throws on dimElement.Edge.Reference.
        /// </summary>
        public static ReferenceArray GetEdgeReferences(IList<DimElement> dimElements)
        {
            var refArray = new ReferenceArray();
            foreach (var dimElement in dimElements)
            {
                var reference = dimElement.Edge.Reference;
                refArray.Append(reference);
            }
            return refArray;
        }
        /// <summary>
        /// The same pattern using each DimElement's Face. Every element must carry a Face.
        /// </summary>
        public static ReferenceArray GetFaceReferences(IList<DimElement> dimElements)
        {
            var refArray = new ReferenceArray();
            foreach (var dimElement in dimElements)
            {
                var reference = dimElement.Face.Reference;
                refArray.Append(reference);
            }
            return refArray;
        }
        /// <summary>
        /// Only the first element decides the mode. If it has a Face, face references of all
        /// elements are returned. Otherwise the two end-point references (indices 0 and 1) of that
        /// first element's ElementCurve form the array. An empty list, or a first element with
        /// neither Face nor curve, gives an empty array.
        /// </summary>
        public static ReferenceArray GetRailingReferences(IList<DimElement> dimElements)
        {
            var railing = dimElements.FirstOrDefault();
            if (railing == null)
            {
                return new ReferenceArray();
            }
            if (railing.Face != null)
            {
                return GetFaceReferences(dimElements);
            }
            if (railing.ElementCurve == null)
            {
                return new ReferenceArray();
            }
            ReferenceArray webReference = new ReferenceArray();
            webReference.Append(railing.ElementCurve.GetEndPointReference(0));
            webReference.Append(railing.ElementCurve.GetEndPointReference(1));
            return webReference;
        }
        /// <summary>
        /// Views whose up direction is parallel to Z are sent to the elevation variant. In other
        /// views each door or window contributes either one family reference or exactly two
        /// rough-opening wall edges, depending on how many reference options were selected.
        /// </summary>
        public static ReferenceArray GetDoorOrWindowReferences(View view, IList<DimElement> dimElements, Line dimensionLine, List<int> references)
        {
            if (view.UpDirection.IsParallel(XYZ.BasisZ))
            {
                return GetDoorOrWindowElevationReferences(view, dimElements, dimensionLine);
            }
            var refArray = new ReferenceArray();
            foreach (var dElement in dimElements)
            {
                // With exactly one selected option, the value of that option is not read. The
                // family reference type at index 1 of Enum.GetValues is always used, and it is
                // appended only if the instance has a reference of that type.
                if (references.Count.Equals(1))
                {
                    if (DoesReferencePlaneExistInFamily(dElement.ModelElement.Element as FamilyInstance, 1, out var type))
                    {
                        refArray.Append(GetSpecialFamilyReference(view, dElement.ModelElement.Element as FamilyInstance, type, out var line));
                    }
                    continue;
                }
                // GetRoughOpeningsDoorOrWindowReference returns up to two references. Any result
                // whose count is not exactly two is dropped for that element, so an element never
                // adds a single edge here.
                var roText = GetRoughOpeningsDoorOrWindowReference(view, dElement);
                if (roText.Count == 2)
                {
                    foreach (var texts in roText)
                    {
                        refArray.Append(texts);
                    }
                }
            }
            return refArray;
        }
        /// <summary>
        /// Only the first element is used. For a dimension line parallel to Z, it takes the symbol
        /// lines that have references and run along the view's right direction, then returns the
        /// lowest and highest of them. Otherwise, or when no such lines exist, it falls back to
        /// rough-opening wall edges.
        /// </summary>
        public static ReferenceArray GetDoorOrWindowElevationReferences(View view, IList<DimElement> dimElements, Line dimensionLine)
        {
            var dimElement = dimElements.FirstOrDefault();
            // Returns an empty array when the list is empty or the first element is not a
            // FamilyInstance.
            if (!(dimElement?.ModelElement.Element is FamilyInstance familyInstance))
            {
                return new ReferenceArray();
            }
            
            var refArray = new ReferenceArray();
            if (dimensionLine.Direction.IsParallel(XYZ.BasisZ))
            {
                Options opt = new Options();
                opt.ComputeReferences = true;
                opt.IncludeNonVisibleObjects = true;
                opt.View = view;

                foreach (var geomObj in familyInstance.get_Geometry(opt))
                {
                    if (geomObj is GeometryInstance gInst)
                    {
                        // Lines are filtered by direction only, so lines from anywhere in the
                        // symbol geometry can qualify. Only the first GeometryInstance that yields
                        // at least one line is used.
                        var lines = gInst.GetSymbolGeometry().OfType<Line>().Where(l => l.Reference != null && l.Direction.IsParallel(view.RightDirection))
                            .ToList();
                        if (lines.Any())
                        {
                            // Sorting by origin Z picks the extremes. For lines at Z 0, 3 and 7,
                            // the references of the 0 and 7 lines are appended. If only one line
                            // qualifies, its reference is appended twice.
                            var orderedLines = lines.OrderBy(x => x.Origin.Z).ToList();
                            refArray.Append(orderedLines.First().Reference);
                            refArray.Append(orderedLines.Last().Reference);
                            return refArray;
                        }
                    }
                }
            }
            // This point is reached for dimension lines not parallel to Z and for vertical ones
            // where no qualifying symbol line was found. The wall-edge references are appended in
            // the order they were found.
            var roText = GetRoughOpeningsDoorOrWindowReference(view, dimElement);
            if (!roText.Any())
            {
                return refArray;
            }
            foreach (var texts in roText)
            {
                refArray.Append(texts);
            }
            return refArray;
            
        }
        /// <summary>
        /// Finds the host wall's horizontal edges near the two sides of the opening. The centre of
        /// the opening and its width come from the wall's top edge above the instance when one is
        /// found; otherwise they come from the instance location and its DOOR_WIDTH parameter.
        /// Points are then placed half the width away along the wall direction, one on each side.
        /// </summary>
        public static List<Reference> GetRoughOpeningsDoorOrWindowReference(View view, DimElement dimElement)
        {
            // Returns an empty list for anything that is not a FamilyInstance hosted by a Wall,
            // for non-point instances, for walls without a location curve, and for walls with no
            // horizontal edges.
            if (!(dimElement.ModelElement.Element is FamilyInstance familyInstance) || !(familyInstance.Host is Wall wall))
            {
                return new List<Reference>();
            }

            var refArray = new List<Reference>();
            if (!(familyInstance.Location is LocationPoint lp) || !(wall.Location is LocationCurve lc))
            {
                return refArray;
            }
            WallUtil.GetWallEdges(wall, out var vertEdges, out var horEdges);
            if (!horEdges.Any())
            {
                return refArray;
            }
            // The vertical edge list from WallUtil is passed here, and the edge closest to a point
            // raised by the instance's height becomes the reference for centre and width.
            var topEdge = GetFamilyInstanceTopWallEdge(view, familyInstance, vertEdges);
            var width = topEdge != null ? topEdge.Length : familyInstance.get_Parameter(BuiltInParameter.DOOR_WIDTH).AsDouble();
            var centerPt = topEdge != null ? topEdge.Midpoint() : lp.Point;
            // For example, a 3 ft width centred at (10, 0, 0) on a wall running along +X gives a
            // right point (11.5, 0, 0) and a left point (8.5, 0, 0).
            var rightPoint = XYZUtil.MovePointByVectorAndDistance(centerPt, lc.Curve.Direction(), width / 2.0);
            var leftPoint = XYZUtil.MovePointByVectorAndDistance(centerPt, lc.Curve.CreateReversed().Direction(), width / 2.0);
            var dims = new List<double>();
            foreach (var edge in horEdges)
            {
                // An edge qualifies when it lies within 0.5 internal units (feet) of either side
                // point. Qualifying edges are taken in the order WallUtil returns them.
                if (edge.AsCurve().Distance(rightPoint) < 0.5 ||
                    edge.AsCurve().Distance(leftPoint) < 0.5)
                {
                    // The dedupe key is the edge origin's coordinate across the opening, rounded
                    // to a whole number. It uses Y for walls running along Y and X otherwise, so
                    // two edges at the same rounded position count once.
                    var toCompare = lc.Curve.Direction().IsParallel(XYZ.BasisY) ? Math.Round(((Line)edge.AsCurve()).Origin.Y) : Math.Round(((Line)edge.AsCurve()).Origin.X);
                    if (!dims.Contains(toCompare))
                    {
                        refArray.Add(edge.Reference);
                        // The method stops as soon as two distinct edges are collected. The order
                        // is the order in which the edges were found, not left then right.
                        if (refArray.Count == 2)
                        {
                            return refArray;
                        }
                        dims.Add(toCompare);
                    }
                }
            }
            // With zero or one close edge, the result is replaced by the edge nearest the right
            // point and the edge nearest the left point, with no distance limit. Both can be the
            // same edge. horEdges is known to be non-empty here, so FirstOrDefault never returns
            // null.
            if (refArray.Count <= 1)
            {
                var closestRightPoints = horEdges.OrderBy(e => e.AsCurve().Distance(rightPoint)).ToList();
                var closestLeftPoints = horEdges.OrderBy(e => e.AsCurve().Distance(leftPoint)).ToList();
                refArray = new List<Reference>
                {
                    closestRightPoints.FirstOrDefault().Reference,
                    closestLeftPoints.FirstOrDefault().Reference
                };
            }
            return refArray;
        }      
        /// <summary>
        /// Creates a whole-element Reference for each DimElement, in input order. This is used for
        /// grids and levels.
        /// </summary>
        public static ReferenceArray GetElementReferences(IList<DimElement> dimElements)
        {
            var refArray = new ReferenceArray();
            foreach (var dimElement in dimElements)
            {
                var reference = new Reference(dimElement.ModelElement.Element);
                refArray.Append(reference);
            }
            return refArray;
        }
        /// <summary>
        /// When the first element is a WallDimElement, each wall picks its own reference: the
        /// stored edge if UseEdgeReference is set, else the stored face, else the first layer
        /// reference. In every other case the layer references of all elements are built with
        /// overrideReferenceForGraphics set to true. Only the first element's type is checked, and
        /// OfType skips elements of other types.
        /// </summary>
        public static ReferenceArray GetWallDimensionReferences
            (View view, DimensionRefinery dimensionRefinery, List<int> referenceSelected)
        {
            var elementsBeingDimension = dimensionRefinery.ElementsBeingDimensioned;
            if (elementsBeingDimension.FirstOrDefault() is WallDimElement)
            {
                var refArray = new ReferenceArray();
                var elements = elementsBeingDimension.OfType<WallDimElement>();
                foreach (var wallDimElement in elements) 
                {
                    if (wallDimElement.UseEdgeReference && wallDimElement.Edge != null)
                    {
                        refArray.Append(wallDimElement.Edge.Reference);
                        continue;
                    }
                    if (wallDimElement.Face != null)
                    {
                        refArray.Append(wallDimElement.Face.Reference);
                        continue;
                    }
                    // Each wall is run alone with override false, and only index 0 is kept. That
                    // is the first non-null reference produced by the first selected option that
                    // yields one.
                    var getWallLayerDimensionReferences = GetWallLayerDimensionReferences(view, dimensionRefinery, new List<DimElement> { wallDimElement }, referenceSelected, false);
                    if (getWallLayerDimensionReferences != null && getWallLayerDimensionReferences.Size >= 1)
                    {
                        refArray.Append(getWallLayerDimensionReferences[0]);
                    }
                }
                return refArray;
            }
            return GetWallLayerDimensionReferences(view, dimensionRefinery, elementsBeingDimension, referenceSelected, true);
        }
        /// <summary>
        /// Walks the selected options in order and casts each int to WallLocationReference.
        /// References are appended option by option, so the option order sets the reference order,
        /// and a repeated option appends its references again. Values with no case fall back to the
        /// wall centerline.
        /// </summary>
        public static ReferenceArray GetWallLayerDimensionReferences(
            View view, DimensionRefinery dimensionRefinery,
            IList<DimElement> elementsBeingDimension, 
            List<int> referenceSelected, bool overrideReferenceForGraphics)
        {
            var refArray = new ReferenceArray();
            foreach (var reference in referenceSelected)
            {
                switch ((WallLocationReference)reference)
                {
                    case WallLocationReference.PlanCenterline:
                        refArray = AddWallReferencesToArray(refArray, GetWallCenterLineReferences(elementsBeingDimension));
                        break;
                    case WallLocationReference.PlanCoreCenterline:
                        refArray = AddWallReferencesToArray(refArray, GetWallCoreCenterLineReferences(elementsBeingDimension));
                        break;
                    case WallLocationReference.PlanFinishFaceExterior:
                        refArray = AddWallReferencesToArray(refArray, GetWallFinishFaceExteriorReferences(elementsBeingDimension, overrideReferenceForGraphics));
                        break;
                    case WallLocationReference.PlanFinishFaceInterior:
                        refArray = AddWallReferencesToArray(refArray, GetWallFinishFaceInteriorReferences(elementsBeingDimension, overrideReferenceForGraphics));
                        break;
                    case WallLocationReference.PlanCoreExterior:
                        refArray = AddWallReferencesToArray(refArray, GetWallCoreExteriorReferences(dimensionRefinery, elementsBeingDimension, overrideReferenceForGraphics));
                        break;
                    case WallLocationReference.PlanCoreInterior:
                        refArray = AddWallReferencesToArray(refArray, GetWallCoreInteriorReferences(dimensionRefinery, elementsBeingDimension, overrideReferenceForGraphics));
                        break;
                    case WallLocationReference.SectionHeightAndOpenings:
                        refArray = AddWallReferencesToArray(refArray, GetWallSectionReferences(elementsBeingDimension));
                        break;
                    case WallLocationReference.ElevationCenterMullion:
                        refArray = AddWallReferencesToArray(refArray, GetMullionCenterLineReferences(elementsBeingDimension, dimensionRefinery.Line));
                        break;
                    case WallLocationReference.ElevationMullionWidths:
                        refArray = AddWallReferencesToArray(refArray, GetMullionWidthsReferences(view, elementsBeingDimension));
                        break;
                    default:
                        refArray = AddWallReferencesToArray(refArray, GetWallCenterLineReferences(elementsBeingDimension));
                        break;
                }
            }
            return refArray;
        }
        /// <summary>
        /// Appends into the passed array and returns that same instance, skipping nulls, so the
        /// helpers' null references never reach the dimension.
        /// </summary>
        private static ReferenceArray AddWallReferencesToArray(ReferenceArray referenceArray, ReferenceArray referenceArrayToAdd)
        {
            foreach (Reference reference in referenceArrayToAdd)
            {
                if (reference != null)
                {
                    referenceArray.Append(reference);
                }
            }
            return referenceArray;
        }
        /// <summary>
        /// For each element with a model element, it formats two stable strings from the element's
        /// UniqueId with the fixed numbers 13 and 5, and parses them against the view's document.
        /// The view is used only for its Document.
        /// </summary>
        public static ReferenceArray GetMullionWidthsReferences(View view, IList<DimElement> elements) 
        {
            var refArray = new ReferenceArray();
            foreach (var e in elements)
            {
                if (e.ModelElement.Element != null)
                {
                    // For example, a UniqueId U gives U:0:INSTANCE:U:13:SURFACE and
                    // U:0:INSTANCE:U:5:SURFACE.
                    var format = "{0}:{1}:{2}:{3}:{4}:{5}";
                    var id = e.ModelElement.Element.UniqueId;
                    var instance = "INSTANCE";
                    var surface = "SURFACE";
                    var instId = 0;
                    var curId1 = 13;
                    var curId2 = 5;
                    var stable1 = string.Format(format, id, instId, instance, id, curId1, surface);
                    var stable2 = string.Format(format, id, instId, instance, id, curId2, surface);
                    refArray.Append(Reference.ParseFromStableRepresentation(view.Document, stable1));
                    refArray.Append(Reference.ParseFromStableRepresentation(view.Document, stable2));
                }
            }
            return refArray;
        }
        /// <summary>
        /// Curtain grid lines contribute the references of their geometry lines, deduplicated by a
        /// position key. Any other element contributes its Face reference if it has one. Options
        /// has no View set, so the geometry is not view-specific.
        /// </summary>
        public static ReferenceArray GetMullionCenterLineReferences(IList<DimElement> elementsBeingDimension, Line dimensionLine) 
        {
            var refArray = new ReferenceArray();
            var elements = elementsBeingDimension;
            var planes = new List<double>();
            // The flag is true when the dimension line runs along Z. In that case lines are keyed
            // by X + Y of their start point; otherwise they are keyed by the start point's Z.
            var isHorizontal = dimensionLine.Direction.IsParallel(XYZ.BasisZ);
            var opt = new Options();
            opt.ComputeReferences = true;
            opt.IncludeNonVisibleObjects = true;

            foreach (var element in elements)
            {
                if (element.ModelElement.Element is Autodesk.Revit.DB.CurtainGridLine curtainGridLine)
                {
                    foreach (var gObj in curtainGridLine.get_Geometry(opt))
                    {
                        if (gObj is Line line)
                        {
                            // For example, a line starting at (2, 3, 0) is keyed 5, and a later
                            // line whose start point also sums to 5 is skipped.
                            if (isHorizontal)
                            {
                                var ptV = line.GetEndPoint(0).Y + line.GetEndPoint(0).X;
                                if (!planes.Contains(ptV))
                                {
                                    refArray.Append(line.Reference);
                                    planes.Add(ptV);
                                }
                                continue;
                            }
                            if (!planes.Contains(line.GetEndPoint(0).Z))
                            {
                                refArray.Append(line.Reference);
                                planes.Add(line.GetEndPoint(0).Z);
                            }
                        }
                    }
                    continue;
                }
                if (element.Face != null)
                {
                    refArray.Append(element.Face.Reference);
                }
            }
            return refArray;
        }        
        /// <summary>
        /// Only elements without a model element (null ModelElement or null Element) contribute,
        /// using their stored Edge reference. Elements that wrap a real element are skipped.
        /// </summary>
        public static ReferenceArray GetWallSectionReferences(IList<DimElement> elements) 
        {
            var refArray = new ReferenceArray();
            foreach (var element in elements)
            {
                if (element.ModelElement?.Element == null) 
                {
                    refArray.Append(element.Edge.Reference);
                }
            }
            return refArray;
        }
        /// <summary>
        /// For each straight wall (arc walls are skipped), it parses the stable string
        /// UniqueId:-9999:4. Elements that are not walls add nothing.
        /// </summary>
        public static ReferenceArray GetWallCoreCenterLineReferences(IList<DimElement> elements) 
        {
            var refArray = new ReferenceArray();
            foreach (var element in elements)
            {
                if (element.ModelElement.Element is Wall wall && !(wall.GetCurve() is Arc))
                {
                    var format = "{0}:{1}:{2}";
                    var id = wall.UniqueId;
                    var zPosition = -9999;
                    var refID = 4;
                    var stabl = string.Format(format, id, zPosition, refID);
                    refArray.Append(Reference.ParseFromStableRepresentation(wall.Document, stabl));
                }
            }
            return refArray;
        }        
        /// <summary>
        /// The same construction as the core-centerline helper, but with 1 as the last field.
        /// </summary>
        public static ReferenceArray GetWallCenterLineReferences(IList<DimElement> elements) 
        {
            var refArray = new ReferenceArray();
            foreach (var element in elements)
            {
                if (element.ModelElement.Element is Wall wall && !(wall.GetCurve() is Arc))
                {
                    var format = "{0}:{1}:{2}";
                    var id = wall.UniqueId;
                    var zPosition = -9999;
                    var refID = 1;
                    var stabl = string.Format(format, id, zPosition, refID);
                    refArray.Append(Reference.ParseFromStableRepresentation(wall.Document, stabl));
                }
            }
            return refArray;
        }
        /// <summary>
        /// Curtain walls get the stable string with 0 as the last field. Other walls take one
        /// character from the stable string of the first exterior side face and one from the first
        /// interior side face, then look the pair up in referencesWithCoreExteriorCoreInterior. On
        /// a hit, the table value gives the last field of the stable string. On a miss, one of the
        /// two characters is used directly, and the wall/dimension-line intersection is recorded in
        /// the shared settings.
        /// </summary>
        public static ReferenceArray GetWallCoreExteriorReferences(DimensionRefinery dimensionRefinery, IList<DimElement> elements, bool overrideReferenceForGraphics)
        {
            var refArray = new ReferenceArray();
            var format = "{0}:{1}:{2}";
            var zPosition = -9999;
            foreach (var element in elements)
            {
                if (element.ModelElement.Element is Wall wall && !(wall.GetCurve() is Arc))
                {
                    Reference reference = null;
                    var wallLC = wall.Location as LocationCurve;
                    var keyVal = wallLC.Curve as Line;
                    var id = wall.UniqueId;
                    // The curtain check comes first, so curtain walls never reach the side-face
                    // reads below.
                    if (wall.WallType.Kind == WallKind.Curtain)
                    {
                        var stable = string.Format(format, id, zPosition, 0);
                        reference = Reference.ParseFromStableRepresentation(wall.Document, stable);
                        refArray.Append(reference);
                        continue;
                    }
                    
                    // idLength is "UniqueId:", and its length is the prefix stripped from each
                    // stable string. Substring(0, 1) keeps one character, so a field "12" is read
                    // as "1".
                    var idLength = wall.UniqueId + ":";
                    // [0] on each list throws when the wall has no side face of that shell layer
                    // type. Despite their names, refStringInt comes from the exterior list and
                    // textRef from the interior list.
                    var sideRefs = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Interior).ToList();
                    var sideRefs1 = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior).ToList();
                    var refStringExt = sideRefs[0].ConvertToStableRepresentation(wall.Document);
                    var refStringInt = sideRefs1[0].ConvertToStableRepresentation(wall.Document)
                        .Remove(0, idLength.Length).Substring(0, 1);
                    var textRef = refStringExt.Remove(0, idLength.Length).Substring(0, 1);
                    // Direction components are rounded to one decimal and turned into text. A "-"
                    // in that text marks a negative X or Y and drives the branch choices below.
                    var vDir = Math.Round(keyVal.Direction.Y, 1).ToString();
                    var hDir = Math.Round(keyVal.Direction.X, 1).ToString();
                    if (referencesWithCoreExteriorCoreInterior.TryGetValue((refStringInt, textRef), out var value))
                    {
                        // For the pairs (7, 6) and (6, 7), the table value is replaced by one
                        // derived from the wall type's first core layer index.
                        if ((refStringInt.Equals("7") && textRef.Equals("6")) || (refStringInt.Equals("6") && textRef.Equals("7")))
                        {
                            value = FindOutCorrectCoreExteriorInteriorSpecialCase(element.ModelElement.Element as Wall);
                        }
                        // Without the override, core exterior always uses cInt. The interior
                        // helper uses extInt here.
                        if (!overrideReferenceForGraphics)
                        {
                            var stable = string.Format(format, id, zPosition, value.cInt);
                            var referenceToAdd = Reference.ParseFromStableRepresentation(wall.Document, stable);
                            refArray.Append(referenceToAdd);
                        }
                        else
                        {
                            // With the override, the choice depends on the sign of the direction
                            // and on Flipped. For example, an unflipped wall along (1, 0, 0) has
                            // hDir "1" and uses cInt. An unflipped wall along (0, -1, 0) is not
                            // parallel to X, has vDir "-1", and uses extInt.
                            var id1 = value.extInt;
                            if (keyVal.Direction.IsParallel(XYZ.BasisX))
                            {
                                if (wall.Flipped)
                                {
                                    id1 = hDir.Contains("-") ? value.cInt : value.extInt;
                                }
                                else
                                {
                                    id1 = hDir.Contains("-") ? value.extInt : value.cInt;
                                }
                            }
                            else
                            {
                                if (wall.Flipped)
                                {
                                    id1 = vDir.Contains("-") ? value.cInt : value.extInt;
                                }
                                else
                                {
                                    id1 = vDir.Contains("-") ? value.extInt : value.cInt;
                                }
                            }
                            var st1 = string.Format(format, id, zPosition, id1);
                            var ref1 = Reference.ParseFromStableRepresentation(wall.Document, st1);
                            refArray.Append(ref1);
                        }
                    }
                    else 
                    {
                        // On a table miss, an unflipped wall with a negative rounded Y direction
                        // uses the exterior character, and otherwise the interior one. Flipped
                        // walls swap this. The X direction is not checked here.
                        var str = "";
                        if (!wall.Flipped)
                        {
                            if (vDir.Contains("-"))
                            {
                                str = string.Format(format, id, zPosition, refStringInt);
                            }
                            else
                            {
                                str = string.Format(format, id, zPosition, textRef);
                            }
                        }
                        else 
                        {
                            if (vDir.Contains("-"))
                            {
                                str = string.Format(format, id, zPosition, textRef);
                            }
                            else
                            {
                                str = string.Format(format, id, zPosition, refStringInt);
                            }
                        }                        
                        var ref2 = Reference.ParseFromStableRepresentation(wall.Document, str);
                        refArray.Append(ref2);

                        // The dimension line is flattened to Z 0 unless its origin Z is exactly 0.
                        // It is then intersected with the element's curve, and the first hit is
                        // added to the shared PointsToReviseWallReferences list.
                        var lineToMove = dimensionRefinery.Line.Origin.Z.Equals(0) ?
                            dimensionRefinery.Line : MoveLineToZeroZ(dimensionRefinery.Line);
                        // When the two curves do not meet, both are extended 100 units at each end
                        // and intersected again, so lines that cross beyond their ends still give
                        // a point.
                        var intersections = CurveUtil.FindIntersectionsWithCurves(element.ElementCurve, lineToMove);
                        intersections = intersections.Any() ? intersections : FindIntersectionWithWallAndDimensionLine(element.ElementCurve, lineToMove);
                        if (intersections.Any())
                        {
                            dimensionRefinery.Settings.PointsToReviseWallReferences.Add(intersections.FirstOrDefault());
                        }
                    }
                }
            }
            return refArray;
        }      
        /// <summary>
        /// Mirrors the core-exterior helper, but cInt and extInt swap roles: without the override
        /// extInt is used, and each override branch picks the opposite value. The table-miss branch
        /// picks the same characters as the exterior helper.
        /// </summary>
        public static ReferenceArray GetWallCoreInteriorReferences(DimensionRefinery dimensionRefinery, IList<DimElement> elements, bool overrideReferenceForGraphics)
        {
            var refArray = new ReferenceArray();
            var format = "{0}:{1}:{2}";
            var zPosition = -9999;
            foreach (var element in elements)
            {
                if (element.ModelElement.Element is Wall wall && !(wall.GetCurve() is Arc))
                {
                    Reference reference = null;
                    var wallLC = wall.Location as LocationCurve;
                    var keyVal = wallLC.Curve as Line;
                    var id = wall.UniqueId;
                    if (wall.WallType.Kind == WallKind.Curtain)
                    {
                        var stable = string.Format(format, id, zPosition, 0);
                        reference = Reference.ParseFromStableRepresentation(wall.Document, stable);
                        refArray.Append(reference);
                        continue;
                    }

                    var idLength = wall.UniqueId + ":";
                    var sideRefs = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Interior).ToList();
                    var sideRefs1 = HostObjectUtils.GetSideFaces(wall, ShellLayerType.Exterior).ToList();
                    var refStringExt = sideRefs[0].ConvertToStableRepresentation(wall.Document);
                    var refStringInt = sideRefs1[0].ConvertToStableRepresentation(wall.Document)
                        .Remove(0, idLength.Length).Substring(0, 1);
                    var textRef = refStringExt.Remove(0, idLength.Length).Substring(0, 1);
                    var vDir = Math.Round(keyVal.Direction.Y, 1).ToString();
                    var hDir = Math.Round(keyVal.Direction.X, 1).ToString();
                    if (referencesWithCoreExteriorCoreInterior.TryGetValue((refStringInt, textRef), out var value))
                    {
                        if ((refStringInt.Equals("7") && textRef.Equals("6")) || (refStringInt.Equals("6") && textRef.Equals("7")))
                        {
                            value = FindOutCorrectCoreExteriorInteriorSpecialCase(element.ModelElement.Element as Wall);
                        }
                        // For example, an unflipped wall along (1, 0, 0) with the override uses
                        // extInt here, where the exterior helper would use cInt.
                        if (!overrideReferenceForGraphics)
                        {
                            var stable = string.Format(format, id, zPosition, value.extInt);
                            var referenceToAdd = Reference.ParseFromStableRepresentation(wall.Document, stable);
                            refArray.Append(referenceToAdd);
                        }
                        else 
                        {
                            var id1 = value.extInt;
                            if (keyVal.Direction.IsParallel(XYZ.BasisX))
                            {
                                if (wall.Flipped)
                                {
                                    id1 = hDir.Contains("-") ? value.extInt : value.cInt;
                                }
                                else
                                {
                                    id1 = hDir.Contains("-") ? value.cInt : value.extInt;
                                }
                            }
                            else
                            {
                                if (wall.Flipped)
                                {
                                    id1 = vDir.Contains("-") ? value.extInt : value.cInt;
                                }
                                else
                                {
                                    id1 = vDir.Contains("-") ? value.cInt : value.extInt;
                                }
                            }
                            var st1 = string.Format(format, id, zPosition, id1);
                            var ref1 = Reference.ParseFromStableRepresentation(wall.Document, st1);
                            refArray.Append(ref1);
                        }
                    }
                    else
                    {
                        var str = "";
                        if (!wall.Flipped)
                        {
                            if (vDir.Contains("-"))
                            {
                                str = string.Format(format, id, zPosition, refStringInt);
                            }
                            else
                            {
                                str = string.Format(format, id, zPosition, textRef);
                            }
                        }
                        else
                        {
                            if (vDir.Contains("-"))
                            {
                                str = string.Format(format, id, zPosition, textRef);
                            }
                            else
                            {
                                str = string.Format(format, id, zPosition, refStringInt);
                            }
                        }
                        var ref2 = Reference.ParseFromStableRepresentation(wall.Document, str);
                        refArray.Append(ref2);

                        // As in the exterior helper, the first intersection is added to
                        // PointsToReviseWallReferences. Calling both helpers for one wall
                        // therefore adds two points.
                        var lineToMove = dimensionRefinery.Line.Origin.Z.Equals(0) ?
                            dimensionRefinery.Line : MoveLineToZeroZ(dimensionRefinery.Line);
                        var intersections = CurveUtil.FindIntersectionsWithCurves(element.ElementCurve, lineToMove);
                        intersections = intersections.Any() ? intersections : FindIntersectionWithWallAndDimensionLine(element.ElementCurve, dimensionRefinery.Line);
                        if (intersections.Any()) 
                        {
                            dimensionRefinery.Settings.PointsToReviseWallReferences.Add(intersections.FirstOrDefault());
                        }
                    }
                }
            }
            return refArray;
        }

        /// <summary>
        /// Appends grid and level references to referenceArray according to the tie condition,
        /// changing that array in place. Grids perpendicular to the dimension line are flattened to
        /// the dimension line's Z, which replaces their ElementCurve. It then adds the nearest
        /// wall, the grid nearest a line end, every crossing grid, or every crossing level.
        /// </summary>
        public static ReferenceArray AddGridOrLevelsReferences(View view, int categoryId, 
            DimStringTieCondition tieCondition, WallLocationReference wallLocationReference,
            DimensionRefinery dimensionRefinery, ReferenceArray referenceArray,
            List<DimElement> grids, List<DimElement> levels) 
        {
            var refArray = referenceArray;
            // Only grids perpendicular to the dimension line count for the early exit, the
            // flattening and the closest-grid search. The AllGrids branch iterates the full grids
            // list.
            var gridsToDimension = grids.Where(x =>
                     x.ElementCurve.Direction().IsPerpendicular(dimensionRefinery.Line.Direction)).ToList();
            // && binds tighter than ||, so this reads as three pairs. It returns early only when
            // no perpendicular grid exists and the condition is ClosestGridEnd, AllGrids or
            // TieToNearestWallAndGrid.
            if (gridsToDimension.Count == 0 &&
                tieCondition == DimStringTieCondition.ClosestGridEnd ||
                gridsToDimension.Count == 0 &&
                tieCondition == DimStringTieCondition.AllGrids ||
                gridsToDimension.Count == 0 &&
                tieCondition == DimStringTieCondition.TieToNearestWallAndGrid)
            {
                return refArray;
            }
            var z = dimensionRefinery.Line.GetEndPoint(0).Z;
            foreach (var g in gridsToDimension)
            {
                var start = g.ElementCurve.GetEndPoint(0);
                var end = g.ElementCurve.GetEndPoint(1);
                var s = new XYZ(start.X, start.Y, z);
                var e = new XYZ(end.X, end.Y, z);
                // Grids that would shrink below the application's ShortCurveTolerance when
                // flattened keep their old curve, because Line.CreateBound throws for curves that
                // are too short.
                if (s.DistanceTo(e) > view.Document.Application.ShortCurveTolerance)
                {
                    g.ElementCurve = Line.CreateBound(s, e);
                }
            }
            // TieToNearestWall adds only the nearest wall's reference and returns, without adding
            // any grid.
            if (tieCondition == DimStringTieCondition.TieToNearestWall)
            {
                var reference = GetClosestWallReference(view, dimensionRefinery, null, wallLocationReference);
                if (reference == null)
                {
                    return refArray;
                }
                refArray.Append(reference);
                return refArray;
            }
            if (tieCondition == DimStringTieCondition.ClosestGridEnd ||
                tieCondition == DimStringTieCondition.TieToNearestWallAndGrid)
            {
                var lineStartPoint = dimensionRefinery.Line.GetEndPoint(0);
                var lineStartEnd = dimensionRefinery.Line.GetEndPoint(1);
                // Takes the smallest grid distance from each end of the dimension line. For
                // example, if the start is 2 from its nearest grid and the end is 5 from its
                // nearest grid, the grid nearest the start is used. When the two distances are
                // equal, the end point's grid wins.
                var closestDistanceStartPointToGrids = gridsToDimension.Select(x => x.ElementCurve.Distance(lineStartPoint)).Min();
                var closestDistanceEndPointToGrids = gridsToDimension.Select(x => x.ElementCurve.Distance(lineStartEnd)).Min();
                var gridToGet = closestDistanceStartPointToGrids < closestDistanceEndPointToGrids ? 
                    gridsToDimension.FirstOrDefault(x => x.ElementCurve.Distance(lineStartPoint).Equals(closestDistanceStartPointToGrids)):
                    gridsToDimension.FirstOrDefault(x => x.ElementCurve.Distance(lineStartEnd).Equals(closestDistanceEndPointToGrids));
                if (gridToGet == null)
                {
                    return referenceArray;
                }
                // The grid is added as a whole-element reference. For TieToNearestWallAndGrid, the
                // wall nearest that grid's start point is then added as well.
                var refGrid = new Reference(gridToGet.ModelElement.Element);
                if (refGrid != null)
                {
                    refArray.Append(refGrid);
                }
                   
                if (tieCondition == DimStringTieCondition.TieToNearestWallAndGrid)
                {
                    var reference = GetClosestWallReference(view, dimensionRefinery, gridToGet, wallLocationReference);
                    if (reference == null)
                    {
                        return refArray;
                    }
                    refArray.Append(reference);
                    return refArray;
                }
                return refArray;
            }
            // Unlike the closest-grid branch, this does not return, so AllGridsAndLevels continues
            // on to the level checks.
            if (tieCondition == DimStringTieCondition.AllGrids ||
                tieCondition == DimStringTieCondition.AllGridsAndLevels)
            {
                foreach (var grid in grids)
                {
                    var gridCurve = grid.ElementCurve;
                    // The plane contains the grid curve and a point 10 units along the view
                    // direction, so it stands on the grid line and faces across the view.
                    var plane = Plane.CreateByThreePoints(gridCurve.GetEndPoint(0),
                        gridCurve.GetEndPoint(1), XYZUtil.MovePointByVectorAndDistance(gridCurve.GetEndPoint(0), view.ViewDirection, 10));
                    // In views whose up direction is parallel to Z, a grid counts when its plane
                    // crosses the dimension line. In other views the grid curve itself must
                    // overlap the dimension line with at least one intersection.
                    if (view.UpDirection.IsParallel(XYZ.BasisZ))
                    {
                        if (LineUtil.DoPlaneAndLineIntersect(plane, dimensionRefinery.Line))
                        {
                            refArray.Append(new Reference(grid.ModelElement.Element));
                        }
                    }
                    else if (dimensionRefinery.Line.Intersect(gridCurve, out var intersectionResult) == SetComparisonResult.Overlap)
                    {
                        if (intersectionResult.Size > 0)
                        {
                            refArray.Append(new Reference(grid.ModelElement.Element));
                        }
                    }
                }
            }
            // Levels are skipped in sections when the dimension line runs along the view's right
            // direction, when no levels were collected, and in area, ceiling, engineering and
            // floor plans.
            if (tieCondition == DimStringTieCondition.AllLevels ||
                tieCondition == DimStringTieCondition.AllGridsAndLevels)
            {
                if ((view.ViewType == ViewType.Section &&
                    dimensionRefinery.Line.Direction.IsParallel(view.RightDirection)) || levels.Count == 0)
                {
                    return refArray;
                }
                if (view.ViewType == ViewType.AreaPlan || view.ViewType == ViewType.CeilingPlan || view.ViewType == ViewType.EngineeringPlan || view.ViewType == ViewType.FloorPlan)
                {
                    return refArray;
                }
                foreach (var level in levels)
                {
                    var lvl = level.ModelElement.Element as Level;
                    // The plane passes through three points at the level's elevation, making it
                    // horizontal. For elevation 10 these points are (0, 0, 10), (0, 1, 10) and (1,
                    // 0, 10). The level is added only if the dimension line crosses that plane.
                    var plane = Plane.CreateByThreePoints(new XYZ(0, 0, lvl.Elevation), new XYZ(0, 1, lvl.Elevation), new XYZ(1, 0, lvl.Elevation));
                    if (LineUtil.DoPlaneAndLineIntersect(plane, dimensionRefinery.Line))
                    {
                        refArray.Append(new Reference(lvl));
                    }
                }
            }
            return refArray;
        }
        /// <summary>
        /// Requires the first dimensioned element to be a FamilyInstance hosted by a Wall;
        /// otherwise it returns null. Among the joined walls it keeps those equal to the parallel
        /// or perpendicular wall that WallUtil reports. Of these it picks the one nearest the
        /// grid's start point or, without a grid, nearest the instance location. It then returns
        /// the first layer reference for the chosen WallLocationReference.
        /// </summary>
        public static Reference GetClosestWallReference(View view, DimensionRefinery dimensionRefinery, DimElement gridDimElement, WallLocationReference wallLocationReference)
        {
            var firstElement = dimensionRefinery.ElementsBeingDimensioned.FirstOrDefault();
            if (firstElement == null ||
                !(firstElement.ModelElement.Element is FamilyInstance familyInstance) ||
                !(familyInstance.Host is Wall wall))
            {
                return null;
            }
            // Both logs use Status.SuccessSeeNotes, so a missing joined or perpendicular wall is
            // recorded without failing, and null is returned.
            var walls = WallUtil.GetJoinedWalls(wall, out var parallelWall, out var perpendicularWall);
            if (!walls.Any())
            {
                GlyphLogger.Log(new TaskLog()
                {
                    ElementId = $"{view.Id} - Door or Window",
                    ElementName = $"{view.Title} - Door or Window",
                    ElementAction = ElementAction.DimensionTieCondition,
                    Status = Status.SuccessSeeNotes,
                    Notes = "No Walls are joined to the hosted wall of the doors/windows"
                });
                return null;
            }
            var perpendicularWalls = walls.Where(x => x.Equals(parallelWall) || x.Equals(perpendicularWall)).ToList();
            if (!perpendicularWalls.Any())
            {
                GlyphLogger.Log(new TaskLog()
                {
                    ElementId = $"{view.Id} - Door or Window",
                    ElementName = $"{view.Title} - Door or Window",
                    ElementAction = ElementAction.DimensionTieCondition,
                    Status = Status.SuccessSeeNotes,
                    Notes = "No Walls are perpendicular to the hosted wall of the doors/windows"
                });
                return null;
            }
            Wall closestWall = null;
            // The distances cast the wall locations to LocationCurve and the instance location to
            // LocationPoint, so other location kinds throw.
            if (gridDimElement != null)
            {
                closestWall = perpendicularWalls.OrderBy(x => ((LocationCurve)x.Location).Curve.Distance(gridDimElement.ElementCurve.GetEndPoint(0)))?
                .FirstOrDefault();
            }
            else 
            {
                closestWall = perpendicularWalls.OrderBy(x => ((LocationCurve)x.Location).Curve.Distance(((LocationPoint)familyInstance.Location).Point)).FirstOrDefault();
            }
            // The wall is wrapped in a fresh DimElement and run with override false. Only index 0
            // is returned, or null when nothing was produced.
            var closestWallReferences = GetWallLayerDimensionReferences(view, dimensionRefinery, new List<DimElement> { new DimElement(new ModelElement(closestWall)) }, new List<int> { (int)wallLocationReference }, false);
            return closestWallReferences.Size > 0 ? closestWallReferences[0] : null;
        }
        /// <summary>
        /// Entry point: builds the category references first, then adds grids and levels unless the
        /// tie condition is TieToWall or the category itself is grids. Either way the result can be
        /// null when the category has no mapping.
        /// </summary>
        public static ReferenceArray GetDimElementReferences(View view, DimensionRefinery dimensionRefinery, List<int> references, DimStringTieCondition dimStringTieCondition, WallLocationReference wallLocationReference, int categoryId) 
        {
            var refArray = GetDimensionReferenceBasedOnSettings(view, dimensionRefinery, categoryId, references);
            if (dimStringTieCondition == DimStringTieCondition.TieToWall || categoryId == (int)BuiltInCategory.OST_Grids)
            {
                return refArray;
            }
            // Grids without a view-specific curve in this view are dropped. Each kept curve is
            // reversed, so its end point 0 is the original end point 1, which matters for the
            // closest-wall distance.
            var gridDimElements = RalveZo.Revit.Elements.ElementCollector.CollectGridsInView(view).Select(grid =>
            {
                var curve = grid.GetCurvesInView(DatumExtentType.ViewSpecific, view)
                    .FirstOrDefault();
                if (curve == null)
                {
                    return null;
                }
                return new DimElement(new ModelElement(grid), curve.CreateReversed());
            }).Where(crv => crv != null).ToList();
            var levelDimElements = RalveZo.Revit.Elements.ElementCollector.CollectLevelsInView(view)
                .Select(x => new DimElement(new ModelElement(x), false)).ToList();
            refArray = AddGridOrLevelsReferences(view, categoryId, dimStringTieCondition, 
                wallLocationReference, dimensionRefinery, refArray, gridDimElements, levelDimElements);
            return refArray;
        }
        /// <summary>
        /// Selects the enum value at the given index in Enum.GetValues order, which is sorted by
        /// underlying value. It sets the out value even when returning false and returns true when
        /// the instance has at least one reference of that type. An index outside the enum's range
        /// makes Array.GetValue throw.
        /// </summary>
        public static bool DoesReferencePlaneExistInFamily(FamilyInstance uniqueFamilyInstance, int referenceIndexSelected, out FamilyInstanceReferenceType referenceTypeSelected) 
        {
            Array referenceTypes
                            = Enum.GetValues(typeof(FamilyInstanceReferenceType));
            referenceTypeSelected = (FamilyInstanceReferenceType)referenceTypes.GetValue(referenceIndexSelected);
            if (uniqueFamilyInstance.GetReferences(referenceTypeSelected).FirstOrDefault() != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Raises the instance location by the height of its bounding box in the view and returns
        /// the edge nearest that point. For example, a location at Z 0 with a box from Z 0 to 7 is
        /// tested at Z 7. It returns null for non-point locations or when the list is empty.
        /// </summary>
        public static Curve GetFamilyInstanceTopWallEdge(View view, FamilyInstance familyInstance, List<Edge> horizontalEdges) 
        {
            if (!(familyInstance.Location is LocationPoint locationPoint))
            {
                return null;
            }
            var doorWindowLocation = locationPoint.Point;
            var bBox = familyInstance.get_BoundingBox(view);
            var movedPoint = XYZUtil.MovePointByVectorAndDistance(doorWindowLocation, XYZ.BasisZ, bBox.Max.Z - bBox.Min.Z);
            var horEdgesCurves = horizontalEdges.Select(x => x.AsCurve())
                .OrderBy(x => x.Distance(movedPoint)).ToList();
            if (!horEdgesCurves.Any())
            {
                return null;
            }
            var wallTopEdge = horEdgesCurves.FirstOrDefault();
            return wallTopEdge;
        }
        /// <summary>
        /// Drops the Z of both end points. A line running along Z collapses to a point, and
        /// CreateBound then throws.
        /// </summary>
        private static Line MoveLineToZeroZ(Line line)
        {
            return Line.CreateBound(new XYZ(line.GetEndPoint(0).X, line.GetEndPoint(0).Y, 0),
                new XYZ(line.GetEndPoint(1).X, line.GetEndPoint(1).Y, 0));
        }
        /// <summary>
        /// Extends each curve 100 units past both ends before intersecting. For example, a wall
        /// from (0, 0) to (10, 0) becomes (-100, 0) to (110, 0).
        /// </summary>
        private static IList<XYZ> FindIntersectionWithWallAndDimensionLine(Curve wallCurve, Curve dimensionLine)
        {
            var wallC = Line.CreateBound(wallCurve.GetEndPoint(0).MovePointByVectorAndDistance(wallCurve.Direction().Negate(), 100), 
                wallCurve.GetEndPoint(1).MovePointByVectorAndDistance(wallCurve.Direction(), 100));
            var dimLine = Line.CreateBound(dimensionLine.GetEndPoint(0).MovePointByVectorAndDistance(dimensionLine.Direction().Negate(), 100),
                dimensionLine.GetEndPoint(1).MovePointByVectorAndDistance(dimensionLine.Direction(), 100));
            return CurveUtil.FindIntersectionsWithCurves(wallC, dimLine);
        }
        /// <summary>
        /// Maps the first core layer index of the wall's compound structure to a (cInt, extInt)
        /// pair: 1 gives (2, 3), 2 gives (3, 4), and any other index, including one with no core,
        /// gives (3, 3). The wall type must have a compound structure, or the call chain throws.
        /// </summary>
        private static (int cInt, int extInt) FindOutCorrectCoreExteriorInteriorSpecialCase(Wall wall) 
        {
            var firstCoreLayerIndex = wall.WallType.GetCompoundStructure().GetFirstCoreLayerIndex();
            if (firstCoreLayerIndex.Equals(1))
            {
                return (2, 3);
            }
            else if (firstCoreLayerIndex.Equals(2))
            {
                return (3, 4);
            }
            else
            {
                return (3, 3);
            }
        }
        /// <summary>
        /// Keys are pairs of single characters read from the stable strings of the exterior and the
        /// interior side face, in that order. Every pair appears with its reverse, so the order of
        /// the two faces does not change the result. Values hold the numbers written as the last
        /// field of the parsed wall stable string. Callers overwrite the ("6", "7") and ("7", "6")
        /// values, so those two entries only make the lookup succeed.
        /// </summary>
        private static readonly Dictionary<(string intInt, string extInt), (int cInt, int extInt)> referencesWithCoreExteriorCoreInterior = new Dictionary<(string intInt, string extInt), (int cInt, int extInt)>
        {
            [("7", "8")] = (4, 5),
            [("8", "7")] = (4, 5),
            [("5", "6")] = (2, 3),
            [("6", "5")] = (2, 3),
            [("6", "7")] = (3, 4),
            [("7", "6")] = (3, 4),
            [("8", "9")] = (4, 5),
            [("9", "8")] = (4, 5),
            [("1", "9")] = (2, 7),
            [("9", "1")] = (2, 7)
        };
    }
}
