using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Packs;
using RalveZo.Glyph.UI.ViewModel.SheetSchema.Tags;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.Zones
{
    public class ZoneViewModel
        : BaseViewModel
    {
        private void CreateZonePackItemViewModelSets()
        {
        }
    }
}
