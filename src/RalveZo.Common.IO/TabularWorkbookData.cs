using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.XSSF.UserModel;

namespace RalveZo.Common.IO
{
    /// <summary>
    /// The data of the worksheets picked from a workbook, each read from its own starting cell.
    /// </summary>
    public class TabularWorkbookData
    {
        public string WorkbookName { get; private set; }
        public List<TabularSheetData> Worksheets { get; } = new List<TabularSheetData>();

        /// <summary>
        /// Reads each sheet from its starting cell ("A2": column A, row 2); a sheet without one starts at A1.
        /// </summary>
        public static TabularWorkbookData CreateTabularWorkbookData(string workbookName, IList<XSSFSheet> sheets, IList<string> startingCells)
        {
            var data = new TabularWorkbookData { WorkbookName = workbookName };
            for (var i = 0; i < sheets.Count; i++)
            {
                var cell = Regex.Match(startingCells.ElementAtOrDefault(i) ?? "A1", "^([A-Za-z]+)([0-9]+)$");
                var column = cell.Success ? cell.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, c) => n * 26 + (c - 'A' + 1)) : 1;
                var row = cell.Success ? int.Parse(cell.Groups[2].Value) : 1;
                data.Worksheets.Add(TabularSheetData.CreateTabularSheetData(sheets[i], row, column));
            }
            return data;
        }
    }
}
