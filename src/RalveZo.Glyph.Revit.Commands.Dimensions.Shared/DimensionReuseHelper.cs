using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;
using RalveZo.Revit.Geometry.Extensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Shared
{
    public static class DimensionReuseHelper
    {
        /// <summary>
        /// An existing parallel dimension of the view that measures some of the same elements: left as it is (skipped) when it measures exactly
        /// the refinery's references, otherwise replaced, at its own place, by one over the refinery's references (reused).
        /// Nothing when no dimension matches. Runs inside the caller's transaction.
        /// </summary>
        public static (Dimension, bool, bool) TryReuseExistingDimension(Document doc, View view, DimensionRefinery dimensionRefinery,
            DimensionCategorySetting dimensionCategorySetting, List<Dimension> existingDimensions)
        {
            var wanted = Signature(doc, dimensionRefinery.References);
            var wantedElements = new HashSet<ElementId>(dimensionRefinery.References.OfType<Reference>().Select(r => r.ElementId));
            foreach (var existing in existingDimensions.Where(d => d.IsValidObject && d.Curve is Line))
            {
                var line = (Line)existing.Curve;
                if (!line.Direction.IsParallel(dimensionRefinery.Line.Direction)) continue;
                if (!existing.References.OfType<Reference>().Any(r => wantedElements.Contains(r.ElementId))) continue;
                if (Signature(doc, existing.References).SetEquals(wanted)) return (existing, false, true);

                var replacement = doc.Create.NewDimension(view, line, dimensionRefinery.References);
                doc.Delete(existing.Id);
                existingDimensions.Remove(existing);
                return (replacement, true, false);
            }
            return (null, false, false);
        }

        private static HashSet<string> Signature(Document doc, ReferenceArray references) =>
            new HashSet<string>(references.OfType<Reference>().Select(r => r.ConvertToStableRepresentation(doc)));
    }
}
