using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using AvalonDock;
using UserControl = System.Windows.Forms.UserControl;

namespace Rave.Controls.Forms
{
    /// <summary>
    /// The base of the Windows Forms browsers the main window docks, with what their trees share.
    /// Content, the dockable content hosting the control, is made when it is first read, so the
    /// control needs no WPF until it is docked.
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

        /// <summary>
        /// A click, the right button's too, selects the node under the mouse, so a menu opens on it.
        /// </summary>
        internal static void SelectNodeUnderMouse(TreeView tree)
        {
            tree.MouseDown += (sender, e) => tree.SelectedNode = tree.GetNodeAt(e.Location) ?? tree.SelectedNode;
        }

        /// <summary>
        /// The first node, depth first, that matches.
        /// </summary>
        internal static TreeNode FindNode(TreeNodeCollection nodes, Func<TreeNode, bool> match)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = match(node) ? node : FindNode(node.Nodes, match);
                if (null != found)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
