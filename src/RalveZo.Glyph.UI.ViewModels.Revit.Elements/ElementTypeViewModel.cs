/*
 * View model for an element type whose display name is built as "family: type". It is equal to any
 * ElementTypeViewModel, subclasses included, that has the same ElementId.
 */
namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class ElementTypeViewModel : ElementViewModel
    {
        /// <summary>
        /// Example: "Door" and "900" give the ElementName "Door: 900".
        /// </summary>
        public ElementTypeViewModel(string elementFamilyName, string elementTypeName, int elementId, string uniqueId) : base(elementId, uniqueId, elementFamilyName + ": " + elementTypeName)
        {           
        }

        public override string ToString()
        {
            return ElementName;
        }

        public override bool Equals(object obj)
        {
            return obj is ElementTypeViewModel vm && ElementId == vm.ElementId;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
