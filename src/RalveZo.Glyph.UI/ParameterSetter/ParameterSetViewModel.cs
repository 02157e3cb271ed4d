/*
 * Holds one row of a category parameter filter: the chosen parameter, the user's typed value, and
 * the values that parameter can take in the active Revit document. Choosing a parameter does not
 * fetch values by itself. RefreshInputOptions, run directly or through the rebuild command, asks
 * Filter for the category's parameter values and publishes them as string options. The delete
 * command removes the row from its owning ParameterSetterViewModel's ParameterSets. Both commands
 * log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RalveZo.Common.Extensions;
using RalveZo.Common.UI.Commands;
using RalveZo.Common.Utils;
using RalveZo.Glyph.Core.Filters;
using RalveZo.Glyph.Core.Logger;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.ViewModels.Base;
using RalveZo.Glyph.UI.ViewModels.Revit;

namespace RalveZo.Glyph.UI.ParameterSetter
{
    public class ParameterSetViewModel : BaseViewModel
    {
        /// <summary>
        /// Back-reference to the owning view model. DeleteFromSet removes this row from that
        /// object's ParameterSets, so the reference must be set before the delete command runs.
        /// </summary>
        public ParameterSetterViewModel ParentSet;
        private ParameterViewModel _currentParameter;
        private string _currentUserInput;


        /// <summary>
        /// Parameter whose values were last fetched. RefreshInputOptions compares against it to
        /// skip a repeat lookup when the selection has not changed.
        /// </summary>
        private ParameterViewModel _previousParameter;
        private List<Parameter> _possibleParameters;
        private List<Parameter> _possibleTypeParameters;
        private ObservableCollection<string> _userInputValueOptions;

        public ParameterSetViewModel(int categoryId, ParameterSetterViewModel parentSet)
        {
            Category = categoryId;
            ParentSet = parentSet;
            // Both commands ignore their argument and wrap methods that catch and log their own
            // exceptions.
            DeleteParameterSetFactoryCommand = new RelayCommand(x => { DeleteFromSet(); });
            RebuildFinalParameterSetCommand = new RelayCommand(x => { Rebuild(); });
        }

        public int Category { get; }

        public ParameterViewModel CurrentParameter
        {
            get { return _currentParameter; }
            set
            {
                if (Equals(_currentParameter, value))
                {
                    return;
                }

                _currentParameter = value;
                OnPropertyChanged(nameof(CurrentParameter));
            }
        }

        public string CurrentUserInput
        {
            get { return _currentUserInput; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone, such as "abc" to
                // "Abc", still counts as a change and raises the notification.
                if (string.Equals(_currentUserInput, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentUserInput = value;
                OnPropertyChanged(nameof(CurrentUserInput));
            }
        }

        private List<Parameter> PossibleParameters
        {
            get { return _possibleParameters; }
            set
            {
                if (Equals(PossibleParameters, value))
                {
                    return;
                }

                _possibleParameters = value;
                OnPropertyChanged(nameof(PossibleParameters));
            }
        }

        private List<Parameter> PossibleTypeParameters
        {
            get { return _possibleTypeParameters; }
            set
            {
                if (Equals(PossibleTypeParameters, value))
                {
                    return;
                }

                _possibleTypeParameters = value;
                OnPropertyChanged(nameof(PossibleTypeParameters));
            }
        }

        /// <summary>
        /// String choices offered for the value input. It is replaced only when a lookup returns a
        /// non-null list, so a null result leaves the previous options in place.
        /// </summary>
        public ObservableCollection<string> UserInputValueOptions
        {
            get { return _userInputValueOptions; }
            private set
            {
                if (Equals(UserInputValueOptions, value))
                {
                    return;
                }

                _userInputValueOptions = value;
                OnPropertyChanged(nameof(UserInputValueOptions));
            }
        }

        public ICommand RebuildFinalParameterSetCommand { get; }
        public ICommand DeleteParameterSetFactoryCommand { get; }



        /// <summary>
        /// Backs RebuildFinalParameterSetCommand. Any exception from the lookup is logged as a
        /// failed FilterEvaluator action rather than reaching the binding.
        /// </summary>
        private void Rebuild()
        {
            try
            {
                RefreshInputOptions();
            }
            catch (Exception exception)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.FilterEvaluator,
                    Notes = exception.ToString()
                });
            }
        }

        public void RefreshInputOptions()
        {
            // With no parameter selected, or the same one as at the last refresh, there is nothing
            // new to fetch.
            if (CurrentParameter == null || CurrentParameter.Equals(_previousParameter))
            {
                return;
            }

            _previousParameter = CurrentParameter;

            // The lookup runs against the document held in RevitState for this row's Category.
            // Item1 and Item2 fill the two Parameter lists and Item3 supplies the value strings.
            var inputValuesTuple = Filter.GetAllParameterValues(RevitState.Document, Category,
                CurrentParameter.ParameterName);
            PossibleParameters = inputValuesTuple.Item1;
            PossibleTypeParameters = inputValuesTuple.Item2;
            var userInputValueOptions = inputValuesTuple.Item3;
            if (userInputValueOptions is null)
            {
                return;
            }

            UserInputValueOptions = userInputValueOptions.ToObservableCollection();
        }

        /// <summary>
        /// Backs the delete command. It removes this row from the parent's collection and reports
        /// the outcome as an analytics event. On any exception, including a missing parent, it logs
        /// the failure and sends a failed event instead.
        /// </summary>
        private void DeleteFromSet()
        {
            try
            {
                ParentSet.ParameterSets.Remove(this);
                Analytics.TriggerEvent(GlyphExtApp.Instance, "Element Filter",
                    EnumUtil.GetDescription(AppAction.ListFilterDeleted) + " - Completed", true);
            }
            catch (Exception ex)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterDeleted,
                    Notes = ex.ToString()
                });
                Analytics.TriggerEvent(GlyphExtApp.Instance, "Element Filter",
                    EnumUtil.GetDescription(AppAction.ListFilterDeleted) + " - Failed Miserably :: " + ex.Message,
                    true);
            }
        }
    }
}
