using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    /// <summary>
    /// How the references of one dimension refinery are picked: from its category's settings, or set by the refinery itself.
    /// </summary>
    public class ElementRefinerySettings
    {
        public int CategoryId { get; set; } = -1;
        public bool UseStoredFamilyReferences { get; set; }
        public bool AddGridLevelReference { get; set; } = true;
        public List<XYZ> PointsToReviseWallReferences { get; set; } = new List<XYZ>();
        public List<int> ReferencesSelectedIndexes { get; set; } = new List<int>();
        public List<string> CustomReferencePlaneNames { get; set; } = new List<string>();

        /// <summary>
        /// The category's reference choices, keeping what the refinery already set about grids, levels and wall points.
        /// </summary>
        public static ElementRefinerySettings CreateFromCategorySettings(int categoryId, DimensionCategorySetting categorySetting, DimensionRefinery refinery) =>
            new ElementRefinerySettings
            {
                CategoryId = categoryId,
                UseStoredFamilyReferences = refinery?.Settings?.UseStoredFamilyReferences ?? false,
                AddGridLevelReference = refinery?.Settings?.AddGridLevelReference ?? true,
                PointsToReviseWallReferences = refinery?.Settings?.PointsToReviseWallReferences?.ToList() ?? new List<XYZ>(),
                ReferencesSelectedIndexes = categorySetting?.ReferencesSelectedIndexes?.ToList() ?? new List<int>(),
                CustomReferencePlaneNames = categorySetting?.CustomReferencePlaneNames?.ToList() ?? new List<string>()
            };
    }
}
