// Stand-in for Revit's API (RevitAPIUI.dll / AdWindows.dll): dockable panes and the Autodesk.Windows ribbon hooks.
using System;
using System.Windows;
using System.Windows.Threading;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum EditorInteractionType { Dismiss, KeepAlive, None }
    public enum DockPosition { Top, Left, Right, Bottom, Tabbed, Floating }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class EditorInteraction
    {
        public EditorInteractionType InteractionType { get; set; }
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public Rectangle FloatingRectangle { get; private set; }
        public void SetFloatingRectangle(Rectangle rectangle) => FloatingRectangle = rectangle;
    }

    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public EditorInteraction EditorInteraction { get; set; } = new EditorInteraction();
        public DockablePaneState InitialState { get; set; }
        public bool VisibleByDefault { get; set; } = true;
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }
}

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        /// <summary>The ribbon's UI thread; none here, where no WPF runs.</summary>
        public Dispatcher Dispatcher => null;
    }

    public class RibbonItem
    {
        public RibbonItem(string id) { Id = id; }
        public string Id { get; }
    }

    public class UIElementActivatedEventArgs : EventArgs
    {
        public UIElementActivatedEventArgs(RibbonItem item) { Item = item; }
        public RibbonItem Item { get; }
    }

    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
        public static event EventHandler<UIElementActivatedEventArgs> UIElementActivated;
        /// <summary>What a click on a ribbon item raises in Revit.</summary>
        public static void RaiseUIElementActivated(RibbonItem item) => UIElementActivated?.Invoke(null, new UIElementActivatedEventArgs(item));
    }
}
