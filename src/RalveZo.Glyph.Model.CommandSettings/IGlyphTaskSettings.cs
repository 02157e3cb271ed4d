namespace RalveZo.Glyph.Model.CommandSettings
{
    /// <summary>
    /// The settings of a task, handed to its command.
    /// </summary>
    public interface IGlyphTaskSettings
    {
    }
}
