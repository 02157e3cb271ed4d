/*
 * Keeps the saved settings of a sheet-creation task: naming scheme, title block, number and name
 * defaults, counts, parameter setter and flags. Json.NET serializes these properties.
 * SourceElements is ignored, so it holds element ids only at runtime. GetElementSheetName resolves
 * those ids in a document and hands the found elements to the naming scheme to build a sheet name.
 */
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
{
    [JsonObject]
    public class SheetCreationSettings : IGlyphTaskSettings
    {
        [JsonProperty]
        public NamingScheme SheetNaming { get; set; }

        [JsonProperty]
        public string TitleBlockTypeUniqueId { get; set; }

        [JsonProperty]
        public string SheetNumber { get; set; } = "A0";

        [JsonProperty]
        public string SheetName { get; set; } = "";

        [JsonProperty]
        public int NumberOfSheets { get; set; }  = 1;

        [JsonProperty]
        public int NumberOfSheetsPerElement { get; set; } = 1;

        [JsonProperty]
        public GlyphFilterSet ParameterSetter { get; set; }

        [JsonProperty]
        public bool UseAsGenericTask { get; set; }

        [JsonProperty]
        public bool AvoidDuplicateSheets { get; set; }

        /// <summary>
        /// Excluded from JSON, so after loading it is null until the caller fills it.
        /// </summary>
        [JsonIgnore]
        public string[] SourceElements { get; set; }

        [JsonConstructor]
        public SheetCreationSettings()
        {
        }

        /// <summary>
        /// Ids that don't resolve to an element are dropped, and if none resolve the scheme
        /// receives an empty array. With SheetNaming null, StringBuilder.Append(null) adds nothing,
        /// so the result is an empty string.
        /// </summary>
        public string GetElementSheetName(Document doc, string[] ids)
        {
            var elements = ids.Select(x => doc.GetElement(x)).Where(x => x != null).ToList();            

            var itemArray = elements.Any() ? elements.ToArray() : new Element[] {};

            var sb = new StringBuilder();
            sb.Append(SheetNaming?.GetSettingString(itemArray));

            return sb.ToString();
        }
    }
}
