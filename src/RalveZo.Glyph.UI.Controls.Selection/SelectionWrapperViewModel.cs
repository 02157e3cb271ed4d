/*
 * Wraps an element view model with selection and visibility flags for use in a selectable list.
 * Each setter stores its value and calls OnPropertyChanged only when the new value differs.
 */
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.Controls.Selection
{
    public class SelectionWrapperViewModel : BaseViewModel
    {
        public ElementViewModel ElementViewModel
        {
            get => _elementViewModel;
            set
            {
                // This is object.Equals, so two wrappers of the same element count as equal only
                // by reference, unless ElementViewModel overrides Equals.
                if (Equals(_elementViewModel, value)) return;
                _elementViewModel = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

      
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        #region Objects

        private ElementViewModel _elementViewModel;
        private bool _isSelected;
        /// <summary>
        /// A new wrapper starts visible and unselected until a caller changes either flag.
        /// </summary>
        private bool _isVisible = true;

        #endregion Objects
    }
}
