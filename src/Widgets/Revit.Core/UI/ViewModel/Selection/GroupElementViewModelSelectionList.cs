/*
 * Works out which categories each row of a grouped selection may use, and saves a group for
 * storage. The first row's category is the anchor: its entry in GlyphDimensions.CategoryRulesInt
 * is a predicate deciding which categories later rows may take. Categories already used by other
 * rows are excluded. ChangeInCategoryInsideList reports which later rows would clash if the first
 * row's category changed, without changing anything, and SaveGroupElementSelectionLists stores
 * each row through ElementViewModelSelectionList.SaveElementSelectionList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Selection;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Selection;
using RalveZo.Glyph.UI.ViewModel.State;
using System.Windows.Forms;

namespace RalveZo.Glyph.UI.ViewModel.Selection
{
    public partial class GroupElementViewModelSelectionList : BaseViewModelSelectionList
    {
        //for a given list, determine what categories are available to be selected. This is kind of backwards ordering, but all rules really are about whats
        //allowed for the category already selected... Its hardcoded, so dont mess with it without testing it.
        public IEnumerable<CategoryViewModel> GetAllUnusedFilteredCategories(ElementViewModelSelectionList currentRow)
        {
            // Used ids come from every other row; rows without a category map to -1 and are
            // skipped. If currentRow is not in the group, IndexOf gives -1 and it is treated like
            // a later row.
            if (ElementSelectionViewModelsListInsideGroup == null) return Enumerable.Empty<CategoryViewModel>();

            int currentIndex = ElementSelectionViewModelsListInsideGroup.IndexOf(currentRow);

            var usedCategoryIds = new HashSet<int>(
                ElementSelectionViewModelsListInsideGroup
                    .Where(x => x != currentRow) // skip this one
                    .Select(x => x.Category?.ElementId ?? -1)
                    .Where(id => id != -1)
            );

            // First one — only exclude used categories
            if (currentIndex == 0)
            {
                // The first row may take any supported category that has a rule of its own, so
                // later rows can be checked against it.
                var validIds = GlyphDimensions.CategoryRulesInt.Keys;
                return RevitStateViewModel.Instance.SupportedCategories
                    .Where(c => validIds.Contains(c.ElementId) && !usedCategoryIds.Contains(c.ElementId));

            }

            // Subsequent ones — only show valid by rule
            int firstCatId = ElementSelectionViewModelsListInsideGroup
                .FirstOrDefault()?.Category?.ElementId ?? -1;

            // Example: with rows of categories 10 and 20 and a third row being edited, the rule
            // for 10 filters the supported categories, then 10 and 20 are removed as used, so the
            // third row can repeat neither.
            if (firstCatId == -1)
                return Enumerable.Empty<CategoryViewModel>();

            // A first category without a rule entry leaves later rows with no choices.
            if (!GlyphDimensions.CategoryRulesInt.TryGetValue(firstCatId, out var ruleFunc))
                return Enumerable.Empty<CategoryViewModel>();



            return RevitStateViewModel.Instance.SupportedCategories
                .Where(cat => ruleFunc(cat.ElementId) && !usedCategoryIds.Contains(cat.ElementId));
        }

        /// <summary>
        /// Gives the same result as the later-row branch of GetAllUnusedFilteredCategories, but
        /// applies the first row's rule even when currentRow is the first row itself.
        /// </summary>
        public IEnumerable<CategoryViewModel> GetNextAvailableCategories(ElementViewModelSelectionList currentRow)
        {
            if (ElementSelectionViewModelsListInsideGroup == null) return Enumerable.Empty<CategoryViewModel>();

            var usedCategoryIds = new HashSet<int>(
                ElementSelectionViewModelsListInsideGroup
                    .Where(x => x != currentRow) // skip this one
                    .Select(x => x.Category?.ElementId ?? -1)
                    .Where(id => id != -1)
            );

            int firstCatId = ElementSelectionViewModelsListInsideGroup
    .FirstOrDefault()?.Category?.ElementId ?? -1;

            if (firstCatId == -1)
                return Enumerable.Empty<CategoryViewModel>();

            if (!GlyphDimensions.CategoryRulesInt.TryGetValue(firstCatId, out var ruleFunc))
                return Enumerable.Empty<CategoryViewModel>();

            return RevitStateViewModel.Instance.SupportedCategories
                .Where(cat => ruleFunc(cat.ElementId) && !usedCategoryIds.Contains(cat.ElementId));
        }

        /// <summary>
        /// Unlike the other lookups, this does not exclude categories already used in the group; a
        /// null group, -1 or a category without a rule gives an empty result.
        /// </summary>
        public IEnumerable<CategoryViewModel> GetCompatibleCategories(int category)
        {
            if (ElementSelectionViewModelsListInsideGroup == null || category == -1) return Enumerable.Empty<CategoryViewModel>();

            if (!GlyphDimensions.CategoryRulesInt.TryGetValue(category, out var ruleFunc))
                return Enumerable.Empty<CategoryViewModel>();

            return RevitStateViewModel.Instance.SupportedCategories
                .Where(cat => ruleFunc(cat.ElementId));
        }

        //returns list of incompatible viewmodels, if empty, no incompatibles.
        public List<ElementViewModelSelectionList> ChangeInCategoryInsideList(
            ElementViewModelSelectionList list,
            CategoryViewModel categoryToUpdateTo)
        {
            // An empty result means either no clashes or that nothing was checked, because the
            // list is missing, is not the first row, or is alone in the group.
            if (!ElementSelectionViewModelsListInsideGroup.Contains(list))
            {
                DebugLogger.Log("ElementSelectionViewModelsListInsideGroup does not contain list");
                return new List<ElementViewModelSelectionList>();
            }

            int indexToUpdate = ElementSelectionViewModelsListInsideGroup.IndexOf(list);
            if (indexToUpdate != 0)
            {
                DebugLogger.Log("ElementSelectionViewModelsListInsideGroup is not first - index " + indexToUpdate);
                return new List<ElementViewModelSelectionList>();
            }
            if (ElementSelectionViewModelsListInsideGroup.Count == 1)
            {
                DebugLogger.Log("ElementSelectionViewModelsListInsideGroup only 1 category " + indexToUpdate);
                return new List<ElementViewModelSelectionList>();
            }

            var listsNotCompatible = new List<ElementViewModelSelectionList>();
            // The result is a deferred query, so Count and each FirstOrDefault below rescan
            // SupportedCategories with the rule.
            var compatibleCategories = GetCompatibleCategories(categoryToUpdateTo.ElementId);


            DebugLogger.Log("compatibleCategories count 21 " + compatibleCategories.Count());
            DebugLogger.Log("ElementSelectionViewModelsListInsideGroup listsNotCompatible count: " +
                            ElementSelectionViewModelsListInsideGroup.Count);

            // Later rows without a category are never reported, and nothing is changed here; the
            // caller decides what to do with the returned rows.
            foreach (var item in ElementSelectionViewModelsListInsideGroup.Skip(1))
            {
                if (item.Category != null && compatibleCategories.FirstOrDefault(x => x.ElementId == item.Category.ElementId) == null)
                {
                    DebugLogger.Log("listsNotCompatible category name: " + item.Category.Name);
                    listsNotCompatible.Add(item);
                }
            }
            
            return listsNotCompatible;
        }





        public static GroupedElementSelectionLists SaveGroupElementSelectionLists(GroupElementViewModelSelectionList groupElementViewModelSelectionList)
        {
            // A null group saves as an empty GroupedElementSelectionLists rather than null.
            if (groupElementViewModelSelectionList == null) return new GroupedElementSelectionLists();

            // Rows are saved in group order, which keeps the first row, whose category anchors the
            // rules, in first place.
            var gelSelectionList = new GroupedElementSelectionLists
            {
                GroupName = groupElementViewModelSelectionList.GroupName,
                ElementSelectionListInsideGroup =
                    groupElementViewModelSelectionList.ElementSelectionViewModelsListInsideGroup.Select(
                        x => ElementViewModelSelectionList.SaveElementSelectionList(x)).ToList()
            };
            return gelSelectionList;
        }


    }
}
