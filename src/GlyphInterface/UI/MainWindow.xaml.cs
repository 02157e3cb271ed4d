/*
 * A single-instance WPF window, owned by the Revit main window, that hosts a GlyphPage built from
 * RevitState.GlyphItemList. The static instance field is the shared state: OpenUI creates and
 * shows the window or activates the existing one, and CloseUI and GetWindow act on that field.
 * Closing takes two steps: the first close request is cancelled and only sets IsWindowClosing, and
 * a later request clears the instance so OpenUI can build a fresh window.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using RalveZo.Common.DependencyInjection;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums.Licensing;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.UI.Web2.Pages;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Shell;
using Binding = System.Windows.Data.Binding;
using CheckBox = System.Windows.Controls.CheckBox;
using Grid = System.Windows.Controls.Grid;
using MessageBox = System.Windows.MessageBox;
using ImageSharp = SixLabors.ImageSharp.Image;
using System.Windows.Media.Effects;
using System.Media;
using System.Windows.Threading;

namespace RalveZo.Glyph.UI
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Use function and a variable to guarantee only one UI window is opened and prevent overlap behaviour on ActiveWindow function
		/// </summary>
		private static MainWindow instance;
        
		public static string AppVersion => GlyphState.Instance.AppVersion;



        /// <summary>
        /// A window that exists but is hidden or collapsed counts as not open.
        /// </summary>
        public static bool IsOpen => instance != null && instance.Visibility == Visibility.Visible;

		public static bool TrialVersionVisible => GlyphState.Instance.LicenseStatus == LicenseGlyphStatus.Trialing;


        /// <summary>
        /// Public and static, so any caller can set it; while it is true, the next close request
        /// goes through instead of being cancelled.
        /// </summary>
        public static bool IsWindowClosing { get; set; }

        private MainWindow()
		{
			InitializeComponent();
		}
        
		/// <summary>
		/// Method to open the UI Window
		/// </summary>
		/// <param name="revitWindowHandle"></param>
		public static void OpenUI(IntPtr revitWindowHandle, Action onUIClosed)
		{
            if (instance == null)
			{
                instance = new MainWindow();

                // Set Revit as owner of window
                new WindowInteropHelper(instance).Owner = revitWindowHandle;
				// DataContext must be set before Show, because OverallGrid_OnLoaded adds the page
				// only when the grid inherits a MainWindowViewModel. With no open document the
				// title is null.
				instance.DataContext = new MainWindowViewModel(onUIClosed, RevitState.Document?.Title);
				DependencyInjector.Instance.AddLazy<Window>(x => instance);
				
				instance.Show();
                // Reset after Show so the first close request of this window is cancelled again.
                IsWindowClosing = false;
			}
			else
				instance.Activate(); // if window already open, bring it to foreground.
		}


		/// <summary>
		/// Does nothing when no window is open or its DataContext is not a MainWindowViewModel, and
		/// any exception is swallowed.
		/// </summary>
		public static void UpdateDocumentTitle(string title)
		{
			try
			{
				if (instance != null)
				{
					var vm = instance.DataContext as MainWindowViewModel;

					if (vm != null)
					{
                        vm.Title = title;                        
					}						
				}
			}
			catch (Exception e)
			{

			}
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// On the first request (flag false) closing is cancelled and the flag set; on a later
			// request, or once the instance is already null, the close proceeds and the field is
			// cleared.
			if (instance != null && !IsWindowClosing)
			{
				e.Cancel = true;
				IsWindowClosing = true;
            }
			else
				instance = null;
		}

		/// <summary>
		/// Method to close the UI Window
		/// </summary>
		public static void CloseUI()
		{
			if (instance != null && instance.IsVisible)
				instance.Close();
		}

		public static bool IsInstanceNull()
		{
			return instance == null;
		}

		public static MainWindow GetWindow()
		{
			return instance;
		}


		private void MainWindow_OnStateChanged(object sender, EventArgs e)
		{
			try
			{
				var window = sender as MainWindow;
				if (window == null || !(window.DataContext is MainWindowViewModel vm))
					return;

				if (WindowState.Equals(WindowState.Normal))
				{
					WindowState = WindowState.Normal;
				}
				else if (WindowState.Equals(WindowState.Maximized))
				{
					WindowState = WindowState.Maximized;
				}
				else if (WindowState.Equals(WindowState.Minimized) && vm.IsMinimizeButtonClicked)
				{
					WindowState = WindowState.Minimized;
				}
			}
			catch (Exception exception)
			{
				// Failures are posted as an ErrorException analytics event whose details hold the
				// message and stack trace.
				GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>()
				{
					new AnalyticsEventParam(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("8d17:" + exception.Message + exception.StackTrace))
				}, true, false);
			}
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
                // The view model is not used below; the check only blocks the page until the
                // window's DataContext has reached the grid.
                if (!(sender is Grid grid) || !(grid.DataContext is MainWindowViewModel vm))
					return;
                

                var page = new GlyphPage(RevitState.GlyphItemList, new RevitBlazorRevitSide(), false, false, "");
                    

                grid.Children.Add(page);

            }
			catch (Exception exception)
			{				
                
			}
		}
  
	}
}
