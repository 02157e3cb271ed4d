/*
 * Wraps one selected Revit view element for sheet grouping and notifies bound views when that
 * element is replaced.
 */
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping
{
    public class ViewGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// The original selected view
        /// </summary>
        private ElementViewModel _viewSelected;
        public ElementViewModel ViewSelected
        {
            get => _viewSelected;
            set
            {
                // Setting the same element again raises no notification.
                if (Equals(_viewSelected, value))
                    return;
                _viewSelected = value;
                OnPropertyChanged();
            }
        }

        public ViewGroupViewModel(ElementViewModel selectedView)
        {
            ViewSelected = selectedView;
        }
    }
}
