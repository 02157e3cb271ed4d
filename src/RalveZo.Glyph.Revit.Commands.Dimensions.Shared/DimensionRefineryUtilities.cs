using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Shared
{
    /// <summary>
    /// Where the dimension strings of the refineries run: across parallel curves, or along rows of elements.
    /// </summary>
    public static class DimensionRefineryUtilities
    {
        /// <summary>The direction square to the given one in the plan.</summary>
        public static XYZ GetPerpendicularDirection(XYZ direction) => new XYZ(-direction.Y, direction.X, 0).Normalize();

        /// <summary>The items in groups whose directions are parallel, in the order the groups are first met.</summary>
        public static List<List<T>> GroupByDirection<T>(IEnumerable<T> items, Func<T, XYZ> direction)
        {
            var groups = new List<List<T>>();
            foreach (var item in items)
            {
                var group = groups.FirstOrDefault(g => direction(g[0]).IsParallel(direction(item)));
                if (group == null) groups.Add(new List<T> { item });
                else group.Add(item);
            }
            return groups;
        }

        /// <summary>
        /// A line along <paramref name="lineDirection"/> over the measured points, standing <paramref name="offset"/> beyond the farthest
        /// extent point on the <paramref name="side"/>. A single point gets a line a foot long each way.
        /// </summary>
        public static Line CreateLine(IList<XYZ> measuredPoints, IEnumerable<XYZ> extentPoints, XYZ lineDirection, XYZ side, double offset)
        {
            var along = measuredPoints.Select(p => p.DotProduct(lineDirection)).ToList();
            double min = along.Min(), max = along.Max();
            if (max - min < 1e-6) { min -= 1; max += 1; }
            var first = measuredPoints[0];
            var basePoint = first + side * (extentPoints.Concat(measuredPoints).Max(p => p.DotProduct(side)) + offset - first.DotProduct(side));
            basePoint -= lineDirection * basePoint.DotProduct(lineDirection);
            return Line.CreateBound(basePoint + lineDirection * min, basePoint + lineDirection * max);
        }

        /// <summary>The corners of the element's box in the view.</summary>
        public static IEnumerable<XYZ> Corners(Element element, View view)
        {
            var box = element.get_BoundingBox(view) ?? element.get_BoundingBox(null);
            if (box == null) return Enumerable.Empty<XYZ>();
            return from x in new[] { box.Min.X, box.Max.X } from y in new[] { box.Min.Y, box.Max.Y } from z in new[] { box.Min.Z, box.Max.Z } select new XYZ(x, y, z);
        }

        /// <summary>
        /// One string for each set of parallel curves, square to them and past their ends on the side they run to.
        /// Groups holding only one curve are kept when <paramref name="keepSingles"/> is set (a tie condition may add the second reference).
        /// </summary>
        public static List<DimensionRefinery> CreateRefineriesAcrossCurves(IEnumerable<DimElement> dimElements, double offset, bool keepSingles = true)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var group in GroupByDirection(dimElements.Where(d => d.ElementCurve is Line), d => d.ElementCurve.Direction()))
            {
                if (group.Count < 2 && !keepSingles) continue;
                var direction = group[0].ElementCurve.Direction();
                var points = group.Select(d => d.ElementCurve.Evaluate(0.5, true)).ToList();
                var ends = group.SelectMany(d => new[] { d.ElementCurve.GetEndPoint(0), d.ElementCurve.GetEndPoint(1) });
                // vertical curves (grids in an elevation or section) have no square direction in plan: the string runs from one to the next
                var across = direction.IsParallel(XYZ.BasisZ)
                    ? (points.Last() - points.First() - direction * (points.Last() - points.First()).DotProduct(direction)).Normalize()
                    : GetPerpendicularDirection(direction);
                if (across.IsZeroLength()) continue;
                refineries.Add(new DimensionRefinery(CreateLine(points, ends, across, direction, offset), group));
            }
            return refineries;
        }

        /// <summary>
        /// The two curves farthest apart in each refinery, for overall dimensions; beside the strings over all the curves
        /// (<paramref name="besideAllElements"/>) none of a refinery that holds only those two, which that string already measures.
        /// </summary>
        public static List<DimensionRefinery> KeepOutermost(IEnumerable<DimensionRefinery> refineries, bool besideAllElements = false) =>
            refineries.Where(r => r.ElementsBeingDimensioned.Count >= (besideAllElements ? 3 : 2)).Select(r =>
            {
                var ordered = r.ElementsBeingDimensioned.OrderBy(d => d.ElementCurve.Evaluate(0.5, true).DotProduct(r.Line.Direction)).ToList();
                return new DimensionRefinery(r.Line, new List<DimElement> { ordered.First(), ordered.Last() });
            }).ToList();

        /// <summary>
        /// Strings over point elements, one along the view's right direction (above them) and one along its up direction (right of them):
        /// one element a string, all elements in a row, or the rows split where neighbours are farther apart than the proximity.
        /// Elements belong to a row when their distance across the string is within the tolerance.
        /// </summary>
        public static List<DimensionRefinery> CreateGroupedPointRefineries(View view, IEnumerable<ModelElement> elements,
            DimensionGroupOption groupOption, double proximity, double tolerance, double offset)
        {
            var dimElements = elements.Select(e => new DimElement(e, ElementPoint(e))).Where(d => d.ElementPoint != null).ToList();
            var refineries = new List<DimensionRefinery>();
            foreach (var (lineDirection, side) in new[] { (view.RightDirection, view.UpDirection), (view.UpDirection, view.RightDirection) })
            {
                foreach (var cluster in Cluster(dimElements, lineDirection, side, groupOption, proximity, tolerance))
                {
                    var points = cluster.Select(d => d.ElementPoint).ToList();
                    var extents = cluster.SelectMany(d => Corners(d.ModelElement.Element, view));
                    refineries.Add(new DimensionRefinery(CreateLine(points, extents, lineDirection, side, offset), cluster));
                }
            }
            return refineries;
        }

        private static IEnumerable<List<DimElement>> Cluster(List<DimElement> dimElements, XYZ lineDirection, XYZ side,
            DimensionGroupOption groupOption, double proximity, double tolerance)
        {
            if (groupOption == DimensionGroupOption.None || groupOption == DimensionGroupOption.IndividualDimension)
                return dimElements.Select(d => new List<DimElement> { d });
            if (groupOption == DimensionGroupOption.GroupByDirection)
                return dimElements.Any() ? new[] { dimElements } : Enumerable.Empty<List<DimElement>>();

            var rows = new List<List<DimElement>>();
            foreach (var d in dimElements.OrderBy(d => d.ElementPoint.DotProduct(side)))
            {
                if (rows.Any() && d.ElementPoint.DotProduct(side) - rows.Last()[0].ElementPoint.DotProduct(side) <= tolerance) rows.Last().Add(d);
                else rows.Add(new List<DimElement> { d });
            }
            var clusters = new List<List<DimElement>>();
            foreach (var row in rows)
            {
                List<DimElement> current = null;
                foreach (var d in row.OrderBy(x => x.ElementPoint.DotProduct(lineDirection)))
                {
                    if (current == null || (d.ElementPoint - current.Last().ElementPoint).DotProduct(lineDirection) > proximity)
                        clusters.Add(current = new List<DimElement>());
                    current.Add(d);
                }
            }
            return clusters;
        }

        /// <summary>The element's point: its location point, the middle of its location curve, or the centre of its box.</summary>
        public static XYZ ElementPoint(ModelElement modelElement)
        {
            var element = modelElement.Element;
            XYZ point = element.Location is LocationPoint lp ? lp.Point
                : element.Location is LocationCurve lc ? lc.Curve.Evaluate(0.5, true)
                : element.get_BoundingBox(null) is BoundingBoxXYZ box ? (box.Min + box.Max) / 2 : null;
            if (point != null && modelElement.IsLinkedElement)
                point = modelElement.RevitLinkInstance.GetTotalTransform().OfPoint(point);
            return point;
        }

        /// <summary>The grids of the view (only those with the given names when custom grids are chosen) as curves to dimension to.</summary>
        public static List<DimElement> GetDatumGrids(View view, List<string> labels, bool useCustomDatumGrids) =>
            ElementCollector.CollectGridsInView(view)
                .Where(g => !useCustomDatumGrids || (labels ?? new List<string>()).Contains(g.Name))
                .Select(g => new DimElement(new ModelElement(g), g.GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault()))
                .Where(d => d.ElementCurve != null).ToList();
    }
}
