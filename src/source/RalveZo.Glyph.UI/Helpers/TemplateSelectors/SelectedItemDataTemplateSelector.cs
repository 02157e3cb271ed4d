/*
 * Shows the selected item with the task or bundle template, depending on whether it is a
 * GlyphTaskViewModel or a GlyphBundleViewModel. Any other item, including null, gets no template,
 * because type patterns never match null.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    internal class SelectedItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTaskDataTemplate { get; set; }
        public DataTemplate SelectedBundleDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case GlyphTaskViewModel _:
                    return SelectedTaskDataTemplate;
                case GlyphBundleViewModel _:
                    return SelectedBundleDataTemplate;
            }
            return null;
        }
    }
}
