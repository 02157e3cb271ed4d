/*
 * Builds the array of Revit references that a dimension string measures, chosen by the category of
 * the elements being dimensioned. GetDimElementReferences is the entry point: it asks
 * GetDimensionReferenceBasedOnSettings for the base references and then, if a tie condition and
 * the grid/level setting apply, collects grids and levels in the view and hands everything to
 * TieConditionHandler. GetDimensionReferenceBasedOnSettings splits the refinery's elements by
 * category, gives each group its own refinery with copied settings, and concatenates what the
 * private per-category switch returns. Categories the switch does not know are logged as failed
 * and contribute an empty array.
 */
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit.Commands.AnnotationCollision;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    public static class DimReferencesOrchestrator
    {
        #region DimensionRefinery References by Category
        /// <summary>
        /// Returns the base references, or those references with grid or level references added by
        /// TieConditionHandler. The view may be briefly unhidden and re-hidden in its own
        /// transactions, so this must run where the document can be modified.
        /// </summary>
        public static ReferenceArray GetDimElementReferences(
            View view,
            DimensionRefinery dimensionRefinery,
            List<int> references, 
            List<string> customReferences,
            DimStringTieCondition dimStringTieCondition,
            WallLocationReference wallLocationReference,
            int categoryId,
            AnnotationCollision.AnnotationCollision annotationCollision)
        {
            //Retrieve the dimension's reference as defined by default or by user preferences
            var dimElementRef = GetDimensionReferenceBasedOnSettings(view, dimensionRefinery, categoryId, references, customReferences);
            

            // Without a tie, or when the elements are grids themselves, the base references are
            // returned unchanged and no grids or levels are collected.
            if (dimStringTieCondition == DimStringTieCondition.NoTie || categoryId == (int)BuiltInCategory.OST_Grids) return dimElementRef;

            //Tie the dimension String to the Reference
            if (dimensionRefinery.Settings != null && dimensionRefinery.Settings.AddGridLevelReference)
            {
                // Both lists stay empty if collection fails below, so the tie handler still runs,
                // with whatever was collected before the failure.
                var elementGridsInView = new List<DimElement>();
                var elementLevelsInView = new List<DimElement>();

                // Elements hidden by collision graphics overrides would not be found by the
                // in-view collectors, so they are unhidden before collecting and hidden again
                // afterwards.
                if (annotationCollision != null &&
                    annotationCollision.CollisionOverrideGraphics != null &&
                    annotationCollision.CollisionOverrideGraphics.ElementsHiddenFromView != null &&
                    annotationCollision.CollisionOverrideGraphics.ElementsHiddenFromView.Any())
                {
                    // One transaction object is started twice: once to unhide and once to re-hide,
                    // with collection in between while nothing is open.
                    using (var trans = TransactionUtilities.SetFailureHandling(new Transaction(view.Document)))
                    {
                        try
                        {
                            trans.Start("UnHide elements");
                            view.UnhideElements(annotationCollision.CollisionOverrideGraphics.ElementsHiddenFromView);
                            trans.Commit();

                            elementGridsInView = ElementCollector.CollectGridsInView(view)
                                .Select(grid =>
                                {
                                    // Only the first view-specific curve of each grid is used, and
                                    // grids with no such curve in this view are dropped by the
                                    // null filter below; the kept curve is stored reversed.
                                    var gridCrv = grid.GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault();
                                    return gridCrv != null ? new DimElement(new ModelElement(grid), gridCrv.CreateReversed()) : null;
                                })
                                .Where(crv => crv != null).ToList();
                            // Levels are wrapped without a curve, using the DimElement constructor
                            // that takes a bool.
                            elementLevelsInView = ElementCollector.CollectLevelsInView(view).Select(x => new DimElement(new ModelElement(x), false)).ToList();


                            trans.Start("Hide");
                            view.HideElements(annotationCollision.CollisionOverrideGraphics.ElementsHiddenFromView);
                            trans.Commit();

                        }
                        catch (Exception)
                        {
                            // Any exception is swallowed here; an open transaction is rolled back,
                            // and the method continues with the grid and level lists as they stood
                            // at that point.
                            if (trans.HasStarted()) trans.RollBack();
                        }
                    }
                }
                else
                {
                    // Same grid and level collection as inside the transaction, used when nothing
                    // was hidden by collision overrides.
                    elementGridsInView = ElementCollector.CollectGridsInView(view)
                        .Select(grid =>
                        {
                            var gridCrv = grid.GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault();
                            return gridCrv != null ? new DimElement(new ModelElement(grid), gridCrv.CreateReversed()) : null;
                        })
                        .Where(crv => crv != null).ToList();

                    elementLevelsInView = ElementCollector.CollectLevelsInView(view).Select(x => new DimElement(new ModelElement(x), false)).ToList(); 
                }
                
                dimElementRef = TieConditionHandler.AddGridOrLevelsReferences(view, categoryId, dimStringTieCondition, wallLocationReference, dimensionRefinery, dimElementRef, elementGridsInView, elementLevelsInView);
                
                return dimElementRef;
            }

            return dimElementRef;
            
        }


        /// <summary>
        /// Groups the elements by their category and resolves each group separately. For example,
        /// two walls and one door give a wall group and a door group, and the result holds the wall
        /// references followed by the door references. The group order is the order in which each
        /// category first appears in the element list. An element whose category is null falls into
        /// the group keyed by the categoryId argument.
        /// </summary>
        public static ReferenceArray GetDimensionReferenceBasedOnSettings(
            View view,
            DimensionRefinery dimensionRefinery,
            int categoryId,
            List<int> references,
            List<string> customReferences)
        {
            var elementsBeingDimensioned = dimensionRefinery.ElementsBeingDimensioned;

            var refArray = new ReferenceArray();

            // Elements without a model element or underlying Revit element are left out of the
            // grouping.
            var dimenElementsGroupedByCategory =
                    elementsBeingDimensioned
                    .Where(de => de.ModelElement?.Element != null)
                    .GroupBy(de => de.ModelElement.Element.Category?.Id.GetElementIdInteger() ?? categoryId)
                    .ToList();

            // If any element has no model element, grouping is skipped: the whole original
            // refinery is resolved as a single category using the categoryId argument.
            if (elementsBeingDimensioned.Any(x => x.ModelElement == null))
            {
                var elementRef = GetDimensionReferenceForSingleCategory(view, dimensionRefinery, categoryId, references, customReferences);
                if (elementRef != null)
                {
                    foreach (Reference rf in elementRef)
                        refArray.Append(rf);
                }

                return refArray;

            }


            foreach (var dEG in dimenElementsGroupedByCategory)
            {
                var catId = dEG.Key;

                var elementsInCategory = dEG.ToList();
                // Each group gets a new refinery with the same line and only that group's
                // elements, so per-category extractors see just their own elements.
                var dr = new DimensionRefinery(dimensionRefinery.Line, elementsInCategory);

                if (dimensionRefinery.Settings != null)
                {
                    // The settings lists are copied with ToList, so changes made while resolving
                    // one group do not reach the caller's lists or other groups. The one exception
                    // is a non-null customReferences argument, which is assigned directly and
                    // takes precedence over the stored plane names.
                    dr.Settings = new ElementRefinerySettings()
                    {
                        CategoryId = dimensionRefinery.Settings.CategoryId,
                        UseStoredFamilyReferences = dimensionRefinery.Settings.UseStoredFamilyReferences,
                        AddGridLevelReference = dimensionRefinery.Settings.AddGridLevelReference,
                        PointsToReviseWallReferences = dimensionRefinery.Settings?.PointsToReviseWallReferences?.ToList() ?? new List<XYZ>(),
                        ReferencesSelectedIndexes = dimensionRefinery.Settings?.ReferencesSelectedIndexes?.ToList() ?? new List<int>(),
                        CustomReferencePlaneNames = customReferences ?? dimensionRefinery.Settings?.CustomReferencePlaneNames?.ToList() ?? new List<string>(),
                    };

                }

                // The per-group refinery is passed here, together with the references and
                // customReferences lists unchanged, so every group is resolved with the same index
                // and custom plane lists.
                var elementRef = GetDimensionReferenceForSingleCategory(view, dr, catId, references, customReferences);
                if (elementRef != null)
                {
                    foreach (Reference rf in elementRef)
                        refArray.Append(rf);
                }
            }

            return refArray;
        }

        /// <summary>
        /// Dispatches on the category id cast to BuiltInCategory. Several categories share one
        /// extractor, and some extractors receive only the element list, without the refinery, its
        /// settings or the references list.
        /// </summary>
        private static ReferenceArray GetDimensionReferenceForSingleCategory(View view, DimensionRefinery dimensionRefinery, int categoryId, List<int> references, List<string> customReferences)
        {
            var elementsBeingDimensioned = dimensionRefinery.ElementsBeingDimensioned;
            switch ((BuiltInCategory)categoryId)
            {
                // Architectural

                case BuiltInCategory.OST_Walls: return ArchitecturalReferenceExtractor.GetWallDimensionReferences(view, dimensionRefinery, references);
                // Numeric category values are cast directly and routed to the same extractor as
                // walls.
                case (BuiltInCategory)(-2000321): return ArchitecturalReferenceExtractor.GetWallDimensionReferences(view, dimensionRefinery, references);
                case BuiltInCategory.OST_Floors: return StructuralReferenceExtractor.GetFloorsOrCeilingsReferences(view, categoryId, dimensionRefinery, references);
                case BuiltInCategory.OST_Ceilings: return StructuralReferenceExtractor.GetFloorsOrCeilingsReferences(view, categoryId, dimensionRefinery, references);
                // Doors and windows get the element list and line separately, so refinery settings
                // such as stored family references are not passed to this extractor.
                case BuiltInCategory.OST_Doors: return ArchitecturalReferenceExtractor.GetDoorOrWindowReferences(view, dimensionRefinery.ElementsBeingDimensioned, dimensionRefinery.Line, references);
                case BuiltInCategory.OST_Windows:return ArchitecturalReferenceExtractor.GetDoorOrWindowReferences(view, dimensionRefinery.ElementsBeingDimensioned, dimensionRefinery.Line, references);
                case BuiltInCategory.OST_CurtainWallMullions: return ArchitecturalReferenceExtractor.GetWallDimensionReferences(view, dimensionRefinery, references);
                // Rooms ignore the references list and custom plane names.
                case BuiltInCategory.OST_Rooms: return ArchitecturalReferenceExtractor.GetRoomReferences(view, dimensionRefinery);
                case BuiltInCategory.OST_GenericModel: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_Furniture: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_Casework: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_SpecialityEquipment: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                // Railing references depend only on the elements; the view and the references list
                // are not used.
                case BuiltInCategory.OST_StairsRailing: return ArchitecturalReferenceExtractor.GetRailingReferences(elementsBeingDimensioned);
                case (BuiltInCategory)(-2000946): return ArchitecturalReferenceExtractor.GetRailingReferences(elementsBeingDimensioned);

                // Structural
                case BuiltInCategory.OST_StructuralFraming: return ReferenceExtractorUtil.GetElementReferences(elementsBeingDimensioned);
                case BuiltInCategory.OST_StructuralColumns: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_Columns: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_StructuralFoundation: return StructuralReferenceExtractor.GetFloorsOrCeilingsReferences(view, categoryId, dimensionRefinery, references);

                // MEP
                case BuiltInCategory.OST_DuctCurves: return MEPReferenceExtractor.GetDuctElementReferences(view, elementsBeingDimensioned);
                case BuiltInCategory.OST_DuctTerminal: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_PipeCurves: return MEPReferenceExtractor.GetPipeReferences(view, elementsBeingDimensioned);
                case BuiltInCategory.OST_CableTray: return MEPReferenceExtractor.GetCableReferenceReferences(view, elementsBeingDimensioned);
                case BuiltInCategory.OST_FabricationHangers: return MEPReferenceExtractor.GetFabricationHangersReferences(view, elementsBeingDimensioned);
                case BuiltInCategory.OST_FabricationPipework: return MEPReferenceExtractor.GetFabricationPipeworkReferences(view, elementsBeingDimensioned);
                case (BuiltInCategory)(-2008234): return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_ElectricalEquipment: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_ElectricalFixtures: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_LightingFixtures: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_MechanicalEquipment: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);
                case BuiltInCategory.OST_PlumbingFixtures: return FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, customReferences);

                // Datums
                case BuiltInCategory.OST_Grids: return ReferenceExtractorUtil.GetElementReferences(elementsBeingDimensioned);
                case BuiltInCategory.OST_Levels: return ReferenceExtractorUtil.GetElementReferences(elementsBeingDimensioned);
                case (BuiltInCategory)(-2000066): return ReferenceExtractorUtil.GetElementReferences(elementsBeingDimensioned);

            }
            // Reached only for categories with no case above; the failure is logged under the
            // category id and an empty array is returned, so callers append nothing instead of
            // getting null.
            GlyphLogger.Log(new TaskLog() { ElementId = categoryId.ToString(), ElementAction = ElementAction.CategorySupported, Status = Status.Failed, Notes = $"Category {(BuiltInCategory)categoryId} reference is not set" });

            return new ReferenceArray();
        }

        #endregion
    }
}
