/*
 * Base WPF window that Revit hosts as a dockable pane. The constructor turns a start position and
 * size into rectangle edges, and SetupDockablePane gives Revit this window as the pane content,
 * floating at that rectangle and modeless unless another interaction type is passed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows;

namespace RalveZo.Revit.UI;

public abstract partial class EvolveDockablePaneWindow : Window, IDisposable, IDockablePaneProvider
{
    protected EvolveDockablePaneWindow(int startX, int startY, int height, int width)
    {
        m_left = startX;
        m_top = startY;
        // For example, startY 100 with height 400 gives a bottom edge of 500.
        m_bottom = m_top + height;
        m_right = m_left + width;
    }

    public virtual void SetupDockablePane(DockablePaneProviderData data)
    {
        SetupDockablePane(data, EditorInteractionType.Modeless);
    }
    public void SetupDockablePane(DockablePaneProviderData data, EditorInteractionType interactionType)
    {
        data.FrameworkElement = this;

        // Modeless pane
        DockablePaneProviderData DPData = new DockablePaneProviderData();
        data.EditorInteraction = new EditorInteraction(interactionType);

        data.InitialState = new DockablePaneState();
        data.InitialState.DockPosition = DockPosition.Floating;

        data.InitialState.SetFloatingRectangle(new Rectangle(m_left, m_top, m_right, m_bottom));
    }
}
