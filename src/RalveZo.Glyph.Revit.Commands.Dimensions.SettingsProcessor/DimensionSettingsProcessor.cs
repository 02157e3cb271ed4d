/*
 * Turns a dimension task's settings into per-view lists of elements to dimension. It picks the
 * category settings, collects the views and the ids that restrict collection, and fills each
 * setting's missing dimension type and reference indexes. Then, for each view and each setting, it
 * collects the view's non-type elements of that category. Group settings expand into their inner
 * category settings, and each of these is restricted to the group's own selected ids when the
 * group has any. It returns the view data together with the selection mode.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Dimensions.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.SettingsProcessor
{
    public static class DimensionSettingsProcessor
    {
        /// <summary>
        /// The dimensions to make, in the views of the element units (see <see cref="CommandHelpers.GetViewsAndElements"/>). In each view, each category setting takes the view's elements of its category; the categories of a group take the
        /// group's own elements where the group has a selection. A category without a dimension type takes the task's, or the document's first.
        /// Dimensioning by view is done category by category along lines the refineries find (LineByCategory).
        /// </summary>
        public static (List<ViewDimensionData>, SelectionModeEnum) SettingsPreprocessor(Document doc, IGlyphTaskSettings taskSettings,
            List<GlyphElementUnit> glyphElementUnits, GlyphGroupElementUnits groupElementUnits)
        {
            var settings = taskSettings as DimensionViewByCategorySettings;
            // The combined category-or-group list wins when it has items; otherwise the plain
            // category list is used. A settings object of another type gives an empty list, which
            // the check below turns into a failure, so settings is non-null past that check.
            var categorySettings = settings?.DimensionCategoryOrGroupSettings?.Any() == true
                ? settings.DimensionCategoryOrGroupSettings
                : (settings?.DimensionCategorySettings ?? new List<DimensionCategorySetting>()).Cast<BaseDimensionCategorySetting>().ToList();
            if (!categorySettings.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.Failed, Notes = "No categories to dimension were set." });
                throw new GlyphException(Status.Failed, "No categories to dimension were set.");
            }

            // only holds the unique ids that limit collection; when it is empty, Collect keeps
            // every element of the category in the view.
            var (views, only) = CommandHelpers.GetViewsAndElements(doc, glyphElementUnits);
            if (!views.Any())
            {
                // Having no views ends the task with SuccessSeeNotes rather than Failed.
                GlyphLogger.Log(new TaskLog { Status = Status.SuccessSeeNotes, Notes = "No views were selected." });
                throw new GlyphException(Status.SuccessSeeNotes, "No views were selected.");
            }
            // The task's own dimension type is used when its id resolves to one; otherwise the
            // first DimensionType in the document is used. It is null in a document that has none.
            var defaultType = doc.GetElement(settings.DimStyleTypeId ?? string.Empty) as DimensionType
                              ?? new FilteredElementCollector(doc).OfClass(typeof(DimensionType)).OfType<DimensionType>().FirstOrDefault();

            var result = new List<ViewDimensionData>();
            foreach (var view in views)
            {
                var viewData = new ViewDimensionData(view);
                foreach (var categorySetting in categorySettings)
                {
                    if (categorySetting is DimensionCategorySetting single)
                    {
                        // Prepare changes the setting object itself, so the type id it fills in
                        // stays on that setting for every later view.
                        viewData.AddDimensionData(new DimensionElementData(Collect(doc, view, Prepare(single, defaultType), only), single));
                    }
                    else if (categorySetting is GroupDimensionCategorySetting group)
                    {
                        // With no group units, or no entry under the group's name, the group has
                        // no ids of its own.
                        var groupIds = groupElementUnits?.GroupElementUnits != null && groupElementUnits.GroupElementUnits.TryGetValue(group.GroupName ?? string.Empty, out var units)
                            ? units.SelectMany(u => u.InputUniqueIds).ToList()
                            : new List<string>();
                        // A group's own ids replace the task-wide restriction for its inner
                        // settings; without them, the task-wide restriction applies.
                        foreach (var inGroup in group.DimensionCategorySettingsInsideGroup ?? new List<DimensionCategorySetting>())
                            viewData.AddDimensionData(new DimensionElementData(Collect(doc, view, Prepare(inGroup, defaultType), groupIds.Any() ? groupIds : only),
                                inGroup, group.GroupName, group));
                    }
                }
                result.Add(viewData);
            }
            // A ByView task is handed back as LineByCategory; every other mode passes through
            // unchanged.
            return (result, settings.SelectionMode == SelectionModeEnum.ByView ? SelectionModeEnum.LineByCategory : settings.SelectionMode);
        }

        private static DimensionCategorySetting Prepare(DimensionCategorySetting setting, DimensionType defaultType)
        {
            // A setting keeps its own type only if its id resolves to a DimensionType in the
            // default type's document. Otherwise it takes the default's UniqueId, or null when
            // there is no default.
            if (!(defaultType?.Document.GetElement(setting.DimStyleTypeId ?? string.Empty) is DimensionType))
                setting.DimStyleTypeId = defaultType?.UniqueId;
            // The setting always leaves here with a list, empty when none was set.
            setting.ReferencesSelectedIndexes = setting.ReferencesSelectedIndexes ?? new List<int>();
            return setting;
        }

        /// <summary>
        /// The collector is scoped to the elements the view shows, with types excluded. When only
        /// has ids, an element is kept only if its UniqueId is among them, checked by a linear list
        /// search.
        /// </summary>
        private static List<ModelElement> Collect(Document doc, View view, DimensionCategorySetting setting, List<string> only) =>
            new FilteredElementCollector(doc, view.Id).OfCategoryId(new ElementId(setting.CategoryId)).WhereElementIsNotElementType().ToElements()
                .Where(e => !only.Any() || only.Contains(e.UniqueId))
                .Select(e => new ModelElement(e)).ToList();
    }
}
