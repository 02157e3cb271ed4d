namespace RalveZo.Glyph.UI.State
{
    /// <summary>The page a task shows in the older task window: its information, its settings or its selection.</summary>
    public enum TaskPage
    {
        Information,
        TaskSettings,
        Selection
    }

    /// <summary>The page the older main window shows.</summary>
    public enum AppPage
    {
        Home,
        Tasks,
        StatusReport
    }

    /// <summary>The log the older status report shows: the tasks' or the app's.</summary>
    public enum StatusReportPage
    {
        TaskLogs,
        AppLogs
    }
}
