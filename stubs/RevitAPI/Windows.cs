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
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }
        public Guid Guid { get; }
    }
}

namespace Autodesk.Windows
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>Revit's ribbon: its tabs, their panels and the panels' items.</summary>
    public class RibbonControl
    {
        /// <summary>The ribbon's UI thread; none here, where no WPF runs.</summary>
        public Dispatcher Dispatcher => null;
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; } = new RibbonPanelSource();
    }

    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();
    }

    public class RibbonItem
    {
        public RibbonItem(string id) { Id = id; }
        /// <summary>For a Revit push button: "CustomCtrl_%CustomCtrl_%{tab}%{panel}%{button name}".</summary>
        public string Id { get; }
        public string Text { get; set; }
        public object ToolTip { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
    }

    public class RibbonButton : RibbonItem
    {
        public RibbonButton(string id) : base(id) { }
        /// <summary>For a Revit push button, runs its external command.</summary>
        public ICommand CommandHandler { get; set; }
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

        /// <summary>A click on a ribbon item, as Revit handles it: UIElementActivated is raised, then the item's command runs.</summary>
        public static void Click(RibbonItem item)
        {
            UIElementActivated?.Invoke(null, new UIElementActivatedEventArgs(item));
            (item as RibbonButton)?.CommandHandler?.Execute(item);
        }
    }
}
