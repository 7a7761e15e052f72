using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Rave.Controls.Forms;
using Rave.Controls.Forms.WaveBrowser;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;
using Rave.Utils.DataTools;
using Rave.WaveBrowser.Infrastructure;

namespace Rave.WaveBrowser.WaveBrowser
{
    /// <summary>
    /// The wave browser's tree: packs, their banks and their waves, with the current platform's
    /// pending changes. Its menu adds waves to a bank, removes, auditions a wave and finds the
    /// objects that use it.
    /// </summary>
    public class ctrlWaveEditorTreeView : UserControl, IWaveEditorTreeView
    {
        private readonly ctrlWaveBrowser m_Browser;
        private readonly TreeView m_Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true };
        private readonly ToolStripMenuItem m_AddWaves;
        private readonly ToolStripMenuItem m_RemoveWave;
        private readonly ToolStripMenuItem m_Audition;
        private readonly ToolStripMenuItem m_FindObjects;

        public ctrlWaveEditorTreeView(ctrlWaveBrowser browser)
        {
            m_Browser = browser;
            m_AddWaves = new ToolStripMenuItem("Add Waves...", null, (sender, e) => AddWaves((BankNode)m_Tree.SelectedNode));
            m_RemoveWave = new ToolStripMenuItem("Remove Wave", null, (sender, e) => Run(() => m_Browser.RemoveWave(SelectedWave.Bank.Path, SelectedWave.WaveName)));
            m_Audition = new ToolStripMenuItem("Audition", null, (sender, e) => Run(() => AuditionWave(SelectedWave.Bank.Path, SelectedWave.WaveName)));
            m_FindObjects = new ToolStripMenuItem("Find Objects Using This Wave");
            var menu = new ContextMenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { m_AddWaves, m_RemoveWave, m_Audition, m_FindObjects });
            menu.Opening += Menu_Opening;
            m_Tree.ContextMenuStrip = menu;
            DockableWFControl.SelectNodeUnderMouse(m_Tree);
            Controls.Add(m_Tree);
        }

        /// <summary>
        /// Raised with an object chosen among those that use a wave.
        /// </summary>
        public event Action<IObjectInstance> FindObject;

        /// <summary>
        /// Every wave of the tree, built or pending.
        /// </summary>
        public IEnumerable<WaveNode> Waves
        {
            get { return m_Tree.Nodes.Cast<TreeNode>().SelectMany(pack => pack.Nodes.Cast<TreeNode>()).SelectMany(bank => bank.Nodes.OfType<WaveNode>()); }
        }

        private WaveNode SelectedWave
        {
            get { return (WaveNode)m_Tree.SelectedNode; }
        }

        /// <summary>
        /// Selects the bank (pack\bank), or its wave when wave is not null (with or without its
        /// extension); a bank or wave that is not there is reported, and its bank selected.
        /// </summary>
        public void SelectNode(string bank, string wave)
        {
            if (!Select(bank, wave))
            {
                ErrorManager.HandleError("The wave browser has no " + (null == FindBank(bank) ? "bank " + bank : "wave " + wave + " in bank " + bank));
                return;
            }
            m_Tree.SelectedNode.EnsureVisible();
            m_Tree.Focus();
        }

        /// <summary>
        /// Has the game play the wave, named pack\bank\wave.
        /// </summary>
        public void AuditionWave(string bank, string wave)
        {
            RaveInstance.RemoteControl.PlaySound(bank + "\\" + wave);
        }

        /// <summary>
        /// Builds the tree from the built packs and the pending changes; keepSelection selects
        /// again the bank or wave that was selected.
        /// </summary>
        internal void Fill(IEnumerable<XElement> packs, PendingWaveList pendingList, bool keepSelection)
        {
            var selectedWave = m_Tree.SelectedNode as WaveNode;
            BankNode selectedBank = null == selectedWave ? m_Tree.SelectedNode as BankNode : selectedWave.Bank;
            m_Tree.BeginUpdate();
            m_Tree.Nodes.Clear();
            foreach (XElement pack in packs)
            {
                foreach (XElement bank in pack.Elements("Bank"))
                {
                    BankNode bankNode = FindOrAddBank((string)pack.Attribute("name"), (string)bank.Attribute("name"));
                    bankNode.Nodes.AddRange(bank.Elements("Wave").Select(wave => new WaveNode((string)wave.Attribute("name"), true)).ToArray());
                }
            }
            foreach (XElement change in pendingList.Waves)
            {
                string[] bankPath = ((string)change.Attribute("bank")).Split('\\');
                BankNode bankNode = FindOrAddBank(bankPath[0], bankPath[1]);
                string wave = (string)change.Attribute("name");
                WaveNode waveNode = FindWave(bankNode, wave);
                if (null == waveNode)
                {
                    waveNode = new WaveNode(wave, false);
                    bankNode.Nodes.Add(waveNode);
                }
                waveNode.SetPending((string)change.Attribute("action"));
            }
            m_Tree.EndUpdate();
            if (keepSelection && null != selectedBank)
            {
                Select(selectedBank.Path, null == selectedWave ? null : selectedWave.WaveName);
            }
        }

        /// <summary>
        /// Selects the bank, or its wave when wave is not null; false when either is not there,
        /// the bank then selected when it is.
        /// </summary>
        private bool Select(string bank, string wave)
        {
            BankNode bankNode = FindBank(bank);
            TreeNode node = null == bankNode || null == wave ? bankNode : (TreeNode)FindWave(bankNode, wave);
            m_Tree.SelectedNode = node ?? bankNode;
            return null != node;
        }

        private BankNode FindOrAddBank(string pack, string bank)
        {
            TreeNode packNode = m_Tree.Nodes[pack] ?? m_Tree.Nodes.Add(pack, pack);
            var bankNode = (BankNode)packNode.Nodes[bank];
            if (null == bankNode)
            {
                bankNode = new BankNode(pack, bank);
                string slot;
                if (ctrlWaveBrowser.BankSlots.TryGetValue(bankNode.Path, out slot))
                {
                    bankNode.ToolTipText = "Wave slot " + slot;
                }
                packNode.Nodes.Add(bankNode);
            }
            return bankNode;
        }

        private BankNode FindBank(string bank)
        {
            string[] path = bank.Split('\\', '/');
            TreeNode packNode = m_Tree.Nodes[path[0]];
            return null == packNode || path.Length < 2 ? null : packNode.Nodes[path[1]] as BankNode;
        }

        private static WaveNode FindWave(BankNode bank, string wave)
        {
            return bank.Nodes.Cast<WaveNode>().FirstOrDefault(node => string.Equals(node.WaveName, wave, StringComparison.OrdinalIgnoreCase)
                                                                      || string.Equals(Path.GetFileNameWithoutExtension(node.WaveName), wave, StringComparison.OrdinalIgnoreCase));
        }

        private void Menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WaveNode wave = m_Tree.SelectedNode as WaveNode;
            bool isBank = m_Tree.SelectedNode is BankNode;
            m_AddWaves.Visible = isBank;
            m_RemoveWave.Visible = m_Audition.Visible = m_FindObjects.Visible = null != wave;
            e.Cancel = !isBank && null == wave;
            if (null != wave)
            {
                m_FindObjects.DropDownItems.Clear();
                foreach (IObjectInstance user in UsersOf(wave))
                {
                    IObjectInstance found = user;
                    m_FindObjects.DropDownItems.Add(user.Type + ": " + user.Name, null, (s, a) => OnFindObject(found));
                }
                m_FindObjects.Enabled = m_FindObjects.HasDropDownItems;
            }
        }

        /// <summary>
        /// The loaded objects that use the wave: those with a field holding its name without its
        /// extension, or naming its bank and wave as a WaveRef does (pack/bank/wave, either
        /// separator).
        /// </summary>
        private static IEnumerable<IObjectInstance> UsersOf(WaveNode wave)
        {
            string name = Path.GetFileNameWithoutExtension(wave.WaveName);
            string waveRef = wave.Bank.Path.Replace('\\', '/') + "/" + wave.WaveName;
            return RaveInstance.ObjectLookupTables.Values.SelectMany(objects => objects.Values)
                               .Where(user => user.Node.ChildNodes.OfType<XmlElement>().Any(field => string.Equals(field.InnerText, name, StringComparison.OrdinalIgnoreCase)
                                                                                                    || string.Equals(field.InnerText.Replace('\\', '/'), waveRef, StringComparison.OrdinalIgnoreCase)));
        }

        private void OnFindObject(IObjectInstance objectInstance)
        {
            if (null != FindObject)
            {
                FindObject(objectInstance);
            }
        }

        private void AddWaves(BankNode bank)
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = "Waves (*.wav)|*.wav|All files (*.*)|*.*", InitialDirectory = m_Browser.WaveInputFolder })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Run(() => m_Browser.AddWaves(bank.Path, dialog.FileNames));
                }
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
            }
        }
    }
}
