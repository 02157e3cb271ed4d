/*
 * Wraps a viewport type for display, keeping its view family type and showing ElementName as its
 * text.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class ViewportTypeViewModel : ElementTypeViewModel
    {
        public ViewportTypeViewModel(int elementId, string familyName, string uniqueId, string viewFamilyType) : base(viewFamilyType, familyName, elementId, uniqueId)
        {
            ViewportType = viewFamilyType;
        }



        public override string ToString()
        {
            return ElementName;
        }


        /// <summary>
        /// Two instances are equal whenever their ElementId values match, ignoring names and unique
        /// id; GetHashCode returns that same id so hashed collections agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ViewportTypeViewModel v)
                return v.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
