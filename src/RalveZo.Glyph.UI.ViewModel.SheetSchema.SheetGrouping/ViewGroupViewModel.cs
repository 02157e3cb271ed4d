/*
 * Wraps one selected view as a child of a sheet group; the constructor only stores the given
 * ElementViewModel in ViewSelected.
 */
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using Autodesk.Revit.UI.Selection;
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping
{
    public partial class ViewGroupViewModel : BaseViewModel
    {
        public ViewGroupViewModel(ElementViewModel selectedView) => ViewSelected = selectedView;
    }
}
