/*
 * Keeps one shared copilot view model instance, which the static constructor creates before first
 * use.
 */
namespace RalveZo.Glyph.UI.ViewModel.Copilot
{
    public partial class CopilotAIControlViewModel : BaseViewModel
    {
        public static CopilotAIControlViewModel Instance => instance;
        static CopilotAIControlViewModel() => instance = new CopilotAIControlViewModel();
    }
}
