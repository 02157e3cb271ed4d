/*
 * Turns saved view-by-category dimension settings into an editable collection of
 * individual-category and grouped-category view models, and turns that collection back into
 * settings in GetCommandSettings. The constructor either rebuilds the collection from saved
 * settings, dropping unsupported ids and duplicates, or seeds one default category. The public
 * add, delete and replace methods all change the shared SelectedDimensionCategoryOrGroupSettings
 * collection, which both loading and saving walk. Every category view model built here receives
 * UpdateComposerDimensionOptions as a callback. That callback finds the group holding the category
 * and forwards the category to the group unless the group uses the Combine strategy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Utilities;
using RalveZo.Glyph.UI.ViewModel.Helpers;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.Selection;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension;

public partial class TaskDimViewCategorySettingsViewModel : BaseCommandSettingViewModel
{
    public TaskDimViewCategorySettingsViewModel(DimensionViewByCategorySettings settings)
    {
        // A null category list falls back to one default category. An empty but non-null list
        // gives an empty collection, because the loading loop then adds nothing.
        SelectedDimensionCategoryOrGroupSettings = settings.DimensionCategoryOrGroupSettings != null
            ? SetCategoriesSelectedBasedOnSettings(settings.DimensionCategoryOrGroupSettings)
            : CreateDefaultCategory();
        SelectionModeSelected = settings.SelectionMode;
    }

    /// <summary>
    /// Builds view models in saved order. Entries whose CategoryId is not in
    /// GlyphDimensions.SupportedCategoriesIntegers are dropped, and any later duplicate of an id or
    /// group name is skipped, so the first one wins. Setting types other than the two handled here
    /// are ignored.
    /// </summary>
    private ObservableCollection<BaseDimensionCategoryViewModel>
        SetCategoriesSelectedBasedOnSettings(List<BaseDimensionCategorySetting> dimensionCategorySettings)
    {
        DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings");
        DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings {dimensionCategorySettings.Count}");

        var collection = new ObservableCollection<BaseDimensionCategoryViewModel>();
        foreach (var setting in dimensionCategorySettings)
        {
            DebugLogger.Log(
                $"SetCategoriesSelectedBasedOnSettings -| {setting}");

            if (setting is DimensionCategorySetting dimCategorySetting)
            {
                // Each supported entry pairs a name (Item1) with a category id (Item2).
                // FirstOrDefault gives the default tuple when no id matches, and the check below
                // compares against that tuple.
                var category = GlyphDimensions.SupportedCategoriesIntegers.FirstOrDefault(c =>
                    c.Item2.Equals(dimCategorySetting.CategoryId));

                // Either this is the default or the category is invalid.
                if (category == default)
                {
                    DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings - category == default");
                    continue;
                }

                // This can happen if the user has selected two categories that are considered the same. Mainly for 'Walls'
                if (collection.OfType<DimensionCategoryViewModel>().Select(c => c.CategoryElementId)
                    .Contains(category.Item2))
                {
                    DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings - already added");
                    continue;
                }

                // Restores every per-category option from the saved setting, including the wall
                // options value; grouped categories below pass null in that position instead. The
                // duplicate test above only looks at top-level individual categories, so the same
                // id may still appear inside a group.
                var dimensionCategory = new DimensionCategoryViewModel(category.Item1, category.Item2,
                    dimCategorySetting.ReferencesSelectedIndexes,
                    dimCategorySetting.DimStringTieConditionSelected,
                    dimCategorySetting.WallLocationReferenceSelected,
                    dimCategorySetting.DimensionWallOptionsSelected, dimCategorySetting.GroupedDimensionOption,
                    dimCategorySetting.DimensionOptions,
                    dimCategorySetting.GroupedProximityDistance,
                    dimCategorySetting.GroupedDirectionToleranceDistance, dimCategorySetting.DimensionOffset,
                    dimCategorySetting.AutoCollisionSelected, dimCategorySetting.ReuseExistingDimensions,
                    dimCategorySetting.DimStyleTypeId,
                    dimCategorySetting.DatumGridStringLabelsSelected, dimCategorySetting.UseCustomDatumGrids,
                    dimCategorySetting.GroupDimensionsChecked,
                    UpdateComposerDimensionOptions,
                    dimCategorySetting.CustomReferencePlaneNames
                );
                DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings - added 2 ");
                collection.Add(dimensionCategory);
            }
            else if (setting is GroupDimensionCategorySetting groupCategorySetting)
            {
                // Groups are matched by name, so a second saved group with the same name is
                // dropped whole, together with its inner categories.
                if (collection.OfType<GroupDimensionCategoryViewModel>().Select(c => c.GroupName)
                    .Contains(groupCategorySetting.GroupName))
                {
                    DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings - group already added");
                    continue;
                }

                // A stored OffsetBetweenLayers of 0 counts as unset and is replaced by 3 before
                // conversion to display units; any other value is converted as stored. For
                // example, a saved 0 becomes ConvertBackToDisplayUnitsBasedOnProjectUnits(unit,
                // 3).
                var groupDimensionCategoryViewModel = new GroupDimensionCategoryViewModel(groupCategorySetting.GroupName)
                {
                    CombineStrategy = groupCategorySetting.CombineStrategy,
                    GlobalDimensionGroupOption =
                        groupCategorySetting.GlobalDimensionGroupOption,
                    OffsetBetweenLayers = groupCategorySetting.OffsetBetweenLayers == 0
                        ? UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(
                            GlyphState.Instance.RevitGlyphUnit, 3)
                        : UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(
                            GlyphState.Instance.RevitGlyphUnit, groupCategorySetting.OffsetBetweenLayers)
                };
                // The saved composer order is restored only for Combine groups with a non-empty
                // order; otherwise ComposerDimensionOptions keeps whatever the new group starts
                // with. Each wrapper's callback captures the group being built and calls its
                // AllDimensionOptionsChangedInvoke.
                if (groupCategorySetting.OrderOfDimensionOptions != null &&
                    groupCategorySetting.OrderOfDimensionOptions.Any() &&
                    groupCategorySetting.CombineStrategy == DimensionGroupingStrategy.Combine)
                {
                    groupDimensionCategoryViewModel.ComposerDimensionOptions =
                        groupCategorySetting.OrderOfDimensionOptions.Select(orderItem =>
                            new SortableDimensionOptionWrapperViewModel(orderItem.Item1, orderItem.Item2, false,
                                () => { groupDimensionCategoryViewModel.AllDimensionOptionsChangedInvoke(); },
                                true)).ToList();
                }

                DebugLogger.Log(
                    $"DimensionCategorySetting {groupCategorySetting.DimensionCategorySettingsInsideGroup.Count()}");
                // Inner categories pass the same supported-id check as top-level ones, but
                // duplicates are only checked within this one group.
                foreach (var categorySetting in groupCategorySetting.DimensionCategorySettingsInsideGroup)
                {
                    DebugLogger.Log(
                        $"DimensionCategorySetting categorySetting in groupCategorySetting.DimensionCategorySettings) called");
                    var category1 = GlyphDimensions.SupportedCategoriesIntegers.FirstOrDefault(c =>
                        c.Item2.Equals(categorySetting.CategoryId));

                    // Either this is the default or the category is invalid.
                    if (category1 == default)
                    {
                        DebugLogger.Log($"SetCategoriesSelectedBasedOnSettings - category1 == default");
                        continue;
                    }

                    // This can happen if the user has selected two categories that are considered the same. Mainly for 'Walls'
                    if (groupDimensionCategoryViewModel.DimensionCategories.Any(dc =>
                            dc.CategoryElementId == category1.Item2))
                    {
                        DebugLogger.Log(
                            $"SetCategoriesSelectedBasedOnSettings - category {category1.Item1} already exists in group");
                        continue;
                    }

                    // Grouped categories pass null for the wall options and true as the trailing
                    // argument. CustomReferencePlaneNames is assigned again after construction so
                    // that a null saved list becomes an empty one.
                    var dimensionCategory1 = new DimensionCategoryViewModel(category1.Item1, category1.Item2,
                        categorySetting.ReferencesSelectedIndexes,
                        categorySetting.DimStringTieConditionSelected,
                        categorySetting.WallLocationReferenceSelected,

                        null,
                        categorySetting.GroupedDimensionOption,
                        categorySetting.DimensionOptions,
                        categorySetting.GroupedProximityDistance,
                        categorySetting.GroupedDirectionToleranceDistance, categorySetting.DimensionOffset,
                        categorySetting.AutoCollisionSelected, categorySetting.ReuseExistingDimensions,
                        categorySetting.DimStyleTypeId,
                        categorySetting.DatumGridStringLabelsSelected, categorySetting.UseCustomDatumGrids,
                        categorySetting.GroupDimensionsChecked,
                        UpdateComposerDimensionOptions, categorySetting.CustomReferencePlaneNames, true)
                    {
                        CustomReferencePlaneNames = categorySetting.CustomReferencePlaneNames ?? new List<string>()
                    };
                    groupDimensionCategoryViewModel.AddDimensionCategory(dimensionCategory1, false);
                }

                DebugLogger.Log(
                    $"DimensionCategorySetting groupDimensionCategoryViewModel.DimensionCategories {groupDimensionCategoryViewModel.DimensionCategories.Count()}");
                // The group is added even when every inner category was skipped, which leaves an
                // empty group in the collection.
                collection.Add(groupDimensionCategoryViewModel);
            }
        }

        return collection;
    }

    /// <summary>
    /// Seeds category -2000011 with reference index 0, closest grid end, plan centerline,
    /// individual dimensions and a single DimensionOption.None. The name comes from
    /// RevitStateViewModel's categories when that id is present there; otherwise the localized wall
    /// string is used.
    /// </summary>
    private ObservableCollection<BaseDimensionCategoryViewModel> CreateDefaultCategory()
    {
        DebugLogger.Log($"CreateDefaultCategory");

        var collection = new ObservableCollection<BaseDimensionCategoryViewModel>();
        var wallCategory = RevitStateViewModel.Instance.Categories.FirstOrDefault(x => x.ElementId.Equals(-2000011));
        var wallString = wallCategory == null
            ? Model.LanguageConverter.LanguageConverter.WallString()
            : wallCategory.ElementName;

        var defaultDimensionCategory = new DimensionCategoryViewModel(wallString, -2000011, new List<int> { 0 },
            DimStringTieCondition.ClosestGridEnd,
            WallLocationReference.PlanCenterline, null,
            DimensionGroupOption.IndividualDimension, new List<DimensionOption> { DimensionOption.None },
            1, 1,
            1, false, false, null, new List<string>(), false, false,
            UpdateComposerDimensionOptions, new List<string>());
        collection.Add(defaultDimensionCategory);

        return collection;
    }

    /// <summary>
    /// Builds a new settings object from the current collection and selection mode on each call, so
    /// it reflects every edit made since the previous call.
    /// </summary>
    protected override IGlyphTaskSettings GetCommandSettings()
    {
        var settings = new DimensionViewByCategorySettings
        {
            DimensionCategoryOrGroupSettings = SaveDimensionCategoryViewModels(),
            SelectionMode = SelectionModeSelected
        };
        return settings;
    }

    /// <summary>
    /// Individual categories keep their own grouped option. Inside a group, a Combine strategy
    /// forces GroupByProximityAndDirection, and any other strategy uses the group's
    /// GlobalDimensionGroupOption. Items of any other type are skipped.
    /// </summary>
    private List<BaseDimensionCategorySetting> SaveDimensionCategoryViewModels()
    {
        var list = new List<BaseDimensionCategorySetting>();

        DebugLogger.Log(
            $"SaveDimensionCategoryViewModels {SelectedDimensionCategoryOrGroupSettings?.Count}");
        DebugLogger.Log(
            $"SaveDimensionCategoryViewModels {SelectedDimensionCategoryOrGroupSettings?.OfType<GroupDimensionCategoryViewModel>()?.Count()}");


        foreach (var baseDimensionCategory in SelectedDimensionCategoryOrGroupSettings)
        {
            if (baseDimensionCategory is DimensionCategoryViewModel dimCategoryViewModel)
            {
                list.Add(SaveIndividualDimensionCategorySettings(dimCategoryViewModel,
                    null));
                continue;
            }

            if (!(baseDimensionCategory is GroupDimensionCategoryViewModel groupDimensionCategoryViewModel)) continue;

            var dimCategorySettingsList = new List<DimensionCategorySetting>();
            foreach (var dimCategory in groupDimensionCategoryViewModel.DimensionCategories)
            {
                var dimensionGroupOption =
                    groupDimensionCategoryViewModel.CombineStrategy == DimensionGroupingStrategy.Combine
                        ? DimensionGroupOption.GroupByProximityAndDirection
                        : groupDimensionCategoryViewModel.GlobalDimensionGroupOption;
                var dimCategorySetting = SaveIndividualDimensionCategorySettings(dimCategory, dimensionGroupOption);
                // Every category saved inside a group gets a fixed tolerance of 10 and proximity
                // of 25, which overwrites the values from its view model. Individual categories
                // keep their own values.
                dimCategorySetting.GroupedDirectionToleranceDistance = 10;
                dimCategorySetting.GroupedProximityDistance = 25;
                dimCategorySettingsList.Add(dimCategorySetting);
            }

            // The composer order is saved as (CategoryInt, DimensionOption) pairs in current list
            // order, matching the Item1 and Item2 read back when loading. It is written for every
            // group whatever its strategy, but loading restores it only for Combine groups.
            list.Add(new GroupDimensionCategorySetting(groupDimensionCategoryViewModel.GroupName,
                dimCategorySettingsList,
                groupDimensionCategoryViewModel.CombineStrategy,
                groupDimensionCategoryViewModel.GlobalDimensionGroupOption,
                groupDimensionCategoryViewModel.ComposerDimensionOptions
                    .Select(x => (x.CategoryInt, x.DimensionOption)).ToList(),
                groupDimensionCategoryViewModel.OffsetBetweenLayers
            ));
        }

        return list;
    }

    /// <summary>
    /// For ids -2000023 and -2000014 the references are fixed sets: ReferenceEnum 0 gives {1}, and
    /// any other value, such as 3, gives {0, 2}. Other ids save either the single selected
    /// ReferenceEnum or, when multiple selection is allowed, every selected reference in list
    /// order.
    /// </summary>
    private DimensionCategorySetting SaveIndividualDimensionCategorySettings(
        DimensionCategoryViewModel dimCategoryViewModel,
        DimensionGroupOption? globalGroupOption = null)
    {
        List<int> references = new();
        if (dimCategoryViewModel.CategoryElementId.Equals(-2000023) ||
            dimCategoryViewModel.CategoryElementId.Equals(-2000014))
        {
            references = !dimCategoryViewModel.ReferenceSelected.ReferenceEnum.Equals(0) ? new List<int> { 0, 2 } : new List<int> { 1 };
        }
        else
        {
            references = !dimCategoryViewModel.MultipleReferenceSelectionAllow
                ? new List<int> { dimCategoryViewModel.ReferenceSelected.ReferenceEnum }
                : dimCategoryViewModel.SelectedReferences.Select(r => r.ReferenceEnum).ToList();
        }

        // A group-level option passed by the caller overrides the category's own selection. Null,
        // as passed for individual categories, keeps the category's own choice.
        var option = globalGroupOption ?? dimCategoryViewModel.SelectedGroupedDimensionOption;
        // For ids -2000011, -2000220 and -2000240, dimension options come from the
        // AllDimensionOptions entries marked IsSelected. Other ids use SelectedDimensionOptions,
        // which gives null when that property is null. Null datum label and reference plane lists
        // are saved as empty lists, and a missing DimStyleType saves a null style id.
        return new DimensionCategorySetting(dimCategoryViewModel.CategoryElementId,
            references,
            dimCategoryViewModel.DimStringTieCondition,
            dimCategoryViewModel.WallLocationReferenceSelected,
            option,
            dimCategoryViewModel.CategoryElementId != -2000011 &&
            dimCategoryViewModel.CategoryElementId != -2000220 &&
            dimCategoryViewModel.CategoryElementId != -2000240
                ? dimCategoryViewModel.SelectedDimensionOptions?.ToList()
                : dimCategoryViewModel.AllDimensionOptions.Where(x => x.IsSelected).Select(e => e.DimensionOption)
                    .ToList(),
            dimCategoryViewModel.GroupedProximityDistance,
            dimCategoryViewModel.GroupedDirectionToleranceDistance,
            dimCategoryViewModel.Offset,
            dimCategoryViewModel.DimStyleType?.UniqueId, dimCategoryViewModel.UseAnnotationCollision,
            dimCategoryViewModel.ReuseExistingDimensions,
            dimCategoryViewModel.GroupDimensionsChecked,
            dimCategoryViewModel.DatumGridStringLabels?.Select(x => x.ElementName).ToList() ?? new List<string>(),
            dimCategoryViewModel.UseCustomDatumGrids,
            dimCategoryViewModel.CustomReferencePlaneNames ?? new List<string>()
        );
    }

    /// <summary>
    /// Only top-level individual categories block a duplicate id, so the same id inside a group
    /// does not prevent the add. New categories have null references, no grouping, empty options,
    /// distances of 1 and ReuseExistingDimensions on, unlike the constructor's default, which
    /// starts with it off.
    /// </summary>
    public void AddCategoryToSelectedDimensionCategories(string categoryName, int categoryId)
    {
        if (SelectedDimensionCategoryOrGroupSettings.OfType<DimensionCategoryViewModel>()
            .Select(c => c.CategoryElementId).Contains(categoryId))
        {
            DebugLogger.Log("Contains list");
            return;
        }

        var dimensionCategory = new DimensionCategoryViewModel(categoryName, categoryId, null,
            DimStringTieCondition.ClosestGridEnd,
            WallLocationReference.PlanCenterline, null,
            DimensionGroupOption.None, new List<DimensionOption>(),
            1, 1, 
            1, false, true, null,
            new List<string>(), false, false,
            UpdateComposerDimensionOptions, new List<string>());

        SelectedDimensionCategoryOrGroupSettings.Add(dimensionCategory);
    }

    /// <summary>
    /// If a group with groupList.GroupName exists, the category is inserted there at indexToInsert,
    /// which defaults to -1. Otherwise a new group with that name is created holding only this
    /// category and appended to the end of the collection. No duplicate-id check is made here.
    /// </summary>
    public void AddCategoryToSettingsInDimensionGroup(GroupElementViewModelSelectionList groupList,
        string categoryName, int categoryId, int indexToInsert = -1)
    {
        var dimCategory = new DimensionCategoryViewModel(categoryName, categoryId, null,
            DimStringTieCondition.ClosestGridEnd,
            WallLocationReference.PlanCenterline, null,
            DimensionGroupOption.None, new List<DimensionOption>(), 1,
            1, 1, false, true, null,
            new List<string>(), false, false, UpdateComposerDimensionOptions, new List<string>(), true)
        {
            IsExpanded = false
        };
        if (SelectedDimensionCategoryOrGroupSettings.OfType<GroupDimensionCategoryViewModel>().Any())
        {
            // find the group
            var existingGroup = SelectedDimensionCategoryOrGroupSettings.OfType<GroupDimensionCategoryViewModel>()
                .FirstOrDefault(x => x.GroupName.Equals(groupList.GroupName));
            if (existingGroup != null)
            {
                existingGroup.AddDimensionCategory(dimCategory, false, indexToInsert);
                return;
            }
        }

        // if group doesn't exist
        var groupDimensionCategoryViewModel = new GroupDimensionCategoryViewModel(groupList.GroupName);
        groupDimensionCategoryViewModel.AddDimensionCategory(dimCategory, true, -1);
        SelectedDimensionCategoryOrGroupSettings.Add(groupDimensionCategoryViewModel);
    }

    /// <summary>
    /// Removes only the first top-level individual category with that id and leaves categories
    /// inside groups untouched. An id that is not found does nothing.
    /// </summary>
    public void DeleteDimensionCategory(int categoryInt)
    {
        var dimCategoryToErase = SelectedDimensionCategoryOrGroupSettings.OfType<DimensionCategoryViewModel>()
            .FirstOrDefault(x => x.CategoryElementId.Equals(categoryInt));
        if (dimCategoryToErase == null) return;
        SelectedDimensionCategoryOrGroupSettings.Remove(dimCategoryToErase);
    }

    /// <summary>
    /// Removes the first group with that name together with all its inner categories; a name that
    /// is not found does nothing.
    /// </summary>
    public void DeleteDimensionCategoryGroup(string groupName)
    {
        var dimCategoryToErase = SelectedDimensionCategoryOrGroupSettings.OfType<GroupDimensionCategoryViewModel>()
            .FirstOrDefault(x => x.GroupName.Equals(groupName));
        if (dimCategoryToErase == null) return;
        SelectedDimensionCategoryOrGroupSettings.Remove(dimCategoryToErase);
    }

    /// <summary>
    /// Removes the category from the group's DimensionCategories, removes the group's composer
    /// entries carrying the same id so none are left pointing at the deleted category, and then
    /// raises the group's change notification after both lists are updated.
    /// </summary>
    public void DeleteDimensionCategoryInsideGroup(string groupName, int categoryInt)
    {
        var groupCategory = SelectedDimensionCategoryOrGroupSettings
            .OfType<GroupDimensionCategoryViewModel>()
            .FirstOrDefault(x => x.GroupName.Equals(groupName));
        if (groupCategory == null)
        {
            DebugLogger.Log("Group not found in the selected dimension categories.");
            return;
        }

        // Find the inner category within the group
        var dimCategoryToErase = groupCategory.DimensionCategories
            .FirstOrDefault(x => x.CategoryElementId.Equals(categoryInt));
        if (dimCategoryToErase == null)
        {
            DebugLogger.Log("Category inside group not found");
            return;
        }

        groupCategory.DimensionCategories.Remove(dimCategoryToErase);

        groupCategory.ComposerDimensionOptions.RemoveAll(x =>
            x.CategoryInt == dimCategoryToErase.CategoryElementId);

        groupCategory.AllDimensionOptionsChangedInvoke();
    }

    /// <summary>
    /// indexOfCategoryChanged is one-based: 1 replaces element 0, and 0 or a value past Count makes
    /// the collection indexer throw. The new default category replaces whatever was in that slot,
    /// even a group, and discards its settings.
    /// </summary>
    public void
        UpdateCategoryInCategoriesSelectedList(string categoryName, int categoryEnum, int indexOfCategoryChanged)
    {
        var dimensionCategory = new DimensionCategoryViewModel(categoryName, categoryEnum, null,
            DimStringTieCondition.ClosestGridEnd,
            WallLocationReference.PlanCenterline, null,
            DimensionGroupOption.None, new List<DimensionOption>(),
            1, 1,
            1, false, true, null,
            new List<string>(), false, false, UpdateComposerDimensionOptions, new List<string>());
        SelectedDimensionCategoryOrGroupSettings[indexOfCategoryChanged - 1] = dimensionCategory;
    }

    /// <summary>
    /// Returns without change when there are no groups, when the category belongs to no group, as
    /// with a top-level individual category, or when its group uses Combine. Only the first group
    /// containing this exact instance is updated.
    /// </summary>
    public void UpdateComposerDimensionOptions(DimensionCategoryViewModel dimensionCategoryViewModel)
    {
        var selectedGroupList = SelectedDimensionCategoryOrGroupSettings.OfType<GroupDimensionCategoryViewModel>()
            .ToList();
        if (selectedGroupList == null || !selectedGroupList.Any()) return;
        var groupCategory =
            selectedGroupList.FirstOrDefault(x => x.DimensionCategories.Contains(dimensionCategoryViewModel));
        if (groupCategory == null || groupCategory.CombineStrategy == DimensionGroupingStrategy.Combine) return;
        groupCategory.UpdateDimensionOptions(dimensionCategoryViewModel);
    }
}
