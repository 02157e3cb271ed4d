using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class TieConditionHandler
    {
        /// <summary>
        /// The grid and level references the tie condition adds. A string tied to all grids is first lengthened to reach every grid
        /// square to it, as the refineries draw it only over the elements it measures.
        /// </summary>
        public static ReferenceArray AddGridOrLevelsReferences(View view, int categoryId, DimStringTieCondition tieCondition,
            WallLocationReference wallLocationReference, DimensionRefinery dimensionRefinery, ReferenceArray referenceArray,
            List<DimElement> grids, List<DimElement> levels)
        {
            if (tieCondition == DimStringTieCondition.AllGrids || tieCondition == DimStringTieCondition.AllGridsAndLevels)
                dimensionRefinery.Line = ReachingAllGrids(dimensionRefinery.Line, grids);
            return DimReferencesHelper.AddGridOrLevelsReferences(view, categoryId, tieCondition, wallLocationReference, dimensionRefinery, referenceArray, grids, levels);
        }

        private static Line ReachingAllGrids(Line line, List<DimElement> grids)
        {
            var start = line.GetEndPoint(0);
            var along = grids.Where(g => g.ElementCurve.Direction().IsPerpendicular(line.Direction))
                .Select(g => (g.ElementCurve.GetEndPoint(0) - start).DotProduct(line.Direction)).Concat(new[] { 0, line.Length }).ToList();
            return Line.CreateBound(start + line.Direction * (along.Min() - 1), start + line.Direction * (along.Max() + 1));
        }
    }
}
