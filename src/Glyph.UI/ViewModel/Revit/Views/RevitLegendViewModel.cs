/*
 * Legend view item that adds nothing to the base view model.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public class RevitLegendViewModel : RevitViewViewModel
    {
        public RevitLegendViewModel(string viewName, int elementId, string uniqueId) : base(viewName, elementId, uniqueId)
        {
        }
    }
}
