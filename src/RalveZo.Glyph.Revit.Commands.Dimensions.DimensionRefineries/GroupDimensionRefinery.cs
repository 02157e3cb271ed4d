using System.Collections.Generic;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.DimensionRefineries
{
    /// <summary>One string over the elements of several categories, each element keeping its own category's reference settings.</summary>
    public class GroupDimensionRefinery : DimensionRefinery
    {
        private readonly Dictionary<DimElement, ElementRefinerySettings> _elementSettings = new Dictionary<DimElement, ElementRefinerySettings>();

        public GroupDimensionRefinery(Line line) : base(line, new List<DimElement>()) { }

        public void AddElement(DimElement dimElement, ElementRefinerySettings settings)
        {
            ElementsBeingDimensioned.Add(dimElement);
            _elementSettings[dimElement] = settings;
        }

        public ElementRefinerySettings GetElementSettings(DimElement dimElement) =>
            _elementSettings.TryGetValue(dimElement, out var settings) ? settings : null;
    }
}
