/*
 * Chooses a dimension category template from the item's category id. Doors and windows share one
 * template and casework has its own. Ducts, grids and walls get the none template, and any other
 * category gets the offset template. Items that are not a DimensionCategoryViewModel also get the
 * none template.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class DimensionViewModelCategoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DoorOrWindowDataTemplate { get; set; }
        public DataTemplate CaseworkReferenceTemplate { get; set; }
        public DataTemplate OffsetDataTemplate { get; set; }
        public DataTemplate NoneDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var category = item as DimensionCategoryViewModel;

            if (category == null) return NoneDataTemplate;

            var catId = category.CategoryElementId;

            // The checks run top to bottom and the first match wins, so any id not listed in them
            // reaches the offset template.
            if (catId.Equals(EnumToIntConverter.DoorsCategoryEnum)
                || catId.Equals(EnumToIntConverter.WindowCategoryEnum))
                return DoorOrWindowDataTemplate;
            if (catId.Equals(EnumToIntConverter.CaseworkCategoryEnum)) return CaseworkReferenceTemplate;
            if (catId.Equals(EnumToIntConverter.DuctsCategoryEnum) || catId.Equals(EnumToIntConverter.GridsCategoryEnum))
                return NoneDataTemplate;
            if (catId.Equals(EnumToIntConverter.WallsCategoryEnum)) return NoneDataTemplate;
            return OffsetDataTemplate;
        }
    }
}
