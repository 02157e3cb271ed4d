/*
 * Builds a bindable view of one worksheet from TabularSheetData, creating the columns first and
 * then rows whose cells are tied to those columns by id. The source data object is kept and handed
 * back by GetSheetData, so callers can work with the view model and still reach the data it came
 * from. The constructor is private, so the static factory is the only way to create an instance.
 */
using RalveZo.Common.IO;
using RalveZo.Glyph.UI.ViewModels.Base;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularSheetViewModel : BaseViewModel
    {
        #region Fields

        private TabularSheetData _sheetData;
        private string _worksheetName;

        #endregion Fields

        #region Factory Methods

        /// <summary>
        /// Columns must be filled before rows because each cell looks up its parent in Columns by
        /// ColumnId. A cell whose id matches no column gets a null ParentColumn, and if two columns
        /// share an id the first one wins. Each lookup scans the whole list, so a sheet with 100
        /// rows of 10 cells and 10 columns makes up to 10,000 id comparisons.
        /// </summary>
        public static TabularSheetViewModel CreateTabularSheetViewModel(TabularSheetData sheetData)
        {
            // The initializer may set the private field _sheetData because the code runs inside
            // the class itself.
            var shello = new TabularSheetViewModel()
            {
                WorksheetName = sheetData.WorksheetName,
                _sheetData = sheetData
            };

            foreach(var colData in sheetData.Columns)
            {
                var colVm = new TabularColumnViewModel(colData.ColumnId, colData.NPOIDataType);
                shello.Columns.Add(colVm);
            }
            foreach(var rowData in sheetData.Rows)
            {
                var rowVm = new TabularRowViewModel();
                foreach(var cellData in rowData.Cells)
                {
                    var cellVm = new TabularCellViewModel(shello.Columns.FirstOrDefault((c) => c.ColumnId.Equals(cellData.ColumnId)), cellData.Value);
                    rowVm.Cells.Add(cellVm);
                }
                shello.Rows.Add(rowVm);
            }
            return shello;
        }

        #endregion Factory Methods

        #region Getters/Setters

        public string WorksheetName
        {
            get { return _worksheetName; }
            set
            {
                // Ordinal comparison means names that differ only in letter case still count as a
                // change and raise a notice.
                if (string.Equals(_worksheetName, value, System.StringComparison.Ordinal)) return;
                _worksheetName = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<TabularRowViewModel> Rows { get; } = new ObservableCollection<TabularRowViewModel>();

        public ObservableCollection<TabularColumnViewModel> Columns { get; } = new ObservableCollection<TabularColumnViewModel>();


        #endregion Getters/Setters

        #region Constructors

        /// <summary>
        /// Private, so instances come only from CreateTabularSheetViewModel.
        /// </summary>
        private TabularSheetViewModel() : base() { }

        #endregion Constructors

        #region Public Methods

        public TabularSheetData GetSheetData()
        {
            return _sheetData;
        }

        #endregion Public Methods

        #region Overridden Methods

        public override string ToString()
        {
            return WorksheetName;
        }

        #endregion Overridden Methods
    }
}
