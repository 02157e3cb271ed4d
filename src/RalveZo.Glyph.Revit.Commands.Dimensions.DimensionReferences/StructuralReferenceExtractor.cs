/*
 * Splits a refinery's elements into two groups. Those with an edge are measured by that edge.
 * Those without one are passed to the family instance extractor, and their planes are appended
 * after the edges.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class StructuralReferenceExtractor
    {
        /// <summary>The edges of floors, ceilings and slab foundations; foundations placed as families give their reference planes.</summary>
        public static ReferenceArray GetFloorsOrCeilingsReferences(View view, int categoryId, DimensionRefinery dimensionRefinery, List<int> references)
        {
            var refArray = DimReferencesHelper.GetEdgeReferences(dimensionRefinery.ElementsBeingDimensioned.Where(d => d.Edge != null).ToList());
            if (dimensionRefinery.ElementsBeingDimensioned.Any(d => d.Edge == null))
            {
                // The edgeless elements go into a refinery made from the original, so the family
                // extractor sees only them.
                var instances = DimensionRefinery.DuplicateDimensionRefinery(dimensionRefinery, dimensionRefinery.ElementsBeingDimensioned.Where(d => d.Edge == null).ToList());
                // No names are passed, so only index-picked planes square to the string are added.
                foreach (Reference reference in FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, instances, references, null))
                    refArray.Append(reference);
            }
            return refArray;
        }
    }
}
