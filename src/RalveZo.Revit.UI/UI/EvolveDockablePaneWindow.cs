/*
 * Base WPF window that acts as its own Revit dockable pane provider and opens floating at a
 * rectangle fixed at construction. Revit calls SetupDockablePane when the pane is registered, and
 * subclasses supply the pane Guid and their own disposal.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Windows;


namespace RalveZo.Revit.UI
{
    public abstract class EvolveDockablePaneWindow : Window, IDisposable, IDockablePaneProvider
    {
        private int m_left;
        private int m_right;
        private int m_top;
        private int m_bottom;

        public abstract Guid PageGuid { get; }
        public abstract void Dispose();

        /// <summary>
        /// Turns a start point plus a size into edges: startX 100, startY 50, height 400 and width
        /// 300 give left 100, top 50, right 400 and bottom 450.
        /// </summary>
        protected EvolveDockablePaneWindow(int startX, int startY, int height, int width)
        {
            m_left = startX;
            m_top = startY;
            m_bottom = m_top + height;
            m_right = m_left + width;
        }

        public virtual void SetupDockablePane(DockablePaneProviderData data)
        {
            // The default overload passes Dismiss as the editor interaction; subclasses can
            // override it to pass another type.
            this.SetupDockablePane(data, EditorInteractionType.Dismiss);
        }

        public void SetupDockablePane(DockablePaneProviderData data, EditorInteractionType interactionType)
        {
            data.FrameworkElement = this;
            data.EditorInteraction.InteractionType = interactionType;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Floating;
            // Revit's Rectangle takes left, top, right and bottom, which is why the constructor
            // stores edges rather than the size.
            data.InitialState.SetFloatingRectangle(new Rectangle(m_left, m_top, m_right, m_bottom));
        }
    }
}
