/*
 * Supplies reference arrays for dimension strings. Family instance references come from the
 * reference extractor. Wall finish face references are each wall's side face on the exterior or
 * interior shell layer.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    public static partial class DimReferencesHelper
    {
        public static ReferenceArray GetFamilyInstanceReferences(View view, int categoryId, DimensionRefinery dimensionRefinery, List<int> references) =>
            FamilyInstanceReferenceExtractor.GetFamilyInstanceReferences(view, categoryId, dimensionRefinery, references, null);

        public static ReferenceArray GetWallFinishFaceExteriorReferences(IList<DimElement> elements, bool overrideReferenceForGraphics) =>
            GetWallSideFaceReferences(elements, ShellLayerType.Exterior);

        public static ReferenceArray GetWallFinishFaceInteriorReferences(IList<DimElement> elements, bool overrideReferenceForGraphics) =>
            GetWallSideFaceReferences(elements, ShellLayerType.Interior);

        private static ReferenceArray GetWallSideFaceReferences(IList<DimElement> elements, ShellLayerType side)
        {
            var refArray = new ReferenceArray();
            // Elements with a null ModelElement or Element, and any that are not walls, drop out
            // here (OfType also skips nulls).
            foreach (var wall in elements.Select(e => e.ModelElement?.Element).OfType<Wall>())
            {
                // Only the first side face reference of a wall is used. A wall with none adds
                // nothing, so the array can be shorter than the element list, or empty.
                var face = HostObjectUtils.GetSideFaces(wall, side).FirstOrDefault();
                if (face != null) refArray.Append(face);
            }
            return refArray;
        }
    }
}
