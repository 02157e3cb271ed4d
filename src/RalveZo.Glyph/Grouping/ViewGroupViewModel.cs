/*
 * View model holding one selected element view. Setting ViewSelected raises PropertyChanged only
 * when the new value differs from the stored one.
 */
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.SheetSchema.SheetGrouping
{
    public partial class ViewGroupViewModel : BaseViewModel
    {
        public ElementViewModel ViewSelected
        {
            get
            {
                return _viewSelected;
            }
            set
            {
                // The static object.Equals treats two nulls as equal; otherwise it calls the
                // stored value's own Equals, so a replacement that compares equal raises no
                // notification.
                if (Equals(_viewSelected, value))
                {
                    return;
                }
                _viewSelected = value;
                OnPropertyChanged(nameof(ViewSelected));
            }
        }

        public ViewGroupViewModel(ElementViewModel selectedView)
        {
            ViewSelected = selectedView;
        }
    }
}
