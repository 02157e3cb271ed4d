/*
 * Resolves a Revit Category in a document from a BuiltInCategory passed as its integer value.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Revit.Elements
{
    public static class CategoryUtil
    {
        public static Category GetCategoryFromBuiltInCategoryEnum(Document doc, int bicEnum)
        {
            // Numeric text parses for any integer, whether or not it names a defined member.
            System.Enum.TryParse<BuiltInCategory>(bicEnum.ToString(), out BuiltInCategory myCat);
            Category revitCategory = Category.GetCategory(doc, myCat);

            return revitCategory;
        }
    }
}
