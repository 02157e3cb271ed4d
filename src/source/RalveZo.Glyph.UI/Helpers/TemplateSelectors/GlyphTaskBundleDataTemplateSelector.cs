/*
 * Gives every GlyphTaskViewModel item the single task-bundle template. Any other item, including
 * null, gets null, so no template is chosen for it.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class GlyphTaskBundleDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GlyphTaskBundleDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case GlyphTaskViewModel _:
                    return GlyphTaskBundleDataTemplate;
            }
            return null;
        }
    }
}
