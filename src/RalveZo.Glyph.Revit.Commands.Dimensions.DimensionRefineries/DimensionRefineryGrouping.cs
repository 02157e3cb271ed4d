using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries
{
    public static class DimensionRefineryGrouping
    {
        /// <summary>
        /// Refineries with parallel strings become one string over all their elements, placed at the string farthest out
        /// (the one last made, as each category's offset places it) and long enough to cover them all.
        /// </summary>
        public static IEnumerable<GroupDimensionRefinery> GroupDimensionRefineriesWithGroupDimensionRefinery(List<DimensionRefinery> dimensionRefineries,
            Dictionary<DimensionRefinery, ElementRefinerySettings> elementSettingsMapping)
        {
            foreach (var parallel in DimensionRefineryUtilities.GroupByDirection(dimensionRefineries.Where(r => r.Line != null), r => r.Line.Direction))
            {
                var outer = parallel.Last().Line;
                var points = parallel.SelectMany(r => new[] { r.Line.GetEndPoint(0), r.Line.GetEndPoint(1) }).ToList();
                var along = points.Select(p => (p - outer.Origin).DotProduct(outer.Direction)).ToList();
                var group = new GroupDimensionRefinery(Line.CreateBound(outer.Origin + outer.Direction * along.Min(), outer.Origin + outer.Direction * along.Max()));
                foreach (var refinery in parallel)
                    foreach (var dimElement in refinery.ElementsBeingDimensioned)
                        group.AddElement(dimElement, elementSettingsMapping.TryGetValue(refinery, out var settings) ? settings : refinery.Settings);
                yield return group;
            }
        }

        /// <summary>
        /// The layers' refineries in stacks: refineries of different layers whose strings are parallel and closer than the group's proximity
        /// (the largest of its categories') stack together, each layer once.
        /// </summary>
        public static List<List<((int, DimensionOption) Layer, DimensionRefinery Refinery)>> GroupRefineriesByDirectionAndProximity(
            Dictionary<(int, DimensionOption), List<DimensionRefinery>> refineriesPerLayer, List<DimensionElementData> dimensionData)
        {
            var proximity = dimensionData.Select(d => d.Settings.GroupedProximityDistance).DefaultIfEmpty(0).Max();
            var stacks = new List<List<((int, DimensionOption) Layer, DimensionRefinery Refinery)>>();
            foreach (var layer in refineriesPerLayer)
            {
                foreach (var refinery in layer.Value.Where(r => r.Line != null))
                {
                    var stack = stacks.FirstOrDefault(s => s.All(i => !i.Layer.Equals(layer.Key)) &&
                                                           s[0].Refinery.Line.Direction.IsParallel(refinery.Line.Direction) &&
                                                           s[0].Refinery.Line.Distance(refinery.Line.Evaluate(0.5, true)) <= proximity + 1e-6);
                    if (stack == null) stacks.Add(stack = new List<((int, DimensionOption), DimensionRefinery)>());
                    stack.Add((layer.Key, refinery));
                }
            }
            return stacks;
        }

        /// <summary>The grids in sets of parallel ones, each grid with its curve (as the view shows it when <paramref name="viewSpecific"/> is set).</summary>
        public static IEnumerable<List<(ModelElement, Curve)>> GroupGridsByDirection(View view, List<ModelElement> grids, bool viewSpecific) =>
            DimensionRefineryUtilities.GroupByDirection(
                grids.Where(g => g.Element is Grid).Select(g => (g, viewSpecific
                    ? ((Grid)g.Element).GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault()
                    : ((Grid)g.Element).Curve)).Where(g => g.Item2 is Line),
                g => g.Item2.Direction());

        /// <summary>The elements with straight location curves in sets of parallel ones.</summary>
        public static IEnumerable<List<ModelElement>> GroupLocationCurveElementsByDirection(List<ModelElement> elements) =>
            DimensionRefineryUtilities.GroupByDirection(elements.Where(e => (e.Element.Location as LocationCurve)?.Curve is Line),
                e => ((LocationCurve)e.Element.Location).Curve.Direction());
    }
}
