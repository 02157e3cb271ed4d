/*
 * Holds one row's cells in the order the sheet data lists them; the collection is created once and
 * only its contents change.
 */
using RalveZo.Glyph.UI.ViewModels.Base;
using System.Collections.ObjectModel;

namespace RalveZo.Glyph.UI.ViewModels.IO
{
    public class TabularRowViewModel : BaseViewModel
    {
        #region Properties, Indexers

        public ObservableCollection<TabularCellViewModel> Cells { get; } = new ObservableCollection<TabularCellViewModel>();

        #endregion Properties, Indexers

        #region Constructors

        internal TabularRowViewModel() { }

        #endregion Constructors
    }
}
