/*
 * Holds one filter row: the chosen parameter, the evaluator and the user input. Setting a
 * parameter refreshes the evaluators allowed for that parameter's storage type. The current
 * evaluator is kept only if the new list still contains it. previousParameter remembers the last
 * refreshed parameter, so repeated refreshes for it do nothing. Rebuild wraps the refresh and logs
 * failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using RalveZo.Glyph.Core.Filters;
using RalveZo.Common.Extensions;

namespace RalveZo.Glyph.UI.ViewModel.Filters
{
    public partial class FilterViewModel : BaseViewModel
    {
        /// <summary>
        /// A null assignment is ignored, so the selection can never be cleared. Any non-null value
        /// triggers a refresh.
        /// </summary>
        public ParameterViewModel CurrentParameter
        {
            get => _currentParameter;
            set
            {
                if (value != null)
                {
                    _currentParameter = value;
                    RefreshInputOptions();
                }
            }
        }


        public FilterViewModel(int categoryId, FilterSetViewModel parentSet)
        {
            Category = categoryId;
            ParentSet = parentSet;
        }


        /// <summary>
        /// Unlike a direct RefreshInputOptions call, this logs the failure under FilterEvaluator
        /// and reports it, then returns normally.
        /// </summary>
        private void Rebuild()
        {
            try
            {
                RefreshInputOptions();
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.FilterEvaluator,
                    Notes = e.ToString()
                });

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent
                    (EventName.ErrorException.ToString(),
                        AnalyticsEventStatus.Failed,
                        new List<AnalyticsEventParam>
                        {
                            new(EventProperty.details.ToString(),
                                AnalyticsHelper.TrimErrorAndGetLine("2389:" + e.Message + e.StackTrace))
                        });
            }
        }


        public void RefreshInputOptions()
        {
            // Returns early when no parameter is set or when the parameter equals the one last
            // refreshed.
            if (CurrentParameter == null || CurrentParameter.Equals(previousParameter))
                return;

            // This is recorded before the evaluator lookup, so a repeat call for the same
            // parameter returns early even if that lookup threw.
            previousParameter = CurrentParameter;

            var compatibleEvaluators = Filter.GetPossibleEvaluatorsForParameterType(CurrentParameter.StorageType).ToObservableCollection();
            // If Equals is current and the new storage type allows it, Equals stays. Otherwise the
            // first compatible evaluator is chosen, and an empty list makes First throw.
            CurrentFilterEval = compatibleEvaluators.Contains(CurrentFilterEval) ? CurrentFilterEval : compatibleEvaluators.First();
            PossibleEvaluators = compatibleEvaluators;
        }
    }
}
