/*
 * Keeps the settings of a sheet-pack task: item and overflow settings, the chosen layout and every
 * layout created. GroupSheetsWithViewsIds is ignored by Json.NET, so it is filled at runtime and
 * dropped when the settings are saved.
 */
using System.Collections.Generic;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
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
        
        /// <summary>
        /// Has no initializer, so it is null unless it is set or deserialized.
        /// </summary>
        public List<SheetPackLayout> AllSheetPackLayoutsCreated { get; set; }

        [JsonIgnore]
        public Dictionary<string, List<string>> GroupSheetsWithViewsIds { get; set; }
    }
}
