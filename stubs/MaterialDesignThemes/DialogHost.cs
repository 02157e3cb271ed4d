// Stand-in for MaterialDesignThemes.Wpf (the Material Design in XAML toolkit): the dialog host's close command.
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public static class DialogHost
    {
        /// <summary>Closes the dialog open in the window that executes it.</summary>
        public static RoutedCommand CloseDialogCommand { get; } = new RoutedCommand("CloseDialog", typeof(DialogHost));
    }
}
