/*
 * Hosts the add-in's single main WPF window inside Revit. The window is kept in a static instance:
 * OpenUI creates it once, and later calls only bring it to the front. OpenUI parents the window to
 * the Revit handle, gives it a MainWindowViewModel carrying the close callback and the active
 * document title, and registers it for dependency injection. Closing takes two requests guarded by
 * IsWindowClosing, and only the second clears the instance. When its grid loads, the window hosts
 * a GlyphPage built from the Revit item list.
 */
using RalveZo.Common.DependencyInjection;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Analytics.Enum;
using RalveZo.Glyph.Analytics.Helper;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model;
using RalveZo.Glyph.Model.Enums.Licensing;
using RalveZo.Glyph.UI.ViewModel;
using RalveZo.Glyph.UI.Web2.Pages;
using RalveZo.Glyph.Revit;
using RalveZo.Glyph.Core.TransactionHandler;
using RalveZo.Revit.CommandQueue;
using RalveZo.Revit.Enumerators;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace RalveZo.Glyph.UI;

public partial class MainWindow : Window
{
    private MainWindow()
    {
        InitializeComponent();
    }
    public static string AppVersion => GlyphState.Instance.AppVersion;
    /// <summary>
    /// Needs both a live instance and the Visible state, so a window that exists but is hidden
    /// reports false.
    /// </summary>
    public static bool IsOpen => (instance is { Visibility: Visibility.Visible });
    public static bool TrialVersionVisible =>(RalveZo.Glyph.Model.GlyphState.Instance.LicenseStatus == LicenseGlyphStatus.Trialing);
    public static void OpenUI(IntPtr revitWindowHandle, Action onUIClosed)
    {
        if (instance == null)
        {
            instance = new MainWindow();
            // Setting Owner to the Revit handle makes this WPF window owned by Revit's main
            // window; the helper variable is not used afterwards.
            var wih = new WindowInteropHelper(instance) { Owner = revitWindowHandle };
            instance.DataContext = new MainWindowViewModel(onUIClosed, RevitState.Document?.Title);
            // The factory reads the static field when it runs, so resolving a Window returns
            // whatever instance holds at that moment.
            DependencyInjector.Instance.AddLazy<Window>(x => instance);
            instance.Show();
            // Reset after Show so that the first close request for this new window is again
            // intercepted by Window_Closing.
            IsWindowClosing = false;
        }
        else
        {
            // A repeated OpenUI call reuses the existing window instead of building another view
            // model.
            instance.Activate();
        }

    }
    public static void UpdateDocumentTitle(string title)
    {
        try
        {
            // The title change is dropped when no window exists or its DataContext is not a
            // MainWindowViewModel.
            if (instance != null)
            {
                var viewModel = instance.DataContext as MainWindowViewModel;
                if (viewModel != null)
                {
                    viewModel.Title = title;
                }
            }
        }
        catch (Exception ex)
        {
            //App or Revit is likely closing
        }
    }
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        // While IsWindowClosing is false, a close request is cancelled and only flips the flag;
        // the next request reaches the else branch.
        if (instance != null && IsWindowClosing == false)
        {
            e.Cancel = true;
            IsWindowClosing = true;
        }
        else
        {
            // Clearing instance lets the next OpenUI build a fresh window and view model.
            instance = null;
        }

    }
    public static void CloseUI()
    {
        if (instance != null)
        {
            // Close is not called on a hidden window.
            if (instance.IsVisible)
            {
                instance.Close();
            }
        }
    }
    public static bool IsInstanceNull()
    {
        return instance == null;
    }
    public static MainWindow GetWindow()
    {
        return instance;
    }

    private void MainWindow_OnStateChanged(object? sender, EventArgs e)
    {
        try
        {
            // Runs only for this window type carrying a MainWindowViewModel, which supplies the
            // minimize flag used below.
            if (sender is not MainWindow window || window.DataContext is not MainWindowViewModel m)
            {
                return;
            }
            if (this.WindowState.Equals(WindowState.Normal))
            {
                this.WindowState = WindowState.Normal;
            }
            else if (this.WindowState.Equals(WindowState.Maximized))
            {
                this.WindowState = WindowState.Maximized;

            }
            else if (this.WindowState.Equals(WindowState.Minimized))
            {
                //This will prevent minimize action from being inputed by dragging the window
                if (m.IsMinimizeButtonClicked == true)
                {
                    // Minimized is set again only when the view model reports that the minimize
                    // button was clicked.
                    this.WindowState = WindowState.Minimized;
                }

            }
        }
        catch (Exception ex)
        {
            // The failure is posted as an ErrorException analytics event, with the message and
            // stack trace prefixed by a fixed tag and trimmed by the helper.
            GlyphState.Instance.AppAnalytics.PostRevitAnalyticsEvent(EventName.ErrorException.ToString(), AnalyticsEventStatus.Failed, new List<AnalyticsEventParam>
            {
                new(EventProperty.details.ToString(), AnalyticsHelper.TrimErrorAndGetLine("8d17:" + ex.Message + ex.StackTrace)),
            }, true, false);
        }
    }

    private void OverallGrid_OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            if (sender is not System.Windows.Controls.Grid grid || grid.DataContext is not MainWindowViewModel vm)
            {
                return;
            }
            // Each Loaded event builds a GlyphPage over RevitState.GlyphItemList with a new
            // RevitBlazorRevitSide and adds it as a child of the grid; any exception is ignored.
            var mainPage = new GlyphPage(RevitState.GlyphItemList, new RevitBlazorRevitSide(), false, false, "");
            grid.Children.Add(mainPage);
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
