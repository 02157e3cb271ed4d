/*
 * Wraps a sheet pack layout with its zone view models and the zone the user has selected.
 */
using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Settings.SheetSchema;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema
{
    public partial class SheetPackLayoutViewModel
    {
        private ObservableCollection<ZoneViewModel> _zoneViewModels;

        public SheetPackLayout Layout { get; set; }
        public ZoneViewModel SelectedZoneViewModel { get; set; }
    }
}
