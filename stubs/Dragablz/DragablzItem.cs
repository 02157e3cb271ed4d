// Stand-in for the Dragablz tab library: a draggable item and the event arguments about one, which the project's drag
// event arguments (src/Dragablz) derive from. Only what they call.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dragablz
{
    /// <summary>An item of a Dragablz tab control that the user can drag.</summary>
    public class DragablzItem : ContentControl
    {
    }

    /// <summary>A routed event about one dragged item.</summary>
    public class DragablzItemEventArgs : RoutedEventArgs
    {
        public DragablzItemEventArgs(DragablzItem dragablzItem)
        {
            DragablzItem = dragablzItem ?? throw new ArgumentNullException(nameof(dragablzItem));
        }

        public DragablzItemEventArgs(RoutedEvent routedEvent, DragablzItem dragablzItem) : base(routedEvent)
        {
            DragablzItem = dragablzItem ?? throw new ArgumentNullException(nameof(dragablzItem));
        }

        public DragablzItemEventArgs(RoutedEvent routedEvent, object source, DragablzItem dragablzItem) : base(routedEvent, source)
        {
            DragablzItem = dragablzItem ?? throw new ArgumentNullException(nameof(dragablzItem));
        }

        public DragablzItem DragablzItem { get; }
    }
}
