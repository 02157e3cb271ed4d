/*
 * Maps stored tag-creation settings to bindable view-model state and back. The constructor turns
 * the string orientation and leader condition into enums and matches each stored per-category
 * setting against TagCategoryViewModel items built from the current document. When no category
 * list is stored, it falls back to a single walls entry. The add, delete and update methods edit
 * CategoriesSelected in place, and each newly chosen category defaults to its first family symbol.
 * GetCommandSettings reverses the mapping: it writes the enums back with ToString, which the two
 * string parsers read again on the next load.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Common.Enums.Revit;
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.Core.CommandSettings.Tags;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Revit;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections.Annotation
{
    public class TaskTagSettingsViewsModel : BaseCommandSettingViewModel
    {

        private TagOrientation _tagOrientation;
        public TagOrientation TagOrientation
        {
            get => _tagOrientation;
            set
            {
                // The early return raises PropertyChanged only on a real change, so a binding
                // writing back the same value causes no extra notification.
                if (_tagOrientation == value) return;
                _tagOrientation = value;
                OnPropertyChanged();
            }
        }

        private TagLeaderCondition _tagEndCondition;
        public TagLeaderCondition TagEndCondition
        {
            get => _tagEndCondition;
            set
            {
                if (_tagEndCondition == value) return;
                _tagEndCondition = value;
                OnPropertyChanged();
            }
        }


        private ObservableCollection<TagCategoryViewModel> _categoriesSelected;
        public ObservableCollection<TagCategoryViewModel> CategoriesSelected
        {
            get => _categoriesSelected;
            private set
            {
                // ObservableCollection does not override Equals, so this compares references. Adds
                // and removes are reported by the collection itself, not by this property.
                if (Equals(CategoriesSelected, value)) return;
                _categoriesSelected = value;
                OnPropertyChanged();
            }
        }
        
        public TaskTagSettingsViewsModel(TagCreationSettings settings)
        {
            TagOrientation = GetTagOrientationSelected(settings.TagOrientation);
            TagEndCondition = GetTagConditionSelected(settings.TagEndCondition);
            // Only a null TagCategorySettings yields the walls default. An empty stored list gives
            // an empty collection.
            CategoriesSelected = settings.TagCategorySettings != null ? 
                                    CreateTagCategoriesViewModelsFromSettings(settings.TagCategorySettings) 
                                      : CreateDefaultCategory();
        }

        private ObservableCollection<TagCategoryViewModel> CreateDefaultCategory()
        {
            var tagCategories = new ObservableCollection<TagCategoryViewModel>();
            
            // The view models are rebuilt from the current document on every call. If that
            // document has no tag category for walls, the result stays empty.
            var tagsLoadedFromCurrentDocument = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TagCategoryViewModel>();
            var wallsCategory = tagsLoadedFromCurrentDocument.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(EnumToIntConverter.WallsCategoryEnum));
            if ( wallsCategory == null)
                return tagCategories;

            // The Any check keeps FamilySymbolSelected untouched when the category has no symbols,
            // instead of setting it to null.
            if (wallsCategory.FamilySymbolsInCategory.Any())
            {
                wallsCategory.FamilySymbolSelected = wallsCategory.FamilySymbolsInCategory.FirstOrDefault();
            }

            tagCategories.Add(wallsCategory);
            return tagCategories;
        }
        
        public void AddCategoryToLoadedTagsList(CategoryViewModel category)
        {
            var tagsLoadedFromCurrentDocument =
                RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TagCategoryViewModel>();
            // Matches the category the user picked against document tag categories by element id.
            // The user is notified, and nothing changes, when the category has no tag category.
            var selectedCategory = tagsLoadedFromCurrentDocument.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(category.ElementId));
            
            if (selectedCategory == null)
            {
                MainWindow.OpenSnackBar("Category selected does not contain a tag category.", ReportType.Notification);
                return;
            }
            
            // selectedCategory is a newly built instance, so this duplicate check relies on
            // TagCategoryViewModel's equality.
            if (CategoriesSelected.Contains(selectedCategory))
                return;
            
            if (selectedCategory.FamilySymbolsInCategory.Any())
            {
                selectedCategory.FamilySymbolSelected = selectedCategory.FamilySymbolsInCategory.FirstOrDefault();
            }

            CategoriesSelected.Add(selectedCategory);
        }

        public void DeleteTagCategory(int categoryInt)
        {
            // Only the first entry with a matching id is removed. An unknown id leaves the
            // collection unchanged.
            var categoryToRemove = CategoriesSelected.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(categoryInt));
            if (categoryToRemove == null)
                return;
            
            CategoriesSelected.Remove(categoryToRemove);
        }

        public void UpdateCategoryInLoadedTagsList(int categoryEnum, int indexOfCategoryChanged)
        {
            var tagsLoadedFromCurrentDocument = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TagCategoryViewModel>();
            
            var selectedCategory = tagsLoadedFromCurrentDocument.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(categoryEnum));
            
            if (selectedCategory == null)
            {
                MainWindow.OpenSnackBar("Category selected does not contain a tag category.", ReportType.Notification);
                return;
            }

            if (selectedCategory.FamilySymbolsInCategory.Any())
            {
                selectedCategory.FamilySymbolSelected = selectedCategory.FamilySymbolsInCategory.FirstOrDefault();
            }
            
            // indexOfCategoryChanged is 1-based: a value of 1 replaces element 0. A value of 0, or
            // one beyond Count, makes the indexer throw ArgumentOutOfRangeException.
            CategoriesSelected[indexOfCategoryChanged - 1] = selectedCategory;
        }
        
        protected override IGlyphTaskSettings GetCommandSettings()
        {
            var settings = new TagCreationSettings()
                {
                    TagCategorySettings = CreateTagCreationSettings(CategoriesSelected),
                    TagEndCondition = TagEndCondition.ToString(),
                    TagOrientation = TagOrientation.ToString()
                };
            return settings;
        }
        
        private List<TagCreationSetting> CreateTagCreationSettings(ObservableCollection<TagCategoryViewModel> categoriesSelected)
        {
            // A null collection yields an empty list, so the saved settings always hold a list.
            if (categoriesSelected == null) return new List<TagCreationSetting>();

            var settings = new List<TagCreationSetting>();
            foreach (var category in categoriesSelected)
            {
                if (category == null) continue;
                    // Null entries are skipped. A category with no selected symbol is saved with a
                    // null symbol UniqueId.
                    settings.Add(new TagCreationSetting(category.CategoryIdBeingTagged,
                    category.FamilySymbolSelected?.UniqueId, category.Leader,
                    category.UseAnnotationCollision,
                    category.Offset,
                    category.MaxOffsetFromElement));
            }

            return settings;
        }

        public TagOrientation GetTagOrientationSelected(string tagOrientation)
        {
            // The comparison is exact and case-sensitive. "vertical", null or any other text all
            // give Horizontal.
            if (tagOrientation == "Vertical")
            {
                return TagOrientation.Vertical;
            }

            return TagOrientation.Horizontal;
        }

        public TagLeaderCondition GetTagConditionSelected(string tagCondition)
        {
            // Like the orientation parser: only the exact text "AttachedEnd" gives AttachedEnd,
            // and everything else, including null, gives FreeEnd.
            if (tagCondition == "AttachedEnd")
            {
                return TagLeaderCondition.AttachedEnd;
            }

            return TagLeaderCondition.FreeEnd;
        }
        
        private ObservableCollection<TagCategoryViewModel> CreateTagCategoriesViewModelsFromSettings(List<TagCreationSetting> tagCreationSettings)
        {
            var tagCategories = new ObservableCollection<TagCategoryViewModel>();
            
            if (tagCreationSettings == null) return tagCategories;
            // ToList materialises the document view models once, so every stored setting is
            // matched against the same instances.
            var builtModels = RevitViewModelBuilder.BuildViewModelsFromCurrentDocument<TagCategoryViewModel>().ToList();    
            foreach (var tagCreationSetting in tagCreationSettings)
            {
                if( tagCreationSetting == null)
                    continue;

                // Stored settings whose category id no longer exists in the current document are
                // silently dropped.
                var category = builtModels.FirstOrDefault(t => t.CategoryIdBeingTagged.Equals(tagCreationSetting.CategoryId));
                
                if (category == null)
                    continue;
                
                // Restores the stored symbol by UniqueId. If that symbol is gone, it uses the
                // category's first symbol, or null when the category has none.
                category.FamilySymbolSelected = category.FamilySymbolsInCategory
                                                    .FirstOrDefault(x => x.UniqueId.Equals(tagCreationSetting.TagSymbolSelected)) 
                                                        ?? category.FamilySymbolsInCategory.FirstOrDefault();

                // A missing leader value reads as false.
                category.Leader = tagCreationSetting.TagLeaderSelected != null && tagCreationSetting.TagLeaderSelected.Value;
                
                // Stored offsets are converted to the project's display unit system. The default 1
                // is assigned as is, without conversion.
                category.Offset = tagCreationSetting.OffsetFromTag != null 
                                      ? UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, tagCreationSetting.OffsetFromTag.Value)
                                      : 1d;
                
                category.UseAnnotationCollision = tagCreationSetting.AutoCollisionSelected != null 
                                                  && tagCreationSetting.AutoCollisionSelected.Value;
                
                // Uses the same conversion and the same default of 1 as Offset above.
                category.MaxOffsetFromElement = tagCreationSetting.MaxOffsetFromElement != null ? 
                    UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(RevitState.DisplayUnitSystem, tagCreationSetting.MaxOffsetFromElement.Value) 
                        : 1d;
                
                tagCategories.Add(category);
            }
            
            return tagCategories;
        }

    }
}
