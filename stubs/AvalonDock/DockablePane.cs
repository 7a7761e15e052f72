// Stands in for AvalonDock's DockablePane: a pane of the docking manager that shows its contents
// as tabs.
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockablePane : TabControl
    {
        /// <summary>
        /// The docking manager the pane lies in.
        /// </summary>
        internal DockingManager Manager
        {
            get
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                while (null != parent && !(parent is DockingManager))
                {
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                return (DockingManager)parent;
            }
        }

        /// <summary>
        /// A content added to the pane counts as shown in its manager.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            DockingManager manager = Manager;
            if (null != manager && null != e.NewItems)
            {
                foreach (DockableContent content in e.NewItems.OfType<DockableContent>())
                {
                    manager.Register(content);
                }
            }
        }
    }
}
