/*
 * Chooses a dimension settings template for each category item. Walls get their own template, and
 * other categories get the multiple or single reference template according to their flag. Anything
 * that is not a DimensionCategoryViewModel falls back to single reference.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class DimensionSettingsSelectors : DataTemplateSelector
    {
        public DataTemplate WallDataTemplate { get; set; }
        public DataTemplate SingleReferenceDataTemplate { get; set; }
        public DataTemplate MultipleReferenceDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var category = item as DimensionCategoryViewModel;

            if (category == null) return SingleReferenceDataTemplate;
            // The wall check comes before the flag, so walls use the wall template even when
            // multiple references are allowed.
            if (category.CategoryElementId == (int) BuiltInCategory.OST_Walls) return WallDataTemplate;
            return category.MultipleReferenceSelectionAllow
                ? MultipleReferenceDataTemplate
                : SingleReferenceDataTemplate;
        }
    }
}
