/*
 * Chooses between the task log and app log templates, using a StatusReportPage value passed in as
 * the item.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.UI.State;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class TabLogsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TaskLogsItemTemplate { get; set; }
        public DataTemplate AppLogsItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is StatusReportPage glyphItem)
            {
                switch (glyphItem)
                {
                    case StatusReportPage.TaskLogs:
                        return TaskLogsItemTemplate;
                    case StatusReportPage.AppLogs:
                        return AppLogsItemTemplate;
                }
            }
            // Anything that is not a StatusReportPage, or a page value without a case, shows the
            // task logs template by default.
            return TaskLogsItemTemplate;
        }
    }
}
