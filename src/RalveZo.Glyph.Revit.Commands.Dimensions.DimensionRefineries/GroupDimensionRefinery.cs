using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries
{
    /// <summary>One string over the elements of several categories, each element keeping its own category's reference settings.</summary>
    public class GroupDimensionRefinery : DimensionRefinery
    {
        /// <summary>
        /// Settings are keyed by element instance. A wall element that is replaced moves its entry
        /// to the new instance.
        /// </summary>
        private readonly Dictionary<DimElement, ElementRefinerySettings> _elementSettings = new Dictionary<DimElement, ElementRefinerySettings>();

        public GroupDimensionRefinery(Line line) : base(line, new List<DimElement>()) { }

        /// <summary>
        /// Adds each reference of an element once: an element that several of the grouped strings measure gives the group its references once,
        /// while the edges of one element (a wall's ends and its openings' jambs) each stay.
        /// </summary>
        public void AddElement(DimElement dimElement, ElementRefinerySettings settings)
        {
            // A duplicate has the same element id and either no edge on both sides, or edges on
            // both that start at the same point. An element with no model element is never treated
            // as a duplicate.
            if (ElementsBeingDimensioned.Any(d => d.ModelElement?.Element != null && d.ModelElement.Element.Id == dimElement.ModelElement?.Element?.Id &&
                                                  (d.Edge == null ? dimElement.Edge == null : dimElement.Edge != null &&
                                                   d.Edge.AsCurve().GetEndPoint(0).IsAlmostEqualTo(dimElement.Edge.AsCurve().GetEndPoint(0)))))
                return;
            ElementsBeingDimensioned.Add(dimElement);
            _elementSettings[dimElement] = settings;
            // with a wall's edges in the string, the wall references are taken element by element (each its edge or its own reference)
            if (!ElementsBeingDimensioned.Any(d => d is WallDimElement)) return;
            // Replaces every edgeless wall still held as a plain element. Walls with an edge, and
            // those already held as wall elements, stay as they are.
            for (var i = 0; i < ElementsBeingDimensioned.Count; i++)
            {
                var wall = ElementsBeingDimensioned[i];
                if (!(wall.ModelElement?.Element is Wall) || wall is WallDimElement || wall.Edge != null) continue;
                ElementsBeingDimensioned[i] = new WallDimElement(wall.ModelElement);
                // The settings are copied before the old key is removed, so the new element keeps
                // the replaced one's entry.
                _elementSettings[ElementsBeingDimensioned[i]] = _elementSettings[wall];
                _elementSettings.Remove(wall);
            }
        }

        /// <summary>
        /// Null for an element not added here, including a wall element that was replaced above by
        /// its new form.
        /// </summary>
        public ElementRefinerySettings GetElementSettings(DimElement dimElement) =>
            _elementSettings.TryGetValue(dimElement, out var settings) ? settings : null;
    }
}
