#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RalveZo.Common.UI.Commands;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.Controls.Selection;
using RalveZo.Glyph.UI.State;
using RalveZo.Glyph.UI.ViewModel;

namespace RalveZo.Glyph.UI.Controls
{
    /// <summary>
    /// Backs the status report page: the task log list, the app log list, and which of the two tabs
    /// is shown.
    /// </summary>
    public class StatusReportControlViewModel : BaseViewModel
    {
        #region Properties

        private StatusReportPage displayedLogPage;

        public StatusReportPage DisplayedLogPage
        {
            get => displayedLogPage;
            set
            {
                if (displayedLogPage == value)
                    return;

                displayedLogPage = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand UpdateDisplayedLogCommand { get; }

        //Log information for the task tab
        private ObservableCollection<GlyphLogViewModel> taskLoggersViewModels;

        public ObservableCollection<GlyphLogViewModel> TaskLoggersViewModels
        {
            get => taskLoggersViewModels;
            set
            {
                // Collections are compared by reference, so only a new instance raises
                // PropertyChanged. Edits inside the same collection are reported by the collection
                // itself.
                if (Equals(TaskLoggersViewModels, value))
                    return;

                taskLoggersViewModels = value;
                OnPropertyChanged();
            }
        }


        //Log information for the app info tab
        private ObservableCollection<GlyphLogViewModel> appLoggersViewModels;

        public ObservableCollection<GlyphLogViewModel> AppLoggersViewModels
        {
            get => appLoggersViewModels;

            set
            {
                if (Equals(AppLoggersViewModels, value))
                    return;

                appLoggersViewModels = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        public StatusReportControlViewModel()
        {
            try
            {
                // Command parameters that are not a StatusReportPage are ignored.
                UpdateDisplayedLogCommand = new RelayCommand(obj => UpdateDisplayedTaskPage(obj));
                
                TaskLoggersViewModels = CreateTaskLogsViewModels(GlyphLogger.TaskLogs);
                AppLoggersViewModels = CreateAppLogsViewModels(GlyphLogger.AppLogs);
            }
            catch (Exception )
            {
                // Any failure while building the lists only shows this message. A list that was
                // not built before the throw stays null.
                RevitBlazorRevitSide.OpenSnackBar("Unable to open the status report", ReportType.Fail);
            }
        }

        #endregion

        #region Log Creation

        //creates a new list of tasklogs to display, based on the campaigns passed through by the method
        public ObservableCollection<GlyphLogViewModel> CreateTaskLogsViewModels(Dictionary<(string Key, DateTime DateTime), List<TaskLog>> taskLogs)
        {
            //use this new list of TaskLogViewModels for the tasklog tab
            var taskLoggerViewModels = new ObservableCollection<GlyphLogViewModel>();

            //only show the newest runs
            foreach (var campaign in taskLogs.Keys.OrderBy(l => l.DateTime).Reverse().Take(10))
            {
                //get the status of the task from the log list
                var glyphStatus = GetTaskStatusFromLogs(taskLogs[campaign]);

                //remove duplicates in most displayed information
                var loggedElements = new List<string>();
                foreach (var log in taskLogs[campaign])
                {
                    // Only the first log for each element id keeps its name. For ids A, B, A, the
                    // second A gets an empty subtitle.
                    var elementNameToDisplay = loggedElements.Contains(log.ElementId) ? "" : log.ElementName;
                    loggedElements.Add(log.ElementId);

                    // Every row of one run gets the same elementId, made from the campaign key
                    // plus its DateTime, which ties the rows to their run.
                    taskLoggerViewModels.Add(new GlyphLogViewModel(
                        elementId: campaign.Key + campaign.DateTime,
                        elementIdSecondary: log.ElementId,
                        title: log.Name,
                        subtitle: elementNameToDisplay,
                        globalStatus: glyphStatus,
                        status: log.Status,
                        elementAction: log.ElementAction,
                        notes: log.Notes,
                        dateTimeTitle: campaign.DateTime.ToString())
                        );
                }

            }

            return taskLoggerViewModels;
        }

        //creates a new list of apploggers to display
        public ObservableCollection<GlyphLogViewModel> CreateAppLogsViewModels(List<(DateTime DateTime, AppLog appLog)> appLogs)
        {
            //use this new list of log view models for the app info tab
            var appLoggerViewModels = new ObservableCollection<GlyphLogViewModel>();

            //only show the newest runs
            var newestAppLogs = appLogs.AsEnumerable().Reverse();
            // Entries are taken last-appended first, up to 30. A shorter list is shown whole.
            foreach (var appLog in newestAppLogs.Take(30))
            {
                var log = appLog.appLog;

                appLoggerViewModels.Add(new GlyphLogViewModel(
                    appAction: log.AppAction,
                    name: log.Name,
                    notes: log.Notes,
                    status: log.Status,
                    dateTimeTitle: appLog.DateTime.ToString()
                ));
            }

            return appLoggerViewModels;
        }

        #endregion

        #region Helper Method

        //based on a list of tasklogs, get the status of a whole task, without the individual items
        public static Status GetTaskStatusFromLogs(List<TaskLog> logStatuses)
        {
            //get the app-level task logger, to see if it indicated a failure or not
            var appLogger = logStatuses[0];
            if (appLogger is null)
                return Status.Failed;

            // A lone log with either of these statuses decides the result directly. A lone Success
            // log still goes through the checks below and gives Success.
            if ((logStatuses.Count == 1 && appLogger.Status == Status.SuccessSeeNotes) ||
                (logStatuses.Count == 1 && appLogger.Status == Status.Failed))
                return appLogger.Status;

            //if all are a success or a failure, global status is too
            var allSuccesses = logStatuses.Any(x => x.Status == Status.Success);
            var allFailures = logStatuses.Any(x => x.Status == Status.Failed);
            var allSuccessSeeNotes = logStatuses.Any(x => x.Status == Status.SuccessSeeNotes);

            // Each flag means at least one log has that status. For example, Success plus Failed
            // gives PartiallyCompleted even when SuccessSeeNotes is also present.
            if (allSuccesses && !allFailures && !allSuccessSeeNotes)
                return Status.Success;
            if (allSuccesses && allFailures)
                return Status.PartiallyCompleted;
            // With no Failed log, any SuccessSeeNotes gives SuccessSeeNotes, whether or not
            // Success logs are present too.
            if (!allFailures && allSuccessSeeNotes && allSuccessSeeNotes)
                return Status.SuccessSeeNotes;

            //failure if something else
            return Status.Failed;
        }

        //change the logs that is diplayed on screen
        private void UpdateDisplayedTaskPage(object obj)
        {
            if (obj is not StatusReportPage statusReportPage)
                return;

            DisplayedLogPage = statusReportPage;
        }
        #endregion
    }

}
