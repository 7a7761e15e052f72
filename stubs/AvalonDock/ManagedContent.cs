// Stands in for AvalonDock's ManagedContent: a content the docking manager places, as a tab of one
// of its panes or in a floating window of its own, or hidden. Title is the tab's header and the
// window's title.
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class ManagedContent : TabItem
    {
        private Window m_FloatingWindow;

        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        /// <summary>
        /// The content's pane, or null when it floats or is hidden.
        /// </summary>
        internal DockablePane Pane
        {
            get { return Parent as DockablePane; }
        }

        internal Window FloatingWindow
        {
            get { return m_FloatingWindow; }
        }

        /// <summary>
        /// Shows the content: a floating window comes to the front, a docked content becomes its
        /// pane's selected tab, and a hidden content is docked into the manager's first pane.
        /// </summary>
        public void Show(DockingManager manager)
        {
            if (null != m_FloatingWindow)
            {
                m_FloatingWindow.Activate();
            }
            else if (null != Pane)
            {
                IsSelected = true;
            }
            else
            {
                DockInto(manager.PaneAt(AnchorStyle.Left));
            }
        }

        /// <summary>
        /// Makes the content the selected tab of the pane, taking it out of where it was.
        /// </summary>
        internal void DockInto(DockablePane pane)
        {
            Hide();
            pane.Items.Add(this);
            IsSelected = true;
        }

        /// <summary>
        /// Moves what the content holds into a window of its own, owned by the manager's window.
        /// When the window is closed the content comes back, docked into the manager's first pane.
        /// </summary>
        internal void Float(DockingManager manager)
        {
            Hide();
            manager.Register(this);
            object inner = Content;
            Content = null;
            var window = new Window { Title = Title, Content = inner, Width = 400, Height = 300 };
            window.Closed += delegate
                {
                    window.Content = null;
                    Content = inner;
                    if (m_FloatingWindow == window)
                    {
                        m_FloatingWindow = null;
                        DockInto(manager.PaneAt(AnchorStyle.Left));
                    }
                };
            m_FloatingWindow = window;
            // A window can only be owned by one that has been shown, so a content floated while
            // the manager's window is being made shows once that window has loaded.
            Window owner = Window.GetWindow(manager);
            if (null != owner && !owner.IsLoaded)
            {
                owner.Loaded += delegate { ShowOwned(window, owner); };
            }
            else
            {
                ShowOwned(window, owner);
            }
        }

        private static void ShowOwned(Window window, Window owner)
        {
            window.Owner = owner;
            window.Show();
        }

        /// <summary>
        /// Takes the content out of its pane, or closes its floating window.
        /// </summary>
        internal void Hide()
        {
            if (null != m_FloatingWindow)
            {
                Window window = m_FloatingWindow;
                m_FloatingWindow = null;
                window.Close();
            }
            if (null != Pane)
            {
                Pane.Items.Remove(this);
            }
        }
    }
}
