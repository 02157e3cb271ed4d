/*
 * Holds the sheet import options the user picks from. The constructor enumerates the given
 * sequence once into a new observable collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class WorksheetImportSelectionViewModel : BaseViewModel
    {
        public WorksheetImportSelectionViewModel(IEnumerable<TabularSheetImportViewModel> options)
        {
            SheetImportOptions = new ObservableCollection<TabularSheetImportViewModel>(options);
        }
    }
}
