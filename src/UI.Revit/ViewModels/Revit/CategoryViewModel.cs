/*
 * View model for a category element: id -2000011 is shown as the wall and curtain wall strings
 * joined by a slash, and any other id keeps the name given.
 */
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel
{
    public class CategoryViewModel : ElementViewModel
    {
        public CategoryViewModel(string name, int elementId) : base("", elementId, null, name, false, null)
        {
            Name = elementId.Equals(-2000011) ? $"{LanguageConverter.WallString()} / {LanguageConverter.CurtainWallString()}" : name;

        }
    }
}
