/*
 * Holds a loaded workbook and the sheet parameters its columns can map to when sheets are created.
 */
using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class CreateSheetsFromExcelToolViewModel : BaseViewModel
    {
        public CreateSheetsFromExcelToolViewModel(TabularWorkbookViewModel loadedWorkbook, ObservableCollection<ParameterViewModel> sheetParams)
        {
            // With a null workbook neither property is set, so the parameters passed in are
            // dropped too.
            if (loadedWorkbook != null)
            {
                LoadedWorkbook = loadedWorkbook;
                PossibleParameters = sheetParams;
            }
        }
    }
}
