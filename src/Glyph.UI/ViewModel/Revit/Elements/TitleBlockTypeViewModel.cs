/*
 * Title block type item named "Family: Type" by the base type class.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public class TitleBlockTypeViewModel : ElementTypeViewModel
    {
        public string TitleBlockTypeName => ElementName;


        public TitleBlockTypeViewModel(string elementFamilyName, string elementTypeName, int elementId, string uniqueId) : base(elementFamilyName, elementTypeName, elementId, uniqueId)
        {
           
        }

        /// <summary>
        /// Takes the element id first and passes the values on in the constructor's family, type,
        /// id order.
        /// </summary>
        public static TitleBlockTypeViewModel CreateTitleBlockTypeViewModel(int elementId, string familyName, string typeName, string uniqueId)
        {
            return new TitleBlockTypeViewModel(familyName, typeName, elementId, uniqueId);
        }

        public override string ToString()
        {
            return TitleBlockTypeName;
        }
    }
}
