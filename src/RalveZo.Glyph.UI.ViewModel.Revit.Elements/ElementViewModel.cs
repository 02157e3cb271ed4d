using System.Collections.Generic;

namespace RalveZo.Glyph.UI.ViewModel.Revit.Elements
{
    public partial class ElementViewModel
    {
        /// <summary>The element's id (for a category, the category's id), in the document named <see cref="DocumentName"/>.</summary>
        public int ElementId { get; set; }
        public string ElementName { get; set; }
        public string UniqueId { get; set; }
        public string DocumentName { get; set; }
        public bool IsScheduleViewTemplate { get; set; }
        /// <summary>For an assembly, the categories of its members.</summary>
        public List<int> AssemblyCategories { get; set; }
        /// <summary>The name the lists show, where it differs from the element's own (categories).</summary>
        public string Name { get; set; }
    }
}
