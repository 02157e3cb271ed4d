using System.Collections.Generic;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Settings.SheetSchema;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Newtonsoft.Json;

namespace RalveZo.Glyph.Core.CommandSettings.Sheets
{
    [JsonObject]
    public class SheetPackSettings : IGlyphTaskSettings
    {
        [JsonConstructor]
        public SheetPackSettings()
        {
        }

        public SheetPackItemSetting SheetPackItemSetting { get; set; }

        public SheetPackOverflowSetting SheetPackOverflowSetting { get; set; }

        public SheetPackLayout SelectedSheetPackLayout { get; set; }
        
        public List<SheetPackLayout> AllSheetPackLayoutsCreated { get; set; }

        [JsonIgnore]
        public Dictionary<string, List<string>> GroupSheetsWithViewsIds { get; set; }
    }
}
