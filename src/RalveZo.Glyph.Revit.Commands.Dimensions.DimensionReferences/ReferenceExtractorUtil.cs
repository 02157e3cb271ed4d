/*
 * Gets the references of the given elements from DimReferencesHelper and returns that array
 * unchanged, with no filtering of its own.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class ReferenceExtractorUtil
    {
        public static ReferenceArray GetElementReferences(IList<DimElement> dimElements) => DimReferencesHelper.GetElementReferences(dimElements);
    }
}
