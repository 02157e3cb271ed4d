/*
 * Builds the list of parameters a user can pick for the current category and appends new
 * parameter-set rows to ParameterSets. AddParameterSet fills SelectableParametersForFiltering
 * through RefreshSelectableParameters when it is empty. It then picks a parameter by exact name or
 * takes the first entry, and adds the row only after its input options build, raising
 * GlyphException on failure. AddParameterToSet wraps that call for a blank row and turns any
 * exception into a failed log entry plus an analytics event instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Converters;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.UI.ViewModel.NamingSettings.Helper;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using RalveZo.Glyph.UI.ViewModel.State;
using Application = Autodesk.Revit.ApplicationServices.Application;
using StorageType = RalveZo.Glyph.Model.Enums.StorageType;
using RalveZo.Glyph.Revit.Convert.UI;

namespace RalveZo.Glyph.UI.ViewModel.ParameterSetter
{
    public partial class ParameterSetterViewModel : BaseViewModel
    {

        /// <summary>
        /// Replaces SelectableParametersForFiltering wholesale with a name-sorted list, so after a
        /// refresh AddParameterSet's first-entry fallback picks the alphabetically first parameter.
        /// </summary>
        public void RefreshSelectableParameters()
        {
            var parameters = ParameterHelper.GetParametersFromCategory(Category).ToList();

            var filteredParams = new List<ParameterViewModel>();
            // For sheets, parameters stored as element ids are dropped, but the second check adds
            // the parameter with id -1007421 independently of the first, so it is kept even when
            // stored as an element id.
            if (Category == EnumToIntConverter.SheetCategoryEnum)
            {
                foreach (var param in parameters)
                {
                    if (param.StorageType != StorageType.ElementId) filteredParams.Add(param);
                    if (param.ParameterId == -1007421)
                        filteredParams.Add(param);
                }
            }
            else
            {
                // Other categories keep every parameter the helper returns, unfiltered.
                filteredParams = parameters;
            }

            SelectableParametersForFiltering = new ObservableCollection<ParameterViewModel>(filteredParams
                .OrderBy(e => e.ParameterName));
        }

        internal void AddParameterToSet()
        {
            try
            {
                // An empty name makes AddParameterSet take the first selectable parameter, and the
                // null input leaves the new row without user input.
                AddParameterSet(Category, "", null);
            }
            catch (GlyphException ex)
            {
                // GlyphException messages come from AddParameterSet's own checks, so only the
                // message is logged, while the analytics detail still carries message and stack
                // trace.
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = ex.Message
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorGlyph.ToString(), AnalyticsEventStatus.Failed,
                    new List<AnalyticsEventParam>
                    {
                        new AnalyticsEventParam(EventProperty.details.ToString(),
                            AnalyticsHelper.TrimErrorAndGetLine("5e87:" + ex.Message + ex.StackTrace))
                    }, true, false);
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are logged in full via ToString and reported under a
                // separate error event name.
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = ex.ToString()
                });
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed,
                    new List<AnalyticsEventParam>
                    {
                        new AnalyticsEventParam(EventProperty.details.ToString(),
                            AnalyticsHelper.TrimErrorAndGetLine("5e87:" + ex.Message + ex.StackTrace))
                    }, true, false);
            }
        }

        public void AddParameterSet(int category, string parameterName, string input = null)
        {
            ParameterViewModel parameter = null;
            // Parameters are loaded the first time a row is added; if the category still yields
            // none, no row can be created.
            if (!SelectableParametersForFiltering.Any())
                RefreshSelectableParameters();

            if (!SelectableParametersForFiltering.Any())
                throw new GlyphException("Could not find parameter for this category.");

            // Example: parameterName "" picks the first entry, while "Mark" must match a
            // ParameterName exactly, case included, or the call throws.
            if (string.IsNullOrEmpty(parameterName))
            {
                parameter = SelectableParametersForFiltering.FirstOrDefault();
            }
            else
            {
                parameter = SelectableParametersForFiltering.FirstOrDefault(p => p.ParameterName == parameterName);
                if (parameter == null)
                    throw new GlyphException("Could not find parameter '" + parameterName + "' in project.");
            }


            // The set is built with this view model as its owner and the caller's category, which
            // AddParameterToSet passes as the current Category.
            var newParameterSet = new ParameterSetViewModel(category, this)
            {
                CurrentParameter = parameter,
                CurrentUserInput = input
            };

            try
            {
                // Input options are built before the row joins ParameterSets, so a failure here
                // leaves the collection without a half-built row.
                newParameterSet.RefreshInputOptions();
            }
            catch (Exception ex)
            {
                ParameterSets.Remove(newParameterSet);
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ParameterSetterLoad,
                    Notes = ex.ToString()
                });
                // The original exception is kept only in the log; callers see a generic
                // GlyphException, which AddParameterToSet's first catch handles.
                throw new GlyphException("Issue building final parameter setter. See logs for more details.");
            }

            ParameterSets.Add(newParameterSet);


        }

    }
}
