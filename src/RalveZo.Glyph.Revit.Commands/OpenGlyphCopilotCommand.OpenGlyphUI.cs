using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.UI.GlyphCopilotUI;

namespace RalveZo.Glyph.Revit.Commands
{
    public partial class OpenGlyphCopilotCommand
    {
        /// <summary>
        /// Opens the AI assistant's window over Revit with the document's lists and tasks, and follows Revit while it is open.
        /// </summary>
        private void OpenGlyphUI()
        {
            OpenUICommand.PrepareGlyphUI(isCopilotUI: true);
            RevitState.UiApplication.ViewActivated += ViewActivated;
            RevitState.UiApplication.Application.DocumentClosing += OnDocumentClosing;
            RevitState.UiApplication.Application.DocumentChanged += RevitState.ApplicationOnDocumentChanged;
            CopilotUIWindow.OpenUI(RevitState.UiApplication.MainWindowHandle, OnGlyphUICloseButton);
        }
    }
}
