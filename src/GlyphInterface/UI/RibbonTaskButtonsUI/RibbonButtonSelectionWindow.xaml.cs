using System;
using System.Windows;
using System.Windows.Controls;
using RalveZo.Common.DependencyInjection;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.Web2.Pages;
using Grid = System.Windows.Controls.Grid;

namespace RalveZo.Glyph.UI.RibbonTaskButtons
{
    /// <summary>
    /// Interaction logic for RibbonButtonSelectionWindow.xaml
    /// </summary>
    public partial class RibbonButtonSelectionWindow : Window
    {
        /// <summary>
        /// Use function and a variable to guarantee only one UI window is opened and prevent overlap behaviour on ActiveWindow function
        /// </summary>
        private static RibbonButtonSelectionWindow instance;
        public static string AppVersion => GlyphState.Instance.AppVersion;
        public static bool IsOpen => instance != null && instance.Visibility == Visibility.Visible;

        private RibbonButtonSelectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method to open the UI Window
        /// </summary>
        /// <param name="revitWindowHandle"></param>
        public static void OpenUI(IntPtr revitWindowHandle, Action onUIClosed, GlyphTaskViewModel glyphTaskViewModel)
        {
            // While a window exists the call is ignored, including the view model passed in, so
            // the open window keeps its first task.
            if (instance == null)
            {
                instance = new RibbonButtonSelectionWindow();
                
                // Set Revit as owner of window
                new System.Windows.Interop.WindowInteropHelper(instance).Owner = revitWindowHandle;
                // This is set before Show because OverallGrid_OnLoaded needs a GlyphTaskViewModel
                // as the grid's DataContext to build the page.
                instance.DataContext = glyphTaskViewModel;
                DependencyInjector.Instance.AddLazy<Window>(x => instance);
                instance.Show();
            }
        }

        /// <summary>
        /// Method to close the UI Window
        /// </summary>
        public static void CloseUI()
        {
            if (instance != null && instance.IsVisible)
            {
                var window = instance;
                // The field is cleared before Close, so Window_Closing, which only clears its own
                // instance, has nothing to do, and OpenUI can open a new window at once.
                instance = null;
                window.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only the current window clears the field, so closing a stale one leaves a newer
            // window registered.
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
                if (!(sender is Grid grid) || !(grid.DataContext is GlyphTaskViewModel vm))
                    return;


                // A null Task throws here, is caught below, and leaves the grid without a page.
                var page = new GlyphPage(RevitState.GlyphItemList, new RevitBlazorRevitSide(), true, false, vm.Task.GlyphItemId.ToString());

                grid.Children.Add(page);

            }
            catch (Exception exception)
            {

            }
        }

        public static RibbonButtonSelectionWindow GetWindow()
        {
            return instance;
        }

    }
}
