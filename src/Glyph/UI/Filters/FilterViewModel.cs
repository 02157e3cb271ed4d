/*
 * Represents one filter row: a parameter, an evaluator and a user-entered value applied to element
 * view models. `RefreshInputOptions` loads the evaluators valid for the parameter's storage type,
 * plus the instance and type parameters and value options that `Filter.GetAllParameterValues`
 * returns. `FilterElements` passes those parameter lists to `Filter.FilterElements`, so options
 * should be loaded before filtering. Filtering maps view models back to Revit elements by
 * `UniqueId` and rebuilds view models whose display name depends on the element kind. The delete
 * command removes the row from its parent set and reports the result to analytics.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Enums.FilterSort;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.Filters;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Revit.CommandQueue;
using Element = Autodesk.Revit.DB.Element;

namespace RalveZo.Glyph.UI.Filters
{
    public class FilterViewModel : BaseViewModel
    {
        /// <summary>
        /// The owning set; `DeleteFromSet` removes this row from the set's collection.
        /// </summary>
        public FilterSetViewModel ParentSet;
        

        /// <summary>
        /// Parameter for which options were last loaded; `RefreshInputOptions` returns early while
        /// `CurrentParameter` equals it.
        /// </summary>
        private ParameterViewModel previousParameter;
        private ParameterViewModel _currentParameter;
        private ObservableCollection<FilterEvaluator> _possibleEvaluators;
        private FilterEvaluator _currentFilterEval;
        private string _currentUserInput;
        private List<Parameter> _possibleParameters;
        private List<Parameter> _possibleTypeParameters;
        private ObservableCollection<string> _userInputValueOptions;

        public int Category { get; }

        public ParameterViewModel CurrentParameter
        {
            get => _currentParameter;
            set
            {
                if (Equals(_currentParameter, value)) return;
                _currentParameter = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<FilterEvaluator> PossibleEvaluators
        {
            get => _possibleEvaluators;
            set
            {
                if (Equals(PossibleEvaluators, value)) return;
                _possibleEvaluators = value;
                OnPropertyChanged();
            }
        }

        public FilterEvaluator CurrentFilterEval
        {
            get => _currentFilterEval;
            set
            {
                if (_currentFilterEval == value) return;
                _currentFilterEval = value;
                OnPropertyChanged();
            }
        }

        public string CurrentUserInput
        {
            get => _currentUserInput;
            set
            {
                if (string.Equals(_currentUserInput, value, StringComparison.Ordinal)) return;
                _currentUserInput = value;
                OnPropertyChanged();
            }
        }

        private List<Parameter> PossibleParameters
        {
            get => _possibleParameters;
            set
            {
                if (Equals(PossibleParameters, value)) return;
                _possibleParameters = value;
                OnPropertyChanged();
            }
        }

        private List<Parameter> PossibleTypeParameters
        {
            get => _possibleTypeParameters;
            set
            {
                if (Equals(PossibleTypeParameters, value)) return;
                _possibleTypeParameters = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> UserInputValueOptions
        {
            get => _userInputValueOptions;
            private set
            {
                if (Equals(UserInputValueOptions, value)) return;
                _userInputValueOptions = value;
                OnPropertyChanged();
            }
        }

        public ICommand RebuildFinalFilterCommand { get; }
        public ICommand DeleteFilterFactoryCommand { get; }


        public FilterViewModel(int categoryId, FilterSetViewModel parentSet)
        {
            Category = categoryId;
            ParentSet = parentSet;
            DeleteFilterFactoryCommand = new RelayCommand(x => DeleteFromSet());
            // `Rebuild` logs and swallows failures, whereas a direct call to `RefreshInputOptions`
            // (as from `AddFilter`) lets them propagate.
            RebuildFinalFilterCommand = new RelayCommand(x => Rebuild());
        }

        private void Rebuild()
        {
            try
            {
                RefreshInputOptions();
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.FilterEvaluator,
                    Notes = ex.ToString()
                });
            }
        }

        public void RefreshInputOptions()
        {
            // Changing only the evaluator or the input does not reload anything; only a new
            // non-null parameter does.
            if (CurrentParameter == null || CurrentParameter.Equals(previousParameter)) return;
            previousParameter = CurrentParameter;

            //// Populate available evaluators
            var possEvals = Filter.GetPossibleEvaluatorsForParameterType(CurrentParameter.StorageType).ToObservableCollection();
            // Keeps the current evaluator if the new storage type supports it, otherwise takes the
            // first; for example, `Equals` passed from `AddFilter` stays only if it is in the
            // list. `First()` throws when the list is empty.
            CurrentFilterEval = possEvals.Contains(CurrentFilterEval) ? CurrentFilterEval : possEvals.First();
            PossibleEvaluators = possEvals;

            // Returns a tuple of instance parameters, type parameters and value options, read from
            // the document for this row's category and parameter name.
            var items = Filter.GetAllParameterValues(RevitState.Document, Category, CurrentParameter.ParameterName);
            PossibleParameters = items.parameters;
            PossibleTypeParameters = items.typeParameters;
            var typeValueOptions = items.valueOptions;

            // Autocomplete options
            if (typeValueOptions != null) UserInputValueOptions = typeValueOptions.ToObservableCollection();
        }

        public List<ElementViewModel> FilterElements(List<ElementViewModel> elements)
        {
            // Elements whose `UniqueId` no longer resolves in the document are dropped before
            // filtering; a null `CurrentParameter` would throw here.
            var     filteredElementIds = Filter.FilterElements(elements.Select(e => RevitState.Document.GetElement(e.UniqueId)).Where(e => e != null).ToList(), CurrentParameter.ParameterName, CurrentUserInput, CurrentFilterEval, PossibleTypeParameters, PossibleParameters);
            var elementViewModels = new List<ElementViewModel>();

            foreach (var elementId in filteredElementIds)
            {
                // Rooms are labelled "Number - Name" from the room name parameter.
                if (elementId is Room room)
                {
                    elementViewModels.Add(new ElementViewModel(room.Id.IntegerValue, room.UniqueId, room.Number + " - " + room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()));
                }
                else if (elementId is ViewSheet sheet)
                {
                    // `ViewSheet` is tested before `View` because in the Revit API a sheet is also
                    // a `View`, and the sheet branch must win.
                    elementViewModels.Add(new ElementViewModel(sheet.Id.IntegerValue, sheet.UniqueId, sheet.Title));
                }
                else if (elementId is View view)
                {
                    elementViewModels.Add(new ElementViewModel(view.Id.IntegerValue, view.UniqueId, view.Title));
                }
                else
                {
                    // Any other element is labelled by its `Name`.
                    elementViewModels.Add(new ElementViewModel(elementId.Id.IntegerValue, elementId.UniqueId, elementId.Name));
                }
            }

            return elementViewModels;
        }

        private void DeleteFromSet()
        {
            try
            {
                // Removing the row from the parent's observable collection updates bound UI, and
                // the row no longer takes part in `ReturnFilteredElements`.
                ParentSet.FilterOrFilterSets.Remove(this);
                Analytics.TriggerEvent(
                    GlyphExtApp.Instance,
                    "Element Filter",
                    AppAction.ListFilterDeleted.GetDescription() + " - Completed");
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog()
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterDeleted,
                    Notes = ex.ToString()
                });
                // On failure the exception is both logged and sent to analytics with its message
                // appended.
                Analytics.TriggerEvent(
                    GlyphExtApp.Instance,
                    "Element Filter",
                    AppAction.ListFilterDeleted.GetDescription() + " - Failed Miserably :: " + ex.Message);
            }
        }
    }
}
