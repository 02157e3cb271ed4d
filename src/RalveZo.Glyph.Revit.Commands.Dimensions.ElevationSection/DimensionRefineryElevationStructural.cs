using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.ElevationSection
{
    public static class DimensionRefineryElevationStructural
    {
        /// <summary>All the columns seen in one string across the view and one up it, on the chosen reference planes.</summary>
        public static IList<DimensionRefinery> CreateColumnElevationDimensionRefineries(View view, List<ModelElement> elements, List<int> referenceSelectedIndexes, double offset) =>
            DimensionRefineryUtilities.CreateGroupedPointRefineries(view, elements, DimensionGroupOption.GroupByDirection, 0, 0, offset);
    }
}
