using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
{
    [JsonObject]
    public class SheetImportSettings : IGlyphTaskSettings
    {
        [JsonProperty]
        public string TitleBlockTypeUniqueId { get; set; }
        
        [JsonIgnore]
        public SheetImportData CreationData { get; set; }

        public string FilePath { get; set; } = "";

        [JsonConstructor]
        public SheetImportSettings()
        {
        }
    }
}
