using System.Reflection;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI.GlyphCopilotUI;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.Revit.Commands
{
    public partial class OpenGlyphCopilotCommand
    {
        /// <summary>
        /// Opens the AI assistant's window over Revit with the document's lists and tasks, and follows Revit while it is open.
        /// </summary>
        private void OpenGlyphUI()
        {
            GlyphState.Instance.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            GlyphState.Instance.IsRibbonUI = false;
            GlyphState.Instance.IsCopilotUI = true;
            GlyphState.Instance.CloseButtonClicked = false;
            RevitState.GlyphItemList ??= DocumentStateManager.CreateOrLoadGlyphItems(RevitState.Document);
            DocumentStateManager.ChangeStateToNewDocument(RevitState.Document);
            RevitStateViewModel.Instance.CurrentProjectName = RevitState.Document.Title;
            RevitState.UiApplication.ViewActivated += ViewActivated;
            RevitState.UiApplication.Application.DocumentClosing += OnDocumentClosing;
            RevitState.UiApplication.Application.DocumentChanged += RevitState.ApplicationOnDocumentChanged;
            CopilotUIWindow.OpenUI(RevitState.UiApplication.MainWindowHandle, OnGlyphUICloseButton);
        }
    }
}
