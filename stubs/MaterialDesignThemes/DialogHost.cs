// Stand-in for MaterialDesignThemes.Wpf (the Material Design in XAML toolkit): the controls and commands the add-in's XAML and
// code-behinds use, as plain WPF controls with no Material styling.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>Hosts its content and the dialogs opened over it.</summary>
    public class DialogHost : ContentControl
    {
        /// <summary>Closes the dialog open in the window that executes it.</summary>
        public static RoutedCommand CloseDialogCommand { get; } = new RoutedCommand("CloseDialog", typeof(DialogHost));
        /// <summary>Opens its parameter as a dialog over the host that executes it.</summary>
        public static RoutedCommand OpenDialogCommand { get; } = new RoutedCommand("OpenDialog", typeof(DialogHost));
    }

    /// <summary>A card: content on a raised panel.</summary>
    public class Card : ContentControl
    {
    }

    /// <summary>An icon of the given kind.</summary>
    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }

    public enum PackIconKind { Circle, Magnify, Plus, ChevronRight }

    /// <summary>Shows the messages its queue hands it, one at a time.</summary>
    public class Snackbar : Control
    {
        public SnackbarMessageQueue MessageQueue { get; set; } = new SnackbarMessageQueue();
    }

    /// <summary>The messages waiting to show: nothing shows them here.</summary>
    public class SnackbarMessageQueue
    {
        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument, bool promote,
            bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null) { }
    }
}
