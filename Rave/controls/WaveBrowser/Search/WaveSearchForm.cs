/*
 * Base of the wave search forms. Each subclass adds its criterion boxes through AddCriterion in
 * its constructor and implements Matches. Search tests every wave of the browser's tree against
 * Matches and lists the matches, keeping each node in its row's Tag. Choosing a row selects that
 * wave in the browser's tree.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rave.WaveBrowser.Infrastructure;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.WaveBrowser.Search
{
    /// <summary>
    /// The base of the wave searches: the criteria above, the wave browser's waves that match them
    /// listed below; choosing one selects it in the wave browser.
    /// </summary>
    public abstract class WaveSearchForm : Form
    {
        private readonly IWaveBrowser m_WaveBrowser;
        private readonly FlowLayoutPanel m_Criteria = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly Button m_Search = new Button { Text = "Search" };
        /// <summary>
        /// MultiSelect is off, so the selection handler reads only the first selected item.
        /// </summary>
        private readonly ListView m_Results = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };

        protected WaveSearchForm(IWaveBrowser waveBrowser, string title)
        {
            m_WaveBrowser = waveBrowser;
            Text = title;
            Size = new Size(600, 400);
            m_Results.Columns.Add("Pack", 150);
            m_Results.Columns.Add("Bank", 200);
            m_Results.Columns.Add("Wave", 200);
            m_Results.SelectedIndexChanged += Results_SelectedIndexChanged;
            m_Search.Click += (sender, e) => Search();
            m_Criteria.Controls.Add(m_Search);
            // Pressing Enter in a criterion box runs the search.
            AcceptButton = m_Search;
            // The Fill-docked list is added first, so the later-added criteria panel docks to the
            // top first and the list fills only the space below it.
            Controls.Add(m_Results);
            Controls.Add(m_Criteria);
        }

        /// <summary>
        /// Adds a labelled box for a criterion, before the Search button.
        /// </summary>
        protected TextBox AddCriterion(string label)
        {
            var box = new TextBox { Width = 180 };
            m_Criteria.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            m_Criteria.Controls.Add(box);
            // Keeps Search last; after the Voice and Context criteria the order is Voice label,
            // box, Context label, box, Search.
            m_Criteria.Controls.SetChildIndex(m_Search, m_Criteria.Controls.Count - 1);
            return box;
        }

        protected abstract bool Matches(WaveNode wave);

        private void Search()
        {
            // The cast throws if the browser's tree view is not a ctrlWaveEditorTreeView.
            var treeView = (ctrlWaveEditorTreeView)m_WaveBrowser.GetEditorTreeView();
            m_Results.BeginUpdate();
            m_Results.Items.Clear();
            foreach (WaveNode wave in treeView.Waves.Where(Matches))
            {
                // The node kept in Tag is what the selection handler reads back.
                m_Results.Items.Add(new ListViewItem(new[] { wave.Bank.Pack, wave.Bank.BankName, wave.WaveName }) { Tag = wave });
            }
            m_Results.EndUpdate();
        }

        private void Results_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The event also fires when the selection is cleared, leaving no item to read.
            if (m_Results.SelectedItems.Count > 0)
            {
                var wave = (WaveNode)m_Results.SelectedItems[0].Tag;
                m_WaveBrowser.GetEditorTreeView().SelectNode(wave.Bank.Path, wave.WaveName);
            }
        }
    }
}
