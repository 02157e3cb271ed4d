/*
 * Legend view model that passes name, id and unique id to RevitViewViewModel and adds nothing
 * more.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class RevitLegendViewModel : RevitViewViewModel
    {
        public RevitLegendViewModel(string viewName, int elementId, string uniqueId) : base(viewName, elementId, uniqueId)
        {
        }
    }
}
