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
        private readonly ToolStripMenuItem[] m_BankItems;

        protected BankBrowser()
        {
            Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true, ContextMenuStrip = new ContextMenuStrip() };
            Tree.AfterSelect += (sender, e) => OnNodeSelected(e.Node);
            SelectNodeUnderMouse(Tree);
            Tree.ContextMenuStrip.Opening += Menu_Opening;
            Controls.Add(Tree);

            m_BankItems = BankItems(() => ((BankNode)Tree.SelectedNode).Bank, bank => AllowMultiCheckout, BankChanged);
            Tree.ContextMenuStrip.Items.AddRange(m_BankItems);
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
        /// The bank menus' Check Out (a bank another workspace has open only when
        /// allowMultiCheckout gives true for it), Check In and Revert, on the bank that bank gives:
        /// each calls done once it succeeded, or tells the user why it failed. ShowBankItems shows
        /// those that apply.
        /// </summary>
        internal static ToolStripMenuItem[] BankItems(Func<XmlBank> bank, Func<XmlBank, bool> allowMultiCheckout, Action done)
        {
            return new[]
                       {
                           BankItem("Check Out", () => bank().CheckOut(allowMultiCheckout(bank())), done),
                           BankItem("Check In", () => bank().CheckIn(), done),
                           BankItem("Revert", () => bank().Revert(), done)
                       };
        }

        /// <summary>
        /// Check Out for a bank not checked out, Check In and Revert for one that is; none without a bank.
        /// </summary>
        internal static void ShowBankItems(ToolStripMenuItem[] bankItems, IXmlBank bank)
        {
            bankItems[0].Available = null != bank && !bank.IsCheckedOut;
            bankItems[1].Available = bankItems[2].Available = null != bank && bank.IsCheckedOut;
        }

        /// <summary>
        /// An item that changes a bank: once action succeeded it calls done, else it tells the
        /// user why it failed.
        /// </summary>
        internal static ToolStripMenuItem BankItem(string text, Action action, Action done)
        {
            var item = new ToolStripMenuItem(text);
            item.Click += (sender, e) =>
                {
                    try
                    {
                        action();
                        done();
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.HandleError(ex);
                    }
                };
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
            if (!bankNode.Bank.IsCheckedOut)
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
        /// After the selected bank was checked out, checked in or reverted.
        /// </summary>
        private void BankChanged()
        {
            var node = (BankNode)Tree.SelectedNode;
            OnChangelistModified();
            // A revert reads the bank again.
            node.Nodes.Clear();
            FillBank(node);
            BankNodeRenderer.Render(node);
        }

        private void Menu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TreeNode node = Tree.SelectedNode;
            var bankNode = node as BankNode;
            ShowBankItems(m_BankItems, null == bankNode ? null : bankNode.Bank);
            UpdateMenu(node);
            e.Cancel = !Tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Any(item => item.Available);
        }
    }
}
