using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalveZo.Common.IO;

namespace RalveZo.Glyph.Model.CommandSettings.Sheets
{
    [JsonObject]
    public class SheetImportSettings : IGlyphTaskSettings
    {
        /// <summary>
        /// Filled on the first read of CreationData. A null read is not kept, so while the file or
        /// worksheet is missing, every read opens the file again.
        /// </summary>
        private SheetImportData creationData;

        [JsonProperty]
        public string TitleBlockTypeUniqueId { get; set; }
        
        /// <summary>
        /// The workbook's data with its columns' parameters: as the settings' screen made it, or else read from the saved choice when the task runs.
        /// </summary>
        [JsonIgnore]
        public SheetImportData CreationData { get => creationData ?? (creationData = ReadCreationData()); set => creationData = value; }

        /// <summary>
        /// Saved with the other public properties, since the class keeps Json.NET's opt-out mode.
        /// An empty path makes ReadCreationData return null.
        /// </summary>
        public string FilePath { get; set; } = "";

        /// <summary>The worksheet the sheets are read from (the first where none is named).</summary>
        public string WorksheetName { get; set; }

        /// <summary>The cell the worksheet's data starts at, below its headings.</summary>
        public string StartingCell { get; set; } = "A2";

        /// <summary>
        /// The sheet parameter (its id) each column's values go to, by the column's place from the starting cell; with none given,
        /// the first column is the sheet number and the second its name, as the workbook's screen sets them.
        /// </summary>
        public Dictionary<int, int> ColumnParameterIds { get; set; } = new Dictionary<int, int>();

        [JsonConstructor]
        public SheetImportSettings()
        {
        }

        /// <summary>
        /// Reads the saved worksheet of the workbook through the tabular data, and maps its columns to their parameters; null where the file or sheet is missing.
        /// </summary>
        public SheetImportData ReadCreationData()
        {
            if (string.IsNullOrWhiteSpace(FilePath) || !File.Exists(FilePath)) return null;
            // The name must match exactly, case included; with no name given, the first worksheet
            // is taken.
            var worksheet = IO.GetWorksheetsFromWorkbook(IO.GetWorkbookFromFile(FilePath))
                .FirstOrDefault(s => string.IsNullOrEmpty(WorksheetName) || s.SheetName == WorksheetName);
            if (worksheet == null) return null;
            // Reads only this one worksheet, from the starting cell. Single() throws unless
            // exactly one sheet comes back.
            var sheetData = TabularWorkbookData.CreateTabularWorkbookData(Path.GetFileName(FilePath), new[] { worksheet }, new[] { StartingCell }).Worksheets.Single();
            var data = new SheetImportData();
            data.WorkbookData.Add(sheetData);
            // Default mapping when none is saved: column 0 goes to the sheet number parameter and
            // column 1 to the sheet name.
            var columns = ColumnParameterIds.Any() ? ColumnParameterIds
                : new Dictionary<int, int> { [0] = (int)Autodesk.Revit.DB.BuiltInParameter.SHEET_NUMBER, [1] = (int)Autodesk.Revit.DB.BuiltInParameter.SHEET_NAME };
            // Mappings past the last column are skipped. With 3 columns, keys 0, 1 and 2 are used
            // and a key of 5 is dropped.
            foreach (var column in columns.Where(c => c.Key < sheetData.Columns.Count))
                data.AddColumnParameterKeyValuePair(sheetData.Columns[column.Key].ColumnId, column.Value);
            return data;
        }
    }
}
