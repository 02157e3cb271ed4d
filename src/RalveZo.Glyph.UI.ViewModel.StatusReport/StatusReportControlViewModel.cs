/*
 * Builds the two row collections of the status report from the logger's stored task and app logs.
 * The constructor passes GlyphLogger.TaskLogs to CreateTaskLogsViewModels and GlyphLogger.AppLogs
 * to CreateAppLogsViewModels. Task rows are grouped per task run, and each row carries the run's
 * overall status, which GetTaskStatusFromLogs derives from all entries of that run. Any exception
 * while building is reported to analytics instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.UI.ViewModel.Tasks;

namespace RalveZo.Glyph.UI.ViewModel.StatusReport
{
    public partial class StatusReportControlViewModel: BaseViewModel
    {
        public StatusReportControlViewModel()
        {
            // If the first call succeeds and the second throws, TaskLoggersViewModels stays set
            // and AppLoggersViewModels keeps its prior value.
            try
            {
                TaskLoggersViewModels = CreateTaskLogsViewModels(GlyphLogger.TaskLogs);
                AppLoggersViewModels = CreateAppLogsViewModels(GlyphLogger.AppLogs);
            }
            catch (Exception e)
            {
                GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), Analytics.AnalyticsEventStatus.Failed, new List<Analytics.AnalyticsEventParam>()
                {
                    new Analytics.AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("d7bc:" + e.Message + e.StackTrace))
                }, true, false);
            }
            
        }

       public ObservableCollection<GlyphLogViewModel> CreateTaskLogsViewModels(Dictionary<(string,DateTime), List<TaskLog>> taskLogs)
       {
         
            var taskLogsViewModels = new ObservableCollection<GlyphLogViewModel>();
      
            // Keys are sorted by timestamp ascending and then reversed, so the ten most recent
            // runs come first; with 12 runs, the two oldest are left out.
            foreach (var taskLog in taskLogs.Select(l => l.Key).OrderBy(l => l.Item2).Reverse().Take(10))
            {
                //Get status of Task
                var taskStatus = GetTaskStatusFromLogs(taskLogs[taskLog]);
                //Create list for element ids
                var ids = new List<string>();

                foreach (var task in taskLogs[taskLog])
                {
                    //Check if Name has already be added, if yes do not add name again to Name field
                    var name = ids.Contains(task.ElementId) ? "" : task.ElementName;
                    ids.Add(task.ElementId);
                    // LogId joins the key's name and timestamp text, so all rows of one run share
                    // it. Each row gets the run status as Status and its own entry status as
                    // PropertyStatus.
                    taskLogsViewModels.Add(new GlyphLogViewModel(taskLog.Item1 + taskLog.Item2.ToString(), task.ElementId, task.Name, name, taskStatus, task.Status, task.ElementAction, task.Notes, taskLog.Item2.ToString()));

                }
            }
            return taskLogsViewModels;
       }

        public ObservableCollection<GlyphLogViewModel> CreateAppLogsViewModels(List<(DateTime, AppLog)> appLogs)
        {
            var appLogsViewModels = new ObservableCollection<GlyphLogViewModel>();
            // Enumerable.Reverse returns a new reversed sequence rather than reversing in place
            // like List.Reverse, so the caller's list keeps its order.
            appLogs = Enumerable.Reverse(appLogs).ToList();

            // After reversing, these are the last 30 entries of the original list, with the last
            // one first.
            foreach (var appLog in appLogs.Take(30))
            {                
                var log = appLog.Item2;
                appLogsViewModels.Add(new GlyphLogViewModel(log.AppAction, log.Name, log.Notes, log.Status, appLog.Item1.ToString()));
            }
            return appLogsViewModels;
        }


        /// <summary>
        /// Expects at least one entry, because index 0 is read before any check. Only the first
        /// entry is tested for null.
        /// </summary>
        public static Status GetTaskStatusFromLogs(List<TaskLog> logStatuses)
        {
            //if they only report once...then that status reports across the viewmodels
            var log = logStatuses[0];
            if (log == null) return Status.Failed;
            // A single Success entry is not returned here; it falls through to the Success rule
            // below.
            if ((logStatuses.Count == 1 && log.Status == Status.SuccessSeeNotes) || (logStatuses.Count == 1 && log.Status == Status.Failed))
                return log.Status;

            var successExist = logStatuses.Any(x => x.Status == Status.Success);
            var failedExist = logStatuses.Any(x => x.Status == Status.Failed);
            var successNotesExist = logStatuses.Any(x => x.Status == Status.SuccessSeeNotes);

            if (successExist && !failedExist && !successNotesExist)
                return Status.Success;

            // Success and Failed together give PartiallyCompleted, whether or not SuccessSeeNotes
            // is also present.
            if (successExist && failedExist)
                return Status.PartiallyCompleted;

            // For example, [Success, SuccessSeeNotes] skips the two rules above and returns
            // SuccessSeeNotes here, while [SuccessSeeNotes, Failed] matches no rule and returns
            // Failed.
            if (successNotesExist && !failedExist && successNotesExist)
                return Status.SuccessSeeNotes;

            // Reached when Failed appears without any Success, or when no entry has one of the
            // three checked statuses.
            return Status.Failed;
        }
    }
}
