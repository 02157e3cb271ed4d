/*
 * Dimensions the lengths of cable trays, pipes and ducts in elevation and section views. All three
 * entry points call one shared helper. It keeps the straight runs that lie along the view's right
 * direction and passes them to the plan MEP length builder, with the view's up direction as the
 * side. So each string sits above its run rather than beside it in plan.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Plan;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.ElevationSection
{
    /// <summary>The lengths of the runs seen from the side (those along the view), above each run by the offset.</summary>
    public static class DimensionRefineryElevationMEP
    {
        public static IList<DimensionRefinery> CreateCableTrayDimensionRefineriesLengthInElevation(View view, List<ModelElement> elements, List<DimensionOption> dimensionOptions, double offset) =>
            CreateLengths(view, elements, offset);

        public static IList<DimensionRefinery> CreatePipeDimensionRefineriesLengthInElevation(View view, List<ModelElement> elements, List<DimensionOption> dimensionOptions, double offset) =>
            CreateLengths(view, elements, offset);

        public static IList<DimensionRefinery> CreateDuctDimensionRefineriesLengthInElevation(View view, List<ModelElement> elements, List<DimensionOption> dimensionOptions, double offset) =>
            CreateLengths(view, elements, offset);

        /// <summary>
        /// A run counts only when its location curve is a Line parallel to RightDirection, so runs
        /// going into the view, vertical runs, arcs and point-located elements drop out. For
        /// example, with offset 2 and UpDirection (0,0,1), a run from (0,0,5) to (8,0,5) gets a
        /// string from (0,0,7) to (8,0,7).
        /// </summary>
        private static IList<DimensionRefinery> CreateLengths(View view, List<ModelElement> elements, double offset) =>
            DimensionRefineryPlanMEP.CreateLengthDimensionRefineries(
                elements.Where(e => ((e.Element.Location as LocationCurve)?.Curve as Line)?.Direction.IsParallel(view.RightDirection) == true), offset, view.UpDirection);
    }
}
