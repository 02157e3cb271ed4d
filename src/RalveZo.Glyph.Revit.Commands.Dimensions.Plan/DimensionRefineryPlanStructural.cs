/*
 * Builds dimension refineries for slabs and structural foundations in a plan view. For each
 * element it takes the highest upward-facing planar face of its solid geometry, turns every edge
 * of that face into a dimension element, groups the straight edges by direction and keeps only the
 * two outermost edges of each direction, so each slab gets overall dimensions. Foundations that
 * are family instances go through the shared point-grouping path instead, and the two result lists
 * are joined.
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
    public static class DimensionRefineryPlanStructural
    {
        /// <summary>The overall size of each slab: for each direction of its top face's edges, the outermost two edges.</summary>
        public static IList<DimensionRefinery> CreateFloorOrCeilingsDimensionRefineries(View view, IList<ModelElement> elements, double offset, BuiltInCategory categoryId)
        {
            var refineries = new List<DimensionRefinery>();
            foreach (var modelElement in elements)
            {
                // ComputeReferences is set so the edges carry references a dimension can use.
                // Among faces whose normal is +Z, the one with the greatest origin Z counts as the
                // top. An element with no geometry, no solid or no such face gives null through
                // the null-conditional chain.
                var top = modelElement.Element.get_Geometry(new Options { ComputeReferences = true })?.OfType<Solid>()
                    .SelectMany(s => s.Faces.OfType<PlanarFace>()).Where(f => f.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ))
                    .OrderByDescending(f => f.Origin.Z).FirstOrDefault();
                if (top == null) continue;
                // Edges of every loop are taken, so inner loops count too.
                // CreateRefineriesAcrossCurves drops the curved edges, and with keepSingles false
                // a direction holding only one edge gives no refinery.
                var edges = top.EdgeLoops.OfType<EdgeArray>().SelectMany(loop => loop.OfType<Edge>())
                    .Select(e => new DimElement(modelElement, e, e.AsCurve())).ToList();
                // KeepOutermost reduces each direction to the two edges farthest apart along its
                // string. For example, a rectangular slab's four edges form two parallel pairs,
                // giving two strings, each between opposite sides.
                refineries.AddRange(DimensionRefineryUtilities.KeepOutermost(DimensionRefineryUtilities.CreateRefineriesAcrossCurves(edges, offset, false)));
            }
            return refineries;
        }

        /// <summary>Foundations placed as families are dimensioned like other family instances; slab foundations by their edges.</summary>
        public static IList<DimensionRefinery> CreateStructuralFoundationDimensionRefineries(View view, IList<ModelElement> elements, List<int> referenceSelectedIndexes,
            double offset, DimensionGroupOption groupOption, double proximity, double tolerance, List<string> customReferences) =>
            DimensionRefineryPlanUtilities.CreateFamilyInstanceWithGroupingDimensionRefineries(view, elements.Where(e => e.Element is FamilyInstance).ToList(),
                    referenceSelectedIndexes, offset, groupOption, proximity, tolerance, customReferences)
                .Concat(CreateFloorOrCeilingsDimensionRefineries(view, elements.Where(e => !(e.Element is FamilyInstance)).ToList(), offset, BuiltInCategory.OST_StructuralFoundation))
                .ToList();
    }
}
