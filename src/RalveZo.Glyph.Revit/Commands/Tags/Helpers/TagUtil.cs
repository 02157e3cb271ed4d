using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Elements;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    public static class TagUtil
    {
        #region API
        /// <summary>
        /// Get tag symbols by categories
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="bic"></param>
        public static System.Collections.Generic.IList<FamilySymbol> GetAllTagTypesByBuiltInCategory(Document doc, BuiltInCategory bic)
        {
            // get tag type that has the same category as the input tag category
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Returns an empty list when the category has no loaded types.
            System.Collections.Generic.IList<FamilySymbol> tagSymbols = collector.OfClass(typeof(FamilySymbol)).OfCategory(bic).Cast<FamilySymbol>().ToList();
            return tagSymbols;
        }

        /// <summary>
        /// Gets the host category from a tag category.
        /// </summary>
        /// <returns>The category from tag category.</returns>
        /// <param name="document">Document.</param>
        /// <param name="tagCategory">Tag category.</param>
        public static BuiltInCategory GetCategoryFromTagCategory(Document document, BuiltInCategory tagCategory)
        {
            // These hosts use "Curves" names that the string rules below cannot produce; for
            // example, OST_PipeTags would become OST_Pipes.
            if (tagCategory == BuiltInCategory.OST_PipeTags)
                return BuiltInCategory.OST_PipeCurves;

            if (tagCategory == BuiltInCategory.OST_DuctTags)
                return BuiltInCategory.OST_DuctCurves;

            if (tagCategory == BuiltInCategory.OST_FlexPipeTags)
                return BuiltInCategory.OST_FlexPipeCurves;

            if (tagCategory == BuiltInCategory.OST_FlexDuctTags)
                return BuiltInCategory.OST_FlexDuctCurves;

            // For example, OST_DoorTags gives the candidates OST_Doors, OST_Door and
            // OST_DoorSystem.
            string[] possibleNames =
            {
                tagCategory.ToString().Replace("Tags", "s"),
                tagCategory.ToString().Replace("Tags", ""),
                tagCategory.ToString().Replace("Tags", "System"),
            };

            var categories = document.Settings.Categories.Cast<Category>().ToList();
            // Ids of non-built-in categories cast to undefined enum values, whose ToString is a
            // number, so they never match.
            var bic = categories
                .Select(x => (BuiltInCategory)FamilyElementUtil.GetElementIdInteger(x.Id))
                .FirstOrDefault(x => possibleNames.Contains(x.ToString()));

            // FirstOrDefault yields default(BuiltInCategory), which is 0, when nothing matches,
            // and that is reported as INVALID.
            return bic == default(BuiltInCategory) ? BuiltInCategory.INVALID : bic;
        }

        /// <summary>
        /// Gets the tag category from a host category.
        /// </summary>
        /// <returns>The tag category from category.</returns>
        /// <param name="document">Document.</param>
        /// <param name="category">Category.</param>
        public static BuiltInCategory GetTagCategoryFromCategory(Document document, BuiltInCategory category)
        {
            // Development note: in functions like this, we basically destructure the various pieces of the puzzle and reassemble if using a different, but similar, pattern.
            // This is important in case BIC values change from version to version -- less coupling is more robust.

            string[] possibleNames =
            {
                category.ToString().Replace("s", "Tags"),
                category.ToString().Insert(category.ToString().Length - 1, "Tags"),
                category.ToString().Insert(category.ToString().Length, "Tags"),
                category.ToString().Replace("System", "Tags"),
                category.ToString().Replace("Curves", "Tags")
            };

            var categories = document.Settings.Categories.Cast<Category>().ToList();

            // Only tag categories are searched. For example, OST_Doors matches OST_DoorTags
            // through the first candidate, and the first matching category wins.
            var bic = categories
                .Where(t => t.IsTagCategory)
                .Select(x => (BuiltInCategory)FamilyElementUtil.GetElementIdInteger(x.Id))
                .FirstOrDefault(x => possibleNames.Contains(x.ToString()));

            return bic == default(BuiltInCategory) ? BuiltInCategory.INVALID : bic;
        }
        #endregion
    }
}
