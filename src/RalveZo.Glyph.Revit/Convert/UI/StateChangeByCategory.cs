/*
 * Holds, for one category id, the element view models that were added and those that were
 * modified, in two lists that start empty rather than null.
 */
using System.Collections.Generic;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    public class StateChangeByCategory
    {
        /// <summary>
        /// Set only by the constructor; the lists can still be replaced afterwards.
        /// </summary>
        public int CategoryId { get; }
        public List<ElementViewModel> AddedElements { get; set; } = new List<ElementViewModel>();
        public List<ElementViewModel> ModifiedElements { get; set; } = new List<ElementViewModel>();

        public StateChangeByCategory(int categoryId)
        {
            CategoryId = categoryId;
        }
    }
}
