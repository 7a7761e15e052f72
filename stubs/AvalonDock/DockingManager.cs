// Stands in for AvalonDock's DockingManager: holds the panes (in its ResizingPanels), knows the
// contents shown so far, and saves and restores where each of them is, by content name.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        private readonly List<DockableContent> m_Contents = new List<DockableContent>();

        /// <summary>
        /// The contents shown so far, docked, floating or hidden since.
        /// </summary>
        public IEnumerable<DockableContent> DockableContents
        {
            get { return m_Contents; }
        }

        /// <summary>
        /// Writes, for each named content, where it is: its pane (by its place among the manager's
        /// panes) and whether it is the selected tab, its floating window's place, or hidden.
        /// </summary>
        public void SaveLayout(string file)
        {
            List<DockablePane> panes = Panes();
            var layout = new XElement("Layout");
            foreach (DockableContent content in m_Contents.Where(c => !string.IsNullOrEmpty(c.Name)))
            {
                var element = new XElement("Content", new XAttribute("Name", content.Name));
                if (null != content.FloatingWindow)
                {
                    Window window = content.FloatingWindow;
                    element.Add(new XAttribute("State", "Floating"), new XAttribute("Left", window.Left), new XAttribute("Top", window.Top),
                                new XAttribute("Width", window.Width), new XAttribute("Height", window.Height));
                }
                else if (null != content.Pane)
                {
                    element.Add(new XAttribute("State", "Docked"), new XAttribute("Pane", panes.IndexOf(content.Pane)),
                                new XAttribute("Selected", content.IsSelected));
                }
                else
                {
                    element.Add(new XAttribute("State", "Hidden"));
                }
                layout.Add(element);
            }
            new XDocument(layout).Save(file);
        }

        /// <summary>
        /// Puts each content a layout file names back where the file says; contents it does not
        /// name stay where they are.
        /// </summary>
        public void RestoreLayout(string file)
        {
            List<DockablePane> panes = Panes();
            foreach (XElement element in XDocument.Load(file).Root.Elements("Content"))
            {
                DockableContent content = m_Contents.FirstOrDefault(c => c.Name == (string)element.Attribute("Name"));
                if (null == content)
                {
                    continue;
                }
                switch ((string)element.Attribute("State"))
                {
                    case "Floating":
                        content.Float(this);
                        Window window = content.FloatingWindow;
                        window.Left = (double)element.Attribute("Left");
                        window.Top = (double)element.Attribute("Top");
                        window.Width = (double)element.Attribute("Width");
                        window.Height = (double)element.Attribute("Height");
                        break;
                    case "Docked":
                        int pane = (int)element.Attribute("Pane");
                        if (pane >= 0 && pane < panes.Count)
                        {
                            content.DockInto(panes[pane]);
                            content.IsSelected = (bool)element.Attribute("Selected");
                        }
                        break;
                    default:
                        content.Hide();
                        break;
                }
            }
        }

        internal void Register(ManagedContent content)
        {
            var dockable = content as DockableContent;
            if (null != dockable && !m_Contents.Contains(dockable))
            {
                m_Contents.Add(dockable);
            }
        }

        /// <summary>
        /// The pane at a side: the first pane for Left.
        /// </summary>
        internal DockablePane PaneAt(AnchorStyle anchor)
        {
            return Panes().First();
        }

        /// <summary>
        /// The panes below the manager, in the order the window lays them out.
        /// </summary>
        private List<DockablePane> Panes()
        {
            var panes = new List<DockablePane>();
            AddPanes(this, panes);
            return panes;
        }

        private static void AddPanes(DependencyObject parent, List<DockablePane> panes)
        {
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is DockablePane)
                {
                    panes.Add((DockablePane)child);
                }
                else
                {
                    AddPanes(child, panes);
                }
            }
        }
    }
}
