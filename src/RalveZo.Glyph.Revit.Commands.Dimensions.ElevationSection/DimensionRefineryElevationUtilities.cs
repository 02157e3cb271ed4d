/*
 * Builds grouped point dimension strings for family instances in elevation and section views by
 * handing the view, elements, group option, proximity, tolerance and offset to the shared grouped
 * point builder.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.ElevationSection
{
    public static class DimensionRefineryElevationUtilities
    {
        /// <summary>
        /// Proximity and tolerance come after offset in this signature but before it in the call,
        /// so keep that order when editing.
        /// </summary>
        public static IList<DimensionRefinery> CreateFamilyInstanceWithGroupingDimensionRefineries(View view, IList<ModelElement> elements,
            List<int> referenceSelectedIndexes, double offset, DimensionGroupOption groupOption, double proximity, double tolerance,
            List<string> customReferences) =>
            DimensionRefineryUtilities.CreateGroupedPointRefineries(view, elements, groupOption, proximity, tolerance, offset);
    }
}
