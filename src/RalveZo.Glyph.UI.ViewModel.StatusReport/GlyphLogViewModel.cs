/*
 * Holds one row of the status report, built either from a task log entry for a single element or
 * from an application-level log entry. The app-log constructor leaves LogId, ElementId,
 * PropertyStatus and ElementAction at their defaults.
 */
using RalveZo.Glyph.Model.Logger;
using System;

namespace RalveZo.Glyph.UI.ViewModel.StatusReport
{
    public partial class GlyphLogViewModel : BaseViewModel
    {
        public GlyphLogViewModel(string logId, string id, string taskName, string name, Status logStatus, Status status, ElementAction elementAction, string notes,string dateTime)
        {
            LogId = logId;
            ElementId = id;
            // A null task name becomes an empty string, so the row always has text to bind.
            TaskName = taskName == null ? "" : taskName;
            Name = name;
            Status = logStatus;
            PropertyStatus = status;
            ElementAction = elementAction;
            Notes = notes;
            DateTime = dateTime;
        }
        public GlyphLogViewModel(AppAction appAction, string name, string notes, Status appStatus, string dateTime)
        {
            TaskName = appAction.ToString();
            Name = name;
            Status = appStatus;
            Notes = notes;
            DateTime = dateTime;
        }
    }
}
