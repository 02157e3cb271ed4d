/*
 * Keeps the Json-serialized settings of a legend-creation task. These cover placement offsets,
 * optional dimensions (type by unique id, with override text), a view template, phases by unique
 * id, and a flag for family type marks. Properties that the JSON omits stay at 0, false or null.
 */
using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
{
    [JsonObject]
    public class LegendCreationSettings : IGlyphTaskSettings
    {
        [JsonProperty]
        public double Offset { get; set; }
        
        [JsonProperty]        
        public double DimensionOffset { get; set; }

        [JsonProperty]
        public bool CreateLegendDimensions { get; set; }

        [JsonProperty]
        public string DimensionTypeUniqueId { get; set; }

        [JsonProperty]
        public bool OverrideDimension { get; set; }

        [JsonProperty]
        public string OverrideDimensionText { get; set; }

        [JsonProperty]
        public string ViewTemplate { get; set; }

        [JsonProperty]
        public string PhaseCreatedUniqueId { get; set; }

        [JsonProperty]
        public string PhaseDemoUniqueId { get; set; }

        [JsonProperty]
        public bool CreateFamilyTypeMark { get; set; }

        [JsonConstructor]
        public LegendCreationSettings()
        {
        }
    }
}
