/*
 * Pairs one sheet element view model with the view groups placed under it, exposing both as
 * change-notifying properties for binding. Each setter raises a property change only when the new
 * value differs by Equals.
 */
using System.Collections.ObjectModel;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping {
    public class SheetGroupViewModel : BaseViewModel {
        public ElementViewModel SheetViewModel {
            get { return _sheetViewModel; }
            set {
                if (Equals(_sheetViewModel, value)) return;
                _sheetViewModel = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ViewGroupViewModel> ViewGroupsViewModels {
            get { return _viewGroupsViewModels; }
            set {
                if (Equals(ViewGroupsViewModels, value)) return;
                _viewGroupsViewModels = value;
                OnPropertyChanged();
            }
        }

        private ElementViewModel _sheetViewModel;

        /// <summary>
        /// Starts as an empty collection, so ViewGroupsViewModels is non-null until a caller
        /// assigns null. Items can be added or removed in place, which does not raise a change for
        /// the property itself.
        /// </summary>
        private ObservableCollection<ViewGroupViewModel> _viewGroupsViewModels =
            new ObservableCollection<ViewGroupViewModel>();

        public SheetGroupViewModel(ElementViewModel sheetViewModel) {
            SheetViewModel = sheetViewModel;
        }
    }
}
