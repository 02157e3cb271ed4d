/*
 * Selects the tab content template from the page a task item is showing: information, task
 * settings or selection.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class TabItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate InfoItemTemplate { get; set; }
        public DataTemplate TaskSettingsItemTemplate { get; set; }
        public DataTemplate SelectionItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Non-task items, and any page value without a case, fall through to the selection
            // template, so every path returns one of the three template properties.
            if (item is GlyphTaskViewModel glyphItem)
            {
                switch (glyphItem.DisplayedTaskPage)
                {
                    case TaskPage.Information:
                        return InfoItemTemplate;
                    case TaskPage.TaskSettings:
                        return TaskSettingsItemTemplate;
                    case TaskPage.Selection:
                        return SelectionItemTemplate;
                }
            }
            return SelectionItemTemplate;
        }
    }
}
