/*
 * Represents one parameter-setting row inside a ParameterSetterViewModel. It holds the row's
 * category and its parent. RefreshInputOptions only records the current parameter, so repeat calls
 * for the same parameter do nothing. Rebuild and DeleteFromSet catch every exception, write a
 * failed AppLog entry and post an analytics error event instead of throwing. The two methods use
 * different action values and marker prefixes.
 */
using System;
using System.Collections.Generic;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.UI.ViewModel.Revit;
using RalveZo.Glyph.UI.ViewModel.Revit.Elements;
using GlyphLogger = RalveZo.Glyph.Model.Logger.GlyphLogger;

namespace RalveZo.Glyph.UI.ViewModel.ParameterSetter
{
    public partial class ParameterSetViewModel : BaseViewModel
    {
        /// <summary>
        /// The parent is kept so that DeleteFromSet can remove this row from the parent's
        /// ParameterSets.
        /// </summary>
        public ParameterSetViewModel(int categoryId, ParameterSetterViewModel parentSet)
        {
            Category = categoryId;
            ParentSet = parentSet;
        }


        /// <summary>
        /// Logs failures under the FilterEvaluator action, the same action the filter rows use.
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
                                AnalyticsHelper.TrimErrorAndGetLine("1379:" + e.Message + e.StackTrace))
                        });
            }
        }


        public void RefreshInputOptions()
        {
            // The parameter's Equals decides whether it counts as unchanged since the last
            // refresh.
            if (CurrentParameter == null || CurrentParameter.Equals(previousParameter))
                return;

            previousParameter = CurrentParameter;
        }




        /// <summary>
        /// A null ParentSet or a failing removal is logged under ListFilterDeleted instead of being
        /// thrown.
        /// </summary>
        private void DeleteFromSet()
        {
            try
            {
                ParentSet.ParameterSets.Remove(this);
            }
            catch (Exception e)
            {
                GlyphLogger.Log(new AppLog
                {
                    Status = Status.Failed,
                    AppAction = AppAction.ListFilterDeleted,
                    Notes = e.ToString()
                });

                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent
                    (EventName.ErrorException.ToString(),
                        AnalyticsEventStatus.Failed,
                        new List<AnalyticsEventParam>
                        {
                            new(EventProperty.details.ToString(),
                                AnalyticsHelper.TrimErrorAndGetLine("6cbb:" + e.Message + e.StackTrace))
                        });
            }
        }
    }
}
