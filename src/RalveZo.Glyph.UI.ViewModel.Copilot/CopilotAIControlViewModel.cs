/*
 * Holds one static instance field of the copilot control view model.
 */
namespace RalveZo.Glyph.UI.ViewModel.Copilot
{
    public partial class CopilotAIControlViewModel
    {
        private static readonly CopilotAIControlViewModel instance;
    }
}
