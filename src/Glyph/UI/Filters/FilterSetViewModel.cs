/*
 * Holds one set of filters for a single category and combines them to select elements from the
 * current document. The constructor loads the category's parameters, sorted by name.
 * `AddFilterToSet` and `AddFilter` create `FilterViewModel` rows that point back to this set; each
 * row uses the first selectable parameter unless a name is given. `ReturnFilteredElements` builds
 * element view models for the category and passes them through each row in turn, either narrowing
 * the result (`TrueForAll`) or collecting a union. Errors raised while adding a row are logged and
 * shown in a snackbar.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.UI;
using RalveZo.Common.Enums.FilterSort;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Core;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Exceptions;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit.Convert.UI;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Revit.CommandQueue;

namespace RalveZo.Glyph.UI.Filters
{
    public class FilterSetViewModel : BaseViewModel
    {
        private int _category;
        private ObservableCollection<ParameterViewModel> _selectableParametersForFiltering;
        private ObservableCollection<FilterViewModel> _filterOrFilterSets;
        /// <summary>
        /// Chooses how `ReturnFilteredElements` combines rows: true keeps elements matching every
        /// filter, false keeps elements matching any filter; the constructor starts it as true.
        /// </summary>
        private bool _trueForAll;
        private bool _areElementsVisible;

        public ICommand AddNewFilterToSetCommand { get; }

        public int Category
        {
            get => _category;
            set
            {
                if (_category == value) return;
                _category = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<ParameterViewModel> SelectableParametersForFiltering
        {
            get => _selectableParametersForFiltering;
            set
            {
                if (Equals(SelectableParametersForFiltering, value)) return;
                _selectableParametersForFiltering = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FilterViewModel> FilterOrFilterSets
        {
            get => _filterOrFilterSets;
            set
            {
                if (Equals( FilterOrFilterSets, value)) return;
                _filterOrFilterSets = value;
                OnPropertyChanged();
            }
        }

        public bool TrueForAll
        {
            get => _trueForAll;
            set
            {
                if (_trueForAll == value) return;
                _trueForAll = value;
                OnPropertyChanged();
            }
        }

        public bool AreElementsVisible
        {
            get => _areElementsVisible;
            set
            {
                if (_areElementsVisible == value) return;
                _areElementsVisible = value;
                OnPropertyChanged();
            }
        }


        public FilterSetViewModel(int categoryId, bool areElementsVisible)
        {
            FilterOrFilterSets = new ObservableCollection<FilterViewModel>();
            TrueForAll = true;
            AreElementsVisible = areElementsVisible;
            Category = categoryId;
            AddNewFilterToSetCommand = new RelayCommand(x => AddFilterToSet());
            // Must run after `Category` is assigned, since the parameter query uses it;
            // `AddFilter` throws if this leaves the list empty.
            RefreshSelectableParameters();
        }

        public void RefreshSelectableParameters()
        {
            var selectableParams = ParameterViewModelBuilder.GetParameterViewModelsForCategory(Category, false);
            // Sorting by name makes the default parameter picked by `AddFilter` the alphabetically
            // first one.
            SelectableParametersForFiltering = new ObservableCollection<ParameterViewModel>(selectableParams.OrderBy(e => e.ParameterName));
        }

        internal void AddFilterToSet()
        {
            try
            {
                // An empty name makes `AddFilter` take the first selectable parameter, and
                // `Equals` is only a starting evaluator: `RefreshInputOptions` swaps it for the
                // first valid one if the parameter's storage type does not offer it.
                AddFilter(
                    Category,
                    "",
                    FilterEvaluator.Equals);
            }
            catch (GlyphException e)
            {
                // `GlyphException` messages are shown to the user as they are; any other exception
                // is logged in full and the user gets a generic message instead.
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = e.Message
                });
                MainWindow.OpenSnackBar(e.Message, ReportType.Fail);
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = e.ToString()
                });
                MainWindow.OpenSnackBar("Could not add Filter, see app logs for more details.", ReportType.Fail);
            }
        }

        /// <summary>
        /// `input` defaults to null, leaving the row's user input empty. Throws `GlyphException`
        /// when the category has no selectable parameters or when a named parameter is not among
        /// them.
        /// </summary>
        public void AddFilter(int category, string parameterName, FilterEvaluator filterEvaluator,
            string input = null)
        {
            ParameterViewModel parameter = null;

            if (!SelectableParametersForFiltering.Any())
                throw new GlyphException($"Could not find parameter for this category.");

            if (!string.IsNullOrEmpty(parameterName))
            {
                // Matches the name exactly with ordinal, case-sensitive string equality.
                parameter = SelectableParametersForFiltering.FirstOrDefault(p => p.ParameterName == parameterName);
                if (parameter == null) throw new GlyphException($"Could not find parameter '" + parameterName + "' in project.");
            }
            else
            {
                parameter = SelectableParametersForFiltering.FirstOrDefault();
            }

            var newFilter = new FilterViewModel(category, this)
            {
                CurrentParameter = parameter,
                CurrentFilterEval = filterEvaluator,
                CurrentUserInput = input,
            };

            // If loading options for the new row fails, every existing row in the set is cleared
            // before the exception propagates; the new row itself was never added.
            try
            {
                newFilter.RefreshInputOptions();
            }
            catch (Exception e)
            {
                FilterOrFilterSets.Clear();
                throw e;
            }

            // The row is added only after its evaluators and value lists have loaded.
            FilterOrFilterSets.Add(newFilter);
        }
        public System.Collections.Generic.IEnumerable<ElementViewModel> ReturnFilteredElements()
        {
            var unfilteredElements = RevitViewModelBuilder.BuildElementViewModelsFromCurrentDocument(Category).ToList();

            // With no rows, every element of the category is returned unfiltered.
            if (!FilterOrFilterSets.Any()) return unfilteredElements;

            // AND mode starts from all elements and shrinks; OR mode starts empty and grows.
            var elementsPassingFilters =
                TrueForAll ? new System.Collections.Generic.List<ElementViewModel>(unfilteredElements) : new System.Collections.Generic.List<ElementViewModel>();

            foreach (var filter in FilterOrFilterSets)
            {
                if (TrueForAll)
                {
                    // Each filter sees only what earlier filters kept: with elements {A,B,C}, a
                    // first filter keeping {A,B} and a second keeping {B,C} gives {A,B}, then {B}.
                    elementsPassingFilters = filter.FilterElements(elementsPassingFilters).ToList();
                }
                else
                {
                    // In OR mode every filter runs on the full list, and only elements not yet
                    // collected are appended, so each appears once, in the order its first
                    // matching filter found it; the same example gives {A,B}, then {A,B,C}.
                    var elementsForFilter = filter.FilterElements(unfilteredElements).Where(e => !elementsPassingFilters.Contains(e)).ToList();
                    elementsPassingFilters.AddRange(elementsForFilter.Except(elementsPassingFilters));
                }
            }
            return elementsPassingFilters;
        }
    }
}
