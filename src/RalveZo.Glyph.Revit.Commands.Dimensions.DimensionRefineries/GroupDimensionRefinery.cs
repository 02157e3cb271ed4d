using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries
{
    /// <summary>One string over the elements of several categories, each element keeping its own category's reference settings.</summary>
    public class GroupDimensionRefinery : DimensionRefinery
    {
        private readonly Dictionary<DimElement, ElementRefinerySettings> _elementSettings = new Dictionary<DimElement, ElementRefinerySettings>();

        public GroupDimensionRefinery(Line line) : base(line, new List<DimElement>()) { }

        /// <summary>Adds the element once: an element that several of the grouped strings measure gives the group its references once.</summary>
        public void AddElement(DimElement dimElement, ElementRefinerySettings settings)
        {
            if (ElementsBeingDimensioned.Any(d => d.ModelElement?.Element?.Id == dimElement.ModelElement?.Element?.Id && d.ModelElement?.Element != null)) return;
            ElementsBeingDimensioned.Add(dimElement);
            _elementSettings[dimElement] = settings;
        }

        public ElementRefinerySettings GetElementSettings(DimElement dimElement) =>
            _elementSettings.TryGetValue(dimElement, out var settings) ? settings : null;
    }
}
