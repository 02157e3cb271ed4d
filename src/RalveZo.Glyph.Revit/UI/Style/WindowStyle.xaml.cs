/*
 * Click handlers for buttons styled by this resource dictionary, each acting on the window that
 * hosts the clicked element, found with Window.GetWindow on the sender; a handler does nothing
 * when no such window exists.
 */
using System.Windows;
using RalveZo.Glyph.Core.State;

namespace RalveZo.Glyph.UI.Style;

public partial class WindowStyle : ResourceDictionary
{
    public WindowStyle()
    {
        InitializeComponent();
    }

    private void MinimizeButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is DependencyObject d
            && Window.GetWindow(d) is Window window
            && window.DataContext is MainWindowViewModel viewModel)
        {
            // The flag is set only when the DataContext is a MainWindowViewModel, and otherwise
            // the window is not minimized at all.
            viewModel.IsMinimizeButtonClicked = true;
            window.WindowState = WindowState.Minimized;
        }
    }

    private void CloseButton_OnClick(object sender,
        RoutedEventArgs e)
    {
        if (sender is DependencyObject d
            && Window.GetWindow(d) is Window window)
        {
            window.Close();
        }
    }

    private void LogOutButton_OnClick(object sender,
        RoutedEventArgs e)
    {
        if (sender is DependencyObject d
            && Window.GetWindow(d) is Window window)
        {
            // Logout happens before Close, so it still takes effect if closing is cancelled.
            RevitState.LicenseManager.LogOutWithCustomerPortal();
            window.Close();
        }
    }
}
