/*
 * Five public methods share one routine, so ducts, pipes, cables, hangers and pipework are all
 * measured the same way. Each element is measured by the two ends of its supplied line. Without
 * such a line, the first referenced line in its view geometry is used, or else the element itself.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionReferences
{
    public static class MEPReferenceExtractor
    {
        public static ReferenceArray GetDuctElementReferences(View view, IList<DimElement> dimElements) => GetCenterlineReferences(view, dimElements);

        public static ReferenceArray GetPipeReferences(View view, IList<DimElement> dimElements) => GetCenterlineReferences(view, dimElements);

        public static ReferenceArray GetCableReferenceReferences(View view, IList<DimElement> dimElements) => GetCenterlineReferences(view, dimElements);

        public static ReferenceArray GetFabricationHangersReferences(View view, IList<DimElement> dimElements) => GetCenterlineReferences(view, dimElements);

        public static ReferenceArray GetFabricationPipeworkReferences(View view, IList<DimElement> dimElements) => GetCenterlineReferences(view, dimElements);

        /// <summary>
        /// For a length, the two ends of the run; otherwise the run's centre line as its geometry gives it, or the element itself.
        /// </summary>
        private static ReferenceArray GetCenterlineReferences(View view, IList<DimElement> dimElements)
        {
            var refArray = new ReferenceArray();
            // Without ComputeReferences, geometry lines carry no Reference and the element
            // fallback would always be taken; IncludeNonVisibleObjects lets hidden centre lines be
            // found.
            var options = new Options { ComputeReferences = true, IncludeNonVisibleObjects = true, View = view };
            foreach (var dimElement in dimElements)
            {
                // A supplied line means a length is measured: both ends go in, end 0 then end 1,
                // and the element's geometry is not read.
                if (dimElement.LineWithEndPointReferences != null)
                {
                    refArray.Append(dimElement.LineWithEndPointReferences.GetEndPointReference(0));
                    refArray.Append(dimElement.LineWithEndPointReferences.GetEndPointReference(1));
                    continue;
                }
                var element = dimElement.ModelElement.Element;
                // Only top-level lines are searched, so lines nested in geometry instances are not
                // found; null geometry gives null here.
                var centerline = element.get_Geometry(options)?.OfType<Line>().FirstOrDefault(l => l.Reference != null);
                // The whole-element fallback keeps exactly one entry per element that has no
                // supplied line.
                refArray.Append(centerline?.Reference ?? new Reference(element));
            }
            return refArray;
        }
    }
}
