/*
 * Edits the tag-creation settings of a task as a list of TagCategoryViewModel entries in
 * CategoriesSelected. The constructor fills that list from saved TagCreationSettings, or with a
 * wall category when none are saved. Each entry starts from a Clone of the matching item in
 * RevitStateViewModel.Instance.TagCategories. The add, delete and update methods change the list
 * in response to the UI, and GetCommandSettings turns it back into TagCreationSettings. Lengths
 * read from saved settings are converted to display units using the project's unit setting.
 */
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Tags;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Converters;

using RalveZo.Glyph.Model.Utilities;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Annotation
{
    public partial class TaskTagSettingsViewsModel : BaseCommandSettingViewModel
    {
        public TaskTagSettingsViewsModel(TagCreationSettings settings)
        {
            // Only a null TagCategorySettings falls back to the wall default; an empty saved list
            // produces an empty selection.
            CategoriesSelected = settings.TagCategorySettings != null ? CreateTagCategoriesViewModelsFromSettings(settings.TagCategorySettings) : CreateDefaultCategory();
        }

        private ObservableCollection<TagCategoryViewModel> CreateDefaultCategory()
        {
            var tagCategoriesViewModels = new ObservableCollection<TagCategoryViewModel>();
            // Looks for the tag category whose tagged category id equals the built-in Walls
            // category.
            var category = RevitStateViewModel.Instance.TagCategories.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals((int) Autodesk.Revit.DB.BuiltInCategory.OST_Walls));

            // If walls are not among the loaded tag categories, the selection starts empty.
            if (category == null) return tagCategoriesViewModels;
            var categoryClone = category.Clone();
            // Preselects the first tag family symbol, and leaves the choice unset when the
            // category has none.
            if (categoryClone.FamilySymbolsInCategory.Any()) categoryClone.FamilySymbolSelected = categoryClone.FamilySymbolsInCategory.FirstOrDefault();
            tagCategoriesViewModels.Add(categoryClone);

            return tagCategoriesViewModels;
        }

        public void AddCategoryToLoadedTagsList(CategoryViewModel category)
        {
            // Matches the chosen category's ElementId against CategoryIdBeingTagged. The lookup
            // result is cloned before it is added, so the added entry is the Clone rather than the
            // shared item.
            var tagCategoryViewModel = RevitStateViewModel.Instance.TagCategories.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(category.ElementId));
            if (tagCategoryViewModel == null)
            {
                DebugLogger.Log("tagCategoryViewModel == null");
                return;
            }

            if (CategoriesSelected.Contains(tagCategoryViewModel))
            {
                DebugLogger.Log("category already stored");
                return;
            }

            var categoryClone = tagCategoryViewModel.Clone();
            if (categoryClone.FamilySymbolsInCategory.Any()) categoryClone.FamilySymbolSelected = categoryClone.FamilySymbolsInCategory.FirstOrDefault();

            CategoriesSelected.Add(categoryClone);
        }

        public void DeleteTagCategory(int categoryInt)
        {
            // Only the first entry with the given tagged category id is removed; an unknown id
            // leaves the list unchanged.
            var category = CategoriesSelected.FirstOrDefault(x => x.CategoryIdBeingTagged.Equals(categoryInt));
            if (category == null) return;
            CategoriesSelected.Remove(category);
            
        }

        public void UpdateCategoryInLoadedTagsList(TagCategoryViewModel tagCategoryViewModel, int indexOfCategoryChanged)
        {
            DebugLogger.Log($"UpdateCategoryInLoadedTagsList {indexOfCategoryChanged}");
            DebugLogger.Log($"UpdateCategoryInLoadedTagsList {tagCategoryViewModel}");
            DebugLogger.Log($"UpdateCategoryInLoadedTagsList {tagCategoryViewModel?.CategoryName}");
            DebugLogger.Log($"UpdateCategoryInLoadedTagsList {tagCategoryViewModel?.CategoryIdBeingTagged}");
            // The logging above handles null through null-conditional access, and the method stops
            // here on null.
            if (tagCategoryViewModel == null)
                return;


            // Replacing a category resets its symbol choice to the first symbol of the new
            // category.
            if (tagCategoryViewModel.FamilySymbolsInCategory.Any())
                tagCategoryViewModel.FamilySymbolSelected = tagCategoryViewModel.FamilySymbolsInCategory.FirstOrDefault();

            // indexOfCategoryChanged is one-based: a value of 1 replaces the first entry, and
            // values outside 1 to Count throw from the collection indexer.
            CategoriesSelected[indexOfCategoryChanged - 1] = tagCategoryViewModel;
        }

        protected override IGlyphTaskSettings GetCommandSettings() => new TagCreationSettings()
        {
            TagCategorySettings = CreateTagCreationSettings(CategoriesSelected)
        };

        /// <summary>
        /// Null entries are skipped, and a null collection yields an empty list. A category with no
        /// selected symbol stores a null symbol UniqueId. Values are passed on as the view model
        /// holds them.
        /// </summary>
        private List<TagCreationSetting> CreateTagCreationSettings(ObservableCollection<TagCategoryViewModel> categoriesSelected)
        {
            if (categoriesSelected == null) return new List<TagCreationSetting>();
            var tagCreationSettings = new List<TagCreationSetting>();
            foreach (var category in categoriesSelected)
            {
                if (category == null) continue;
                tagCreationSettings.Add(new TagCreationSetting(
                    category.CategoryIdBeingTagged,
                    category.FamilySymbolSelected?.UniqueId, 
                    category.Leader, 
                    category.UseAnnotationCollision, 
                    category.Offset, 
                    category.MaxOffsetFromElement,
                    category.TagEndCondition,
                    category.TagOrientation,
                    category.UseCustomElbowCondition,
                    category.ElbowOrientation, 
                    category.ElbowOffset,
                    category.TagGroupingStrategy,
                    category.GroupProximity
                    ));
            }

            return tagCreationSettings;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so any other text, including null, maps to
        /// Horizontal.
        /// </summary>
        public TagOrientation GetTagOrientationSelected(string tagOrientation) => tagOrientation == "Vertical" ? TagOrientation.Vertical : TagOrientation.Horizontal;

        /// <summary>
        /// Any text other than exactly AttachedEnd, including null, maps to FreeEnd.
        /// </summary>
        public TagLeaderCondition GetTagConditionSelected(string tagCondition) => tagCondition == "AttachedEnd" ? TagLeaderCondition.AttachedEnd : TagLeaderCondition.FreeEnd;

        private ObservableCollection<TagCategoryViewModel> CreateTagCategoriesViewModelsFromSettings(List<TagCreationSetting> tagCreationSettings)
        {
            var tagCategoriesViewModels = new ObservableCollection<TagCategoryViewModel>();
            if (tagCreationSettings == null) return tagCategoriesViewModels;
            var categories = RevitStateViewModel.Instance.TagCategories.ToList();
            foreach (var tagCreationSetting in tagCreationSettings)
            {
                if (tagCreationSetting == null) continue;
                // Settings whose category id is not among the loaded tag categories are dropped
                // without notice.
                var category = categories.FirstOrDefault(t => t.CategoryIdBeingTagged.Equals(tagCreationSetting.CategoryId));
                if (category == null) continue;
                TagCategoryViewModel tagCategoryViewModel = category.Clone();

                // When a category with the same name was already added from an earlier setting,
                // the clone is replaced. The replacement is a new TagCategoryViewModel carrying
                // only ElementId, name, tagged id and new ElementViewModel wrappers of its
                // symbols, each built with an empty first argument. The remaining properties are
                // set below from the setting.
                if (tagCategoriesViewModels.Any(x => x.CategoryName.Equals(tagCategoryViewModel.CategoryName)))
                {
                    var elements = new ObservableCollection<ElementViewModel>();
                    foreach (var element in tagCategoryViewModel.FamilySymbolsInCategory)
                        elements.Add(new ElementViewModel("", element.ElementId, element.UniqueId, element.ElementName));
                    tagCategoryViewModel = new TagCategoryViewModel(tagCategoryViewModel.ElementId, tagCategoryViewModel.CategoryName, tagCategoryViewModel.CategoryIdBeingTagged, elements);
                }

                //Add SelectedTagSymbol
                var selectedTagSymbol = tagCategoryViewModel.FamilySymbolsInCategory.FirstOrDefault(x => x.UniqueId.Equals(tagCreationSetting.TagSymbolSelected));
                // Falls back to the first symbol when the saved UniqueId no longer matches, or to
                // null when the category has no symbols.
                tagCategoryViewModel.FamilySymbolSelected = selectedTagSymbol ?? tagCategoryViewModel.FamilySymbolsInCategory.FirstOrDefault();
                
                //Add Leader
                tagCategoryViewModel.Leader = tagCreationSetting.TagLeaderSelected;

                //Add Offset
                var offSet = tagCreationSetting.OffsetFromTag;
                // Stored lengths are converted to display units through
                // GlyphState.Instance.RevitGlyphUnit. The same conversion applies to max offset,
                // elbow offset and group proximity below, and a stored elbow offset of 0 is shown
                // as the converted value of 1.0.
                tagCategoryViewModel.Offset = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, offSet);

                //Add Auto Annotation Collision
                tagCategoryViewModel.UseAnnotationCollision = tagCreationSetting.AutoCollisionSelected;

                //Add Max Offset From Element
                tagCategoryViewModel.MaxOffsetFromElement = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, tagCreationSetting.MaxOffsetFromElement);

                //Add Tag End Condition
                tagCategoryViewModel.TagEndCondition = tagCreationSetting.TagEndCondition;

                //Add Orientation
                tagCategoryViewModel.TagOrientation = tagCreationSetting.TagOrientation;

                //Add Use Custom Elbow Condition
                tagCategoryViewModel.UseCustomElbowCondition = tagCreationSetting.UseCustomElbowCondition;

                //Add Custom Elbow Orientation
                tagCategoryViewModel.ElbowOrientation = tagCreationSetting.ElbowOrientation;

                //Add Elbow Offset
                tagCategoryViewModel.ElbowOffset = tagCreationSetting.ElbowOffset == 0 ? UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, 1.0) : UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, tagCreationSetting.ElbowOffset);

                //Add Grouping Strategy
                tagCategoryViewModel.TagGroupingStrategy = tagCreationSetting.GroupingStrategy;

                //Add Group Proximity
                tagCategoryViewModel.GroupProximity = UnitUtil.ConvertBackToDisplayUnitsBasedOnProjectUnits(GlyphState.Instance.RevitGlyphUnit, tagCreationSetting.GroupingProximity);
                
                // Each accepted setting adds one entry, so two settings for the same category give
                // two entries.
                tagCategoriesViewModels.Add(tagCategoryViewModel);
            }

            return tagCategoriesViewModels;
        }
    }
}
