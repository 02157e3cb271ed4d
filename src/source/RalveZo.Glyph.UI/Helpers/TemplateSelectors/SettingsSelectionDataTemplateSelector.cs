/*
 * Chooses the settings panel template for the task settings view model being shown, matching on
 * its runtime type. Seven view model types are handled across eight templates, because sheet
 * creation settings choose between two. Unmatched items, including null, return null.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Annotation;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Dimension;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Sheets;
using RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections.Views;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class SettingsSelectionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ViewSettingsTemplate { get; set; }
        public DataTemplate SheetCreateSettingsTemplate { get; set; }
        public DataTemplate SheetGenericCreateSettingsTemplate { get; set; }
        public DataTemplate SheetPackSettingsTemplate { get; set; }
        public DataTemplate SheetImportSettingsTemplate { get; set; }
        public DataTemplate DimensionViewCategorySettingsTemplate { get; set; }
        public DataTemplate AnnotationElementSettingsTemplate { get; set; }
        public DataTemplate LegendsSettingsTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case TaskCreateViewSettingsViewModel _:
                    return ViewSettingsTemplate;
                // One view model type drives two templates. When IsGenericCreation is true the
                // generic sheet creation template is used, and when it is false the standard one
                // is used.
                case TaskSheetCreationSettingsViewModel createSettingsViewModel:
                    return createSettingsViewModel.IsGenericCreation
                        ? SheetGenericCreateSettingsTemplate
                        : SheetCreateSettingsTemplate;
                case TaskSheetPackSettingsViewModel _:
                    return SheetPackSettingsTemplate;
                case TaskSheetImportSettingsViewModel _:
                    return SheetImportSettingsTemplate;
                // Tag settings use the annotation element template.
                case TaskTagSettingsViewsModel _:
                    return AnnotationElementSettingsTemplate;
                case TaskDimViewCategorySettingsViewModel _:
                    return DimensionViewCategorySettingsTemplate;
                // Legend category settings use the legends template.
                case TaskCreateLegendCategorySettingsViewModel _:
                    return LegendsSettingsTemplate;
            }
            return null;
        }
    }
}
