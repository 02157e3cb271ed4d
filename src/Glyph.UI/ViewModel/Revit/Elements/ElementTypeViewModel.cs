/*
 * Type element item whose name joins family and type, so family "F" and type "T" become "F: T".
 * The document name is left empty.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public class ElementTypeViewModel : ElementViewModel
    {
        public ElementTypeViewModel(string elementFamilyName, string elementTypeName, int elementId, string uniqueId) : base(string.Empty, elementId, uniqueId, $"{elementFamilyName}: {elementTypeName}")
        {
           
        }


        public override string ToString()
        {
            return ElementName;
        }


        /// <summary>
        /// Compares ElementId only, unlike the base class, which also requires the UniqueId to
        /// match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ElementTypeViewModel v)
                return ElementId == v.ElementId;
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
