/*
 * Builds dimension refineries, each a string line with the elements it measures, for rooms, grids,
 * railings, walls and other curve-located elements in plan. Each public method filters its
 * elements to the kind it handles and derives a line from their geometry and the offset. Grids,
 * walls and curve elements go through the shared across-curves builder. For the overall options,
 * KeepOutermost trims a set built at twice the offset, so the overall string sits beyond the
 * ordinary one. Wall options are handled one by one, so each chosen option adds its own set of
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Plan
{
    using AnnotationCollision = RalveZo.Glyph.Revit.Commands.AnnotationCollision.AnnotationCollision;

    public static class DimensionRefineryPlanArchitectural
    {
        /// <summary>Two strings through each room's point, along its first boundary and square to it, moved sideways by the offset.</summary>
        public static IList<DimensionRefinery> CreateRoomDimensionRefineriesInPlan(View view, IList<ModelElement> elements, double offset)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                // Only rooms located by a point are dimensioned; any other element in the list is
                // skipped.
                if (!(modelElement.Element is Room room) || !(room.Location is LocationPoint point)) continue;
                // Segments from all boundary loops are flattened in order, and curved ones are
                // passed over. The first straight segment found sets the orientation, and a room
                // with no straight segment gets no strings.
                var first = room.GetBoundarySegments(new SpatialElementBoundaryOptions()).SelectMany(s => s).Select(s => s.GetCurve()).OfType<Line>().FirstOrDefault();
                if (first == null) continue;
                foreach (var direction in new[] { first.Direction, DimensionRefineryUtilities.GetPerpendicularDirection(first.Direction) })
                {
                    // The room point is shifted by offset times the perpendicular of each string's
                    // own direction, so the two strings are moved to different sides.
                    var through = point.Point + DimensionRefineryUtilities.GetPerpendicularDirection(direction) * offset;
                    // The line reaches one direction length before and after the shifted point and
                    // measures the single room point.
                    refineries.Add(new DimensionRefinery(Line.CreateBound(through - direction, through + direction),
                        new List<DimElement> { new DimElement(modelElement, point.Point) }));
                }
            }
            return refineries;
        }

        /// <summary>
        /// One string over each set of parallel grids (all elements, or no option chosen); with the overall option, a string over
        /// the outermost two, past the first.
        /// </summary>
        public static IList<DimensionRefinery> CreateGridDimensionRefineries(View view, IList<ModelElement> elements, List<DimensionOption> dimensionOptions, double offset)
        {
            // Grid curves are taken with their view-specific extents. A grid with no curve in this
            // view gets a null curve.
            var grids = elements.Where(e => e.Element is Grid)
                .Select(e => new DimElement(e, ((Grid)e.Element).GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault())).ToList();
            // No option list, an empty list, or AllElements all mean the ordinary per-direction
            // strings are made.
            var allElements = dimensionOptions == null || !dimensionOptions.Any() || dimensionOptions.Contains(DimensionOption.AllElements);
            // Grids pass false as the builder's third argument, while walls and curve elements use
            // its default.
            var refineries = allElements ? DimensionRefineryUtilities.CreateRefineriesAcrossCurves(grids, offset, false) : new List<DimensionRefinery>();
            // The overall strings are added to the ordinary ones, and KeepOutermost is told
            // whether AllElements also applies.
            if (dimensionOptions?.Contains(DimensionOption.OverallBuildingDimension) == true)
                refineries.AddRange(DimensionRefineryUtilities.KeepOutermost(DimensionRefineryUtilities.CreateRefineriesAcrossCurves(grids, offset * 2, false), allElements));
            return refineries;
        }

        /// <summary>A string along each railing's path, beside it by the offset, measuring the path's ends.</summary>
        public static IList<DimensionRefinery> CreateRailingsDimensionRefineries(View view, IList<ModelElement> elements, double offset)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                // The first straight segment of a railing's path is used. If the element is not a
                // railing or its path has no straight segment, the element's straight location
                // curve is used instead.
                var path = (modelElement.Element as Railing)?.GetPath().OfType<Line>().FirstOrDefault()
                           ?? (modelElement.Element.Location as LocationCurve)?.Curve as Line;
                if (path == null) continue;
                // The string keeps the path's length and ends and is shifted by offset times the
                // path's perpendicular. For example, a path from (0,0) to (10,0) with offset 3
                // gives a 10-long string moved by 3 times that perpendicular.
                var side = DimensionRefineryUtilities.GetPerpendicularDirection(path.Direction) * offset;
                refineries.Add(new DimensionRefinery(Line.CreateBound(path.GetEndPoint(0) + side, path.GetEndPoint(1) + side),
                    new List<DimElement> { new DimElement(modelElement, (Curve)path) }));
            }
            return refineries;
        }

        /// <summary>
        /// Walls in plan, a set of strings for each option: all parallel walls; the outermost two (overall, past the first); the walls with the grids parallel
        /// to them (to datum grid); or, along each wall that hosts doors or windows, its openings.
        /// </summary>
        public static IList<DimensionRefinery> CreateWallDimensionRefineries(View view, BuiltInCategory categoryId, IList<ModelElement> elements,
            List<DimensionOption> dimensionOptions, bool groupChecked, double offset, AnnotationCollision annotationCollision,
            bool useCustomDatumGrids, List<string> datumGridStringLabels)
        {
            // Only walls whose ElementCurve is a Line stay, so arc walls are never dimensioned by
            // this method.
            var walls = elements.Where(e => e.Element is Wall).Select(e => new DimElement(e, true)).Where(d => d.ElementCurve is Line).ToList();
            var refineries = new List<DimensionRefinery>();
            // With no options chosen, the walls fall back to AllElements, which reaches the
            // default branch.
            var options = dimensionOptions != null && dimensionOptions.Any() ? dimensionOptions : new List<DimensionOption> { DimensionOption.AllElements };
            // Distinct stops a repeated option from adding the same strings twice. Two different
            // options that share a branch, such as both overall options, each still add a set.
            foreach (var option in options.Distinct())
            {
                switch (option)
                {
                    case DimensionOption.OverallExteriorWallDimension:
                    case DimensionOption.OverallBuildingDimension:
                        // The overall set is built at twice the offset, and KeepOutermost is told
                        // whether AllElements was also chosen.
                        refineries.AddRange(DimensionRefineryUtilities.KeepOutermost(DimensionRefineryUtilities.CreateRefineriesAcrossCurves(walls, offset * 2),
                            options.Contains(DimensionOption.AllElements)));
                        break;
                    case DimensionOption.WallToDatumGrid:
                        var grids = DimensionRefineryUtilities.GetDatumGrids(view, datumGridStringLabels, useCustomDatumGrids);
                        // Grids are mixed into the wall set so parallel grids can join a wall
                        // string. Strings holding no wall at all are then dropped.
                        refineries.AddRange(DimensionRefineryUtilities.CreateRefineriesAcrossCurves(walls.Concat(grids), offset)
                            .Where(r => r.ElementsBeingDimensioned.Any(d => d.ModelElement.Element is Wall)));
                        break;
                    case DimensionOption.ExteriorRoughOpeningsDimensions:
                    case DimensionOption.OverallExteriorWallAndCenterOpeningsDimension:
                        refineries.AddRange(CreateOpeningRefineries(view, walls, offset));
                        break;
                    default:
                        // This branch handles AllElements and every option not listed above.
                        refineries.AddRange(DimensionRefineryUtilities.CreateRefineriesAcrossCurves(walls, offset));
                        break;
                }
            }
            return refineries;
        }

        /// <summary>
        /// Along each wall that hosts doors or windows seen in the view, a string outside its exterior face over the face's vertical
        /// edges: the wall's ends and each opening's jambs (the rough opening widths).
        /// </summary>
        private static IEnumerable<DimensionRefinery> CreateOpeningRefineries(View view, List<DimElement> walls, double offset)
        {
            foreach (var wallElement in walls)
            {
                var wall = (Wall)wallElement.ModelElement.Element;
                // A wall qualifies only if some family instance in this view is hosted by it. A
                // view-scoped collector runs again for each wall.
                if (!new FilteredElementCollector(view.Document, view.Id).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Any(f => f.Host?.Id == wall.Id)) continue;
                var curve = wallElement.ElementCurve;
                var direction = curve.Direction();
                wall.GetWallEdges(out _, out var verticalEdges);
                // Out measures how far an edge's start lies along the wall's Orientation from the
                // location curve's start. Larger values are further toward the exterior.
                double Out(Edge e) => (e.AsCurve().GetEndPoint(0) - curve.GetEndPoint(0)).DotProduct(wall.Orientation);
                // Edges within 1e-6 of the largest Out lie on the outermost face. Edges at the
                // same position along the wall (rounded to 6 places) are merged so each jamb or
                // end counts once. For example, edges at Out 0.5, 0.5 and -0.5 keep the two at
                // 0.5, and then one of those if both sit at the same position along the wall.
                var exterior = verticalEdges.Where(e => System.Math.Abs(Out(e) - verticalEdges.Max(Out)) < 1e-6)
                    .GroupBy(e => System.Math.Round(e.AsCurve().GetEndPoint(0).DotProduct(direction), 6)).Select(g => g.First()).ToList();
                // Fewer than two distinct edges cannot make a string.
                if (exterior.Count < 2) continue;
                var line = DimensionRefineryUtilities.CreateLine(exterior.Select(e => e.AsCurve().GetEndPoint(0)).ToList(),
                    DimensionRefineryUtilities.Corners(wall, view), direction, wall.Orientation, offset);
                // Each edge becomes a WallDimElement flagged to use the edge's own reference.
                yield return new DimensionRefinery(line, exterior.Select(e => (DimElement)new WallDimElement(wall) { Edge = e, UseEdgeReference = true }).ToList());
            }
        }

        /// <summary>Curve elements of other categories: one string over each set of parallel ones; the overall option keeps the outermost two.</summary>
        public static IList<DimensionRefinery> CreateLocationCurveDimensionRefineries(View view, BuiltInCategory categoryId, IList<ModelElement> elements,
            double offset, List<DimensionOption> dimensionOptions)
        {
            var refineries = DimensionRefineryUtilities.CreateRefineriesAcrossCurves(elements.Select(e => new DimElement(e, true)), offset);
            // Only the list is passed to KeepOutermost here. Unlike grids and walls, the overall
            // option replaces the per-set strings rather than adding to them.
            return dimensionOptions?.Contains(DimensionOption.OverallBuildingDimension) == true ? DimensionRefineryUtilities.KeepOutermost(refineries) : refineries;
        }
    }
}
