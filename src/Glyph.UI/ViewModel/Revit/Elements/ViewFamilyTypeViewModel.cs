/*
 * View family type item built on the view base. The family name becomes the view name, and the
 * type text is kept in ViewFamilyType.
 */
using RalveZo.Glyph.UI.ViewModel.Revit.Views;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class ViewFamilyTypeViewModel : RevitViewViewModel
    {
        public ViewFamilyTypeViewModel(int elementId, string familyName, string uniqueId, string viewFamilyType) : base(familyName, elementId, uniqueId)
        {
            ViewFamilyType = viewFamilyType;
        }



        public override string ToString()
        {
            return ElementName;
        }


        /// <summary>
        /// Only another ViewFamilyTypeViewModel with the same ElementId is equal. The hash is that
        /// id.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ViewFamilyTypeViewModel v)
                return v.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
