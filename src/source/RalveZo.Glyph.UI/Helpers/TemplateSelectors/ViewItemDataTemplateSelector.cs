/*
 * Picks a zone pack item template from the item's selected view item type: views, legend, schedule
 * or none.
 */
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones;

namespace RalveZo.Glyph.UI.Helpers.TemplateSelectors
{
    public class ViewItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ViewDataTemplate { get; set; }
        public DataTemplate LegendDataTemplate { get; set; }
        public DataTemplate ScheduleDataTemplate { get; set; }
        public DataTemplate NoneDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a ZonePackItemViewModelSet get null. On a matching item,
            // ZoneViewItemType.None and any value outside the four cases both show
            // NoneDataTemplate.
            if (!(item is ZonePackItemViewModelSet itemSet)) return null;
            switch (itemSet.ViewItemTypeSelected)
            {
                case ZoneViewItemType.Views:
                    return ViewDataTemplate;
                case ZoneViewItemType.Legend:
                    return LegendDataTemplate;
                case ZoneViewItemType.Schedule:
                    return ScheduleDataTemplate;
                case ZoneViewItemType.None:
                    return NoneDataTemplate;
            }

            return NoneDataTemplate;
        }
    }
}
