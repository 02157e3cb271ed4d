/*
 * A WPF user control whose hyperlink handler opens the link's address through the operating system
 * and records an analytics event for the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalveZo.Glyph.Revit;

namespace RalveZo.Glyph.UI.Controls
{
    public partial class HomeViewControl : UserControl
    {
        public HomeViewControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs request)
        {
            try
            {
                System.Diagnostics.Process.Start(request.Uri.AbsoluteUri);
                Revit.Analytics.TriggerEvent(GlyphExtApp.Instance, "Join Forum", "Join Forum Link Clicked - Completed", true, null, 0);
            }
            catch (Exception ex)
            {
                // Reached if opening the address or sending the success event throws; the
                // exception message is appended to the failure event.
                Revit.Analytics.TriggerEvent(GlyphExtApp.Instance, "Join Forum", $"Join Forum Link Clicked - Failed Miserably :: {ex.Message}", true, null, 0);
            }
        }
    }
}
