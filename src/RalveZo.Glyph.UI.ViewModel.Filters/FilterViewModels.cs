using System.Collections.ObjectModel;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.Filters
{
    /// <summary>
    /// The filters a selection list applies to its category's elements: all of them, or any one (<see cref="TrueForAll"/>).
    /// </summary>
    public partial class FilterSetViewModel
    {
        public FilterSetViewModel(int categoryId, bool areElementsVisible)
        {
            Category = categoryId;
            AreElementsVisible = areElementsVisible;
            RefreshSelectableParameters();
        }

        public int Category { get; set; }
        public bool TrueForAll { get; set; } = true;
        public bool AreElementsVisible { get; set; }
        public ObservableCollection<FilterViewModel> FilterOrFilterSets { get; set; } = new ObservableCollection<FilterViewModel>();
        public ObservableCollection<ParameterViewModel> SelectableParametersForFiltering { get; set; } = new ObservableCollection<ParameterViewModel>();
    }

    /// <summary>
    /// One filter: a parameter of the category, how it compares and the value it compares with.
    /// </summary>
    public partial class FilterViewModel
    {
        private ParameterViewModel _currentParameter;
        private ParameterViewModel previousParameter;

        public int Category { get; set; }
        public FilterSetViewModel ParentSet { get; set; }
        public FilterEvaluator CurrentFilterEval { get; set; }
        public ObservableCollection<FilterEvaluator> PossibleEvaluators { get; set; } = new ObservableCollection<FilterEvaluator>();
        public string CurrentUserInput { get; set; }
    }
}
