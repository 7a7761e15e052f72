using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Controls.Forms;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.ObjectBrowser.Renderers;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.ObjectBanks;
using Rave.Utils;

namespace Rave.ObjectBrowser.Infrastructure
{
    /// <summary>
    /// A tree of banks, in their folders below a path, and of what they hold. Its context menu
    /// checks the selected bank out, checks it in or reverts it through the asset manager; the
    /// object and template browsers add their own items.
    /// </summary>
    public abstract class BankBrowser : DockableWFControl
    {
        private readonly ToolStripMenuItem m_CheckOut;
        private readonly ToolStripMenuItem m_CheckIn;
        private readonly ToolStripMenuItem m_Revert;

        protected BankBrowser()
        {
            Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true, ContextMenuStrip = new ContextMenuStrip() };
            Tree.AfterSelect += (sender, e) => OnNodeSelected(e.Node);
            // A right click selects the node the menu is for.
            Tree.NodeMouseClick += (sender, e) =>
                                       {
                                           if (e.Button == MouseButtons.Right)
                                           {
                                               Tree.SelectedNode = e.Node;
                                           }
                                       };
            Tree.ContextMenuStrip.Opening += Menu_Opening;
            Controls.Add(Tree);

            m_CheckOut = AddMenuItem("Check Out", () => RunBankAction(bank => bank.CheckOut(AllowMultiCheckout)));
            m_CheckIn = AddMenuItem("Check In", () => RunBankAction(bank => bank.CheckIn()));
            m_Revert = AddMenuItem("Revert", () => RunBankAction(bank => bank.Revert()));
        }

        protected TreeView Tree { get; private set; }

        /// <summary>
        /// Whether a bank that another workspace has open may be checked out too.
        /// </summary>
        public bool AllowMultiCheckout { get; set; }

        /// <summary>
        /// Fills the tree with the banks: those below rootPath in their folders, others at the top.
        /// </summary>
        protected void Build(string rootPath, IEnumerable<IXmlBank> banks)
        {
            Tree.BeginUpdate();
            Tree.Nodes.Clear();
            foreach (XmlBank bank in banks)
            {
                string relativePath = bank.FilePath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase)
                                          ? bank.FilePath.Substring(rootPath.Length)
                                          : Path.GetFileName(bank.FilePath);
                string[] parts = relativePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                TreeNodeCollection nodes = Tree.Nodes;
                foreach (string folder in parts.Take(parts.Length - 1))
                {
                    TreeNode folderNode = nodes.Cast<TreeNode>().FirstOrDefault(node => !(node is BankNode) && node.Text == folder) ?? nodes.Add(folder);
                    nodes = folderNode.Nodes;
                }

                var bankNode = new BankNode(bank);
                FillBank(bankNode);
                BankNodeRenderer.Render(bankNode);
                nodes.Add(bankNode);
            }
            Tree.EndUpdate();
        }

        /// <summary>
        /// Puts the nodes of what the bank holds below its node.
        /// </summary>
        protected abstract void FillBank(BankNode node);

        protected abstract void OnNodeSelected(TreeNode node);

        /// <summary>
        /// Shows the menu items that apply to the node the menu opens on.
        /// </summary>
        protected abstract void UpdateMenu(TreeNode node);

        protected abstract void OnChangelistModified();

        protected ToolStripMenuItem AddMenuItem(string text, Action onClick)
        {
            var item = new ToolStripMenuItem(text);
            item.Click += (sender, e) => onClick();
            Tree.ContextMenuStrip.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Takes the selected node's item out of its bank with delete, when the bank is checked
        /// out; otherwise tells the user and returns false.
        /// </summary>
        protected bool DeleteFromBank(Action<XmlBank> delete)
        {
            TreeNode node = Tree.SelectedNode;
            var bankNode = (BankNode)node.Parent;
            if (!bankNode.CheckedOut)
            {
                ErrorManager.HandleInfo(bankNode.Bank.Name + " is not checked out: check it out to delete from it.");
                return false;
            }
            delete(bankNode.Bank);
            node.Remove();
            return true;
        }

        /// <summary>
        /// Selects the node and scrolls to it; nothing when there is none.
        /// </summary>
        protected void ShowNode(TreeNode node)
        {
            if (null != node)
            {
                Tree.SelectedNode = node;
                node.EnsureVisible();
                Tree.Focus();
            }
        }

        /// <summary>
        /// The first node, depth first, that matches.
        /// </summary>
        protected static TreeNode FindNode(TreeNodeCollection nodes, Func<TreeNode, bool> match)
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

        private void RunBankAction(Action<XmlBank> action)
        {
            var node = (BankNode)Tree.SelectedNode;
            try
            {
                action(node.Bank);
                OnChangelistModified();
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
            }
            // A revert reads the bank again.
            node.Nodes.Clear();
            FillBank(node);
            BankNodeRenderer.Render(node);
        }

        private void Menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TreeNode node = Tree.SelectedNode;
            var bankNode = node as BankNode;
            m_CheckOut.Available = null != bankNode && !bankNode.CheckedOut;
            m_CheckIn.Available = m_Revert.Available = null != bankNode && bankNode.CheckedOut;
            UpdateMenu(node);
            e.Cancel = !Tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Any(item => item.Available);
        }
    }
}
