/*
 * Picks the task or bundle template by the item's runtime type. Any other item gets null, so this
 * selector supplies no template for it.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class GlyphItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GlyphTaskDataTemplate { get; set; }
        public DataTemplate GlyphBundleDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                // Type patterns are tried in order, so an item matching both types would get the
                // task template.
                case GlyphTaskViewModel _:
                    return GlyphTaskDataTemplate;
                case GlyphBundleViewModel _:
                    return GlyphBundleDataTemplate;
            }
            return null;
        }
    }
}
