/*
 * Dimension type item shown as "Family: Type", with equality based on element id.
 */
namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class DimensionTypeViewModel : ElementTypeViewModel
    {
        public DimensionTypeViewModel(string familyName, string typeName, int elementId, string uniqueId) : base(familyName, typeName, elementId, uniqueId)
        {
            // This produces the same text as the base ElementName. For example, family "F" and
            // type "T" give "F: T".
            DimensionTypeName = $"{familyName}: {typeName}";
        }


        public override string ToString()
        {
            return DimensionTypeName;
        }


        /// <summary>
        /// Only another DimensionTypeViewModel with the same ElementId is equal. The hash is the
        /// ElementId, so equal items hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is DimensionTypeViewModel v)
                return v.ElementId.Equals(ElementId);
            return false;
        }

        public override int GetHashCode()
        {
            return ElementId;
        }
    }
}
