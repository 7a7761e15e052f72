using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rave.Controls.Forms;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Utils;
using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetBrowser
{
    /// <summary>
    /// The workspace's pending changelists and the files open in them (banks and wave lists), as
    /// the asset manager gives them. A changelist is submitted or reverted from its menu;
    /// Refresh reads them again.
    /// </summary>
    public class ctrlVisualAssetManager : DockableWFControl
    {
        private static ctrlVisualAssetManager m_Instance;

        private readonly TreeView m_Tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        private ctrlVisualAssetManager()
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Submit", null, (sender, e) => EndChangelist(true));
            menu.Items.Add("Revert", null, (sender, e) => EndChangelist(false));
            menu.Opening += (sender, e) => e.Cancel = null == m_Tree.SelectedNode;
            m_Tree.ContextMenuStrip = menu;
            SelectNodeUnderMouse(m_Tree);
            m_Tree.AfterSelect += Tree_AfterSelect;
            var toolStrip = new ToolStrip();
            toolStrip.Items.Add("Refresh", null, (sender, e) => Refresh_Click());
            Controls.Add(m_Tree);
            Controls.Add(toolStrip);
        }

        public static ctrlVisualAssetManager Instance
        {
            get { return m_Instance ?? (m_Instance = new ctrlVisualAssetManager()); }
        }

        /// <summary>
        /// Raised when every bank's status may have changed.
        /// </summary>
        public event Action BanksStatusChanged;

        /// <summary>
        /// Raised with the upper-case path of a bank the user selects.
        /// </summary>
        public event Action<string> BankSelected;

        /// <summary>
        /// Raised with the paths of the files of a changelist submitted or reverted.
        /// </summary>
        public event Action<List<string>> BankStatusChangedStringList;

        /// <summary>
        /// Raised with the number of a changelist submitted or reverted.
        /// </summary>
        public event Action<string> ChangelistStatusChange;

        public void Init()
        {
            RefreshView();
        }

        /// <summary>
        /// Lists the pending changelists again, each with its open files.
        /// </summary>
        public void RefreshView()
        {
            IAssetManager assetManager = RaveInstance.AssetManager;
            m_Tree.BeginUpdate();
            m_Tree.Nodes.Clear();
            foreach (KeyValuePair<int, string> changelist in assetManager.GetPendingChangelists().OrderBy(changelist => changelist.Key))
            {
                TreeNode node = m_Tree.Nodes.Add(changelist.Key + ": " + changelist.Value.Trim());
                node.Tag = changelist.Key;
                foreach (string file in assetManager.GetOpenedFiles(changelist.Key))
                {
                    node.Nodes.Add(file).Tag = file;
                }
            }
            m_Tree.ExpandAll();
            m_Tree.EndUpdate();
        }

        /// <summary>
        /// Submits, or after asking reverts, the selected changelist (or the one of the selected
        /// file); changed banks are saved before a submit and read again after a revert.
        /// </summary>
        private void EndChangelist(bool submit)
        {
            TreeNode node = m_Tree.SelectedNode.Parent ?? m_Tree.SelectedNode;
            var changelist = (int)node.Tag;
            List<string> files = node.Nodes.Cast<TreeNode>().Select(file => (string)file.Tag).ToList();
            List<IXmlBank> banks = RaveInstance.AllBankManagers.Values.SelectMany(manager => files.Select(manager.FindObjectBank)).Where(bank => null != bank).ToList();
            try
            {
                if (submit)
                {
                    banks.Where(bank => bank.IsDirty).ToList().ForEach(bank => bank.Save());
                    RaveInstance.AssetManager.Submit(changelist);
                }
                else
                {
                    if (MessageBox.Show(RaveInstance.ActiveWindow, "Revert changelist " + changelist + "? Its changes are lost.", "Revert",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        return;
                    }
                    RaveInstance.AssetManager.Revert(changelist);
                    banks.ForEach(bank => bank.Reload());
                }
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e);
            }
            RefreshView();
            if (null != BankStatusChangedStringList)
            {
                BankStatusChangedStringList(files);
            }
            if (null != ChangelistStatusChange)
            {
                ChangelistStatusChange(changelist.ToString());
            }
        }

        private void Refresh_Click()
        {
            RefreshView();
            if (null != BanksStatusChanged)
            {
                BanksStatusChanged();
            }
        }

        private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var file = e.Node.Tag as string;
            if (null != file && RaveInstance.AllBankManagers.Values.Any(manager => null != manager.FindObjectBank(file)))
            {
                if (null != BankSelected)
                {
                    BankSelected(file.ToUpper());
                }
            }
        }
    }
}
