namespace RalveZo.Glyph.UI
{
    /// <summary>How a message to the user reads: a note, a success or a failure.</summary>
    public enum ReportType
    {
        Notification,
        Success,
        Fail
    }
}
