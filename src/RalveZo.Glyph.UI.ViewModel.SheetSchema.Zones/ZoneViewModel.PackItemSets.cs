/*
 * Adds to ZoneViewModel a private method, CreateZonePackItemViewModelSets, whose body is empty.
 */
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones
{
    public partial class ZoneViewModel
        : BaseViewModel
    {
        private void CreateZonePackItemViewModelSets()
        {
        }
    }
}
