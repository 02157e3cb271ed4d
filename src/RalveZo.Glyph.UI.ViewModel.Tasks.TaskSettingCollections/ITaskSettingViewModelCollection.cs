using RalveZo.Glyph.Model.CommandSettings;

namespace RalveZo.Glyph.UI.ViewModel.Tasks.TaskSettingCollections
{
    /// <summary>
    /// The settings view model of a task: the command settings it edits.
    /// </summary>
    public interface ITaskSettingViewModelCollection
    {
        IGlyphTaskSettings CommandSettings { get; }
    }

    public abstract partial class BaseCommandSettingViewModel
    {
        /// <summary>The command settings as the view model holds them now.</summary>
        protected abstract IGlyphTaskSettings GetCommandSettings();
    }
}
