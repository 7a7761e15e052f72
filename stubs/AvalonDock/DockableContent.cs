// Stands in for AvalonDock's DockableContent and AnchorStyle: a content that can be docked at a
// side of the docking manager or float in a window of its own.
namespace AvalonDock
{
    /// <summary>
    /// A side of the docking manager: Left means its first pane.
    /// </summary>
    public enum AnchorStyle
    {
        Left
    }

    public class DockableContent : ManagedContent
    {
        /// <summary>
        /// Docks the content into the manager's pane at that side.
        /// </summary>
        public void Show(DockingManager manager, AnchorStyle anchor)
        {
            DockInto(manager.PaneAt(anchor));
        }

        /// <summary>
        /// Shows the content in a floating window, which docks again when closed.
        /// </summary>
        public void ShowAsFloatingWindow(DockingManager manager, bool dockableWindow)
        {
            Float(manager);
        }
    }
}
