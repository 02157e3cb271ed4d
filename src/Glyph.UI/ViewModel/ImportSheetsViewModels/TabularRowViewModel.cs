/*
 * One imported worksheet row, which starts with an empty cell list that TabularSheetViewModel
 * fills.
 */
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.ImportSheetsViewModels
{
    public partial class TabularRowViewModel : BaseViewModel
    {
        internal TabularRowViewModel()
        {
            Cells = new ObservableCollection<TabularCellViewModel>();
        }
    }
}
