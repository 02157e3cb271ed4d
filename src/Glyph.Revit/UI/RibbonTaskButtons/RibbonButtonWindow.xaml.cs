/*
 * Keeps at most one modeless WPF window, owned by the Revit main window and bound to a supplied
 * view model. OpenUI builds and shows it only when none exists, registers it with the dependency
 * injector and sends an analytics event; the closing handler clears the shared field so a later
 * OpenUI builds a fresh window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using RalveZo.Common.DependencyInjection;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.Tasks;

namespace RalveZo.Glyph.UI.RibbonTaskButtons
{
    public partial class RibbonButtonWindow : Window
    {
        /// <summary>
        /// Shared window; null means none was created or the last one has closed.
        /// </summary>
        private static RibbonButtonWindow instance;

        public static string AppVersion => RevitState.AppVersion;

        // For checking to see if the window is open
        public static bool IsOpen => instance?.Visibility == Visibility.Visible;

        private RibbonButtonWindow()
        {
            InitializeComponent();
        }

        public static void OpenUI(IntPtr revitWindowHandle, RibbonButtonWindowViewModel ribbonButtonErrorViewModel)
        {
            // A call while a window exists does nothing, even with a different view model.
            if (instance == null)
            {
                instance = new RibbonButtonWindow();

                // Setting Owner through the interop helper parents this WPF window to Revit's
                // native window handle.
                var mainWindow = new System.Windows.Interop.WindowInteropHelper(instance)
                {
                    Owner = revitWindowHandle
                };

                // Adding ViewModel to the window and making it
                // visible
                instance.DataContext = ribbonButtonErrorViewModel;

                // The factory returns whatever the field holds when resolved, which is null after
                // closing.
                DependencyInjector.Instance.AddLazy<Window>(x => instance);

                instance.Show();

                Revit.Analytics.TriggerEvent( GlyphExtApp.Instance, "Startup", "Glyph Ribbon Message Error Opening - Completed", true);
            }
        }

        public static void CloseUI()
        {
            if (instance != null && instance.IsVisible)
            {
                instance.Close();
            }
        }

        public static RibbonButtonWindow GetWindow() => instance;

        private void RibbonButtonErrorWindow_OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Without this reset, OpenUI would find a closed window and never open another.
                instance = null;
            }
            catch { }
        }
    }
}
