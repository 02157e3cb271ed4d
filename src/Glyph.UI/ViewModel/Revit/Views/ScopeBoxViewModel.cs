/*
 * Scope box element item that passes the name before the unique id to the base.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Views
{
    public class ScopeBoxViewModel : Elements.ElementViewModel
    {
        public ScopeBoxViewModel(string docName, int elementId, string elementName, string uniqueId) : base(docName, elementId, uniqueId, elementName)
        {

        }
    }
}
