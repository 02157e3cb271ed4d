using System.Collections.Generic;
using System.Linq;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.UI.ViewModel.NamingSettings.Helper
{
    /// <summary>
    /// Reads the shared RevitStateViewModel instance; a matching category whose Parameters is null
    /// yields a new empty list.
    /// </summary>
    public static class ParameterHelper
    {
        /// <summary>The parameters of the category's elements, as the document's state lists them (none when it lists no such category).</summary>
        public static List<ParameterViewModel> GetParametersFromCategory(int categoryId) =>
            RevitStateViewModel.Instance.CategoryAndParameters.FirstOrDefault(c => c.CategoryId == categoryId).Parameters ?? new List<ParameterViewModel>();
    }
}
