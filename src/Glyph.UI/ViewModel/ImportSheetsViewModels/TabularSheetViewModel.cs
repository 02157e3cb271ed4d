/*
 * Builds the view model of one worksheet from TabularSheetData. Columns are created first, then
 * rows whose cells are linked back to those columns by ColumnId. The source data is kept and
 * returned unchanged by GetSheetData.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Common.IO;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularSheetViewModel : BaseViewModel
    {
        /// <summary>
        /// Private, so outside callers go through CreateTabularSheetViewModel.
        /// </summary>
        private TabularSheetViewModel()
        {
            Rows = new ObservableCollection<TabularRowViewModel>();
            Columns = new ObservableCollection<TabularColumnViewModel>();
        }

        public static TabularSheetViewModel CreateTabularSheetViewModel(TabularSheetData sheetData)
        {
            var t = new TabularSheetViewModel
            {
                WorksheetName = sheetData.WorksheetName,
                sheetData = sheetData
            };

            // Columns must exist before rows, because each cell looks up its column in t.Columns.
            foreach (var cData in sheetData.Columns)
            {
                var c = new TabularColumnViewModel(cData.ColumnId, cData.NPOIDataType);
                t.Columns.Add(c);
            }

            foreach (var rData in sheetData.Rows)
            {
                var r = new TabularRowViewModel();
                foreach (var cellData in rData.Cells)
                {
                    // Each cell scans the columns in turn, so 100 rows of 10 cells make 1000 scans
                    // of up to 10 columns. A cell whose id matches no column gets a null parent.
                    var c = new TabularCellViewModel(t.Columns.FirstOrDefault(col => col.ColumnId.Equals(cellData.ColumnId)), cellData.Value);
                    r.Cells.Add(c);
                }

                t.Rows.Add(r);
            }

            return t;
        }


        public override string ToString()
        {
            return WorksheetName;
        }


        /// <summary>
        /// Returns the same data object that was given to the factory.
        /// </summary>
        public TabularSheetData GetSheetData()
        {
            return sheetData;
        }
    }
}
