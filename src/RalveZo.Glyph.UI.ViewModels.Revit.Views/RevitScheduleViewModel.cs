/*
 * Schedule view model that passes name, id and unique id to RevitViewViewModel and adds nothing
 * more.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class RevitScheduleViewModel : RevitViewViewModel
    {
        public RevitScheduleViewModel(string viewName, int elementId, string uniqueId) : base(viewName, elementId, uniqueId)
        {
        }
    }
}
