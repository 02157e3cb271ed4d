/*
 * Declares an empty BaseViewModel subclass whose constructor does nothing.
 */
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.ViewModel.Selection
{
    public class BaseViewModelSelectionList : BaseViewModel
    {
        public BaseViewModelSelectionList()
        {
        }

    }
}
