using System;
using System.Windows.Controls;
using AvalonDock;
using Rave.Utils;

namespace Rave.Controls.WPF.UXTimer
{
    /// <summary>
    /// The activity log: Rave's log lines, in a list that grows as ErrorManager writes them and
    /// keeps the newest line in view.
    /// </summary>
    public class UXTimer : UserControl
    {
        private readonly ListBox m_Lines = new ListBox();
        private DockableContent m_DockableContent;

        public UXTimer()
        {
            Content = m_Lines;
            ErrorManager.LineWritten += OnLineWritten;
        }

        /// <summary>
        /// The dockable content holding the log, made when first read.
        /// </summary>
        public DockableContent DockableContent
        {
            get
            {
                if (null == m_DockableContent)
                {
                    m_DockableContent = new DockableContent { Content = this };
                }
                return m_DockableContent;
            }
        }

        /// <summary>
        /// Lines are written on any thread; they are added to the list on the control's own.
        /// </summary>
        private void OnLineWritten(string line)
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    var item = new ListBoxItem { Content = line };
                    m_Lines.Items.Add(item);
                    m_Lines.ScrollIntoView(item);
                }));
        }
    }
}
