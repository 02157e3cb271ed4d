/*
 * Plain settings for one worksheet offered for import: the user can toggle selection and change
 * the starting cell, while the workbook position, sheet name and row count stay as constructed. It
 * does not derive from the base view model, so no change notices are raised.
 */
using RalveZo.Common.IO;
using RalveZo.Glyph.UI.ViewModels.Base;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularSheetImportViewModel
    {
        #region Properties, Indexers

        public bool IsSelected { get; set; }

        public int WorkbookIndex { get; }
        public string WorksheetName { get; }
        public int NumberRows
        {
            get;
        }
        /// <summary>
        /// Starts as the spreadsheet reference A2, the second row of column A, until the user
        /// enters another.
        /// </summary>
        public string StartingCell { get; set; } = "A2";

        #endregion Properties, Indexers

        #region Constructors

        public TabularSheetImportViewModel(int workbookIndex, string worksheetName, int numberRows)
        {
            WorkbookIndex = workbookIndex;
            WorksheetName = worksheetName;
            NumberRows = numberRows;
        }

        #endregion Constructors
    }
}
