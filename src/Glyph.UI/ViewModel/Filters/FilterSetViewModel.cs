/*
 * Adds filter rows to a filter set for the set's category. AddFilterToSet asks for a default row
 * and turns any exception into a failed AppLog entry plus an analytics error event. AddFilter
 * loads the selectable parameters on demand, picks one by name or takes the first, builds a
 * FilterViewModel bound to this set, and refreshes its evaluator choices. The row is added to
 * FilterOrFilterSets only after that refresh succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.UI.ViewModel.NamingSettings.Helper;
using RalveZo.Glyph.UI.ViewModel.Revit;

namespace RalveZo.Glyph.UI.ViewModel.Filters
{
    public partial class FilterSetViewModel : BaseViewModel
    {

        /// <summary>
        /// Assigns a new sorted collection instead of clearing the old one, so any earlier
        /// reference to the list keeps the old items.
        /// </summary>
        public void RefreshSelectableParameters() =>
            SelectableParametersForFiltering = new ObservableCollection<ParameterViewModel>(ParameterHelper.GetParametersFromCategory(Category).OrderBy(e => e.ParameterName));


        /// <summary>
        /// Default row entry point: it never throws, because every exception is logged and reported
        /// instead.
        /// </summary>
        public void AddFilterToSet()
        {
            try
            {
                // An empty parameter name makes AddFilter take the first selectable parameter,
                // with Equals as the evaluator.
                AddFilter(Category, "", FilterEvaluator.Equals);
            }
            catch (GlyphException e)
            {
                // For a GlyphException only the message is logged, while the general handler below
                // logs the full exception text.
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = e.Message
                });

                // The analytics details carry the same marker prefix as the general handler,
                // followed by the message and stack trace.
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent
                    (EventName.ErrorGlyph.ToString(),
                        AnalyticsEventStatus.Failed,
                        new List<AnalyticsEventParam>
                        {
                            new(EventProperty.details.ToString(),
                                AnalyticsHelper.TrimErrorAndGetLine("3a95:" + e.Message + e.StackTrace))
                        });
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterAdded,
                    Notes = e.ToString()
                });

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent
                    (EventName.ErrorException.ToString(),
                        AnalyticsEventStatus.Failed,
                        new List<AnalyticsEventParam>
                        {
                            new(EventProperty.details.ToString(),
                                AnalyticsHelper.TrimErrorAndGetLine("3a95:" + e.Message + e.StackTrace))
                        });
            }
        }


        public void AddFilter(int category, string parameterName, FilterEvaluator filterEvaluator, string input = null)
        {
            // The first call for a set fills the list from the category.
            if (!SelectableParametersForFiltering.Any())
                RefreshSelectableParameters();
            // A category with no parameters adds no row and raises no error.
            if (!SelectableParametersForFiltering.Any())
                return;

            ParameterViewModel actualParameter = null;
            // The list is sorted by name when filled here, so the default row uses the
            // alphabetically first parameter.
            if (string.IsNullOrEmpty(parameterName))
                actualParameter = SelectableParametersForFiltering.FirstOrDefault();
            else
            {
                actualParameter = SelectableParametersForFiltering.FirstOrDefault(p => p.ParameterName == parameterName);
                // An unknown name adds nothing. For example, asking for "Mark" when no parameter
                // has that name returns with no row.
                if (actualParameter == null)
                    return;
            }

            var filterVm = new FilterViewModel(category, this)
            {
                CurrentParameter = actualParameter,
                CurrentFilterEval = filterEvaluator,
                CurrentUserInput = input
            };
            // A refresh failure leaves the row out of the set and rethrows to the caller, such as
            // AddFilterToSet.
            try
            {
                filterVm.RefreshInputOptions();
            }
            catch (Exception e)
            {
                FilterOrFilterSets.Remove(filterVm);
                throw e;
            }
            FilterOrFilterSets.Add(filterVm);
        }

    }
}
