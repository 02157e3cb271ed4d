using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.UI.ViewModel.Filters;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones
{
    /// <summary>
    /// One zone of a sheet pack layout in the editor: its panel and how views are arranged in it.
    /// </summary>
    public partial class ZoneViewModel
    {
        public ZoneViewModel(ZonePanel zonePanel)
        {
            ZonePanel = zonePanel;
            ZonePackItemVMCollection = new ZonePackItemViewModelCollection();
        }

        public ZonePanel ZonePanel { get; }
        public int IndexZonePanel => ZonePanel.Index;
        public ZonePackItemViewModelCollection ZonePackItemVMCollection { get; set; }
        public ViewSortingOption ViewSortingOptionsSelected { get; set; }
        public ZoneArrangeOrientation ArrangeOrientation { get; set; }
        public double HorizontalSpacing { get; set; }
        public double VerticalSpacing { get; set; }
        public ElementViewModel ViewportTypeSelected { get; set; }
    }

    public class ZonePackItemViewModelCollection
    {
        public ObservableCollection<ZonePackItemViewModelSet> ZonePackItemViewModels { get; set; } =
            new ObservableCollection<ZonePackItemViewModelSet>();
    }

    /// <summary>
    /// What one zone takes: views of a type, a legend or a schedule, with a filter on the views.
    /// </summary>
    public class ZonePackItemViewModelSet
    {
        public ZoneViewItemType ViewItemTypeSelected { get; set; }
        public ViewType ViewTypeSelected { get; set; }
        public ElementViewModel ScheduleOrLegendSelected { get; set; }
        public FilterSetViewModel FilterSet { get; set; }
    }
}
