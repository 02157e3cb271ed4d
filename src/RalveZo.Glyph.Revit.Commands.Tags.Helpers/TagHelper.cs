/*
 * Groups tag candidates into clusters and reduces a cluster to one point and one direction.
 * GroupElementsBySharedProperties first splits the elements by tag type, element type and tagged
 * category. It then grows clusters whose tag points chain together within a distance. The other
 * two methods turn a cluster into its mean tag point and its mean facing direction.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    public static class TagHelper
    {
        /// <summary>
        /// Groups elements of one type, tagged with one tag type, whose tag points lie within the proximity of another in the group.
        /// </summary>
        public static IEnumerable<List<TagElement>> GroupElementsBySharedProperties(List<TagElement> tagElements, double proximity, View view)
        {
            // Elements with no tag type get a null first key part, so they share a key with each
            // other.
            foreach (var shared in tagElements.GroupBy(e => (e.TagType?.Id.Value, e.ElementBeingTagged.GetTypeId().Value, e.CategoryBeingTagged)))
            {
                var remaining = shared.ToList();
                while (remaining.Any())
                {
                    var group = new List<TagElement> { remaining[0] };
                    remaining.RemoveAt(0);
                    // The loop repeats until a pass adds nothing, so chains count. With proximity
                    // 1, points at x = 0, 0.8 and 1.6 land in one group, though the ends are 1.6
                    // apart. With a proximity of zero or less the loop is skipped and each element
                    // forms its own group.
                    for (var grown = true; grown && proximity > 0;)
                    {
                        var near = remaining.Where(e => group.Any(g => g.TagPoint.DistanceTo(e.TagPoint) <= proximity)).ToList();
                        grown = near.Any();
                        group.AddRange(near);
                        remaining.RemoveAll(near.Contains);
                    }
                    yield return group;
                }
            }
        }

        public static XYZ CalculateGroupCenter(View view, List<TagElement> tagElements) =>
            tagElements.Select(e => e.TagPoint).Aggregate(XYZ.Zero, (sum, p) => sum + p) / tagElements.Count;

        public static XYZ CalculateAverageFacingDirection(List<TagElement> tagElements)
        {
            var sum = tagElements.Where(e => e.FacingDirection != null).Aggregate(XYZ.Zero, (s, e) => s + e.FacingDirection);
            // The result falls back to the Y basis when no element has a facing direction or when
            // the directions cancel to a zero sum, since a zero vector gives no direction to
            // normalize.
            return sum.IsZeroLength() ? XYZ.BasisY : sum.Normalize();
        }
    }
}
