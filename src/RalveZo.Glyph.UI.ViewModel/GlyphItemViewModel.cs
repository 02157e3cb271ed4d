using RalveZo.Glyph.Model.Enums;

namespace RalveZo.Glyph.UI.ViewModel
{
    /// <summary>
    /// What task and bundle view models share, as the item inventory lists them.
    /// </summary>
    public class GlyphItemViewModel : BaseViewModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ItemAction Action { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>The tab the item is listed under.</summary>
        public string TabHost { get; set; }
    }
}
