/*
 * Places dimension strings for family instances in plan. Hosted openings are grouped by host and
 * measured along the wall's location curve. Each string is set off beyond the farthest corner of
 * the openings and the wall, on the wall's orientation side. Foundations and other instances go
 * through the shared row-and-proximity clustering instead.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Glyph.Revit.Commands.Dimensions.Shared;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Plan
{
    public static class DimensionRefineryPlanUtilities
    {
        /// <summary>
        /// Doors and windows, along their host wall on its exterior side: one string a wall when grouped, one an opening otherwise.
        /// </summary>
        public static IList<DimensionRefinery> CreateFamilyInstanceDimensionRefineries(View view, IList<ModelElement> elements,
            List<int> referenceSelectedIndexes, double offset, bool groupChecked, List<string> customReferences)
        {
            var refineries = new List<DimensionRefinery>();
            // Instances with no host all share key -1 and form one group. For that group, and for
            // hosts that are not walls, host below is null.
            foreach (var byHost in elements.Where(e => e.Element is FamilyInstance).GroupBy(e => ((FamilyInstance)e.Element).Host?.Id.GetElementIdInteger() ?? -1))
            {
                var host = byHost.First().Element.Document.GetElement(new ElementId(byHost.Key)) as Wall;
                // Without a wall host, the string runs along the view's right direction and is set
                // off toward its up direction.
                var direction = (host?.Location as LocationCurve)?.Curve.Direction() ?? view.RightDirection;
                var side = host?.Orientation ?? view.UpDirection;
                var dimElements = byHost.Select(e => new DimElement(e, DimensionRefineryUtilities.ElementPoint(e))).ToList();
                // When grouping is on, all of a host's openings form one refinery; otherwise each
                // opening gets its own. For example, three windows in one wall give one string or
                // three.
                foreach (var group in groupChecked ? new List<List<DimElement>> { dimElements } : dimElements.Select(d => new List<DimElement> { d }).ToList())
                {
                    // The wall's box corners are among the extents, so the string stands clear of
                    // the wall and not only of the openings.
                    var extents = group.SelectMany(d => DimensionRefineryUtilities.Corners(d.ModelElement.Element, view))
                        .Concat(host != null ? DimensionRefineryUtilities.Corners(host, view) : Enumerable.Empty<XYZ>());
                    refineries.Add(new DimensionRefinery(DimensionRefineryUtilities.CreateLine(group.Select(d => d.ElementPoint).ToList(), extents, direction, side, offset), group));
                }
            }
            return refineries;
        }

        /// <summary>
        /// Delegates to the shared clustering, which strings the elements along both the view's
        /// right and up directions.
        /// </summary>
        public static IList<DimensionRefinery> CreateFamilyInstanceWithGroupingDimensionRefineries(View view, IList<ModelElement> elements,
            List<int> referenceSelectedIndexes, double offset, DimensionGroupOption groupOption, double proximity, double tolerance,
            List<string> customReferences) =>
            DimensionRefineryUtilities.CreateGroupedPointRefineries(view, elements, groupOption, proximity, tolerance, offset);
    }
}
