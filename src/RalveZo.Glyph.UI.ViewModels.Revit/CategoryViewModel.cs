/*
 * View model for a category with its own Name property beside the base ElementName. The unique id
 * is passed as null.
 */
using RalveZo.Glyph.Core.LanguageConverter;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit
{
    public class CategoryViewModel : ElementViewModel
    {
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged();
            }
        }

        public CategoryViewModel(string name, int elementId) : base(elementId, null, name)
        {
            // For id -2000011 the displayed Name becomes the localized wall and curtain wall text
            // joined by " / ", while ElementName keeps the passed name.
            Name = elementId.Equals(-2000011) ? LanguageConverter.WallString() + " / " + LanguageConverter.CurtainWallString() : name;
        }
    }
}
