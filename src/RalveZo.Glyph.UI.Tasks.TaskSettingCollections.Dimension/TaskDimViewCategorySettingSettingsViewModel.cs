/*
 * Maps dimension-by-category settings to bindable state and back. The constructor resolves the
 * stored dimension type from RevitStateViewModel, with a fallback to the first type. It also
 * restores the collision flag and the optional selection mode, and builds one
 * DimensionCategoryViewModel per known category. With no stored list, it uses a single walls entry
 * instead. The add and update methods create fresh view models with fixed defaults: closest grid
 * end tie, plan centerline, no references and an offset of 1. GetCommandSettings writes everything
 * back, turning each category's reference choice into a list of reference integers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Dimensions;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Glyph.UI.State;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Dimension
{
    public class TaskDimViewCategorySettingsViewModel : BaseCommandSettingViewModel
    {
        private DimensionTypeViewModel _dimStyleType;
        public DimensionTypeViewModel DimStyleType
        {
            get => _dimStyleType;
            set
            {
                // Raises PropertyChanged only when a different type instance is assigned.
                if (Equals(_dimStyleType, value)) return;
                _dimStyleType = value;
                OnPropertyChanged();
            }
        }
        
        private bool _useAnnotationCollision;
        public bool UseAnnotationCollision
        {
            get => _useAnnotationCollision;
            set
            {
                if (_useAnnotationCollision == value) return;
                _useAnnotationCollision = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<DimensionCategoryViewModel> _categoriesSelected;
        public ObservableCollection<DimensionCategoryViewModel> CategoriesSelected
        {
            get => _categoriesSelected;
            private set
            {
                // This is a reference comparison on the collection. Item changes are reported by
                // the ObservableCollection itself.
                if (Equals(CategoriesSelected, value)) return;
                _categoriesSelected = value;
                OnPropertyChanged();
            }
        }

        private SelectionModeEnum _selectionModeSelected;
        public SelectionModeEnum SelectionModeSelected
        {
            get => _selectionModeSelected;
            set
            {
                if (_selectionModeSelected == value) return;
                _selectionModeSelected = value;
                OnPropertyChanged();
            }
        }

        

        public TaskDimViewCategorySettingsViewModel(DimensionViewByCategorySettings settings)
        {
            CategoriesSelected = settings.DimensionCategorySettings != null 
                ? SetCategoriesSelectedBasedOnSettings(settings.DimensionCategorySettings)
                : CreateDefaultCategory();
            
            // The stored UniqueId is tried first, then the first dimension type. The as cast gives
            // null for an item that is not a DimensionTypeViewModel.
            DimStyleType = RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault(d => d.UniqueId.Equals(settings.DimStyleTypeId)) as DimensionTypeViewModel
                           ?? RevitStateViewModel.Instance.DimensionTypes.FirstOrDefault() as DimensionTypeViewModel;
            
            // A null AutoCollisionSelected reads as false.
            UseAnnotationCollision = settings.AutoCollisionSelected != null && settings.AutoCollisionSelected.Value;

            // When SelectionMode is null, the pattern fails and SelectionModeSelected keeps the
            // default enum value.
            if (settings.SelectionMode is SelectionModeEnum selectionMode)
                SelectionModeSelected = selectionMode;
        }

        private ObservableCollection<DimensionCategoryViewModel> SetCategoriesSelectedBasedOnSettings(List<DimensionCategorySetting> dimensionCategorySettings)
        {
            var categoriesSelected = new ObservableCollection<DimensionCategoryViewModel>();
            foreach (var dimCategorySetting in dimensionCategorySettings)
            {
                // Settings whose category id is not among the RevitStateViewModel categories are
                // skipped.
                var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(c => c.ElementId.Equals(dimCategorySetting.CategoryId));
                if (category == null)
                    continue;

                // A repeated category id keeps only its first setting. For example, two settings
                // for id 7 produce one entry, built from the first.
                if (categoriesSelected.Select(c => c.CategoryElementId).Contains(category.ElementId))
                    continue;

                var dimensionCategory = new DimensionCategoryViewModel(category.ElementName, category.ElementId,
                    dimCategorySetting.ReferencesSelectedIndexes, 
                    dimCategorySetting.DimStringTieConditionSelected, 
                    dimCategorySetting.WallLocationReferenceSelected,
                    dimCategorySetting.DimensionWallOptionsSelected,
                    dimCategorySetting.DimensionOffset);
                
                categoriesSelected.Add(dimensionCategory);
            }
            
            var categoryIfAny = categoriesSelected.FirstOrDefault();
            // The condition holds whenever the list is non-empty. Only the first entry starts with
            // its settings visible, and an empty list is returned unchanged.
            if (categoriesSelected.Any() || categoryIfAny != null)
            {
                categoriesSelected.FirstOrDefault().AreSettingsVisible = true;
            }
            
            return categoriesSelected;
        }


        private ObservableCollection<DimensionCategoryViewModel> CreateDefaultCategory()
        {
            var categories = new ObservableCollection<DimensionCategoryViewModel>();
            // If the walls category is not among the loaded categories, the name comes from the
            // language converter. The id is still the walls enum.
            var category = RevitStateViewModel.Instance.Categories.FirstOrDefault(x => x.ElementId.Equals(EnumToIntConverter.WallsCategoryEnum));
            string categoryName = category == null ? RalveZo.Glyph.Core.LanguageConverter.LanguageConverter.WallString() : category.ElementName;
            categories.Add(new DimensionCategoryViewModel(categoryName, EnumToIntConverter.WallsCategoryEnum, null, 
                DimStringTieCondition.ClosestGridEnd, 
                WallLocationReference.PlanCenterline,
                null, 1d));
            return categories;
        }

        protected override IGlyphTaskSettings GetCommandSettings()
        {
            var settings = new DimensionViewByCategorySettings()
            {
                DimStyleTypeId = DimStyleType.UniqueId,
                AutoCollisionSelected = UseAnnotationCollision,
                DimensionCategorySettings = SaveDimensionCategoryViewModel(),
                SelectionMode = SelectionModeSelected
            };

            return settings;
        }

        /// <summary>
        /// Produces one DimensionCategorySetting per selected category, in collection order. Only
        /// wall options with IsSelected set are saved.
        /// </summary>
        private List<DimensionCategorySetting> SaveDimensionCategoryViewModel()
        {
            var dimensionCategorySettings = new List<DimensionCategorySetting>();
            foreach (var category in CategoriesSelected)
            {
                List<int> references = new List<int>();               
                if (category.CategoryElementId.Equals(EnumToIntConverter.DoorsCategoryEnum) 
                    || category.CategoryElementId.Equals(EnumToIntConverter.WindowCategoryEnum))
                {
                    // Doors and windows store a fixed index list derived from a single reference
                    // value. A ReferenceEnum of 0 gives {1}, and any other value, such as 3, gives
                    // {0, 2}.
                    references = !category.ReferenceSelected.ReferenceEnum.Equals(0)
                        ? new List<int> { 0, 2 }
                        : new List<int> { 1 };
                
                    dimensionCategorySettings.Add(new DimensionCategorySetting(category.CategoryElementId, references,
                        category.DimStringTieCondition, category.WallLocationReferenceSelected,
                        category.DimensionWallOptions.Where(x=>x.IsSelected).Select(o=>o.DimensionWallOption).ToList(),
                        category.Offset));
                    continue;
                }

                // Other categories save every checked reference's enum in list order when multiple
                // selection is allowed. Otherwise they save a one-item list holding
                // ReferenceSelected's value.
                references = category.MultipleReferenceSelectionAllow 
                    ? category.References.Where(x => x.IsSelected).Select(r => r.ReferenceEnum).ToList()
                    : new List<int>{category.ReferenceSelected.ReferenceEnum};
                
                dimensionCategorySettings.Add(new DimensionCategorySetting(category.CategoryElementId, references,
                    category.DimStringTieCondition, category.WallLocationReferenceSelected, 
                    category.DimensionWallOptions.Where(x=>x.IsSelected).Select(o=>o.DimensionWallOption).ToList(),
                    category.Offset));
            }

            return dimensionCategorySettings;
        }
        

        public void AddCategoryToCategoriesSelectedList(string categoryName, int categoryId)
        {
            // An id already in the list is ignored, so each category appears at most once.
            if(CategoriesSelected.Select(c=>c.CategoryElementId).Contains(categoryId)) return;
            var category = new DimensionCategoryViewModel(categoryName, categoryId, null, DimStringTieCondition.ClosestGridEnd,  WallLocationReference.PlanCenterline, null, 1d)
            {
                AreSettingsVisible = true
            };
            CategoriesSelected.Add(category);
        }

        public void DeleteDimensionCategory(int categoryInt)
        {
            // An id not in the list leaves the collection unchanged.
            var category = CategoriesSelected.FirstOrDefault(x => x.CategoryElementId.Equals(categoryInt));
            if (category == null)
                return;
            
            CategoriesSelected.Remove(category);
        }

        public void UpdateCategoryInCategoriesSelectedList(string categoryName, int categoryEnum, int indexOfCategoryChanged)
        {

            // The entry at the given position is replaced by a fresh view model, so any
            // references, options or offset set there are lost. Unlike the add method, this does
            // not check whether the id is already listed.
            var category = new DimensionCategoryViewModel(categoryName, categoryEnum, null, DimStringTieCondition.ClosestGridEnd, WallLocationReference.PlanCenterline, null, 1d)
            {
                AreSettingsVisible = true
            };
            
            // The index is 1-based: 1 replaces element 0. A value of 0, or one beyond Count,
            // throws ArgumentOutOfRangeException.
            CategoriesSelected[indexOfCategoryChanged - 1] = category;
        }
    }
}
