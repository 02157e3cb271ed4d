/*
 * Builds dimension refineries for MEP elements in plan. Hangers become grouped point rows joined
 * by square grids. Pipes, ducts, fabrication pipework and cable trays become strings across sets
 * of parallel runs, and straight runs can also get per-run length strings, which the elevation
 * length methods reuse. The runs share one builder that differs only in the option that brings in
 * datum grids. Cable trays pass None, so grids never join their strings.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Plan
{
    using AnnotationCollision = RalveZo.Glyph.Revit.Commands.AnnotationCollision.AnnotationCollision;

    public static class DimensionRefineryPlanMEP
    {
        /// <summary>Hangers in rows (grouped as chosen), each row with the grids square to it.</summary>
        public static IList<DimensionRefinery> CreateFabricationHangerDimensionRefineriesCenterToDatumGrid(View view, IList<ModelElement> elements,
            DimensionGroupOption groupOption, double proximity, double tolerance, List<string> datumGridStringLabels, bool useCustomDatumGrids,
            double offset, AnnotationCollision annotationCollision)
        {
            // The grids are fetched once and reused for every row.
            var grids = DimensionRefineryUtilities.GetDatumGrids(view, datumGridStringLabels, useCustomDatumGrids);
            var refineries = DimensionRefineryUtilities.CreateGroupedPointRefineries(view, elements, groupOption, proximity, tolerance, offset);
            // Each row's element list is replaced by itself plus every grid perpendicular to the
            // row's line, so one grid can join many rows.
            foreach (var refinery in refineries)
                refinery.ElementsBeingDimensioned = refinery.ElementsBeingDimensioned
                    .Concat(grids.Where(g => g.ElementCurve.Direction().IsPerpendicular(refinery.Line.Direction))).ToList();
            return refineries;
        }

        /// <summary>
        /// Grids join pipework strings only when the horizontal-to-datum-grid option is among the
        /// chosen options.
        /// </summary>
        public static IList<DimensionRefinery> CreateFabricationPipeworkDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions,
            DimensionGroupOption groupOption, double proximity, double tolerance, List<string> datumGridStringLabels, bool useCustomDatumGrids,
            double offset, AnnotationCollision annotationCollision) =>
            CreateRunDimensionRefineries(view, elements, dimensionOptions, DimensionOption.MEPFabricationPipeworkHorizontalToDatumGrid, datumGridStringLabels, useCustomDatumGrids, offset);

        public static IList<DimensionRefinery> CreatePipeDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions,
            List<string> datumGridStringLabels, bool useCustomDatumGrids, double offset, AnnotationCollision annotationCollision) =>
            CreateRunDimensionRefineries(view, elements, dimensionOptions, DimensionOption.PipesToDatumGrid, datumGridStringLabels, useCustomDatumGrids, offset);

        public static IList<DimensionRefinery> CreateDuctDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions,
            List<string> datumGridStringLabels, bool useCustomDatumGrids, double offset, AnnotationCollision annotationCollision) =>
            CreateRunDimensionRefineries(view, elements, dimensionOptions, DimensionOption.DuctsToDatumGrid, datumGridStringLabels, useCustomDatumGrids, offset);

        /// <summary>Cable trays: their lengths with the length option, otherwise like pipes and ducts.</summary>
        public static IList<DimensionRefinery> CreateCableTrayDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions,
            List<string> datumGridStringLabels, bool useCustomDatumGrids, double offset, AnnotationCollision annotationCollision) =>
            dimensionOptions?.Contains(DimensionOption.CableTraysLength) == true
                ? CreateLengthDimensionRefineries(elements, offset)
                : CreateRunDimensionRefineries(view, elements, dimensionOptions, DimensionOption.None, datumGridStringLabels, useCustomDatumGrids, offset);

        /// <summary>Runs: one string across each set of parallel runs, joined by the grids parallel to them when the grid option is chosen.</summary>
        private static IList<DimensionRefinery> CreateRunDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions,
            DimensionOption gridOption, List<string> datumGridStringLabels, bool useCustomDatumGrids, double offset)
        {
            // Only elements whose DimElement curve is a Line become runs.
            var runs = elements.Select(e => new DimElement(e, true)).Where(d => d.ElementCurve is Line).ToList();
            // Grids are left out when the grid option is None or is not among the chosen options;
            // a null option list counts as not chosen.
            if (gridOption == DimensionOption.None || dimensionOptions?.Contains(gridOption) != true)
                return DimensionRefineryUtilities.CreateRefineriesAcrossCurves(runs, offset);
            // With grids mixed in, the builder may make strings of grids alone. Those are dropped,
            // keeping every string with at least one non-grid element.
            return DimensionRefineryUtilities.CreateRefineriesAcrossCurves(runs.Concat(DimensionRefineryUtilities.GetDatumGrids(view, datumGridStringLabels, useCustomDatumGrids)), offset)
                .Where(r => r.ElementsBeingDimensioned.Any(d => !(d.ModelElement.Element is Grid))).ToList();
        }

        /// <summary>A string beside each straight run, from one end to the other.</summary>
        internal static IList<DimensionRefinery> CreateLengthDimensionRefineries(IEnumerable<ModelElement> elements, double offset, XYZ side = null)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                // Only elements with a straight location curve get a length string, so arcs,
                // point-based elements and elements without a location are skipped.
                if (!((modelElement.Element.Location as LocationCurve)?.Curve is Line run)) continue;
                // Without a side, the shift is offset times the run's perpendicular; the elevation
                // methods pass the view's up direction instead. For example, a run from (0,0,0) to
                // (10,0,0) with side (0,0,1) and offset 2 gives a string from (0,0,2) to (10,0,2).
                var shift = (side ?? DimensionRefineryUtilities.GetPerpendicularDirection(run.Direction)) * offset;
                var line = Line.CreateBound(run.GetEndPoint(0) + shift, run.GetEndPoint(1) + shift);
                // The single DimElement carries the run line itself, tying the string to the whole
                // run.
                refineries.Add(new DimensionRefinery(line, new List<DimElement> { new DimElement(modelElement, run) }));
            }
            return refineries;
        }
    }
}
