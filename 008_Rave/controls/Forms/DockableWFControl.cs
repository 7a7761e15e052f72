using System.Windows;
using System.Windows.Forms.Integration;
using AvalonDock;
using UserControl = System.Windows.Forms.UserControl;

namespace Rave.Controls.Forms
{
    /// <summary>
    /// The base of the Windows Forms browsers the main window docks. Content, the dockable content
    /// hosting the control, is made when it is first read, so the control needs no WPF until it
    /// is docked.
    /// </summary>
    public class DockableWFControl : UserControl
    {
        private object m_Content;

        public DockableContent Content
        {
            get
            {
                if (null == m_Content)
                {
                    m_Content = new DockableContent { Content = new WindowsFormsHost { Child = this } };
                }
                return (DockableContent)m_Content;
            }
        }

        /// <summary>
        /// Brings the control to the front: its tab when docked, and its window.
        /// </summary>
        public void Activate()
        {
            DockableContent content = Content;
            content.IsSelected = true;
            Window window = Window.GetWindow((DependencyObject)content.Content);
            if (null != window)
            {
                window.Activate();
            }
            Focus();
        }
    }
}
