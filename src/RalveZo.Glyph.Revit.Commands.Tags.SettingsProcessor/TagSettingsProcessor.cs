/*
 * Turns tag-creation settings and the task's element units into a plan of tags per view. For each
 * view found among the units and each configured category, it resolves the category and a tag
 * type. It then collects the category's elements in that view and, when the units name elements,
 * keeps only those. Elements that no tag names yet are wrapped as TagElement entries. A category
 * lacking its category or a tag type is logged against the view and left out of that view only.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Tags.Helpers;
using RalveZo.Revit.Annotations;
using RalveZo.Revit.Elements;

namespace RalveZo.Glyph.Revit.Commands.Tags.SettingsProcessor
{
    public static class TagSettingsProcessor
    {
        /// <summary>
        /// The tags to make, in the views of the element units (see <see cref="CommandHelpers.GetViewsAndElements"/>).
        /// In each view, each category's elements that no tag names yet get a tag of the category's tag type.
        /// </summary>
        public static (List<ViewTagData>, TagCreationSettings) SettingsPreprocessor(Document doc, IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits)
        {
            // A settings object of another type, or an empty category list, fails the whole task
            // before any view is read.
            if (!(taskSettings is TagCreationSettings settings) || !settings.TagCategorySettings.Any())
            {
                throw new GlyphException(Status.Failed, "No categories to tag were set.");
            }
            var (views, only) = CommandHelpers.GetViewsAndElements(doc, glyphElementUnits);
            if (!views.Any())
            {
                throw new GlyphException(Status.SuccessSeeNotes, "No views were selected.");
            }
            // With no elements listed, the set stays null and the filter below lets every element
            // of the category through. Otherwise only elements whose UniqueId is listed are kept.
            var onlyIds = only.Any() ? new HashSet<string>(only) : null;

            var result = new List<ViewTagData>();
            foreach (var view in views)
            {
                var viewData = new ViewTagData { View = view };
                foreach (var setting in settings.TagCategorySettings)
                {
                    // The setting stores the category as a number, which is cast straight to
                    // BuiltInCategory.
                    var categoryBeingTagged = (BuiltInCategory)setting.CategoryId;
                    var category = Category.GetCategory(doc, new ElementId(categoryBeingTagged));
                    var tagCategory = RalveZo.Revit.Annotations.TagUtil.GetTagCategoryFromCategory(doc, categoryBeingTagged);
                    // A chosen tag symbol is used when the document resolves it. Otherwise the
                    // first tag type found for the tag category is taken.
                    var tagType = doc.GetElement(setting.TagSymbolSelected ?? string.Empty)
                                  ?? RalveZo.Revit.Annotations.TagUtil.GetAllTagTypesByBuiltInCategory(doc, tagCategory).FirstOrDefault();
                    if (category == null || tagType == null)
                    {
                        GlyphLogger.Log(new TaskLog { ElementId = view.Id.ToString(), ElementName = view.Name, ElementAction = ElementAction.TagsCreated,
                            Status = Status.SuccessSeeNotes, Notes = $"No tag type to tag category {setting.CategoryId}." });
                        // Only this category is skipped; the view's other categories are still
                        // processed.
                        continue;
                    }
                    var inView = new FilteredElementCollector(doc, view.Id).OfCategory(categoryBeingTagged).WhereElementIsNotElementType().ToElements()
                        .Where(e => onlyIds == null || onlyIds.Contains(e.UniqueId)).ToList();
                    // the collector compares the tags' category with the one given: the tag category (door tags for doors); rooms, whose
                    // tags are spatial element tags, it looks up by the rooms' own category
                    var untagged = ElementCollector.CollectElementsNotTaggedInView(view, categoryBeingTagged == BuiltInCategory.OST_Rooms ? categoryBeingTagged : tagCategory, inView);
                    // A category with no untagged elements still adds an entry, with an empty
                    // list.
                    viewData.TagData.Add(new TagElementData
                    {
                        Category = category,
                        Settings = setting,
                        TagElements = untagged.Select(e => new TagElement(e, tagType, view, tagCategory, categoryBeingTagged, setting, false)).ToList()
                    });
                }
                // Every view is added, even one whose categories were all skipped.
                result.Add(viewData);
            }
            return (result, settings);
        }
    }
}
