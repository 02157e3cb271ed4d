/*
 * View model for a Revit view whose name is the base ElementName, exposed as ViewName and returned
 * by ToString. Equality comes from ElementViewModel, by id only.
 */
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class RevitViewViewModel : ElementViewModel
    {
        public string ViewName => ElementName;

        public RevitViewViewModel(string viewName, int elementId, string uniqueId) : base(elementId, uniqueId, viewName)
        {
        }

        public override string ToString()
        {
            return ViewName;
        }
    }
}
