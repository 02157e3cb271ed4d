/*
 * Maps between tag categories and the model categories they annotate, and lists the tag family
 * types of a category. Both mapping methods build candidate enum names from the given category's
 * name. They then scan the document's categories and return the first one whose built-in value has
 * one of those names, or INVALID when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using RalveZo.Revit.Elements;

namespace RalveZo.Revit.Annotations
{
    public static class TagUtil
    {
        public static IList<FamilySymbol> GetAllTagTypesByBuiltInCategory(Document doc, BuiltInCategory bic)
        {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            IList<FamilySymbol> tags = col.OfClass(typeof(FamilySymbol)).OfCategory(bic).ToElements().Cast<FamilySymbol>().ToList();
            return tags;
        }

        public static BuiltInCategory GetCategoryFromTagCategory(Document document, BuiltInCategory tagCategory)
        {
            // Pipe, duct, flex pipe and flex duct tags are mapped directly, because their model
            // categories end in Curves and do not fit the name patterns below.
            if (tagCategory == BuiltInCategory.OST_PipeTags)
                return BuiltInCategory.OST_PipeCurves;
            if (tagCategory == BuiltInCategory.OST_DuctTags)
                return BuiltInCategory.OST_DuctCurves;
            if (tagCategory == BuiltInCategory.OST_FlexPipeTags)
                return BuiltInCategory.OST_FlexPipeCurves;
            if (tagCategory == BuiltInCategory.OST_FlexDuctTags)
                return BuiltInCategory.OST_FlexDuctCurves;

            // Example: OST_DoorTags gives the candidates OST_Doors, OST_Door and OST_DoorSystem.
            string[] possibleNames = new string[] { 
                tagCategory.ToString().Replace("Tags","s"), 
                tagCategory.ToString().Replace("Tags",""), 
                tagCategory.ToString().Replace("Tags","System") 
            };

            List<Category> theList = document.Settings.Categories.Cast<Category>().ToList();
            BuiltInCategory bic = theList.Select(x => (BuiltInCategory)x.Id.GetElementIdInteger())
                                         .FirstOrDefault(x => possibleNames.Contains(x.ToString()));

            // FirstOrDefault returns 0 when no category matches, and that value is turned into
            // INVALID.
            if (bic == 0)
                bic = BuiltInCategory.INVALID;

            return bic;
        }

        public static BuiltInCategory GetTagCategoryFromCategory(Document document, BuiltInCategory category)
        {
            // Example: OST_Walls gives OST_WallTags, OST_WallTagss and OST_WallsTags. Replace
            // swaps every lowercase s, and only categories flagged as tag categories are searched.
            string[] possibleNames = new string[] {
                category.ToString().Replace("s","Tags"),
                category.ToString().Insert(category.ToString().Length-1, "Tags"),
                category.ToString().Insert(category.ToString().Length, "Tags"),
                category.ToString().Replace("System","Tags"),
                category.ToString().Replace("Curves","Tags")};

            List<Category> theList = document.Settings.Categories.Cast<Category>().ToList();
            BuiltInCategory bic = theList.Where(t => t.IsTagCategory).Select(x => (BuiltInCategory)x.Id.GetElementIdInteger())
                                         .FirstOrDefault(x => possibleNames.Contains(x.ToString()));

            if (bic == 0)
                bic = BuiltInCategory.INVALID;

            return bic;
        }
    }
}
