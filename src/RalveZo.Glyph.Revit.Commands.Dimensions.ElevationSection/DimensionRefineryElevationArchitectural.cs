using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.ElevationSection
{
    public static class DimensionRefineryElevationArchitectural
    {
        /// <summary>Each door or window seen: its width above it and its height beside it.</summary>
        public static IList<DimensionRefinery> CreateDoorAndWindowsDimensionRefineriesInElevation(View view, List<ModelElement> elements, double offset) =>
            elements.SelectMany(e => DimensionRefineryUtilities.CreateGroupedPointRefineries(view, new[] { e }, DimensionGroupOption.IndividualDimension, 0, 0, offset)).ToList();

        /// <summary>The casework facing the view, a string across each level's run, just above it.</summary>
        public static IList<DimensionRefinery> CreateCaseworkDimensionRefineries(View view, List<ModelElement> elements) =>
            DimElement.CreateAndGroupCaseworkDimElements(view, elements)
                .Where(run => run.Any())
                .Select(run => new DimensionRefinery(DimensionRefineryUtilities.CreateLine(run.Select(d => d.ElementPoint).ToList(),
                    run.SelectMany(d => DimensionRefineryUtilities.Corners(d.ModelElement.Element, view)), view.RightDirection, view.UpDirection, 0), run))
                .ToList();

        /// <summary>The levels in one string up the view, left of what the view shows by the offset; the overall option keeps the outermost two.</summary>
        public static IList<DimensionRefinery> CreateLevelDimensionRefineries(View view, List<ModelElement> elements, List<DimensionOption> dimensionOptions, double offset)
        {
            var levels = elements.Where(e => e.Element is Level).Select(e => new DimElement(e, false)).ToList();
            var box = CommandHelpers.GetViewBoundingBox(view);
            if (levels.Count < 2 || box == null) return new List<DimensionRefinery>();
            var points = levels.Select(l => new XYZ(box.Min.X, box.Min.Y, ((Level)l.ModelElement.Element).Elevation)).ToList();
            var corners = new[] { box.Min, box.Max, new XYZ(box.Min.X, box.Max.Y, box.Min.Z), new XYZ(box.Max.X, box.Min.Y, box.Min.Z) };
            var line = DimensionRefineryUtilities.CreateLine(points, corners, XYZ.BasisZ, view.RightDirection.Negate(), offset);
            if (dimensionOptions?.Contains(DimensionOption.OverallBuildingDimension) == true)
                levels = new List<DimElement> { levels.OrderBy(l => ((Level)l.ModelElement.Element).Elevation).First(), levels.OrderBy(l => ((Level)l.ModelElement.Element).Elevation).Last() };
            return new List<DimensionRefinery> { new DimensionRefinery(line, levels) };
        }

        /// <summary>
        /// The height and openings of each wall the section cuts (its location line crosses the section's plane): its bottom and top edges
        /// running into the view and, between them, the edges of the openings the cut plane passes through (a door's head, a window's sill
        /// and head), in a string beside the wall in the cut plane.
        /// </summary>
        public static IList<DimensionRefinery> CreateWallSectionDimensionRefineries(View view, List<ModelElement> elements, double offset)
        {
            double Depth(XYZ p) => (p - view.Origin).DotProduct(view.ViewDirection);
            XYZ OnCutPlane(XYZ p) => p - view.ViewDirection * Depth(p);
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                if (!(modelElement.Element is Wall wall) || !(wall.GetCurve() is Line location) || Depth(location.GetEndPoint(0)) * Depth(location.GetEndPoint(1)) > 0) continue;
                var edges = wall.get_Geometry(new Options { ComputeReferences = true })?.OfType<Solid>().SelectMany(s => s.Edges.OfType<Edge>())
                    .Where(e => e.AsCurve() is Line l && l.Direction.IsParallel(view.ViewDirection)).OrderBy(e => e.AsCurve().GetEndPoint(0).Z).ToList();
                if (edges == null || edges.Count < 2) continue;
                var ends = edges.Where(e => Depth(e.AsCurve().GetEndPoint(0)) * Depth(e.AsCurve().GetEndPoint(1)) <= 0).Prepend(edges.First()).Append(edges.Last())
                    .GroupBy(e => System.Math.Round(e.AsCurve().GetEndPoint(0).Z, 6)).Select(g => g.First()).OrderBy(e => e.AsCurve().GetEndPoint(0).Z).ToList();
                var points = ends.Select(e => OnCutPlane(e.AsCurve().GetEndPoint(0))).ToList();
                var line = DimensionRefineryUtilities.CreateLine(points, DimensionRefineryUtilities.Corners(wall, view).Select(OnCutPlane), XYZ.BasisZ, view.RightDirection, offset);
                refineries.Add(new DimensionRefinery(line, ends.Select(e => new DimElement(null, e)).ToList()));
            }
            return refineries;
        }

        /// <summary>
        /// Curtain walls seen from the front: along the top, the vertical grid lines (centre of mullions) or the top mullions (mullion widths);
        /// up the end, the horizontal ones.
        /// </summary>
        public static IList<DimensionRefinery> CreateWallElevationDimensionRefineries(View view, List<ModelElement> elements, WallLocationReference wallLocationReference, double offset)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                if (!(modelElement.Element is Wall wall) || !wall.IsCurtainWall() || !(wall.GetCurve() is Line)) continue;
                var curtainWall = new CurtainWallDimElement(wall, wall.GetCurve());
                var across = wallLocationReference == WallLocationReference.ElevationCenterMullion
                    ? curtainWall.VerticalCurtainGridLines.Where(g => g != null).Select(g => new DimElement(new ModelElement(g), g.FullCurve))
                    : curtainWall.FinalVerticalMullions.Where(m => m != null).Select(m => new DimElement(new ModelElement(m.Mullion), m.MullionPoint));
                var up = wallLocationReference == WallLocationReference.ElevationCenterMullion
                    ? curtainWall.HorizontalCurtainGridLines.Where(g => g != null).Select(g => new DimElement(new ModelElement(g), g.FullCurve))
                    : curtainWall.FinalHorizontalMullions.Where(m => m != null).Select(m => new DimElement(new ModelElement(m.Mullion), m.MullionPoint));
                var top = curtainWall.WallTopCurve;
                var corners = DimensionRefineryUtilities.Corners(wall, view).ToList();
                foreach (var (dimElements, direction, side) in new[] { (across.ToList(), top.Direction(), XYZ.BasisZ), (up.ToList(), XYZ.BasisZ, top.Direction()) })
                {
                    if (!dimElements.Any()) continue;
                    var points = dimElements.Select(d => d.ElementPoint ?? d.ElementCurve.Evaluate(0.5, true)).ToList();
                    refineries.Add(new DimensionRefinery(DimensionRefineryUtilities.CreateLine(points, corners, direction, side, offset), dimElements));
                }
            }
            return refineries;
        }
    }
}
