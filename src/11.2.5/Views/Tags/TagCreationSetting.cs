using RalveZo.Common.Math;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Revit;
using RalveZo.Newtonsoft.Json;

namespace RalveZo.Glyph.Core.CommandSettings.Tags
{
    public class TagCreationSetting
    {
        public int CategoryId { get; set; }

        public string TagSymbolSelected { get; set; }

        public bool TagLeaderSelected { get; set; }

        public bool AutoCollisionSelected { get; set; }

        public double OffsetFromTag { get; set; } = Math.InToFt(12);

        public double MaxOffsetFromElement { get; set; } = 4;

        [JsonConstructor]
        public TagCreationSetting()
        {
        }

        public TagCreationSetting(int categoryId, string symbolSelected, bool leaderSelected, bool autoCollisionSelected, double offset, double maxOffsetFromElementCollisionOffsetFromTag)
        {
            CategoryId = categoryId;
            TagLeaderSelected = leaderSelected;
            AutoCollisionSelected = autoCollisionSelected;
            OffsetFromTag = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, offset);
            TagSymbolSelected = symbolSelected;
            MaxOffsetFromElement = UnitUtil.GetCorrectUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, maxOffsetFromElementCollisionOffsetFromTag);
        }
    }
}
