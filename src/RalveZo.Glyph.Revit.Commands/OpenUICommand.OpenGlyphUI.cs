using System.Reflection;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Revit.State;
using RalveZo.Glyph.UI;
using RalveZo.Glyph.UI.ViewModel.State;

namespace RalveZo.Glyph.Revit.Commands
{
    public partial class OpenUICommand
    {
        /// <summary>
        /// Opens the main window over Revit with the document's lists and tasks, and follows Revit's views, documents and changes while it is open.
        /// </summary>
        private void OpenGlyphUI()
        {
            PrepareGlyphUI(isCopilotUI: false);
            RevitState.UiApplication.ViewActivated += ViewActivated;
            RevitState.UiApplication.Application.DocumentClosing += OnDocumentClosing;
            RevitState.UiApplication.Application.DocumentChanged += RevitState.ApplicationOnDocumentChanged;
            MainWindow.OpenUI(RevitState.UiApplication.MainWindowHandle, OnGlyphUICloseButton);
        }

        /// <summary>
        /// The state a Glyph window opens on (the main window or the AI assistant's): which window it is, the document's items and lists
        /// (kept current while it is open), and whether the analytics and the EULA were accepted.
        /// </summary>
        internal static void PrepareGlyphUI(bool isCopilotUI)
        {
            GlyphState.Instance.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            GlyphState.Instance.IsRibbonUI = false;
            GlyphState.Instance.IsCopilotUI = isCopilotUI;
            GlyphState.Instance.CloseButtonClicked = false;
            RevitState.GlyphItemList ??= DocumentStateManager.CreateOrLoadGlyphItems(RevitState.Document);
            DocumentStateManager.ChangeStateToNewDocument(RevitState.Document);
            DocumentStateManager.PageDocument = RevitState.Document;
            RevitStateViewModel.Instance.CurrentProjectName = RevitState.Document.Title;
            OpenUICommand.CheckAnalyticsAndEULAAccepted();
            GlyphRegistry.Instance.SubscribeToEventsAndUpdater();
        }
    }
}
