using System.Collections.Generic;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Newtonsoft.Json;
using RalveZo.Glyph.Core.Enums;

namespace RalveZo.Glyph.Core.CommandSettings.Dimensions
{
    [JsonObject]
    public class DimensionViewByCategorySettings : IGlyphTaskSettings
    {
        public string DimStyleTypeId { get; set; }

        public List<DimensionCategorySetting>  DimensionCategorySettings { get; set; }

        public bool AutoCollisionSelected { get; set; } = true;

        public SelectionModeEnum SelectionMode { get; set; }

        [JsonConstructor]
        public DimensionViewByCategorySettings()
        {
        }
    }

    [JsonObject]
    public class DimensionCategorySetting
    {
        public int CategoryId { get;set;}

        public DimStringTieCondition DimStringTieConditionSelected { get; set; }

        public WallLocationReference WallLocationReferenceSelected { get; set; }

        public List<DimensionWallOption> DimensionWallOptionsSelected { get; set; }

        public List<int> ReferencesSelectedIndexes { get; set; }

        public double DimensionOffset { get; set; }

        [JsonConstructor]
        public DimensionCategorySetting()
        {
        }

        public DimensionCategorySetting(int categoryId, List<int> referencesSelectedIndexes, DimStringTieCondition dimStringTieConditionSelected, WallLocationReference wallLocationReference, List<DimensionWallOption> dimensionWallOptionsSelected, double offset)
        {
            CategoryId = categoryId;
            ReferencesSelectedIndexes = referencesSelectedIndexes;
            DimStringTieConditionSelected = dimStringTieConditionSelected;
            WallLocationReferenceSelected = wallLocationReference;
            DimensionOffset = Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(State.RevitState.DisplayUnitSystem, offset);
            DimensionWallOptionsSelected = dimensionWallOptionsSelected;
        }

        public DimensionCategorySetting(int categoryId, List<int> referencesSelectedIndexes, DimStringTieCondition dimStringTieConditionSelected, double offset)
        {
            CategoryId = categoryId;
            ReferencesSelectedIndexes = referencesSelectedIndexes;
            DimStringTieConditionSelected = dimStringTieConditionSelected;
            DimensionOffset = Revit.UnitUtil.GetCorrectUnitsBasedOnProjectUnits(State.RevitState.DisplayUnitSystem, offset);
        }
    }
}
