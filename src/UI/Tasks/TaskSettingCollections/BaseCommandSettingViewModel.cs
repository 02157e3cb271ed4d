/*
 * Abstract view model base exposing task settings, which each subclass supplies by overriding one
 * method.
 */
using RalveZo.Glyph.Core.CommandSettings;
using RalveZo.Glyph.UI.ViewModels.Base;

namespace RalveZo.Glyph.UI.Tasks.TaskSettingCollections
{
    public abstract class BaseCommandSettingViewModel : BaseViewModel, ITaskSettingViewModelCollection
    {
        protected abstract IGlyphTaskSettings GetCommandSettings();

        /// <summary>
        /// Each read calls GetCommandSettings anew, so the subclass decides whether callers share
        /// one settings instance.
        /// </summary>
        public IGlyphTaskSettings CommandSettings { get => GetCommandSettings();  }

        protected BaseCommandSettingViewModel() : base()
        {

        }
    }
}
