/*
 * Code-behind whose only work is loading its XAML, dropping any exception, so a failed load leaves
 * the control without its markup content.
 */
using System.Windows.Controls;

namespace RalveZo.Glyph.UI.Controls.ScheduleFilters
{
    public partial class ScheduleFilterItemsControl : ItemsControl
    {
        public ScheduleFilterItemsControl()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
                // ignored
            }
        }
    }
}
