/*
 * Tag category item shown by its element name.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class TagCategoryViewModel : CategoryViewModel
    {
        /// <summary>
        /// Passes this item's id, name, tagged category id and family symbols to a new instance.
        /// </summary>
        public TagCategoryViewModel Clone()
        {
            return new TagCategoryViewModel(ElementId, CategoryName, CategoryIdBeingTagged, FamilySymbolsInCategory);
        }


        public override string ToString()
        {
            return ElementName;
        }
    }
}
