using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class TieConditionHandler
    {
        public static ReferenceArray AddGridOrLevelsReferences(View view, int categoryId, DimStringTieCondition tieCondition,
            WallLocationReference wallLocationReference, DimensionRefinery dimensionRefinery, ReferenceArray referenceArray,
            List<DimElement> grids, List<DimElement> levels) =>
            DimReferencesHelper.AddGridOrLevelsReferences(view, categoryId, tieCondition, wallLocationReference, dimensionRefinery, referenceArray, grids, levels);
    }
}
