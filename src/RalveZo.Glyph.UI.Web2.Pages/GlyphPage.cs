using Microsoft.Web.WebView2.Wpf;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.UI.Web2.Models;

namespace RalveZo.Glyph.UI.Web2.Pages
{
    public partial class GlyphPage
    {
        /// <summary>The web view of the page in use, which messages from Revit go to.</summary>
        public static WebView2 WebView2Instance { get; private set; }

        /// <summary>The user has asked to log out: the page's messages are ignored until it opens again.</summary>
        public static bool IsLogout { get; set; }

        private bool FirstLoad { get; set; }
        public GlyphItemList GlyphItemList { get; set; }
        public IRevitBlazorConnector RevitConnector { get; set; }
        /// <summary>The page is shown by a ribbon task button (for that task) or by the AI assistant's window.</summary>
        public bool IsRibbonUI { get; set; }
        public bool IsCopilotUI { get; set; }
        public string SelectedTaskId { get; set; }
    }
}
