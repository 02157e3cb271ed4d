using System;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using RalveZo.Common.DependencyInjection;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.UI.Web2.Pages;
using RalveZo.Glyph.Revit;
using Grid = System.Windows.Controls.Grid;

namespace RalveZo.Glyph.UI.GlyphCopilotUI
{
    /// <summary>
    /// Interaction logic for CopilotUIWindow.xaml
    /// </summary>
    public partial class CopilotUIWindow : Window
    {
        /// <summary>
        /// Use function and a variable to guarantee only one UI window is opened and prevent overlap behaviour on ActiveWindow function
        /// </summary>
        private static CopilotUIWindow instance;
        public static string AppVersion => GlyphState.Instance.AppVersion;
        public static bool IsOpen => instance != null && instance.Visibility == Visibility.Visible;

        private CopilotUIWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method to open the UI Window
        /// </summary>
        /// <param name="revitWindowHandle"></param>
        public static void OpenUI(IntPtr revitWindowHandle, Action onUIClosed)
        {
            // When a window already exists the call does nothing, and the existing window is not
            // brought to the front.
            if (instance == null)
            {
                instance = new CopilotUIWindow();
                
                // Set Revit as owner of window
                new System.Windows.Interop.WindowInteropHelper(instance).Owner = revitWindowHandle;
                // The lambda reads the static field each time it runs, so resolving Window gives
                // whichever window is current, or null after CloseUI.
                DependencyInjector.Instance.AddLazy<Window>(x => instance);
                instance.Show();
            }
        }

        /// <summary>
        /// Method to close the UI Window
        /// </summary>
        public static void CloseUI()
        {
            // A hidden window is neither closed nor released, so OpenUI keeps refusing to create a
            // new one until it is visible and closed.
            if (instance != null && instance.IsVisible)
            {
                var window = instance;
                // The field is cleared before Close, so Window_Closing finds a different instance
                // and leaves it alone, and OpenUI can build a new window at once.
                instance = null;
                window.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the current window clears the field, so closing a stale window cannot drop the
            // reference to a newer one.
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// WebView events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OverallGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(sender is Grid grid))
                    return;
                
                var page = new GlyphPage(RevitState.GlyphItemList, new RevitBlazorRevitSide(),false, true, "");
                    
                grid.Children.Add(page);
            }
            catch (Exception exception)
            {

            }
        }

        public static CopilotUIWindow GetWindow()
        {
            return instance;
        }


        /// <summary>
        /// Close the Dialog Currently Open (like in the editor)
        /// example: Close Conversion Editor doalog
        /// </summary>
        public static void CloseDialog()
        {
            try
            {
                // With no open window there is no dialog to close.
                if (instance == null)
                    return;

                instance.closeDialog();
                                
            }
            catch
            {
                //Suppress exceptions on close.
            }
        }

        private void closeDialog()
        {
            try
            {
                DialogHost.CloseDialogCommand.Execute(null, null);                
            }
            catch (Exception ex)
            {
            }
        }


    }

}
