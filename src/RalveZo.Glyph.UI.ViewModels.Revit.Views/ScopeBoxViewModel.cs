/*
 * Scope box view model; its constructor takes id, name and unique id, and reorders them to the
 * base order of id, unique id and name.
 */
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class ScopeBoxViewModel : ElementViewModel
    {
        public ScopeBoxViewModel(int elementId, string elementName, string uniqueId) : base(elementId, uniqueId, elementName)
        {
        }
    }
}
