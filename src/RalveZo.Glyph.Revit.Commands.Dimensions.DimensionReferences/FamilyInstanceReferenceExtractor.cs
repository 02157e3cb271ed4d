/*
 * Gathers references for a dimension string from each family instance among the elements being
 * dimensioned. Each instance is first tried by reference-plane index, then by reference name, and
 * only references square to the dimension line are appended. All instances feed into one shared
 * array.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class FamilyInstanceReferenceExtractor
    {
        /// <summary>
        /// The chosen reference planes of each family instance (the refinery's own choice when it stores one), and the named reference planes,
        /// keeping the planes that the string measures (those square to it).
        /// </summary>
        public static ReferenceArray GetFamilyInstanceReferences(View view, int categoryId, DimensionRefinery dimensionRefinery, List<int> references, List<string> customReferences)
        {
            // When the stored choice is not switched on, or Settings is null, the caller's index
            // list is used.
            var indexes = dimensionRefinery.Settings?.UseStoredFamilyReferences == true ? dimensionRefinery.Settings.ReferencesSelectedIndexes : references;
            var refArray = new ReferenceArray();
            foreach (var dimElement in dimensionRefinery.ElementsBeingDimensioned)
            {
                // Elements that are not family instances add nothing.
                if (!(dimElement.ModelElement?.Element is FamilyInstance instance)) continue;
                foreach (var index in indexes ?? new List<int>())
                {
                    if (!DimReferencesHelper.DoesReferencePlaneExistInFamily(instance, index, out var type)) continue;
                    var reference = DimReferencesHelper.GetSpecialFamilyReference(view, instance, type, out var line);
                    if (reference != null && line.Direction.IsPerpendicular(dimensionRefinery.Line.Direction)) refArray.Append(reference);
                }
                foreach (var name in customReferences ?? new List<string>())
                {
                    var reference = instance.GetReferenceByName(name);
                    if (reference == null) continue;
                    DimReferencesHelper.GetReferencePlaneLine(view, instance, reference, out var line);
                    // A named reference whose plane line comes back null is still kept, while an
                    // indexed reference needs a line square to the string.
                    if (line == null || line.Direction.IsPerpendicular(dimensionRefinery.Line.Direction)) refArray.Append(reference);
                }
            }
            return refArray;
        }
    }
}
