/*
 * Reads a worksheet into an in-memory table from a 1-based start row and column. Each existing row
 * becomes a TabularRowData whose cells hold the cell value and the ColumnId of the matching
 * TabularColumnData. Columns are created lazily the first time any row reaches a new column index,
 * so every cell's ColumnId points at an entry in Columns.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

namespace RalveZo.Common.IO
{
    public class TabularSheetData
    {
        public static TabularSheetData CreateTabularSheetData(XSSFSheet sheet, int startRowNumber, int startColumnNumber)
        { //reading input through 1-based index through API that uses 0-based index
            startRowNumber -= 1;
            startColumnNumber -= 1;

            var sheetData = new TabularSheetData
            {
                WorksheetName = sheet.SheetName
            };

            // Sheet rows with no row object are skipped, so Rows has no placeholder for them and
            // list positions can differ from sheet row numbers.
            for (int i = startRowNumber; i <= sheet.LastRowNum; i++)
            {
                var row = new TabularRowData();
                if (sheet.GetRow(i) is XSSFRow dataRow) //valid data row
                {
                    for (int record = startColumnNumber; record < dataRow.LastCellNum; record++)
                    {
                        /// <summary>
                        /// With startColumnNumber 3, which is index 2 after the shift, sheet column
                        /// index 4 lands in columnIndex 2.
                        /// </summary>
                        int columnIndex = record - startColumnNumber;
                        var cell = dataRow.GetCell(record) as XSSFCell;
                        var cellDataType = cell?.CellType ?? CellType.Blank;
                        /// <summary>
                        /// Columns grow one at a time, so a missing entry always has columnIndex
                        /// equal to Columns.Count and the Add fills exactly that slot; the column
                        /// type comes from the first cell seen there, or Blank if that cell is
                        /// absent.
                        /// </summary>
                        if (sheetData.Columns.ElementAtOrDefault(columnIndex) == null)
                        {
                            var column = new TabularColumnData(cellDataType);
                            sheetData.Columns.Add(column);
                        }
                        object cellValue = "";
                        if (cell != null)
                            cellValue = cell.GetCellValue();

                        var cellData = new TabularCellData(sheetData.Columns[columnIndex].ColumnId, cellValue);

                        row.Cells.Add(cellData);
                    }

                    sheetData.Rows.Add(row);
                }
            }

            return sheetData;
        }

        public IList<TabularRowData> Rows { get; } = new List<TabularRowData>();
        public IList<TabularColumnData> Columns { get; } = new List<TabularColumnData>();

        private TabularSheetData()
        {
        }

        public string WorksheetName { get; private set; }
    }

    public class TabularRowData
    {
        public IList<TabularCellData> Cells { get; } = new List<TabularCellData>();
    }

    public class TabularCellData
    {
        public TabularCellData(Guid columnId, object value)
        {
            ColumnId = columnId;
            Value = value;
        }

        public Guid ColumnId { get; }

        public object Value { get; set; }
    }

    public class TabularColumnData
    {
        public TabularColumnData(CellType npoiDataType)
        {
            NPOIDataType = npoiDataType;
        }

        public CellType NPOIDataType { get; set; } = CellType.Unknown;
        public Guid ColumnId { get; private set; } = Guid.NewGuid();
    }
}
