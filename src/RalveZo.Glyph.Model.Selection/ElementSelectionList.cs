using System.Collections.Generic;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;

namespace RalveZo.Glyph.Model.Selection
{
    /// <summary>
    /// A task's saved choice of input elements: a category, a filter on it, the models to look in and the elements picked.
    /// </summary>
    public class ElementSelectionList
    {
        public bool AllowCategoryChange { get; set; }
        public int CategoryId { get; set; } = -1;
        public string CategoryName { get; set; }
        public GlyphFilterSet FilterSet { get; set; }
        public List<string> SelectedFilteredElements { get; set; } = new List<string>();
        public List<int> IndexOrderList { get; set; } = new List<int>();
        public ElementSelectionOption ElementSelectionOptionSelected { get; set; }
        public UniqueElementSelection UniqueElementSelectionSelected { get; set; }
        public IEnumerable<string> RevitModelsSelected { get; set; } = new List<string>();
        public List<string> ElementsSelectedManually { get; set; } = new List<string>();
    }

    /// <summary>
    /// Selection lists whose elements a command takes together (a dimension group).
    /// </summary>
    public class GroupedElementSelectionLists
    {
        public string GroupName { get; set; }
        public List<ElementSelectionList> ElementSelectionListInsideGroup { get; set; } = new List<ElementSelectionList>();
    }
}
