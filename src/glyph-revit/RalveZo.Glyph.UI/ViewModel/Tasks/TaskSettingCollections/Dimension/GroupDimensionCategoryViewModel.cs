/*
 * Keeps a group of dimension categories together with one shared list of composer dimension
 * options, and tells listeners through a static event when that list may have changed. Adding a
 * category checks for duplicates, places it, picks a grouping strategy and merges in the
 * category's selected options. UpdateDimensionOptions later brings the shared list back in line
 * with one category's current selections. Static helpers map a category id to its default strategy
 * and to the strategies it can offer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Helpers;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension
{
    public partial class GroupDimensionCategoryViewModel : BaseDimensionCategoryViewModel
    {
        /// <summary>
        /// Because the event is static, subscribers hear from every instance, and the instance that
        /// raised it is passed to the handler.
        /// </summary>
        public static event Action<GroupDimensionCategoryViewModel>? AllDimensionOptionsChanged;
        
        /// <summary>
        /// The category is ignored if it is null, already in the list, or shares a
        /// CategoryElementId with a listed one. An index of -1 or one past the end appends instead,
        /// so with 3 categories an index of 5 adds at the end.
        /// </summary>
        public void AddDimensionCategory(DimensionCategoryViewModel category, bool overrrideCombineStrategy = true, int indexToInsert = -1)
        {
            if (category == null || DimensionCategories.Contains(category) || DimensionCategories.Any(x => x.CategoryElementId == category.CategoryElementId))
                return;
            DebugLogger.Log($"AddDimensionCategory indexToInsert {indexToInsert}");
            DebugLogger.Log($"AddDimensionCategory indexToInsert {DimensionCategories.Count < indexToInsert}");
            DebugLogger.Log($"AddDimensionCategory indexToInsert {DimensionCategories.Count}");
            
            if(indexToInsert != -1 && indexToInsert < DimensionCategories.Count)
                DimensionCategories.Insert(indexToInsert, category);
            else
                DimensionCategories.Add(category);
            if(overrrideCombineStrategy)
            CombineStrategy = GetDimensionGroupingStrategyAvailable(category.CategoryElementId);
            
            // When the override flag is true and the default is Combine, this turns it into
            // Composer, so an overriding add always ends in Composer.
            if(CombineStrategy == DimensionGroupingStrategy.Combine && GetDimensionGroupingStrategyAvailable(category.CategoryElementId) == DimensionGroupingStrategy.Combine)
                CombineStrategy = DimensionGroupingStrategy.Composer;
            
            foreach (var sortabelDimension in category.AllDimensionOptions.Where(x => x.IsSelected))
            {
                // Matching uses DimensionOption only, across all categories, so an option already
                // present for another category blocks this one.
                if (ComposerDimensionOptions.FirstOrDefault(x => x.DimensionOption == sortabelDimension.DimensionOption) == null)
                    ComposerDimensionOptions.Add(sortabelDimension);
            }
            
            // Raised even when no option was added.
            AllDimensionOptionsChanged?.Invoke(this);
        }
        
        /// <summary>
        /// Family-instance categories and any id outside the four fixed ids give Combine, so
        /// Composer is returned only for those four ids.
        /// </summary>
        public static DimensionGroupingStrategy GetDimensionGroupingStrategyAvailable(int category)
        {
            if (GlyphDimensions.FamilyInstanceCategoryInts.Contains(category))
            {
                DebugLogger.Log("GetDimensionGroupingStrategyAvailable Combine");
                return DimensionGroupingStrategy.Combine;
            }
            
            if(category == -2000011 || category == -2000023 || category == -2000014 || category == -2000220)
            {
                DebugLogger.Log("GetDimensionGroupingStrategyAvailable Composer");
                return DimensionGroupingStrategy.Composer;
            }
            
            DebugLogger.Log("GetDimensionGroupingStrategyAvailable Combine2");
            return DimensionGroupingStrategy.Combine;
        }
        
        /// <summary>
        /// A new list is built on each call, and family-instance categories get both strategies,
        /// with Combine first.
        /// </summary>
        public static List<DimensionGroupingStrategy> GetAllDimensionGroupingStrategiesAvailable(int category)
        {
            var dimensionGroupingStrategies = new List<DimensionGroupingStrategy>();
            if(GlyphDimensions.FamilyInstanceCategoryInts.Contains(category))
            {
                dimensionGroupingStrategies.Add(DimensionGroupingStrategy.Combine);
                dimensionGroupingStrategies.Add(DimensionGroupingStrategy.Composer);
                return dimensionGroupingStrategies;
            }
            
            if(category == -2000011 || category == -2000023 || category == -2000014 || category == -2000220)
            {
                dimensionGroupingStrategies.Add(DimensionGroupingStrategy.Composer);
                return dimensionGroupingStrategies;
            }
            dimensionGroupingStrategies.Add(DimensionGroupingStrategy.Combine);
            return dimensionGroupingStrategies;
        }
        
        /// <summary>
        /// Only the shared options whose CategoryInt equals this category's id are compared, by
        /// DimensionOption. Selected options that are missing get added, and options no longer
        /// selected get removed.
        /// </summary>
        public void UpdateDimensionOptions(DimensionCategoryViewModel dimensionCategoryViewModel)
        {
            var allDimensionOptions = ComposerDimensionOptions.Where(x => x.CategoryInt == dimensionCategoryViewModel.CategoryElementId).ToList();
            var currentlySelected = dimensionCategoryViewModel.AllDimensionOptions.Where(x => x.IsSelected).ToList();
            var optionsChanged = false;
            
            foreach (var selectedOptionInSettings in currentlySelected)
            {
                if (allDimensionOptions.FirstOrDefault(x => x.DimensionOption == selectedOptionInSettings.DimensionOption) == null)
                {
                    ComposerDimensionOptions.Add(selectedOptionInSettings);
                    optionsChanged = true;
                }
            }
            foreach (var existing in allDimensionOptions.Where(existing => !currentlySelected.Any(current => current.DimensionOption == existing.DimensionOption)).ToList())
            {
                ComposerDimensionOptions.Remove(existing);
                optionsChanged = true;
            }
            // The event fires only if something was added or removed.
            if(optionsChanged)
                AllDimensionOptionsChanged?.Invoke(this);
        }
        
        /// <summary>
        /// Outside code can't raise a C# event directly, so this lets callers raise it for this
        /// instance.
        /// </summary>
        public void AllDimensionOptionsChangedInvoke()
        {
            AllDimensionOptionsChanged?.Invoke(this);
        }
        
        public bool IsFamilyInstanceGroupCategory()
        {
            // The answer rests on the first category alone, and an empty group is never treated as
            // a family-instance group.
            if(!DimensionCategories.Any())
                return false;
            var category = DimensionCategories.FirstOrDefault().CategoryElementId;
            return GlyphDimensions.FamilyInstanceCategoryInts.Contains(category);
        }
    }
}
