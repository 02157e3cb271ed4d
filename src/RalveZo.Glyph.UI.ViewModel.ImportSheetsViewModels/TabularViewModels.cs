/*
 * Models a spreadsheet read through NPOI for creating sheets. A workbook holds worksheets, and
 * each worksheet has rows of cells and a list of columns. Each cell points back to its column. A
 * column keeps the NPOI cell type of its data and the parameter its values feed.
 * TabularSheetImportViewModel lists one worksheet with its index in the workbook and its row
 * count, whether it is picked, and where its data begins.
 */
using System;
using System.Collections.ObjectModel;
using NPOI.SS.UserModel;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularCellViewModel
    {
        /// <summary>
        /// Lets a cell reach its column's data type and target parameter without a lookup.
        /// </summary>
        public TabularColumnViewModel ParentColumn { get; }
        public object Value { get; set; }
    }

    public partial class TabularColumnViewModel
    {
        public Guid ColumnId { get; }
        /// <summary>
        /// The NPOI cell type of the column's data, fixed once the column exists.
        /// </summary>
        public CellType DataType { get; }
        /// <summary>The sheet parameter the column's values go to.</summary>
        public ParameterViewModel Parameter { get; set; }
    }

    public partial class TabularRowViewModel
    {
        public ObservableCollection<TabularCellViewModel> Cells { get; }
    }

    public partial class WorksheetImportSelectionViewModel
    {
        public ObservableCollection<TabularSheetImportViewModel> SheetImportOptions { get; }
    }

    public partial class CreateSheetsFromExcelToolViewModel
    {
        public TabularWorkbookViewModel LoadedWorkbook { get; }
        public ObservableCollection<ParameterViewModel> PossibleParameters { get; }
    }

    /// <summary>A worksheet of the workbook, picked or not for the import, and the cell its data starts at.</summary>
    public class TabularSheetImportViewModel : BaseViewModel
    {
        public TabularSheetImportViewModel(int workbookIndex, string worksheetName, int numberRows)
        {
            WorkbookIndex = workbookIndex;
            WorksheetName = worksheetName;
            NumberRows = numberRows;
        }

        public bool IsSelected { get; set; }
        public int WorkbookIndex { get; }
        public string WorksheetName { get; }
        public int NumberRows { get; }
        /// <summary>
        /// Defaults to A2, the cell just under A1; set it to another cell reference when the data
        /// starts elsewhere.
        /// </summary>
        public string StartingCell { get; set; } = "A2";
    }
}

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularSheetViewModel
    {
        private RalveZo.Common.IO.TabularSheetData sheetData;
        public string WorksheetName { get; private set; }
        public ObservableCollection<TabularRowViewModel> Rows { get; }
        public ObservableCollection<TabularColumnViewModel> Columns { get; }
    }

    public partial class TabularWorkbookViewModel
    {
        public string FileName { get; }
        public string FilePath { get; }
        public ObservableCollection<TabularSheetViewModel> Worksheets { get; }
    }
}
