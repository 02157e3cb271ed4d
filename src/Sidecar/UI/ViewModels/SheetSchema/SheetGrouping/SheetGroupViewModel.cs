/*
 * Pairs one sheet's ElementViewModel with an observable collection of ViewGroupViewModel entries
 * and notifies bindings when either is replaced.
 */
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping;

public partial class SheetGroupViewModel : BaseViewModel
{
    public ElementViewModel SheetViewModel
    {
        get => _sheetViewModel;
        set
        {
            // Assigning an equal value again raises no PropertyChanged.
            if (Equals(_sheetViewModel, value))
            {
                return;
            }
            _sheetViewModel = value;
            OnPropertyChanged();
        }
    }
    public ObservableCollection<ViewGroupViewModel> ViewGroupsViewModels
    {
        get => _viewGroupsViewModels;
        set
        {
            // Replacing the collection notifies here, while items added or removed are reported by
            // the ObservableCollection itself.
            if (Equals(_viewGroupsViewModels, value))
            {
                return;
            }
            _viewGroupsViewModels = value;
            OnPropertyChanged();
        }
    }
    public SheetGroupViewModel(ElementViewModel sheetViewModel)
    {
        // The collection is assigned to the field directly, so construction starts with an empty
        // collection and raises no notification for it.
        _viewGroupsViewModels = new ObservableCollection<ViewGroupViewModel>();
        SheetViewModel = sheetViewModel;
    }
}
