using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.UI.ViewModel.SheetSchema.SheetGrouping
{
    public partial class ViewGroupViewModel
    {
        /// <summary>The view the group places on its sheet.</summary>
        public ElementViewModel ViewSelected { get; set; }
    }
}
