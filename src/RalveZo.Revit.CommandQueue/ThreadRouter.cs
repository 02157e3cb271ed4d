namespace RalveZo.Revit.CommandQueue
{
    /// <summary>
    /// Where the next step of a queued job runs. A job starts on <see cref="Main"/>, the queue's default.
    /// </summary>
    public enum ThreadRouter
    {
        /// <summary>On Revit's thread, in the external event.</summary>
        Main = 0,

        /// <summary>On Revit's thread; the queue stops for this call and takes the job up again at the next event.</summary>
        MainRelease,

        /// <summary>On a pool thread, away from Revit's API.</summary>
        Secondary
    }
}
