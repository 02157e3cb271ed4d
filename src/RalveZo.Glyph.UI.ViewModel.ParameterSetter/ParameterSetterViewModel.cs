/*
 * Collects the parameter name and value pairs that a task writes for one category. The constructor
 * sets the category and then refreshes the parameters that can be picked. AddParameterSets checks
 * stored values against those parameters and drops a value whose parameter name is not among them.
 * Each ParameterSetViewModel links back to its parent, so its delete command can remove it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.ParameterSetter
{
    /// <summary>
    /// The parameter values a task writes on the elements it makes, for one category.
    /// </summary>
    public partial class ParameterSetterViewModel
    {
        public ParameterSetterViewModel(int categoryId)
        {
            Category = categoryId;
            RefreshSelectableParameters();
        }

        public int Category { get; set; }

        /// <summary>Loads the stored values whose parameter the category still has.</summary>
        public void AddParameterSets(GlyphFilterSet parameterSetter)
        {
            // A null setter, or one without filters, adds nothing. The name match uses
            // string.Equals, which is ordinal and case-sensitive, so a stored name that differs
            // only in case is skipped.
            foreach (var parameter in parameterSetter?.Filters ?? new List<GlyphFilter>())
                if (SelectableParametersForFiltering.Any(x => x.ParameterName.Equals(parameter.ParameterName)))
                    AddParameterSet(parameter.CategoryId, parameter.ParameterName, parameter.Input);
        }

        public ObservableCollection<ParameterViewModel> SelectableParametersForFiltering { get; set; } = new ObservableCollection<ParameterViewModel>();
        public ObservableCollection<ParameterSetViewModel> ParameterSets { get; } = new ObservableCollection<ParameterSetViewModel>();
    }

    public partial class ParameterSetViewModel
    {
        /// <summary>
        /// Kept apart from CurrentParameter, so the set can still refer to the parameter that was
        /// picked before the current one.
        /// </summary>
        private ParameterViewModel previousParameter;

        public int Category { get; set; }
        public ParameterSetterViewModel ParentSet { get; set; }
        public ParameterViewModel CurrentParameter { get; set; }
        public string CurrentUserInput { get; set; }
        /// <summary>Takes this set out of its parent's sets.</summary>
        public System.Windows.Input.ICommand DeleteParameterSetFactoryCommand => new RalveZo.Common.UI.Commands.RelayCommand(_ => ParentSet?.ParameterSets.Remove(this));
    }
}
