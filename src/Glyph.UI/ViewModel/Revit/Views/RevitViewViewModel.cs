/*
 * Base item for views, with an empty document name. ViewName reads ElementName and is the text
 * ToString shows, while equality comes from the element base.
 */
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public class RevitViewViewModel : ElementViewModel
    {
        public string ViewName => ElementName;


        public RevitViewViewModel(string viewName, int elementId, string uniqueId) : base(string.Empty, elementId, uniqueId, viewName)
        {
        }


        public override string ToString()
        {
            return ViewName;
        }
    }
}
